using System;
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Outcomes;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using Random = System.Random;


namespace CryingSuns.Dialogs
{
    public struct DialogModelTextInfo
    {
        /// <summary>
        /// Speaker name ( for dialog that may have multiple different speakers )
        /// </summary>
        public string speaker;
        /// <summary>
        /// Dialog text without styling and without <see cref="DialogTag"/>
        /// </summary>
        public string rawText;
        /// <summary>
        /// Should contains style <see cref="DialogTag"/>
        /// </summary>
        public string formattedText;
        /// <summary>
        /// How many displayed character should there be given specific time
        /// </summary>
        public int displayedCharactersCount;

        /// <summary>
        /// Passing a sub-entry index limits the displayed count to the text up to that sub-entry.
        /// The int.MaxValue default never passes the check below, so the whole raw text counts as
        /// displayed.
        /// </summary>
        public DialogModelTextInfo(DialogEntry _entry, int _subEntryLastIndex = int.MaxValue)
        {
            speaker = _entry.Speaker;
            rawText = _entry.RawText;
            formattedText = _entry.FormattedText;

            if (_subEntryLastIndex < _entry.SubEntryCount)
            {
                string previousRawText = _entry.GetPartialRawText(_subEntryLastIndex);
                displayedCharactersCount = previousRawText.Length;
            }
            else
            {
                displayedCharactersCount = rawText.Length;
            }
        }
    }

    /// <summary>
    /// This class hold the state of entire dialog 
    /// it is just data and nothing else. ( no monobehavior function )
    /// </summary>
    public class DialogModel
    {
        // Dialog
        public DialogDefinition CurrentClonedDefinition { get; private set; }
        
        public const int DEFAULT_CHARS_PER_SECOND = 23;
        public const string ALTERNATIVE_ENTRY_NARRATOR = "ALTERNATIVE.VERSION";

        public static string OUTCOME_CONDITION_KEYWORD = "fromchoicecondition";

        private DialogEntry currentEntry;

        /// <summary>
        /// Type of entry, some display things are very specific
        /// </summary>
        public bool CurrentEntryHasChoices => currentEntry != null && currentEntry.HasChoiceEntries;

        /// <summary>
        /// Actual current dialog entry object.
        /// </summary>
        public DialogEntry CurrentEntry => currentEntry;

        public string CurrentEntryBookmark
        {
            get
            {
                if (currentEntry != null)
                    return currentEntry.Bookmark;

                return "";
            }
        }
        private DialogSubEntry currentSubEntry;
        private float currentSubEntryTime;

        private List<DialogChoiceEntry> selectedChoiceEntries;
        private List<DialogChoiceEntry> shownChoiceEntries;

        /// <summary>
        /// Outcome of a condition, that can be evaluated from the dialog <see cref="DialogTrigger"/>
        /// </summary>
        public OutcomeResult? selectedConditionnalEntryOutcomeResult;

        private bool isProcessingPreTriggers = false;

        private float charactersPerSecond;
        
        private SeededRandomizer randomizer;
        public bool DialogIsComplete { get; private set; }

        /// <summary>
        /// Idea:
        /// Every single time you tick the dialog ( Update ) every triggers are wholy processed until there are no more trigger or
        /// the dialog cannot continue. <br/>
        ///
        /// Issue:
        /// Sometimes,some triggers are to be handled later ( after some calculation on the UI is done for example ) we then need to wait
        /// until a callback happens to tell us that we can continue processing the triggers ( example: custom dialog trigger ).
        /// At this point we need to keep track of the trigger left to process for the current entry. Whenever there are remaining triggers
        /// in the post queue we cannot go to the next dialog entry. However, whenever there still are "to process" pre-triggers left we can
        /// still continue processing them, but be careful when a pre-trigger should be already deferred and some pre-trigger left and then
        /// we go onto the post-triggers.... We should only go back and handle the last deffered pre-trigger.
        /// </summary>
        private Queue<DialogTrigger> preTriggersToProcess = new Queue<DialogTrigger>();
        private Queue<DialogTrigger> postTriggersToProcess = new Queue<DialogTrigger>();


        /// <summary>
        /// All seen triggers
        /// </summary>
        public readonly List<string> SeenTriggers = new List<string>();

        public bool DialogWillEnd
        {
            get
            {
                return currentEntry != null && (currentEntry.EndsDialog || currentEntry.nextEntry == null);
            }
        }

        public bool IsBossDialog => CurrentClonedDefinition == null ? false : CurrentClonedDefinition.IsBossDialog;
        public bool IsStoryDialog => CurrentClonedDefinition == null ? false : CurrentClonedDefinition.HasStoryTag;
        public bool IsLocalRulerDialog => CurrentClonedDefinition == null ? false : CurrentClonedDefinition.HasTag("local-ruler");
        public bool IsNoSurrenderDialog => CurrentClonedDefinition == null ? false : CurrentClonedDefinition.HasTag("no-surrender");
        /// <summary>
        /// Any one of the four tags (boss, story, "local-ruler", "no-surrender") forbids surrender.
        /// </summary>
        public bool CanSurrender => !IsNoSurrenderDialog && !IsLocalRulerDialog && !IsBossDialog && !IsStoryDialog;

        private float speedMultiplier = 1.0f;
        /// <summary>
        /// Must stay at or above 1. It multiplies the character rate and divides the pause after
        /// each sub-entry.
        /// </summary>
        public float SpeedMultiplier
        {
            get
            {
                return speedMultiplier;
            }
            set
            {
                Assert.IsTrue(value >= 1f, "Skip speed multiplier must be greater than or equal to 1.0");
                speedMultiplier = value;
            }
        }

        public void ResetSpeedMultiplier()
        {
            SpeedMultiplier = 1f;
        }
        
        /// <summary>
        /// Only clears entry, sub-entry, time, completion and choice lists. Trigger queues,
        /// SeenTriggers, the conditional outcome and the speed multiplier keep their values.
        /// </summary>
        public void Reset()
        {
            currentEntry = null;
            currentSubEntry = null;
            currentSubEntryTime = 0;
            DialogIsComplete = false;


            selectedChoiceEntries?.Clear();
            if (shownChoiceEntries != null)
                shownChoiceEntries.Clear();
            else
                shownChoiceEntries = new List<DialogChoiceEntry>();
        }

        public event UnityAction<DialogEntry> OnEntryStarted;
        public event UnityAction<DialogModelTextInfo> OnEntryUpdated;
        public event UnityAction<DialogEntry, DialogWaitingType> OnEntryCompleted;
        public event UnityAction<OutcomeResult> OnOutcomeTrigger;
        public event UnityAction<string> OnDialogTrigger;
        public event UnityAction<string> OnCustomTrigger;
        public event UnityAction<string> OnFightTrigger;

        public event UnityAction OnDialogStarted;
        public event UnityAction OnDialogCompleted;

        public DialogModel(DialogDefinition _definition, SeededRandomizer _randomizer,
            float _charactersPerSecond = DEFAULT_CHARS_PER_SECOND)
        {
            charactersPerSecond = _charactersPerSecond;
            // Works on a copy made by ScriptableObject.Instantiate, so runtime preparation happens
            // on the copy and not on the passed-in definition object.
            CurrentClonedDefinition = ScriptableObject.Instantiate(_definition);
            foreach (DialogEntry entry in CurrentClonedDefinition.Entries)
            {
                entry.PrepareForRuntime();
            }

            randomizer = _randomizer;
            // Every choice condition shares the model's randomizer, so its draws come from the
            // same seeded sequence as the outcome draws.
            SetDialogRandomizer(_randomizer);
            // Reset is the only place shownChoiceEntries is created. MarkEntryAsShown and
            // WasChoiceAlreadyShown depend on it having run.
            Reset();
        }

        private void SetDialogRandomizer(SeededRandomizer _randomizer)
        {
            foreach (DialogEntry entry in CurrentClonedDefinition.Entries)
            {
                if (entry.HasChoiceEntries)
                    foreach (DialogChoiceEntry dialogChoiceEntry in entry.ChoiceEntries)
                    {
                        foreach (DialogChoiceCondition condition in dialogChoiceEntry.Conditions)
                        {
                            condition.SetRandomizer(_randomizer);
                        }
                    }
            }
        }
        
        /**
         * <summary> Is this choice leading to deeper choices </summary>
         */
        public bool HasSubChoices(DialogChoiceEntry _dialogChoiceEntry)
        {
            // Risky choices are reported as leaf choices without looking at their target.
            if(_dialogChoiceEntry.Risky)
                return false; // risky choices don't lead to further choices IMO
            
            // IMO the right way to do it would have been to get the DialogEntry pointed by the choice
            // and check if this next entry has choices, which is probably true most of the time
            // and if the depth limit set in 2 is reached then verify that this is not a deeper choice either
            //
            // but what is happening here is more like we want to know if choosing this choice will lead to choices that are deeper than
            // 1 so i need an easy fix

            string choiceBookmark = _dialogChoiceEntry.FillWithTriggersOfType(DialogTriggerType.GoToBookmark)[0].TriggerData;
            // Only the first GoToBookmark trigger of the choice is followed. A choice without one
            // fails on the [0] index.
            DialogEntry choice = GetDialogEntryFromBookmark(choiceBookmark);
            Assert.IsNotNull(choice, $"Choice bookmark target entry shoud never be null '{choiceBookmark}'");
            
            // Counts choices in any entry that is a child or sibling of the target, not only the
            // target's own choices.
            return FillWithAllDialogChoiceEntries(choice).Count > 0;
        }

        /// <summary>
        /// Appends to the given list without clearing it. A null filter collects every choice of
        /// the dialog.
        /// </summary>
        public List<DialogChoiceEntry> FillWithAllDialogChoiceEntries(DialogEntry _dialogEntryFilter = null, List<DialogChoiceEntry> _listToFill = null)
        {
            List<DialogChoiceEntry> allChoices = _listToFill ?? new List<DialogChoiceEntry>();
            foreach (DialogEntry entry in CurrentClonedDefinition.Entries)
            {
                if(entry.HasChoiceEntries)
                    foreach (DialogChoiceEntry dialogChoiceEntry in entry.ChoiceEntries)
                    {
                        if (_dialogEntryFilter == null || dialogChoiceEntry.parentEntry.IsChildOrSiblingOf(_dialogEntryFilter))
                            allChoices.Add(dialogChoiceEntry);
                    }
            }

            return allChoices;
        }

        /// <summary>
        /// An empty key throws, because its first character is read. A '@' prefix draws one outcome
        /// definition by filter id. Any other key is a '&amp;'-joined relative key, where the
        /// condition keyword stands for the outcome stored by the last resource-conditioned choice.
        /// </summary>
        private OutcomeResult GenerateOutcomeResult(string _outcomeKey)
        {
            OutcomeResult? outcomeResult = null;


            // This selector is used in dialog trigger only so i will let you be the judge
            // the first character can tell you if it is a specific outcome reference ( and thus query ) or if it is realative
            // ( because it is much more shorter ).
            if (_outcomeKey[0] == '@')
            {
                string drawKeyId = _outcomeKey.Substring(1);
                OutcomeDefinition outcomeDefinition = GameConfig.GetDefinitionFromFilterId<OutcomeDefinition>(DatabaseType.Outcomes, drawKeyId, this.randomizer, GameConfig.ProdConfiguration);
                outcomeResult = outcomeDefinition.ComputeResult(randomizer, OutcomeContext.EventOutcome);
            }
            else
            {
                // The keyword is removed but its separators are kept: "a&fromchoicecondition&b"
                // becomes the relative key "a&&b".
                string[] splitted = _outcomeKey.Split('&'); // the left side of an & is a relative outcome ( regular default outcomes ) whereas the right side is an absolute one ( computed from loot table or such )
                string relativeOutcomeKey = "";
                for (int i = 0; i < splitted.Length; i++)
                {
                    if (string.Equals(splitted[i].Trim(), OUTCOME_CONDITION_KEYWORD, StringComparison.OrdinalIgnoreCase))
                    {
                        Assert.IsTrue(selectedConditionnalEntryOutcomeResult.HasValue, $"There should be an outcome from the previous condition in {CurrentClonedDefinition} at {currentEntry} / {currentSubEntry}");
                        outcomeResult = selectedConditionnalEntryOutcomeResult.Value;
                    }
                    else
                    {
                        relativeOutcomeKey += splitted[i];
                    }
                    
                    if (i < splitted.Length - 1)
                        relativeOutcomeKey += "&";
                }
                
                // A relative outcome is always generated, even when the key was only the keyword.
                // The stored conditional result goes first into Merge.
                OutcomeResult relativeOutcome = GameConfig.GenerateOutcome(relativeOutcomeKey, this.randomizer,
                    OutcomeContext.EventOutcome);
                if (outcomeResult.HasValue)
                    outcomeResult = OutcomeResult.Merge(outcomeResult.Value, relativeOutcome);
                else
                    outcomeResult = relativeOutcome;
            }
            return outcomeResult.Value;
        }

        public void MarkEntryAsShown(DialogChoiceEntry choiceEntry)
        {
            if (!shownChoiceEntries.Contains(choiceEntry))
            {
                shownChoiceEntries.Add(choiceEntry);
            }
        }

        public bool WasChoiceAlreadyShown(DialogChoiceEntry choiceEntry) => shownChoiceEntries.Contains(choiceEntry);

        /// <summary>
        /// Only Custom pre-triggers raise an event. A pre-trigger that waits for a callback stays
        /// at the head of the queue until AdvanceToNextEntry(true) dequeues it.
        /// </summary>
        private HandleTriggerConclusion HandlePreTrigger(DialogTrigger _trigger)
        {
            HandleTriggerConclusion conclusion = _trigger.TriggerType.GetConclusion();

            if (_trigger.TriggerType == DialogTriggerType.Custom)
            {
                OnCustomTrigger?.Invoke(_trigger.TriggerData);
            }

            if (conclusion == HandleTriggerConclusion.NotWaittingForTriggerCallback)
                preTriggersToProcess.Dequeue();

            return conclusion;
        }

        /// <summary>
        /// Handles post-triggers in a chain, recursing once per trigger that does not wait. It
        /// stops at the first waiting trigger or at a bookmark jump, and returns that trigger's
        /// conclusion.
        /// </summary>
        private HandleTriggerConclusion HandlePostTrigger(DialogTrigger _trigger)
        {
            HandleTriggerConclusion conclusion = _trigger.TriggerType.GetConclusion();
            if (_trigger.TriggerType == DialogTriggerType.Seen)
            {
                SeenTriggers.Add(_trigger.TriggerData);
            }

            if(_trigger.TriggerType == DialogTriggerType.Dialog)
                OnDialogTrigger?.Invoke(_trigger.TriggerData);
            
            // The outcome is only generated when someone listens, so without a listener no random
            // draw is consumed.
            if (_trigger.TriggerType == DialogTriggerType.Outcome && OnOutcomeTrigger != null)
            {
                OutcomeResult result = GenerateOutcomeResult(_trigger.TriggerData);
                OnOutcomeTrigger.Invoke(result);
            }

            if (_trigger.TriggerType == DialogTriggerType.Fight)
            {
                OnFightTrigger?.Invoke(_trigger.TriggerData);
            }

            if (_trigger.TriggerType == DialogTriggerType.Custom)
            {
                OnCustomTrigger?.Invoke(_trigger.TriggerData);
            }
            if (_trigger.TriggerType == DialogTriggerType.GoToBookmark)
            {
                // The old entry's remaining post-triggers are dropped before the jump refills the
                // queues for the target entry. The bookmark trigger itself goes with them. Events
                // are left to the caller.
                postTriggersToProcess.Clear();
                JumpToBookmarkedEntry(_trigger.TriggerData, false);
            }
            else if (conclusion == HandleTriggerConclusion.NotWaittingForTriggerCallback)
            {
                postTriggersToProcess.Dequeue();
                DialogTrigger nextTrigger = GetCurrentTriggerToHandle(postTriggersToProcess);
                if (nextTrigger != null)
                    return HandlePostTrigger(nextTrigger);
            }

            return conclusion;
        }

        /// <summary>
        /// Returns null when there is no current entry or the queue is empty.
        /// </summary>
        private DialogTrigger GetCurrentTriggerToHandle(Queue<DialogTrigger> _triggerQueue)
        {
            DialogTrigger toProcess = null;
            if (currentEntry != null && _triggerQueue.Count > 0)
                toProcess = _triggerQueue.Peek();
            return toProcess;
        }

        public bool HasDeferredTriggerLeft()
        {
            // The pre-trigger queue only counts while pre-trigger processing is under way.
            if (isProcessingPreTriggers && preTriggersToProcess.Count > 0)
            {
                foreach (DialogTrigger trigger in preTriggersToProcess)
                {
                    if (trigger.TriggerType.GetConclusion() == HandleTriggerConclusion.WaittingForTriggerCallback)
                        return true;
                }
            }

            foreach (DialogTrigger trigger in postTriggersToProcess)
            {
                if (trigger.TriggerType.GetConclusion() == HandleTriggerConclusion.WaittingForTriggerCallback)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Go to the next entry OR call initial event.
        /// </summary>
        public void AdvanceToNextEntry(bool _fromDeferredTrigger = false)
        {
            if (!DialogIsComplete)
            {
                if (_fromDeferredTrigger)
                {
                    if (isProcessingPreTriggers)
                    {
                        if (preTriggersToProcess.Count > 0)
                            preTriggersToProcess.Dequeue();
                        else
                        {
                            Assert.IsTrue(false,  $"Trying to dequeue preTriggers but queue is empty !");
                        }
                    }
                    else
                    {
                        if (postTriggersToProcess.Count > 0)
                            postTriggersToProcess.Dequeue();
                        else
                        {
                            Assert.IsFalse(true, $"Trying to dequeue a post-trigger but the queue is empty {CurrentClonedDefinition.Id} at entry: {currentEntry.RawText}");
                        }
                    }
                }

                // The first call starts at entry 0 and raises OnDialogStarted instead of
                // advancing.
                bool isInitialization = currentEntry == null;
                HandleTriggerConclusion
                    conclusion = HandleTriggerConclusion
                        .NotWaittingForTriggerCallback; // by default just assume we wont wait for triggers because there might not be any triggers at all anyway

                if (isInitialization)
                {
                    currentEntry = CurrentClonedDefinition[0];
                    currentEntry.FillWithTriggersNeedingProcessing(preTriggersToProcess, postTriggersToProcess);

                    OnDialogStarted?.Invoke();
                }
                else if (preTriggersToProcess.Count == 0 && !isProcessingPreTriggers) // always go to next entry if no pre triggers ( seen dialog custom etc etc )
                {
                    Action goToNextEntry = () =>
                    {
                        if (currentEntry.EndsDialog || currentEntry.nextEntry == null)
                        {
                            DialogIsComplete = true;
                            return;
                        }

                        currentEntry = currentEntry.nextEntry;
                        currentEntry.FillWithTriggersNeedingProcessing(preTriggersToProcess, postTriggersToProcess);
                    };

                    // Post-triggers run before leaving the entry. A waiting one keeps the dialog
                    // on this entry until the deferred call resumes the chain.
                    if (postTriggersToProcess.Count == 0)
                        goToNextEntry();
                    else
                    {
                        conclusion = HandlePostTrigger(GetCurrentTriggerToHandle(postTriggersToProcess));
                        if (conclusion == HandleTriggerConclusion.NotWaittingForTriggerCallback)
                            goToNextEntry();
                    }
                }

                // No entry events while a post-trigger is waiting. They come from the later
                // deferred call.
                if (conclusion != HandleTriggerConclusion.WaittingForTriggerCallback)
                    SendNextEntryEvents();
            }
        }

        /// <summary>
        /// Entry must no be null ( prevExitOrChoiceEntry can be null ) <br />
        /// Send <see cref="DialogModel.OnEntryStarted"/> always at least once. <br />
        /// It may also send <see cref="DialogModel.OnEntryCompleted"/> again once the entry ends <br />
        /// It may also send <see cref="DialogModel.OnOutcomeTrigger"/> if the entry has one <br />
        /// It may also send <see cref="DialogModel.OnDialogCompleted"/> if there are no further entries <br />
        /// </summary>
        private void SendNextEntryEvents()
        {
            // Handles only the head pre-trigger per call. While pre-triggers remain,
            // AdvanceToNextEntry stays on the entry and calls back here, so OnEntryStarted can
            // fire more than once for one entry.
            if (DialogIsComplete)
            {
                OnDialogCompleted?.Invoke();
            }
            else
            {
                HandleTriggerConclusion conclusion = HandleTriggerConclusion
                    .NotWaittingForTriggerCallback; // so if there are no pre trigger assume we are not waiting at all
                if (preTriggersToProcess.Count > 0)
                {
                    conclusion = HandlePreTrigger(GetCurrentTriggerToHandle(preTriggersToProcess));
                    // The flag is true only while the head pre-trigger is waiting. Update stops
                    // advancing time during that wait.
                    isProcessingPreTriggers = conclusion == HandleTriggerConclusion.WaittingForTriggerCallback;
                }
                else if (isProcessingPreTriggers)
                {
                    isProcessingPreTriggers = false;
                }
                
                if (conclusion == HandleTriggerConclusion.NotWaittingForTriggerCallback)
                {
                    // Text restarts at the first sub-entry each time the entry is started.
                    currentSubEntry = currentEntry.GetSubEntry(0);

                    OnEntryStarted?.Invoke(currentEntry);
                }
            }
        }

        public bool WasChoiceAlreadySelected(DialogChoiceEntry _choiceEntry)
        {
            return selectedChoiceEntries != null && selectedChoiceEntries.Contains(_choiceEntry);
        }
        
        public void SelectChoiceEntry(DialogChoiceEntry _choiceEntry, bool _branchTriggerSuccess = true)
        {
            // Only Lore and Back choices may be selected again. Repeats are stored as duplicates.
            Assert.IsTrue(!WasChoiceAlreadySelected(_choiceEntry) || _choiceEntry.Type == DialogChoiceEntryType.Lore || _choiceEntry.Type == DialogChoiceEntryType.Back, "This choice entry selection is supposed to be possible");

            selectedChoiceEntries ??= new List<DialogChoiceEntry>(1);
            selectedChoiceEntries.Add(_choiceEntry);


            // The stored result is what the condition keyword in a later outcome trigger resolves
            // to.
            if (_choiceEntry.IsConditional &&  _choiceEntry.HasConditionOfType(DialogChoiceConditionType.Resources))
            {
                selectedConditionnalEntryOutcomeResult =
                    _choiceEntry.GetFirstConditionOfType(DialogChoiceConditionType.Resources)
                        .GeneratedOutcomeResult;
            }

            if (_choiceEntry.EndsDialog)
            {
                DialogIsComplete = true;
                SendNextEntryEvents();
            }
            else
            {
                Assert.IsTrue(_choiceEntry.EndTriggers.Count == 1, $"Choice entry should always have 1 trigger");
                DialogTrigger trigger = _choiceEntry.EndTriggers[0];
                // Only GoToBookmark and WinFail end triggers move the dialog. Other types leave
                // the current entry in place.
                switch (trigger.TriggerType)
                {
                    case DialogTriggerType.GoToBookmark:
                        JumpToBookmarkedEntry(trigger.TriggerData);
                        break;

                    case DialogTriggerType.WinFail:
                        string winFailBookmark = trigger.GetWinFailBookmark(_branchTriggerSuccess);
                        JumpToBookmarkedEntry(winFailBookmark);
                        break;
                }
            }
        }
        
        public DialogEntry GetDialogEntryFromBookmark(string _bookmark)
        {
            return CurrentClonedDefinition[_bookmark];
        }

        /// <summary>
        /// HandlePostTrigger passes false and leaves event sending to its caller.
        /// </summary>
        public void JumpToBookmarkedEntry(string _bookmark, bool _sendEvents = true)
        {
            DialogEntry previousEntry = GetDialogEntryFromBookmark(_bookmark);
            Assert.IsNotNull(previousEntry, $"A bookmarked entry should exist with bookmark '{_bookmark}'");

            currentEntry = previousEntry;
            currentEntry.FillWithTriggersNeedingProcessing(preTriggersToProcess, postTriggersToProcess);
            if (_sendEvents)
                SendNextEntryEvents();
        }

        /// <summary>
        /// Includes each sub-entry's pause and skips null sub-entries.
        /// </summary>
        public float ComputeCurrenEntryTotalTime()
        {
            float result = 0.0f;
            if (currentEntry != null)
            {
                foreach (DialogSubEntry subEntry in currentEntry.SubEntries)
                {
                    if (subEntry != null)
                    {
                        result += ComputeSubEntryDuration(subEntry);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Leftover time carries into the next sub-entry or entry. For example, with a 2.5 s
        /// sub-entry, a current time of 2.3 s and an offset of 0.5 s, the text completes and 0.3 s
        /// is passed on through recursion. A large offset can finish several sub-entries in one
        /// call.
        /// </summary>
        public void Update(float _timeOffset)
        {
            if (DialogIsComplete)
                return;

            // The first Update starts the dialog.
            if (currentEntry == null)
                AdvanceToNextEntry();
            
            if( !isProcessingPreTriggers )
            {
                float currentSubentryDuration = ComputeSubEntryDuration(currentSubEntry);

                if (currentSubEntryTime + _timeOffset >= currentSubentryDuration)
                {
                    float nextSubEntryTimeOffset =
                        (currentSubEntryTime + _timeOffset) - currentSubentryDuration;

                    // The completed sub-entry is reported at full length before moving past it.
                    SendEntryUpdatedEvent(true);

                    currentSubEntry = currentSubEntry.nextSubEntry;
                    currentSubEntryTime = 0.0f;

                    if (currentSubEntry == null)
                    {
                        bool shouldWaitForTrigger = currentEntry.ShouldWaitForTrigger();
                        DialogWaitingType waitingType = DialogWaitingType.None;
                        if (shouldWaitForTrigger)
                        {
                            if (currentEntry.HasChoiceEntries)
                                waitingType = DialogWaitingType.DeferredAction;
                            else
                                waitingType = DialogWaitingType.UserAcknowledgement;
                        }

                        OnEntryCompleted?.Invoke(currentEntry, waitingType);
                        // Set after OnEntryCompleted, so listeners still see the entry as not yet
                        // shown.
                        currentEntry.entryHasBeenShown = true;

                        // Entries with choices or needing acknowledgement stop here. The caller
                        // must call AdvanceToNextEntry to go on.
                        if (!shouldWaitForTrigger)// ( like waiting for a player acknowledgement or y something else 
                        {
                            AdvanceToNextEntry();
                            Update(nextSubEntryTimeOffset);
                            return;
                        }
                    }
                    else
                    {
                        Update(nextSubEntryTimeOffset);
                        return;
                    }
                }
                else
                {
                    currentSubEntryTime += _timeOffset;
                    SendEntryUpdatedEvent(false);
                }
            }
        }

        /// <summary>
        /// The count covers the whole entry's raw text: earlier sub-entries plus one separator
        /// character, then the current progress. For example, with 10 earlier characters and a
        /// 20-character sub-entry at half time, the count is 10 + 1 + 10 = 21.
        /// </summary>
        private void SendEntryUpdatedEvent(bool _whenEntryComplete)
        {
            if (OnEntryUpdated != null)
            {
                int totalTextLength = currentSubEntry.RawText.Length;
                int numChars;

                // The pause is left out here, so the text is fully shown before the pause begins.
                if (_whenEntryComplete)
                    numChars = totalTextLength;
                else
                    numChars = Mathf.FloorToInt(Mathf.Clamp01(currentSubEntryTime / ComputeSubEntryDuration(currentSubEntry, false)) * totalTextLength);

                int subEntryIndex = currentSubEntry == null ? currentEntry.SubEntryCount - 1 : currentSubEntry.siblingIndex;

                if (subEntryIndex > 0)
                {
                    string previousRawText = currentEntry.GetPartialRawText(subEntryIndex - 1);
                    totalTextLength += previousRawText.Length + 1;
                    numChars += previousRawText.Length + 1;
                }

                DialogModelTextInfo dialogTextInfo = new DialogModelTextInfo(currentEntry);
                dialogTextInfo.displayedCharactersCount = numChars;

                // based on subEntryIndex and the amount of text set to be displayed you can extend the amount of shown character
                // acording to the previous subentries, ( no string usage needed ! )

                OnEntryUpdated(dialogTextInfo);
            }
        }

        /// <summary>
        /// With 46 characters at 23 per second, a sub-entry multiplier of 1 and SpeedMultiplier 2,
        /// the text takes 1 s, and a 0.5 s pause becomes 0.25 s, for 1.25 s in total.
        /// DisplayImmediately leaves only the pause. The sub-entry's own multiplier never shortens
        /// the pause.
        /// </summary>
        private float ComputeSubEntryDuration(DialogSubEntry _subEntry, bool _includePauseAfter = true)
        {
            float result = 0.0f;

            if (_subEntry != null)
            {
                if (!_subEntry.DisplayImmediately)
                {
                    float characterDelay = 1.0f / (charactersPerSecond * _subEntry.SpeedMultiplier * SpeedMultiplier);
                    result = _subEntry.RawText.Length * characterDelay;
                }

                if (_includePauseAfter)
                    result += _subEntry.PauseAfter / SpeedMultiplier;
            }
            else
            {
                Assert.IsTrue(false, "Giving null to ComputeSubEntryDuration dialog was \"" + CurrentClonedDefinition.Id + "\" current entry is \"" + currentEntry.RawText + "\"" );
            }
            return result;
        }
    }
}
