/*
 * Extends DialogController to show an entry's choices as animated views, wait for a click, and
 * pass the chosen entry back to the dialog. When an entry completes with choices,
 * OnEntryCompletedCb places the container, creates a view per choice and staggers their
 * appearance. It then counts finished appearance animations, so clicking becomes possible only
 * once every shown view is in place. A click goes through RefreshExitDirection, which sets exit
 * directions and then starts a DOTween validation sequence. When that sequence completes, it rolls
 * risky success, picks an officer bubble for skill choices, clears the views and calls
 * SelectChoiceEntry. Outcome and fight triggers switch waiting to DeferredAction and are forwarded
 * through OnOutcomeGenerated.
 */
using System;
using System.Collections.Generic;
using CryingSuns.Outcomes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using CryingSuns.Achievements;
using System.Collections;
using CryingSuns.Expedition;
using CryingSuns.Tools;
using DG.Tweening;


namespace CryingSuns.Dialogs
{
    public class DialogChoiceController : DialogController
    {
        /// <summary>
        /// Prefab id passed to PrefabDatabase.Instantiate once for each choice.
        /// </summary>
        [SerializeField, GenericDatabaseId(DatabaseType.Prefabs)]
        string choiceViewPrefabId = "DialogChoiceUI";
        /// <summary>
        /// When false, OnEntryCompletedCb skips placement and the container keeps its current
        /// position.
        /// </summary>
        [SerializeField]
        bool autoChoicePlacement = true;
        
        List<DialogChoiceView> choiceViews = new List<DialogChoiceView>();
        /// <summary>
        /// X offset of the container for left placement; right placement uses +400. Every placement
        /// uses y = 204.
        /// </summary>
        const int BUBBLE_CENTER_LEFT_OFFSET = -400;

        /// <summary>
        /// Receives the outcome results of outcome triggers, and a single Fight item for fight
        /// triggers.
        /// </summary>
        public UnityAction<OutcomeResult> OnOutcomeGenerated;

        [Header("Choices")]
        [SerializeField]
        RectTransform choiceViewsContainer;
        [SerializeField]
        AllCharactersController allCharactersController;
        /// <summary>
        /// Tween that runs between a click and the actual selection; CleanChoiceValidationSequence
        /// kills it and nulls it.
        /// </summary>
        Sequence choiceValidationSequence;

        /// <summary>
        /// UserCanContinue relies on this to block plain continuing while any view sits in the
        /// container.
        /// </summary>
        public bool HaschoiceDisplayed => choiceViewsContainer.childCount > 0;

        /// <summary>
        /// Level of the last clicked choice, starting at 0. The next batch compares its views
        /// against it to pick their entry direction.
        /// </summary>
        int previousLevel;

        int choiceDisplayed; //for the number of choice displayed by choice

        /// <summary>
        /// Both counters are reset for each batch; TryActivateDialogChoiceViewInteractivity unlocks
        /// clicks when choiceDisplayed reaches visibleViews.
        /// </summary>
        int visibleViews; //for the number of displayable choice

        /// <summary>
        /// Called by Unity before calling Start()
        /// </summary>
        protected override void Awake()
        {
            // Starts with an empty, hidden container before the base setup runs.
            CleanupChoices();
            base.Awake();
        }

        protected override void SetupDialogListeners()
        {
            base.SetupDialogListeners();
            if (CurrentDialog != null)
            {
                // Subscribed only when a dialog exists; CleanDialogListeners removes the same two
                // handlers, so switching dialogs does not stack them.
                CurrentDialog.OnOutcomeTrigger += OnOutcomeCb;
                CurrentDialog.OnFightTrigger += OnFightCb;
            }
        }

        protected override void CleanDialogListeners()
        {
            base.CleanDialogListeners();
            if (CurrentDialog != null)
            {
                CurrentDialog.OnOutcomeTrigger -= OnOutcomeCb;
                CurrentDialog.OnFightTrigger -= OnFightCb;
            }
        }

        protected override bool UserCanContinue()
        {
            // Plain continuing is allowed only when the base allows it and no choice is on screen,
            // so the player has to pick one.
            return base.UserCanContinue() && !HaschoiceDisplayed;
        }

        private void CleanupChoices()
        {
            foreach (DialogChoiceView _dialogChoiceView in choiceViews)
            {
                _dialogChoiceView.OnClicked -= RefreshExitDirection;
            }
            choiceViews.Clear();
            choiceViewsContainer.DestroyChildren();
            choiceViewsContainer.gameObject.SetActive(false);
            // Killing without completing means the OnComplete of a stale batch never selects an
            // entry.
            CleanChoiceValidationSequence();
        }

        protected override void OnEntryStartedCb(DialogEntry _entry)
        {
            base.OnEntryStartedCb(_entry);
            // Each new entry starts with no choice views and a hidden container.
            CleanupChoices();
        }

        private void OnDestroy()
        {
            CleanChoiceValidationSequence();
            foreach (DialogChoiceView _dialogChoiceView in choiceViews)
            {
                _dialogChoiceView.OnDialogChoiceViewAnimationFinished -= TryActivateDialogChoiceViewInteractivity;
            }
        }

        protected override void OnEntryCompletedCb(DialogEntry _entry, DialogWaitingType _wait)
        {
            base.OnEntryCompletedCb(_entry, _wait);

            if (_entry.HasChoiceEntries)
            {
                // The first flag is true when a centre view is active and the speaker is neither
                // Idaho nor Kaliban; the second is true when a centre view is active and the
                // speaker is one of them.
                bool _isExtraReflexion = HasActiveCenterView && CurrentEntry.Speaker != IDAHO_SPEAKER_KEY && CurrentEntry.Speaker != KALIBAN_SPEAKER_KEY;
                bool _isInExtraIdahoKaliban = HasActiveCenterView && (CurrentEntry.Speaker == IDAHO_SPEAKER_KEY || CurrentEntry.Speaker == KALIBAN_SPEAKER_KEY) ;

                bool _forceRightBubbleOrientation = false;
                DialogDefinition _dialogDefinition = DialogDatabase.GetRealDialog(CurrentDialogId);
                // A dialog tagged "scene" with value "cs002-jail" asks for right placement, but
                // only if no earlier branch below matches.
                if (_dialogDefinition.HasTag("scene") && _dialogDefinition.GetFirstTag("scene").specifiedValue == "cs002-jail")
                {
                    _forceRightBubbleOrientation = true;
                }
                
                // Order of precedence: in the Menu scene, right for the Idaho speaker and left
                // otherwise; then left for the first flag or the Oberon scene; then right for the
                // second flag or the jail tag; otherwise centre.
                if (autoChoicePlacement)
                {
                    if (GameState.IsInScene(SceneName.Menu))
                    {
                        if (CurrentEntry.Speaker == IDAHO_SPEAKER_KEY)
                        {
                            SetChoiceHolderAtRightPosition();
                        }
                        else
                        {
                            SetChoiceHolderAtLeftPosition();
                        }
                    }
                    else if (_isExtraReflexion || GameState.IsInScene(SceneName.CS100_Oberon))
                    {
                        SetChoiceHolderAtLeftPosition();
                    }else if (_isInExtraIdahoKaliban || _forceRightBubbleOrientation)
                    {
                        SetChoiceHolderAtRightPosition();
                    }
                    else
                    {
                        SetChoiceHolderAtCenterPosition();
                    }
                }
                
                // The layout group is on while the views are added so they get stacked; it is
                // turned off after the frame ends, so the layout stops driving their positions.
                choiceViewsContainer.GetComponent<VerticalLayoutGroup>().enabled = true;
                choiceViewsContainer.gameObject.SetActive(true);
                PrefabDatabase _prefabs = GameConfig.Definitions.Prefabs;

                visibleViews = 0;
                choiceDisplayed = 0;

                for (int _i = 0; _i < _entry.ChoiceEntries.Count; _i++)
                {
                    DialogChoiceEntry _dialogChoiceEntry = _entry.ChoiceEntries[_i];
                    DialogChoiceView _choiceView = _prefabs.Instantiate<DialogChoiceView>(choiceViewPrefabId, choiceViewsContainer);
                    _choiceView.OnDialogChoiceViewAnimationFinished += TryActivateDialogChoiceViewInteractivity;
                    choiceViews.Add(_choiceView);
                    // Passing false keeps the view's local values relative to the container rather
                    // than its world position.
                    _choiceView.transform.SetParent(choiceViewsContainer, false);
                    _choiceView.Init(_dialogChoiceEntry, CurrentDialog);
                    // Entry direction compares the view's level with the last clicked level. With
                    // previousLevel 1: a level 2 view enters from the left, level 0 from the
                    // right, level 1 from the bottom.
                    if (previousLevel < _choiceView.GetLevel())
                    {
                        _choiceView.apparitionTo = Direction.left;
                    }
                    else if (previousLevel > _choiceView.GetLevel())
                    {
                        _choiceView.apparitionTo = Direction.right;
                    }
                    else
                    {
                        _choiceView.apparitionTo = Direction.bottom;
                    }
                    _choiceView.OnClicked += RefreshExitDirection;
                    // Only active views are scheduled and counted. The nth visible view (from 0)
                    // shows at end of frame plus n × BETWEEN_2_DELAY, so the first has no delay.
                    if (_choiceView.isActiveAndEnabled)
                    {
                        // _choiceView is declared inside the loop, so each lambda captures its own
                        // view.
                        StartCoroutine(WaitTheEndOfFrame(() =>
                        {
                            _choiceView.Show(0f);
                        }, visibleViews * DialogChoiceView.BETWEEN_2_DELAY));
                        visibleViews++;
                    }
                }
                // This runs after the end-of-frame layout pass has placed the new views.
                StartCoroutine(WaitTheEndOfFrame(() =>
                {
                    choiceViewsContainer.GetComponent<VerticalLayoutGroup>().enabled = false;
                }));
            }
            else
            {
                choiceViewsContainer.gameObject.SetActive(false);
            }
        }

        private void TryActivateDialogChoiceViewInteractivity()
        {
            choiceDisplayed++;
            // Clicks unlock on the exact count, so this fires once per batch; extra events past
            // the count do nothing.
            if (choiceDisplayed == visibleViews)
            {
                foreach (DialogChoiceView _dialogChoiceView in choiceViews)
                {
                    _dialogChoiceView.ActivateInteractivity();
                }
            }
        }

        public void RefreshExitDirection(DialogChoiceView _dcv)
        {
            // A move to a higher level exits left, the same level exits top, a lower level exits
            // right, and all views get the same direction. Example: level 2 going to 3 exits left.
            if (_dcv.GetLevel() < _dcv.GetLevelToGo())
            {
                ApplyDirection(Direction.left);
            }
            else if (_dcv.GetLevel() == _dcv.GetLevelToGo())
            {
                ApplyDirection(Direction.top);
            }
            else if (_dcv.GetLevel() > _dcv.GetLevelToGo())
            {
                ApplyDirection(Direction.right);
            }
            // Stored here so the next batch of choices can pick its entry direction.
            previousLevel = _dcv.GetLevel();
            TriggerChoiceEntryClick(_dcv);
        }

        private void ApplyDirection(Direction _direction)
        {
            for (int _i = choiceViews.Count - 1; _i >= 0 ; _i--)
            {
                choiceViews[_i].disparitionTo = _direction;
            }
        }
        
        private IEnumerator WaitTheEndOfFrame(Action _callback, float _delay = 0)
        {
            yield return new WaitForEndOfFrame();
            // The delay starts only after the end of the current frame.
            yield return new WaitForSeconds(_delay);
            _callback?.Invoke();
        }

        private void SetChoiceHolderAtLeftPosition()
        {
            choiceViewsContainer.transform.localPosition = new Vector3(BUBBLE_CENTER_LEFT_OFFSET, 204, 0);
        }

        private void SetChoiceHolderAtRightPosition()
        {
            choiceViewsContainer.transform.localPosition = new Vector3(-BUBBLE_CENTER_LEFT_OFFSET, 204, 0);
        }

        private void SetChoiceHolderAtCenterPosition()
        {
            choiceViewsContainer.transform.localPosition = new Vector3(0, 204, 0);
        }

        /// <summary>
        /// Check if the "continue" button should be shown
        /// </summary>
        protected override void RefreshUserFeedback()
        {
            DialogViewInditacorType _type;
            // A rotating icon shows while the entry has choices or an outcome or fight is pending;
            // a mouse-click hint shows otherwise.
            if (CurrentDialog != null && (CurrentDialog.CurrentEntryHasChoices || waitingType == DialogWaitingType.DeferredAction))
            {
                _type = DialogViewInditacorType.RotatingIcon;
            }
            else
            {
                _type = DialogViewInditacorType.MouseClick;
            }
            if (defaultView != null)
            {
                defaultView.SetDialogViewIndicatorType(_type);
            }
            foreach (DialogView _dv in views)
            {
                _dv.SetDialogViewIndicatorType(_type);
            }
            base.RefreshUserFeedback();
        }

        private void CleanChoiceValidationSequence()
        {
            // Only a live tween is killed, but the reference is cleared in either case.
            if (choiceValidationSequence != null && choiceValidationSequence.IsActive())
            {
                choiceValidationSequence.Kill();
            }
            choiceValidationSequence = null;
        }

        private void DeactivateInteractivity()
        {
            foreach (DialogChoiceView _dialogChoiceView in choiceViews)
            {
                _dialogChoiceView.DeactivateInteractivity();
            }
        }

        private void TriggerChoiceEntryClick(DialogChoiceView _choiceView)
        {
            CleanChoiceValidationSequence();
            // All views are disabled at once, so another click cannot start a second validation
            // while this one plays.
            DeactivateInteractivity();
            choiceValidationSequence = DOTween.Sequence();
            int _delayMultiplier = 0;
            foreach (DialogChoiceView _dialogChoiceView in choiceViews)
            {
                if (_dialogChoiceView.isActiveAndEnabled)
                {
                    // Every animation is inserted at time 0 and offset by its own delay,
                    // BETWEEN_2_DELAY × its index among active views. The sequence completes when
                    // the last one ends.
                    choiceValidationSequence.Insert(0, _dialogChoiceView.GetValidationAnimation(DialogChoiceView.BETWEEN_2_DELAY * _delayMultiplier));
                    _delayMultiplier++;
                }
            }
            choiceValidationSequence.OnComplete(() =>
            {
               
                //perform skill check
                bool _success = true;
                // Non-risky choices always succeed; risky ones succeed when randomizer.Value is
                // below RiskySuccessChance.
                if (_choiceView.ReferenceEntry.Risky)
                {
                    _success = randomizer.Value < RiskySuccessChance;
                }

                if (_choiceView.ReferenceEntry.HasConditionOfType(DialogChoiceConditionType.Skill))
                {
                    // The skill is the first parameter of the first Skill condition; an officer
                    // holding it provides the speaking bubble.
                    OfficerSkill _skill = _choiceView.ReferenceEntry.GetFirstConditionOfType(DialogChoiceConditionType.Skill).GetParam<OfficerSkill>(0).Value;
                    selectedOfficerBubble = allCharactersController.GetRandomOfficerVizWithSkill(_skill);
                }

                //player has ended in choice mode, we do not want to reactivate choice entries when the dialog will trigger TriggerChoiceEntryClick.
                DialogChoiceEntry _choiceEntry = _choiceView.ReferenceEntry;
                CleanupChoices();
                // Waiting is reset before the dialog moves on, so the next entry's callbacks start
                // from None.
                WaitingType = DialogWaitingType.None;
                CurrentDialog.SelectChoiceEntry(_choiceEntry, _success);
            });
        }

        // =========================================================== OUTCOME

        private void OnOutcomeCb(OutcomeResult _outcomeResult)
        {
            // DeferredAction makes RefreshUserFeedback choose the rotating icon until the outcome
            // is handled.
            WaitingType = DialogWaitingType.DeferredAction;
            OnOutcomeGenerated?.Invoke(_outcomeResult);
        }

        // ================================================================ FIGHTS

        private void OnFightCb(string _fightTriggerData)
        {
            WaitingType = DialogWaitingType.DeferredAction;

            OutcomeResult _fightOutcomeResult = new OutcomeResult();
            // The fight data is wrapped as a single Fight item, so listeners handle fights through
            // the same outcome path.
            _fightOutcomeResult.Add(OutcomeItemType.Fight, 1, null, _fightTriggerData);

            OnOutcomeGenerated?.Invoke(_fightOutcomeResult);
        }
    }
}
