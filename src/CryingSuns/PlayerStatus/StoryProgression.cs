/*
 * Tracks which story events a save has ended, which are in progress and how often each was met,
 * and which story quests are unlocked. Only those ids and counts are saved. LoadConfiguration then
 * sorts the configured StoryEventItem list into an idle pool of playable events and an inactive
 * pool of ended or obsolete ones, and links each saved in-progress entry to its item.
 * GetFirstAvailableStoryEventId picks the next event to show. TryStartingStoryDialog plays that
 * event and calls EventStarted, and a one-shot dialog listener calls EventEnded when the dialog
 * chain finishes.
 */
using CryingSuns.Events;
using CryingSuns.Navigation;
using CryingSuns.Serialization;
using CryingSuns.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;


namespace CryingSuns.PlayerStatus
{
    [Serializable]
    public class StoryProgression
    {
        /// <summary>
        /// Raised by LoadStoryEvents, EventStarted and EventEnded; ResetEventForChapter and the
        /// quest methods change state without raising it.
        /// </summary>
        public event UnityAction OnStoryProgressionChanged;
        /// <summary>
        /// Holds the listener TryStartingStoryDialog registers while a story dialog plays; null
        /// means no end is pending, and the listener checks this itself, so clearing it turns the
        /// listener into a no-op.
        /// </summary>
        private event UnityAction OnStoryEventEndedAction;

        const int DEFAULT_CHAPTER_NUMBER = 1;
        private const string STORY_EVENT_EMPIRE_CHAPTER_FIVE_ID = "chapter-five-empire-forced-fight-1";

        /// <summary>
        /// GetEventState checks this list first and by exact id, so an id here counts as Ended
        /// whatever pool its item sits in.
        /// </summary>
        [SerializeField] private List<string> endedEventIds = new();
        /// <summary>
        /// After CreateFromData these entries have a null storyEvent until LoadStoryEvents links
        /// them.
        /// </summary>
        [SerializeField] private List<StoryEventInProgress> inProgressEvents = new();
        /// <summary>
        /// Entries leave this list only through MarkStoryQuestAsSeen.
        /// </summary>
        [SerializeField] private List<string> unlockedStoryQuestEventIds = new();

        /// <summary>
        /// Not serialized: rebuilt by LoadStoryEvents from configuration. For an Idle state,
        /// GetEventState returns indexes into this list.
        /// </summary>
        private List<StoryEventItem> idleEventsPool = new();
        /// <summary>
        /// Ended or obsolete items, kept so GetAllStoryEventItems, IsObsolete and
        /// ResetEventForChapter can still reach them.
        /// </summary>
        private List<StoryEventItem> inactiveEventPool = new();

        /// <summary>
        /// A class, so changes made through an element taken from inProgressEvents show in the
        /// list.
        /// </summary>
        public class StoryEventInProgress
        {
            public StoryEventItem storyEvent;
            public string storyEventId;
            /// <summary>
            /// Passed to StoryEventItem.GetID to pick the variant shown next: the first showing
            /// uses GetID(0), EventStarted then sets 1, so the second encounter shows GetID(1).
            /// </summary>
            public int encounterCount;
        }

        /// <summary>
        /// Order matters: IsChapterStoryReset treats anything above Idle as played. GetEventState
        /// also returns Idle, with index -1, for an id it cannot find.
        /// </summary>
        public enum StoryEventInProgressState
        {
            Idle,
            InProgress,
            Ended
        }

        /// <summary>
        /// Each access wraps the live list in a new read-only view, so later changes show through
        /// it.
        /// </summary>
        public ReadOnlyCollection<string> EndedEventIds => new ReadOnlyCollection<string>(endedEventIds);
        public ReadOnlyCollection<StoryEventInProgress> InProgressEvents => new ReadOnlyCollection<StoryEventInProgress>(inProgressEvents);
        public ReadOnlyCollection<string> UnlockedStoryQuestEventIds => new ReadOnlyCollection<string>(unlockedStoryQuestEventIds);
        public ReadOnlyCollection<StoryEventItem> IdleEventsPool => new ReadOnlyCollection<StoryEventItem>(idleEventsPool);


        /// <summary>
        /// True while the run is in sector 1 of chapter 1, at most five events have ended and the
        /// configured last premise event has not ended. It is always false when SkipStoryPremises
        /// is set or there is no run. The count is read from the current save state's progression,
        /// while the ended check uses this instance's list.
        /// </summary>
        public bool IsInStoryPremises
        {
            get
            {
                bool isInStoryPremises = false;

                if (!GameConfig.Configuration.SkipStoryPremises && GameState.CurrentRunState != null)
                {
                    bool endedStoryPremisesEvent = endedEventIds.Contains(GameConfig.Configuration.StoryConfiguration.LastStoryPremiseEventId);
                    bool isFirstSectorOfGame = GameState.CurrentRunState.SectorNumber == 1;
                    bool isFirstChapterOfGame = GameState.CurrentRunState.ChapterNumber == 1;

                    isInStoryPremises = GameState.CurrentSaveState.StoryProgression.EndedEventsCount <= 5f && !endedStoryPremisesEvent && isFirstSectorOfGame && isFirstChapterOfGame;
                }

                return isInStoryPremises;
            }
        }
        public int EndedEventsCount => endedEventIds.Count;

        /// <summary>
        /// Collects items from the inactive, idle and in-progress pools in that order, skipping
        /// duplicates and unlinked entries. -1 takes every chapter; any other value takes only that
        /// chapter's items. Returns a new list each call.
        /// </summary>
        private List<StoryEventItem> GetAllStoryEventItems(int _chapterNumber = -1)
        {
            List<StoryEventItem> itemsPool = new();

            foreach (StoryEventItem item in inactiveEventPool)
            {
                if (!itemsPool.Contains(item) && (_chapterNumber == -1 || item.ChapterNumber == _chapterNumber))
                {
                    itemsPool.Add(item);
                }
            }

            foreach (StoryEventItem item in idleEventsPool)
            {
                if (!itemsPool.Contains(item) && (_chapterNumber == -1 || item.ChapterNumber == _chapterNumber))
                {
                    itemsPool.Add(item);
                }
            }

            foreach (StoryEventInProgress inProgressItem in inProgressEvents)
            {
                StoryEventItem item = inProgressItem.storyEvent;

                if (item != null && !itemsPool.Contains(item) && (_chapterNumber == -1 || item.ChapterNumber == _chapterNumber))
                {
                    itemsPool.Add(item);
                }
            }

            return itemsPool;
        }

        /// <summary>
        /// Returns a chapter to its unplayed state. Inactive and in-progress items of that chapter
        /// are pulled out, their first id is removed from endedEventIds, and they are added to the
        /// idle pool. The encounter counts of removed entries are lost. The reserved temp list must
        /// go back through Free at the end.
        /// </summary>
        public void ResetEventForChapter(int _chapterNumber)
        {
            List<StoryEventItem> itemsPool = PoolList<StoryEventItem>.Reserve();

            // The index advances only when nothing was removed, since RemoveAt shifts the next
            // item into slot i.
            for (int i = 0; i < inactiveEventPool.Count;)
            {
                StoryEventItem item = inactiveEventPool[i];

                if (!itemsPool.Contains(item) && item.ChapterNumber == _chapterNumber)
                {
                    itemsPool.Add(item);
                    inactiveEventPool.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }

            for (int i = 0; i < inProgressEvents.Count;)
            {
                StoryEventInProgress inProgressItem = inProgressEvents[i];
                StoryEventItem item = inProgressItem.storyEvent;

                // Entries whose storyEvent was never linked stay in place.
                if (item != null && !itemsPool.Contains(item) && item.ChapterNumber == _chapterNumber)
                {
                    itemsPool.Add(item);
                    inProgressEvents.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }

            foreach (StoryEventItem item in itemsPool)
            {
                if (endedEventIds.Contains(item.GetID(0)))
                {
                    endedEventIds.Remove(item.GetID(0));
                }

                // This check keeps an item that is already idle from being added twice.
                if (!idleEventsPool.Contains(item))
                {
                    idleEventsPool.Add(item);
                }
            }

            PoolList<StoryEventItem>.Free(itemsPool);
        }

        /// <summary>
        /// True when every item of the chapter, from any pool, reports Idle for its first id. A
        /// chapter with no items counts as reset. An obsolete item that never ended is in no list
        /// GetEventState reads, so it also counts as Idle.
        /// </summary>
        public bool IsChapterStoryReset(int _chapterNumber)
        {
            bool ok = true;

            List<StoryEventItem> allEvents = GetAllStoryEventItems(_chapterNumber);

            foreach (StoryEventItem item in allEvents)
            {
                int index = 0;

                if (GetEventState(item.GetID(0), out index) > StoryEventInProgressState.Idle)
                {
                    ok = false;
                    break;
                }
            }

            return ok;
        }

        /// <summary>
        /// Swaps every "_event" in the recap event id, so the default introduction_event becomes
        /// introduction_localizer.
        /// </summary>
        public string GetStoryRecapDialogIdLocalizer(int _chapterNumber) => GetStoryRecapEventId(_chapterNumber).Replace("_event", "_localizer");

        /// <summary>
        /// Among the chapter's AwakeningSummary items, picks the one whose prerequisites have all
        /// ended and are most numerous; on a tie the earlier item is kept, since the comparison is
        /// strict. An item with no prerequisites is taken only while no prerequisite item has
        /// matched, so then the last such item wins. Example: items with 0, 2 (both ended) and 3
        /// (one open) prerequisites give the 2-prerequisite item. With no match the default id is
        /// returned.
        /// </summary>
        public string GetStoryRecapEventId(int _chapterNumber)
        {
            string eventId = "introduction_event";
            int maxStoryRecapPrerequisiteFound = 0;

            var events = GetAllStoryEventItems();

            foreach (StoryEventItem item in events)
            {
                if (item.ConditionType == StoryEventConditionType.AwakeningSummary && item.ChapterNumber == _chapterNumber)
                {
                    if (item.PrerequisiteEvents.Count > 0)
                    {
                        bool prerequisitesOk = true;
                        foreach (string prerequisiteId in item.PrerequisiteEvents)
                        {
                            if (!EndedEventIds.Contains(prerequisiteId))
                            {
                                prerequisitesOk = false;
                                break;
                            }
                        }
                        if (prerequisitesOk && item.PrerequisiteEvents.Count > maxStoryRecapPrerequisiteFound)
                        {
                            maxStoryRecapPrerequisiteFound = item.PrerequisiteEvents.Count;
                            eventId = item.FirstEventDefinitionId;
                        }
                    }
                    else if (maxStoryRecapPrerequisiteFound == 0)
                    {
                        eventId = item.FirstEventDefinitionId;
                    }
                }
            }
            return eventId;
        }

        /// <summary>
        /// Returns the id to show next and, through mainStoryEventId, that event's first id, or
        /// null for both. In-progress events are tried first, in list order, and give the variant
        /// for their encounter count. Idle events are tried next and give their first id. Nothing
        /// is offered while the current POI holds a special=quest event, when SkipStory is set, or
        /// in confined mode.
        /// </summary>
        public string GetFirstAvailableStoryEventId(out string mainStoryEventId)
        {
            string eventId = null;
            mainStoryEventId = null;

            if ((!GameState.PlayerState.CurrentPOIInitialized || GameState.PlayerState.CurrentPOI.EventDefinition == null || !GameState.PlayerState.CurrentPOI.EventDefinition.HasTag((Tag)"special=quest")) &&
                !GameConfig.Configuration.SkipStory &&
                !RootScene.GameInConfinedMode)
            {
                foreach (StoryEventInProgress inProgressItem in inProgressEvents)
                {
                    if (inProgressItem.storyEvent != null && inProgressItem.storyEvent.IsAvailable(endedEventIds))
                    {
                        eventId = inProgressItem.storyEvent.GetID(inProgressItem.encounterCount);
                        mainStoryEventId = inProgressItem.storyEvent.GetID(0);
                        break;
                    }
                }

                if (eventId == null)
                {
                    foreach (StoryEventItem item in idleEventsPool)
                    {
                        if (item.IsAvailable(endedEventIds))
                        {
                            eventId = item.GetID(0);
                            mainStoryEventId = item.GetID(0);
                            break;
                        }
                    }
                }
            }

            return eventId;
        }

        /// <summary>
        /// True only once the fixed chapter-five empire fight id is in endedEventIds.
        /// </summary>
        public bool HasSeenStoryEventEmpireChapterFive()
        {
            int dummyIndex = 0;

            return GetEventState(STORY_EVENT_EMPIRE_CHAPTER_FIVE_ID, out dummyIndex) == StoryEventInProgressState.Ended;
        }

        /// <summary>
        /// An unknown id reports Idle, so asking for Idle cannot tell an idle event from a missing
        /// one.
        /// </summary>
        public bool IstoryEventInState(string _storyEventId, StoryProgression.StoryEventInProgressState _state)
        {
            int dummyIndex = 0;

            return GetEventState(_storyEventId, out dummyIndex) == _state;
        }

        public bool HasAvailableStoryEventId()
        {
            string mainEventId;
            return GetFirstAvailableStoryEventId(out mainEventId) != null;
        }
        
        /// <summary>
        /// Stores the chosen id on the current POI without starting any dialog; returns true when
        /// an id was found.
        /// </summary>
        public bool TryPrepareStoryDialog()
        {
            string mainEventId;
            string id = GetFirstAvailableStoryEventId(out mainEventId);

            SetEventIdToCurrentPoiIfNeeded(id);

            return id != null;
        }

        /// <summary>
        /// Drops the pending end callback without calling EventEnded. The listener stays on the
        /// dialog controller, but its null check makes it do nothing, and the next
        /// TryStartingStoryDialog can register a fresh one.
        /// </summary>
        public void ResetEndEventAction()
        {
            OnStoryEventEndedAction = null;
        }

        /// <summary>
        /// Skipped in systems of type Enter; otherwise the POI's event id is replaced and the game
        /// is saved at once.
        /// </summary>
        private void SetEventIdToCurrentPoiIfNeeded(string _eventId)
        {
            if (_eventId != null && GameState.PlayerState.CurrentSystem.Type != SystemType.Enter)
            {
                GameState.PlayerState.CurrentPOI.SetEventId(_eventId);
                GameState.ImmediateSave();
            }
        }

        /// <summary>
        /// Starts the next available event's dialog and marks the event started; returns true only
        /// when its definition has a dialog localizer id. The listener runs on every dialog
        /// completion but ends the event only when no next dialog is queued, then unregisters
        /// itself. While a listener is still pending, no second one is added.
        /// </summary>
        public bool TryStartingStoryDialog(Dialogs.DialogController _dialogController)
        {
            string mainEventId;
            string id;
            string localizerId = null;
            string firstId;

            if ((firstId = GetFirstAvailableStoryEventId(out mainEventId)) != null)
            {
                EventDefinition firstDefinition = GameConfig.GetDefinition<EventDefinition>(DatabaseType.Events, firstId);

                if ((localizerId = firstDefinition.DialogLocalizerId) != null)
                {
                    SetEventIdToCurrentPoiIfNeeded(firstId);

                    _dialogController.StartWithDialogId(localizerId);

                    // Uses the main id; for an event already in progress this raises its encounter
                    // count, so the next call shows the next variant.
                    EventStarted(mainEventId);

                    if (OnStoryEventEndedAction == null)
                    {
                        OnStoryEventEndedAction = () =>
                        {
                            if (OnStoryEventEndedAction != null && _dialogController.NextDialogId == null)
                            {
                                EventEnded(mainEventId);

                                _dialogController.OnDialogCompletedEvent.RemoveListener(OnStoryEventEndedAction);
                                OnStoryEventEndedAction = null;
                            }
                        };
                        _dialogController.OnDialogCompletedEvent.AddListener(OnStoryEventEndedAction);
                    }
                }
            }

            return localizerId != null;
        }

        /// <summary>
        /// Asserts that the id exists with both the special=story and special=quest tags and is not
        /// already unlocked; the if below still skips duplicates whatever the assert does.
        /// </summary>
        public void AddUnlockedQuestId(string _eventId)
        {
            var questDefinition = GameConfig.GetDefinition<EventDefinition>(DatabaseType.Events, _eventId);
            Assert.IsNotNull(questDefinition, "Unlocked quest id should exist in event database: " + _eventId);
            Assert.IsTrue(questDefinition.HasTag((Tag)"special=story") && questDefinition.HasTag((Tag)"special=quest"), "story quest should have special=story and special=quest tags :" + _eventId);

            Assert.IsTrue(!unlockedStoryQuestEventIds.Contains(_eventId), $"Trying to add a story quest already unlocked: " + _eventId);
            if (!unlockedStoryQuestEventIds.Contains(_eventId))
            {
                unlockedStoryQuestEventIds.Add(_eventId);
            }
        }

        // Call this when the quest is resolved
        internal void MarkStoryQuestAsSeen(string _eventId)
        {
            // Only a quest found in the idle pool moves to ended and leaves the unlocked list. An
            // unknown id (Idle with index -1) fails the assert, while an in-progress or ended one
            // is left unchanged without an error.
            int index;

            if (GetEventState(_eventId, out index) == StoryEventInProgressState.Idle && index >= 0)
            {
                var item = idleEventsPool[index];
                endedEventIds.Add(_eventId);
                idleEventsPool.RemoveAt(index);
                unlockedStoryQuestEventIds.Remove(_eventId);
            }
            else
            {
                Assert.IsTrue(index >= 0, "Shouldn't try to mark a quest as seen if it was not available and idle :" + _eventId);
            }
        }

        /// <summary>
        /// True when the quest is unlocked, still in the idle pool, and its chapter and sector
        /// equal the current run's.
        /// </summary>
        public bool IsQuestAvailableForCurrentRun(string _eventId)
        {
            bool res = false;
            int index;

            if (GetEventState(_eventId, out index) == StoryEventInProgressState.Idle && index >= 0)
            {
                var item = idleEventsPool[index];

                bool correctRun = GameState.CurrentRunState.ChapterNumber == item.ChapterNumber && GameState.CurrentRunState.SectorNumber == item.SectorNumber;
                if (unlockedStoryQuestEventIds.Contains(_eventId) && correctRun)
                {
                    res = true;
                }
            }

            return res;
        }

        /// <summary>
        /// Returns the unlocked quests available in this run, in unlock order and without
        /// duplicates.
        /// </summary>
        public List<string> GetQuestIdsToInsert()
        {
            List<string> res = new List<string>();

            foreach (string questId in unlockedStoryQuestEventIds)
            {
                if (IsQuestAvailableForCurrentRun(questId))
                {
                    if (!res.Contains(questId))
                    {
                        res.Add(questId);
                    }
                }
            }
            return res;
        }

        public void LoadConfiguration()
        {
            // Under the test configuration nothing is loaded, and the idle and inactive pools keep
            // whatever they held.
            if (!GameConfig.IsUsingTestConfiguration)
            {
                // Prepare story event dialog
                Assert.IsNotNull(GameConfig.Configuration.StoryConfiguration.StoryEvents, "Configuration Story event list must not be null");
                List<StoryEventItem> allEvents = GameConfig.Configuration.StoryConfiguration.StoryEvents;


                LoadStoryEvents(allEvents);
            }
        }

        /// <summary>
        /// Clears and refills both pools from the configured list using the saved state. Item order
        /// matters: IsObsolete only sees items already placed in inactiveEventPool, so an idle item
        /// becomes obsolete only if an earlier ended or obsolete item lists it as a prerequisite.
        /// In-progress entries are only linked here; inProgressEvents is not cleared.
        /// </summary>
        private void LoadStoryEvents(List<StoryEventItem> _allEvents)
        {
            idleEventsPool.Clear();
            inactiveEventPool.Clear();

            foreach (StoryEventItem item in _allEvents)
            {
                int index = 0;
                switch (GetEventState(item.GetID(0), out index))
                {
                    case StoryEventInProgressState.Idle:
                        if (!IsObsolete(item))
                        {
                            idleEventsPool.Add(item);
                        }
                        else
                        {
                            inactiveEventPool.Add(item);
                        }
                        break;
                    case StoryEventInProgressState.InProgress:
                        // Links the saved entry, whose storyEvent is null after CreateFromData.
                        inProgressEvents[index].storyEvent = item;
                        break;
                    case StoryEventInProgressState.Ended:
                        inactiveEventPool.Add(item);
                        break;
                }
            }

            OnStoryProgressionChanged?.Invoke();
        }

        /// <summary>
        /// Looks the id up in order: exact match in endedEventIds, then in-progress entries by
        /// saved id or any id of the linked item, then idle items by any id. _index is the position
        /// in whichever list matched. An id found nowhere gives Idle with -1, which callers must
        /// check before indexing.
        /// </summary>
        private StoryEventInProgressState GetEventState(string _eventId, out int _index)
        {
            StoryEventInProgressState state = StoryEventInProgressState.Idle;

            // First check ended events
            _index = endedEventIds.IndexOf(_eventId);

            if (_index >= 0)
            {
                state = StoryEventInProgressState.Ended;
            }
            else
            {
                for (int i = 0; i < inProgressEvents.Count; ++i)
                {
                    bool toBeFound = inProgressEvents[i].storyEventId == _eventId;
                    if (inProgressEvents[i].storyEvent != null)
                    {
                        toBeFound |= inProgressEvents[i].storyEvent.HasID(_eventId);
                    }

                    if (toBeFound)
                    {
                        state = StoryEventInProgressState.InProgress;
                        _index = i;
                        break;
                    }
                }

                if (state == StoryEventInProgressState.Idle)
                {
                    for (int i = 0; i < idleEventsPool.Count; ++i)
                    {
                        if (idleEventsPool[i].HasID(_eventId))
                        {
                            _index = i;
                            break;
                        }
                    }
                }
            }

            return state;
        }

        /// <summary>
        /// Idle: the item leaves the idle pool for a new entry with count 1, so the next lookup
        /// asks for GetID(1). In progress: the count rises by one. Ended: only the assert fires.
        /// </summary>
        public void EventStarted(string _eventId)
        {
            int index;
            StoryEventInProgressState state = GetEventState(_eventId, out index);

            switch (state)
            {
                case StoryEventInProgressState.Ended:
                    Assert.IsTrue(false, "Trying to start an ended Story event wich should never happen: " + _eventId);
                    break;
                case StoryEventInProgressState.InProgress:

                    // Different content should be seen the next time the story event occurs
                    var evInProg = inProgressEvents[index];
                    evInProg.encounterCount ++;
                    inProgressEvents[index] = evInProg;
                    break;
                case StoryEventInProgressState.Idle:

                    var item = idleEventsPool[index];
                    inProgressEvents.Add(new StoryEventInProgress() {
                        storyEvent = item, 
                        storyEventId = item.GetID(0), 
                        encounterCount = 1 });
                    idleEventsPool.RemoveAt(index);
                    break;
            }

            OnStoryProgressionChanged?.Invoke();
        }

        /// <summary>
        /// A non-recurring in-progress event moves its item to the inactive pool and the given id
        /// to endedEventIds. A recurring one stays in progress, so later encounters continue from
        /// its count. An idle event is still recorded as ended and removed from the idle pool
        /// before the assert reports it.
        /// </summary>
        public void EventEnded(string _eventId)
        {
            int index;
            StoryEventInProgressState state = GetEventState(_eventId, out index);

            switch (state)
            {
                case StoryEventInProgressState.Ended:
                    Assert.IsTrue(false, "Trying to end an already ended Story event wich should never happen: " + _eventId);
                    break;
                case StoryEventInProgressState.InProgress:

                    var item = inProgressEvents[index].storyEvent;

                    // if the event occurence was recurring, then don't mark it as ended for future occurences to reuse it
                    if (!item.IsRecurring)
                    {
                        inactiveEventPool.Add(inProgressEvents[index].storyEvent);

                        inProgressEvents.RemoveAt(index);

                        endedEventIds.Add(_eventId);
                    }

                    break;
                case StoryEventInProgressState.Idle:
                    var idleItem = idleEventsPool[index];
                    endedEventIds.Add(_eventId);

                    idleEventsPool.RemoveAt(index);

                    Assert.IsTrue(false, "Trying to end a Story event not started wich should never happen: " + _eventId);
                    break;
            }

            OnStoryProgressionChanged?.Invoke();
        }

        /// <summary>
        /// True when any inactive item lists this item's first id as a prerequisite.
        /// </summary>
        public bool IsObsolete(StoryEventItem _item)
        {
            foreach (StoryEventItem otherEvent in inactiveEventPool)
            {
                foreach (string requiredEvent in otherEvent.PrerequisiteEvents)
                {
                    if (requiredEvent == _item.GetID(0))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #region Serialization
        /// <summary>
        /// Saves only ids and encounter counts; item references are rebuilt by LoadConfiguration.
        /// The lists are copied, so later changes leave the snapshot as it was.
        /// </summary>
        public SerializableStoryEventData ToSerialisableData()
        {
            List<SerializedStoryEventInProgress> eventsInProgressSerialized = new List<SerializedStoryEventInProgress>();

            foreach (StoryEventInProgress item in inProgressEvents)
            {
                eventsInProgressSerialized.Add(new SerializedStoryEventInProgress() { eventId = item.storyEventId, encounterCount = item.encounterCount });
            }

            return new SerializableStoryEventData()
            {
                storyEventsEnded = new List<string>(endedEventIds),
                unlockedStoryQuestEventIds = new List<string>(unlockedStoryQuestEventIds),
                storyEventsInProgress = eventsInProgressSerialized
            };
        }

        /// <summary>
        /// Copies the saved lists, then calls LoadConfiguration to fill the pools and link
        /// in-progress entries by id.
        /// </summary>
        public static StoryProgression CreateFromData(SerializableStoryEventData storyEventsData)
        {
            List<StoryEventInProgress> inProgressEvents = new List<StoryEventInProgress>();

            foreach (SerializedStoryEventInProgress item in storyEventsData.storyEventsInProgress)
            {
                // Do not require the story event name, the encounterVariant might have changed
                inProgressEvents.Add(new StoryEventInProgress() { storyEventId = item.eventId, encounterCount = item.encounterCount });
            }

            StoryProgression storyEvents = new StoryProgression()
            {
                endedEventIds = new List<string>(storyEventsData.storyEventsEnded),
                unlockedStoryQuestEventIds = new List<string>(storyEventsData.unlockedStoryQuestEventIds),
                inProgressEvents = inProgressEvents,
            };

            storyEvents.LoadConfiguration();

            return storyEvents;
        }
        #endregion
    }
}
