/*
 * Reads a save-state JSON object into a SerializableSaveState field by field, using key-name
 * constants and the base class's typed getters, each with a fallback for a missing key. Scalar
 * fields come first, then two nested objects parsed by LoadStoryEventsData and LoadUnlocksData,
 * then the string and officer arrays. Everything runs inside one try block. A failure stops
 * loading at that point and leaves the earlier fields set and the rest at their defaults. It is
 * reported through LogError rather than thrown.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Serialization
{
    public class SerializableSaveStateLoader : AbstractSerializableStateLoader
    {
        /// <summary>
        /// Used both for the profile seed and for each officer entry's seed inside the roster
        /// arrays.
        /// </summary>
        public const string ATTNAME_SEED = "seed";

        private const string ATTNAME_RANDOM_GENERATED = "randomGenerated";
        private const string ATTNAME_HAS_SEEN_FIGHT_TUTORIAL = "hasSeenFightTutorial";
        private const string ATTNAME_HAS_DONE_FIRST_EXPEDITION = "hasDoneFirstExpedition";
        private const string ATTNAME_IS_EXPEDITION_FAST_FORWARD = "isExpeditionFastForward";
        private const string ATTNAME_FIGHT_COUNT = "fightWonCount";
        private const string ATTNAME_ANOMALY_DONE_COUNT = "anomalyEventDoneCount";
        private const string ATTNAME_LAUNCH_COUNT = "launchCount";
        private const string ATTNAME_STORY_EVENTS_DATA = "storyEventsData";
        private const string ATTNAME_STORY_EVENTS_IN_PROGRESS = "storyEventsInProgress";
        private const string ATTNAME_STORY_EVENTS_ENDED = "storyEventsEnded";
        private const string ATTNAME_STORY_UNLOCKED_QUESTS = "unlockedStoryQuestEventIds";
        private const string ATTNAME_EVENT_ID = "eventId";
        private const string ATTNAME_ENCOUNTER_COUNT = "encounterCount";
        private const string ATTNAME_UNLOCKS_DATA = "unlocksData";
        private const string ATTNAME_UNLOCKS_ITEMS_DATA = "items";
        private const string ATTNAME_UNLOCKS_ITEM_KEY_DATA = "unlockKey";
        private const string ATTNAME_UNLOCKS_ITEM_UNLOCKAT_DATA = "unlockedAt";
        private const string ATTNAME_DIFFICULTY = "difficulty";
        private const string ATTNAME_RECENTLY_UNLOCKED_OFFICER = "recentlyUnlockedOfficerIds";
        private const string ATTNAME_RECENTLY_UNLOCKED_BATTLESHIP = "recentlyUnlockedBattleshipIds";
        private const string ATTNAME_CHAPTER_NUMBER = "chapterNumber";
        private const string ATTNAME_ENDED_TUTORIAL_KEYS = "endedTutorialKeys";
        private const string ATTNAME_STARTING_OFFICERS = "officerStartingRoster";
        public const string ATTNAME_SPECIAL_OFFICERS = "specialOfficers";
        public const string ATTNAME_GROWING_LEVEL = "growingLevel";
        private const string ATTNAME_LAST_SEEN_EVENTS = "lastSeenEvents";
        private const string ATTNAME_ACHIEVEMENTS = "achievements";
        public const string ATTNAME_OFFICER_KEY = "officerKey";
        public const string ATTNAME_FIRST_GAME_OVER = "firstGameOver";
        public const string ATTNAME_FIRST_START_DONE = "firstStartDone";
        public const string ATTNAME_FIRST_START_CHAPTER_FIVE_DONE = "firstStartChapter5Done";

        public SerializableSaveStateLoader()
        {
        }

        /// <summary>
        /// Expects _data to be the already promoted JSON. When loading completes, every top-level
        /// list on saveState is non-null, and empty when its key is missing.
        /// </summary>
        public void Load(SerializableSaveState saveState, JsonData _data)
        {
            try
            {
                // A missing seed gets a fresh random value in 0..99998, since Unity's integer
                // Random.Range excludes its upper bound; loading the same seedless file twice
                // therefore gives different seeds.
                saveState.seed = GetInt(_data, ATTNAME_SEED, Random.Range(0, 99999));
                saveState.randomGenerated = GetInt(_data, ATTNAME_RANDOM_GENERATED, 0);
                saveState.hasDoneFirstExpedition = GetBool(_data, ATTNAME_HAS_DONE_FIRST_EXPEDITION, false);
                saveState.isExpeditionFastForward = GetBool(_data, ATTNAME_IS_EXPEDITION_FAST_FORWARD, false);
                saveState.fightWonCount = GetInt(_data, ATTNAME_FIGHT_COUNT, 0);
                saveState.anomalyEventDoneCount = GetInt(_data, ATTNAME_ANOMALY_DONE_COUNT, 0);
                saveState.launchCount = GetInt(_data, ATTNAME_LAUNCH_COUNT, 0);
                // The nested objects are parsed by the helpers below, each of which returns a new
                // object even when its sub-keys are absent.
                saveState.storyEventsData = LoadStoryEventsData(EnsureGetJsonData(_data, ATTNAME_STORY_EVENTS_DATA));
                saveState.unlocksData = LoadUnlocksData(EnsureGetJsonData(_data, ATTNAME_UNLOCKS_DATA));
                // The stored int is cast as is; Normal applies only when the key is missing.
                saveState.difficulty = (Difficulty)GetInt(_data, ATTNAME_DIFFICULTY, (int)Difficulty.Normal);
                // Chapter falls back to 1 and is the only scalar here read through EnsureGetInt;
                // the others use GetInt or GetBool.
                saveState.chapterNumber = EnsureGetInt(_data, ATTNAME_CHAPTER_NUMBER, 1);
                saveState.firstGameOver = GetBool(_data, ATTNAME_FIRST_GAME_OVER, false);
                saveState.firstStartDone = GetBool(_data, ATTNAME_FIRST_START_DONE, false);
                saveState.firstStartChapter5Done = GetBool(_data, ATTNAME_FIRST_START_CHAPTER_FIVE_DONE, false);


                // One local is reused for every array below. Each block sets its list to empty
                // first, so a missing key leaves an empty list rather than null.
                JsonData officerStartingRosterData = GetJsonData(_data, ATTNAME_RECENTLY_UNLOCKED_OFFICER);
                saveState.recentlyUnlockedOfficerIds = new List<string>();
                if (officerStartingRosterData != null)
                {
                    for (int i = 0; i < officerStartingRosterData.Count; i++)
                    {
                        // Entries are added with string.Empty as the fallback, unlike the
                        // story-event lists below, which drop empty ids.
                        saveState.recentlyUnlockedOfficerIds.Add(EnsureGetString(officerStartingRosterData, i, string.Empty));
                    }
                }

                officerStartingRosterData = GetJsonData(_data, ATTNAME_RECENTLY_UNLOCKED_BATTLESHIP);
                saveState.recentlyUnlockedBattleshipIds = new List<string>();
                if (officerStartingRosterData != null)
                {
                    for (int i = 0; i < officerStartingRosterData.Count; i++)
                    {
                        saveState.recentlyUnlockedBattleshipIds.Add(EnsureGetString(officerStartingRosterData, i, string.Empty));
                    }
                }

                officerStartingRosterData = GetJsonData(_data, ATTNAME_ENDED_TUTORIAL_KEYS);
                saveState.endedTutorialKeys = new List<string>();
                if (officerStartingRosterData != null)
                {
                    for (int i = 0; i < officerStartingRosterData.Count; i++)
                    {
                        saveState.endedTutorialKeys.Add(EnsureGetString(officerStartingRosterData, i, string.Empty));
                    }
                }

                officerStartingRosterData = GetJsonData(_data, ATTNAME_STARTING_OFFICERS);
                saveState.officerStartingRoster = new List<SerializableOfficerState>();
                if (officerStartingRosterData != null)
                {
                    for (int i = 0; i < officerStartingRosterData.Count; i++)
                    {
                        // Null array entries are skipped. Only the key and seed are read, so
                        // injury, dock index and growing level stay at false and 0, and dockType
                        // stays at DockType's zero value.
                        JsonData officer = GetJsonData(officerStartingRosterData, i);
                        if (officer != null)
                        {
                            saveState.officerStartingRoster.Add(new SerializableOfficerState
                            {
                                officerKey = EnsureGetString(officer, ATTNAME_OFFICER_KEY),
                                seed = EnsureGetInt(officer, ATTNAME_SEED)
                            });
                        }
                    }
                }

                officerStartingRosterData = GetJsonData(_data, ATTNAME_SPECIAL_OFFICERS);
                saveState.specialOfficers = new List<SerializableOfficerState>();
                if (officerStartingRosterData != null)
                {
                    for (int i = 0; i < officerStartingRosterData.Count; i++)
                    {
                        JsonData officer = GetJsonData(officerStartingRosterData, i);
                        if (officer != null)
                        {
                            // Special officers also restore growingLevel, which the starting
                            // roster does not.
                            saveState.specialOfficers.Add(new SerializableOfficerState()
                            {
                                officerKey = EnsureGetString(officer, ATTNAME_OFFICER_KEY),
                                seed = EnsureGetInt(officer, ATTNAME_SEED),
                                growingLevel = EnsureGetInt(officer, ATTNAME_GROWING_LEVEL)
                            });
                        }
                    }
                }

                // lastSeenEvents and achievements follow the same empty-list rule, with
                // string.Empty fallbacks for their entries.
                officerStartingRosterData = GetJsonData(_data, ATTNAME_LAST_SEEN_EVENTS);
                saveState.lastSeenEvents = new List<string>();
                if (officerStartingRosterData != null)
                {
                    for (int i = 0; i < officerStartingRosterData.Count; i++)
                    {
                        saveState.lastSeenEvents.Add(EnsureGetString(officerStartingRosterData, i, string.Empty));
                    }
                }

                officerStartingRosterData = GetJsonData(_data, ATTNAME_ACHIEVEMENTS);
                saveState.achievements = new List<string>();
                if (officerStartingRosterData != null)
                {
                    for (int i = 0; i < officerStartingRosterData.Count; i++)
                    {
                        saveState.achievements.Add(EnsureGetString(officerStartingRosterData, i, string.Empty));
                    }
                }

                // Called only after every field has loaded; an exception earlier skips it.
                FinalizeCondition();
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged as UnknownErrorType and not rethrown. The caller's own
                // catch never sees them, and the state keeps whatever fields were set before the
                // failure.
                LogError("Loading error", ex, SerializationErrorType.UnknownErrorType);
            }
        }

        /// <summary>
        /// Builds the story-event record from the nested object. The in-progress and ended lists
        /// stay null when their keys are absent, while the unlocked-quest list is always created.
        /// </summary>
        private SerializableStoryEventData LoadStoryEventsData(JsonData _storyEventsData)
        {
            SerializableStoryEventData storyEventData = new SerializableStoryEventData();

            JsonData storyEventsInProgressData = GetJsonDataIfNotNull(_storyEventsData, ATTNAME_STORY_EVENTS_IN_PROGRESS);
            if (storyEventsInProgressData != null)
            {
                storyEventData.storyEventsInProgress = new List<SerializedStoryEventInProgress>();
                // Each entry is read as an object with an event id, and encounterCount falls back
                // to 0. Empty ids are kept here, unlike in the two lists below.
                foreach (JsonData serializedInProgressEvent in storyEventsInProgressData)
                {
                    storyEventData.storyEventsInProgress.Add(new SerializedStoryEventInProgress()
                    {
                        eventId = EnsureGetString(serializedInProgressEvent, ATTNAME_EVENT_ID),
                        encounterCount = EnsureGetInt(serializedInProgressEvent, ATTNAME_ENCOUNTER_COUNT, 0)
                    });
                }
            }

            JsonData storyEventsEndedData = GetJsonDataIfNotNull(_storyEventsData, ATTNAME_STORY_EVENTS_ENDED);
            if (storyEventsEndedData != null)
            {
                storyEventData.storyEventsEnded = new List<string>();
                for (int i = 0; i < storyEventsEndedData.Count; i++)
                {
                    string eventId = EnsureGetString(storyEventsEndedData, i);
                    // Null or empty ids are dropped, so this list can be shorter than the JSON
                    // array.
                    if (!string.IsNullOrEmpty(eventId))
                    {
                        storyEventData.storyEventsEnded.Add(eventId);
                    }
                }
            }

            JsonData storyUnlockedQuestsData = GetJsonDataIfNotNull(_storyEventsData, ATTNAME_STORY_UNLOCKED_QUESTS);
            // Created before the null test, so this list is empty rather than null when the key is
            // missing.
            storyEventData.unlockedStoryQuestEventIds = new List<string>();
            if (storyUnlockedQuestsData != null)
            {
                for(int i = 0; i < storyUnlockedQuestsData.Count; i++)
                {
                    string eventId = EnsureGetString(storyUnlockedQuestsData, i);
                    if (!string.IsNullOrEmpty(eventId))
                    {
                        storyEventData.unlockedStoryQuestEventIds.Add(eventId);
                    }
                }
            }

            return storyEventData;

        }

        /// <summary>
        /// Reads the unlock items. items stays null when the key is absent; otherwise it is filled
        /// in JSON order with each entry's key and unlock stamp, both kept as strings.
        /// </summary>
        private SerializableUnlocksModelData LoadUnlocksData(JsonData _unlockItemsData)
        {
            SerializableUnlocksModelData unlocksData = new SerializableUnlocksModelData();
            JsonData itemsData = GetJsonDataIfNotNull(_unlockItemsData, ATTNAME_UNLOCKS_ITEMS_DATA);
            if (itemsData != null)
            {
                unlocksData.items = new List<SerializableUnlockItemData>();
                foreach (JsonData itemData in itemsData)
                {
                    unlocksData.items.Add(new SerializableUnlockItemData()
                    {
                        unlockKey = EnsureGetString(itemData, ATTNAME_UNLOCKS_ITEM_KEY_DATA),
                        unlockedAt = EnsureGetString(itemData, ATTNAME_UNLOCKS_ITEM_UNLOCKAT_DATA)
                    });
                }
            }

            return unlocksData;
        }
    }
}
