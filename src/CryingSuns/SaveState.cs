/*
 * Holds the player's progress that outlives single runs: unlocks, story progression, achievements,
 * tutorial flags, unlocked chapter, difficulty, special-officer growth levels and a history of
 * seen events. CreateFromData rebuilds an instance from a SerializableSaveState and
 * ToSerialisableData writes one back, copying each list on the way in and out. Initialize
 * registers every unlockable key with the unlocks model and subscribes OnUnlockedCb, which records
 * newly unlocked officer and battleship ids without their prefix. The constructor does not call
 * Initialize, so a fresh instance needs it called separately. Officer unlock state also shapes the
 * tag filters built here for officer generation, and the seen-event history lets callers pick the
 * least recently seen event.
 */
using System.Collections.Generic;
using UnityEngine;
using CryingSuns.PlayerStatus;
using CryingSuns.Events;
using System;
using CryingSuns.Serialization;
using UnityEngine.Events;
using CryingSuns.Tools;
using System.Linq;

namespace CryingSuns
{
    /// <summary>
    /// Save state is different from runstate as it persists between game sessions and runs.
    /// </summary>    
    public class SaveState
    {
        /// <summary>
        /// Officer and battleship unlock keys start with these prefixes. Stripping the prefix gives
        /// the bare id used in the recently-unlocked lists, the tag filters and the special-officer
        /// records.
        /// </summary>
        public const string OFFICER_UNLOCK_PREFIX = "officer-";
        public const string BATTLESHIP_UNLOCK_PREFIX = "battleship-";

        /// <summary>
        /// These keys already include BATTLESHIP_UNLOCK_PREFIX and are registered as unlockable by
        /// Initialize.
        /// </summary>
        public static readonly string[] UNLOCKABLE_BATTLESHIPS = new string[]
            {
                "battleship-player-scrapper",
                "battleship-player-church",
                "battleship-player-houseas",
                "battleship-player-housekb",
                "battleship-player-pirate"
            };

        /// <summary>
        /// GetUnlockedOfficerCount counts only keys in this array, so an unlocked officer key
        /// missing from it is not counted.
        /// </summary>
        public static readonly string[] UNLOCKABLE_OFFICERS = new string[] {
		    OFFICER_UNLOCK_PREFIX + "akibara-impersonator",
		    OFFICER_UNLOCK_PREFIX + "akibara-theKid",
            OFFICER_UNLOCK_PREFIX + "church-evangelist",
		    OFFICER_UNLOCK_PREFIX + "church-inquisitor",
		    OFFICER_UNLOCK_PREFIX + "empire-ace-pilot",
		    OFFICER_UNLOCK_PREFIX + "empire-techSpecialist",
            OFFICER_UNLOCK_PREFIX + "kosh-mechSoldier",
		    OFFICER_UNLOCK_PREFIX + "kosh-techMed",
		    OFFICER_UNLOCK_PREFIX + "pirate-anonymous",
		    OFFICER_UNLOCK_PREFIX + "pirate-smuggler",
		    OFFICER_UNLOCK_PREFIX + "scraper-crazy-mac-giver",
            OFFICER_UNLOCK_PREFIX + "scraper-weasel",
            OFFICER_UNLOCK_PREFIX + "special-maximus-akai"
        };

        /// <summary>
        /// Registered by Initialize like the other keys, but it has neither prefix, so OnUnlockedCb
        /// records nothing when it unlocks.
        /// </summary>
        public static readonly string UNLOCKABLE_CHAPTER_SELECTION = "chapter-selection";

        public static readonly string[] UNLOCKABLE_IDAHO_SKINS = new string[]
        {
            "skin-idaho-grand-admiral"
        };

        public SeededRandomizer Randomizer { get { return randomizer; } }

        public CryingSuns.PlayerStatus.StoryProgression StoryProgression { get { return storyProgression; } }

        public CryingSuns.PlayerStatus.UnlocksModel UnlocksModel { get { return unlocksModel; } }

        public CryingSuns.PlayerStatus.AchievementsModel AchievementsModel { get { return achievementsModel; } }

        public Difficulty Difficulty { get { return difficulty; } }

        /// <summary>
        /// Incremented by every CreateNewRun call, seeded or not, and saved and restored with the
        /// rest of the state.
        /// </summary>
        public int LaunchCount { get; private set; } = 0;

        public int ChapterNumber
        {
            get { return chapterNumber; }
            // Example: if the cap for the play mode is 3, setting 5 stores 3, while any value
            // below the cap is stored unchanged.
            set { chapterNumber = Mathf.Min(GameConfig.Configuration.LastChapterNumberForThisPlayMode, value); } //Sets unlocked chapter number, cannot be higher than max defined for current game mode
        }

        public bool HasSeenFightTutorial
        {
            get { return hasSeenFightTutorial; }
            set { if (hasSeenFightTutorial != value) hasSeenFightTutorial = value; }
        }

        public bool HasSeenFolderAnimation
        {
            get { return hasSeenFolderAnimation; }
            set { if (hasSeenFolderAnimation != value) hasSeenFolderAnimation = value; }
        }

        public List<SerializableOfficerState> OfficerStartingRoster { get { return officerStartingRoster; } }
        public List<SerializableOfficerState> SpecialOfficers { get { return specialOfficers; } }       

        private StoryProgression storyProgression = new StoryProgression();
        private UnlocksModel unlocksModel = new UnlocksModel();
        private AchievementsModel achievementsModel = new AchievementsModel();

        /// <summary>
        /// Filled by OnUnlockedCb with prefix-stripped ids; unlocking "officer-pirate-smuggler"
        /// adds "pirate-smuggler".
        /// </summary>
        public List<string> recentlyUnlockedOfficerIds = new List<string>();
        public List<string> recentlyUnlockedBattleshipIds = new List<string>();
        /// <summary>
        /// Ordered with the most recently seen id first. MarkEventSeen moves a repeated id to the
        /// front instead of adding a second copy.
        /// </summary>
        public LinkedList<string> lastSeenEvents = new LinkedList<string>();

        Difficulty difficulty = Difficulty.Normal;
        int chapterNumber = 1; // by default, max chapter is one, so chapter 1 is unlocked
        List<string> endedTutorialKeys = new List<string>();
        SeededRandomizer randomizer;
        bool hasSeenFightTutorial = false;
        bool hasSeenFolderAnimation = false;
        public bool hasDoneFirstExpedition = false;
        public bool isExpeditionFastForward = false;
        public bool forceExpeditionBeforeMap = false;
        public int fightWonCount = 0;
        public int anomalyEventDoneCount = 0;
        public bool firstGameOver = false;
        public bool firstStartDone = false;
        public bool firstStartChapter5Done = false;
        
        List<SerializableOfficerState> officerStartingRoster = new List<SerializableOfficerState>();
        List<SerializableOfficerState> specialOfficers = new List<SerializableOfficerState>();

        public SaveState()
        {
            // CreateFromData replaces this randomizer with one rebuilt from the saved seed and
            // generation count.
            randomizer = new SeededRandomizer(-1, 0);            
        }

        /// <summary>
        /// Runs for each unlock only once Initialize has subscribed it. Keys with neither prefix,
        /// such as chapter selection or skins, are ignored, and Add does not check whether the id
        /// is already listed.
        /// </summary>
        private void OnUnlockedCb(UnlockItem _unlock)
        {
            if (_unlock.unlockKey.StartsWith(OFFICER_UNLOCK_PREFIX))
            {
                recentlyUnlockedOfficerIds.Add(_unlock.unlockKey.Substring(OFFICER_UNLOCK_PREFIX.Length));
            }
            else if (_unlock.unlockKey.StartsWith(BATTLESHIP_UNLOCK_PREFIX))
            {
                recentlyUnlockedBattleshipIds.Add(_unlock.unlockKey.Substring(BATTLESHIP_UNLOCK_PREFIX.Length));
            }
        }

        /// <summary>
        /// A seed of -1 gives the run a child of this save's randomizer. Any other value seeds the
        /// run directly with that number from generation 0, so the same seed reproduces the same
        /// sequence in any save. Either way the run takes GameState.CurrentChapterNumber and this
        /// save's difficulty.
        /// </summary>
        public RunState CreateNewRun(int _seed = -1)
        {
            LaunchCount++;
            RunState run = null;
            if (_seed == -1) // Random run
            {
                run = new RunState(randomizer.CreateChild(-1), GameState.CurrentChapterNumber, null);
            }
            else
            {
                run = new RunState(new SeededRandomizer(_seed, 0), GameState.CurrentChapterNumber, null);
            }            
            run.SetDifficulty(difficulty);
            return run;
        }

        public void TutorialEnded(string _tutorialKey)
        {
            // Ended keys are saved by ToSerialisableData, so HasTutorialEnded keeps answering true
            // in later sessions.
            endedTutorialKeys.EAddUnique(_tutorialKey);
        }

        public bool HasTutorialEnded(string _tutorialKey)
        {
            return endedTutorialKeys.Contains(_tutorialKey);
        }

        /// <summary>
        /// Passing null clears every ended key so all tutorials can show again. A key that is not
        /// in the list is ignored.
        /// </summary>
        public void ClearTutorialEnded(string _tutorialKey = null)
        {
            if (_tutorialKey == null)
            {
                endedTutorialKeys.Clear();
            }
            else
            {
                endedTutorialKeys.Remove(_tutorialKey);
            }
        }

        /// <summary>
        /// Registers every battleship, officer, chapter-selection and skin key, then subscribes
        /// OnUnlockedCb. Each call adds one more subscription, so calling it twice on one instance
        /// records each unlock twice.
        /// </summary>
        public void Initialize()
        {
            foreach (var battleship in UNLOCKABLE_BATTLESHIPS)
            {
                UnlocksModel.AddUnlockable(battleship);
            }
            foreach (var officer in UNLOCKABLE_OFFICERS)
            {
                UnlocksModel.AddUnlockable(officer);
            }
            UnlocksModel.AddUnlockable(UNLOCKABLE_CHAPTER_SELECTION);
            foreach (var skin in UNLOCKABLE_IDAHO_SKINS)
            {
                UnlocksModel.AddUnlockable(skin);
            }
            unlocksModel.OnUnlocked += OnUnlockedCb;
        }

        public int GetUnlockedOfficerCount()
        {
            int officerNb = 0;
            foreach(string officer in UNLOCKABLE_OFFICERS)
            {
                if (UnlocksModel.IsUnlocked(officer))
                {
                    officerNb += 1;
                }
            }
            return officerNb;
        }

        /// <summary>
        /// Add a special officer to the save if not already done. Does not set growth level.
        /// </summary>
        /// <param name="_officerKey"></param>
        public void AddSpecialOfficerGrowthIfNeeded(string _officerKey)
        {
            bool foundOfficer = false;
            // Accepts either the unlock key or the bare id: "officer-special-maximus-akai" and
            // "special-maximus-akai" both become "special-maximus-akai". Replace removes the
            // prefix wherever it occurs in the string, not only at its start.
            string officerKey = _officerKey.Replace(OFFICER_UNLOCK_PREFIX, "");
            foreach (var officer in SpecialOfficers)
            {
                if (officer.officerKey == officerKey)
                {
                    foundOfficer = true;
                    break;
                }
            }

            if (!foundOfficer)
            {
                // New entries start at growth 0, and an officer already present keeps its current
                // level.
                SpecialOfficers.Add(new SerializableOfficerState() { officerKey = officerKey, growingLevel = 0 });
            }
        }

        /// <summary>
        /// Delegates to ForceSpecialOfficerGrowth with level 0, so an officer with no entry still
        /// has none afterwards.
        /// </summary>
        public void ResetSpecialOfficerGrowth(string _officerKey)
        {
            ForceSpecialOfficerGrowth(_officerKey, 0);
        }

        public void ResetSpecialOfficersGrowth()
        {
            // Each element is read out, changed and stored back into the list, so the change
            // reaches the list even when the element is a copy.
            for (int i=0; i < specialOfficers.Count; i++)
            {
                var officer = specialOfficers[i];
                officer.ChangeGrowingLevel(0);
                specialOfficers[i] = officer;
            }
        }

        /// <summary>
        /// Level -1 means the configured maximum; any other level, including one above that
        /// maximum, is passed on as given. Only the first entry with a matching bare id (without
        /// prefix) changes, and an unknown id changes nothing.
        /// </summary>
        public void ForceSpecialOfficerGrowth(string _officerKey, int _level = -1)
        {
            if (_level == -1)
            {
                _level = GameConfig.Configuration.OfficerConfiguration.MaxSpecialOfficerGrowthLevel;
            }
            for (int i = 0; i < specialOfficers.Count; i++)
            {
                var officer = specialOfficers[i];
                if (officer.officerKey == _officerKey)
                {
                    officer.ChangeGrowingLevel(_level);
                    specialOfficers[i] = officer;
                    break;
                }
            }
        }

        /**
         * Increases level of special officers by one
         */
        public void UpdateSpecialOfficerGrowth(string _excludeOfficer = null)
        {            
            // Skips the excluded officer and any officer whose prefixed unlock key is not
            // unlocked. Example with a maximum of 3: level 1 becomes 2 and level 3 stays 3. A null
            // exclusion skips no officer that has a non-null key.
            for (int i=0; i < specialOfficers.Count; i++)
            {
                var officer = specialOfficers[i];
                if (officer.officerKey != _excludeOfficer && UnlocksModel.IsUnlocked(OFFICER_UNLOCK_PREFIX + officer.officerKey))
                {
                    int newGrowthLevel = officer.growingLevel + 1;
                    newGrowthLevel = Mathf.Min(newGrowthLevel, GameConfig.Configuration.OfficerConfiguration.MaxSpecialOfficerGrowthLevel);
                    officer.ChangeGrowingLevel(newGrowthLevel);
                    specialOfficers[i] = officer;
                }
            }
        }

        /// <summary>
        /// Returns 0 both for an officer at level 0 and for one with no entry, so callers cannot
        /// tell the two apart.
        /// </summary>
        public int GetSpecialOfficerGrowth(string _officerKey)
        {
            foreach (var officer in specialOfficers)
            {
                if (officer.officerKey == _officerKey)
                {
                    return officer.growingLevel;
                }
            }

            return 0;
        }

        public static SaveState CreateFromData(SerializableSaveState _serializableSave)
        {
            // Lists are copied into new collections, so this save does not share them with the
            // serialized object.
            SaveState save = new SaveState()
            {
                LaunchCount = _serializableSave.launchCount,
                randomizer = new SeededRandomizer(_serializableSave.seed, _serializableSave.randomGenerated),
                hasSeenFolderAnimation = _serializableSave.hasSeenFolderAnim,
                storyProgression = StoryProgression.CreateFromData(_serializableSave.storyEventsData),
                unlocksModel = UnlocksModel.CreateFromData(_serializableSave.unlocksData),
                hasDoneFirstExpedition = _serializableSave.hasDoneFirstExpedition,
                isExpeditionFastForward = _serializableSave.isExpeditionFastForward,
                fightWonCount = _serializableSave.fightWonCount,
                anomalyEventDoneCount = _serializableSave.anomalyEventDoneCount,
                difficulty = _serializableSave.difficulty,
                chapterNumber = _serializableSave.chapterNumber,
                recentlyUnlockedOfficerIds = new List<string>(_serializableSave.recentlyUnlockedOfficerIds),
                recentlyUnlockedBattleshipIds = new List<string>(_serializableSave.recentlyUnlockedBattleshipIds),
                endedTutorialKeys = new List<string>(_serializableSave.endedTutorialKeys),
                officerStartingRoster = new List<SerializableOfficerState>(_serializableSave.officerStartingRoster),
                specialOfficers = new List<SerializableOfficerState>(_serializableSave.specialOfficers),
                lastSeenEvents = new LinkedList<string>(_serializableSave.lastSeenEvents),
                achievementsModel = AchievementsModel.CreateFromData(_serializableSave.achievements),
                firstGameOver = _serializableSave.firstGameOver,
                firstStartDone = _serializableSave.firstStartDone,
                firstStartChapter5Done = _serializableSave.firstStartChapter5Done
            };
            // Must come after unlocksModel is assigned: subscribing earlier would attach
            // OnUnlockedCb to the default model that the loaded one replaces.
            save.Initialize();
            return save;
        }

        public SerializableSaveState ToSerialisableData()
        {
            // Lists are copied so later changes to this save leave the returned data alone.
            // lastSeenEvents is flattened from most to least recent, and CreateFromData rebuilds
            // the linked list in that same order.
            return new SerializableSaveState("1.0.5", null)
            {
                launchCount = LaunchCount,
                seed = randomizer.Seed,
                randomGenerated = randomizer.GenerationCount,
                hasSeenFolderAnim = HasSeenFolderAnimation,
                hasDoneFirstExpedition = hasDoneFirstExpedition,
                isExpeditionFastForward = isExpeditionFastForward,
                fightWonCount = fightWonCount,
                anomalyEventDoneCount = anomalyEventDoneCount,
                storyEventsData = StoryProgression.ToSerialisableData(),
                unlocksData = UnlocksModel.ToSerialisableData(),
                difficulty = difficulty,
                chapterNumber = chapterNumber,
                recentlyUnlockedOfficerIds = new List<string>(recentlyUnlockedOfficerIds),
                recentlyUnlockedBattleshipIds = new List<string>(recentlyUnlockedBattleshipIds),
                endedTutorialKeys = new List<string>(endedTutorialKeys),
                officerStartingRoster = new List<SerializableOfficerState>(officerStartingRoster),
                specialOfficers = new List<SerializableOfficerState>(specialOfficers),
                lastSeenEvents = new List<string>(lastSeenEvents),
                achievements = AchievementsModel.ToSerialisableData(),
                firstGameOver = firstGameOver,
                firstStartDone = firstStartDone,
                firstStartChapter5Done = firstStartChapter5Done
            };
        }

        public void SetDifficulty(Difficulty _difficulty)
        {
            difficulty = _difficulty;
        }

        /// <summary>
        /// Combines the base filter with a "!#" filter on the bare id of each unlocked officer. The
        /// generic advanced filter is added while at least one officer is still locked. Example:
        /// with only "officer-pirate-smuggler" unlocked, the And holds base, "!#pirate-smuggler"
        /// and "!#_generic-officer-advanced" before simplification.
        /// </summary>
        public TagFilter ForbidUnlockedOfficer(TagFilter _baseFilter)
        {
            TagFilterOperator lockedOfficerFilter = new TagFilterOperator(TagFilterOperatorType.And, _baseFilter);
            bool allOfficerUnlocked = true;
            foreach (var unlockItem in UnlocksModel)
            {
                if (unlockItem.unlockKey.StartsWith(OFFICER_UNLOCK_PREFIX))
                {                    
                    if (unlockItem.isUnlocked)
                    {
                        lockedOfficerFilter.AddFilter("!#" + unlockItem.unlockKey.Substring(OFFICER_UNLOCK_PREFIX.Length));
                    }
                    else
                    {
                        allOfficerUnlocked = false;
                    }
                }
            }
            if (!allOfficerUnlocked)
            {
                lockedOfficerFilter.AddFilter("!#_generic-officer-advanced"); // if generic advanced cannot be met, cannot generate it
            }
            
            return lockedOfficerFilter.ExtractSimplified();
        }

        /// <summary>
        /// Result is the base filter And "!#_generic-officer-advanced" And an Or of "!unlockable"
        /// with "#id" for each unlocked officer. With no officer unlocked, the Or holds only
        /// "!unlockable".
        /// </summary>
        public TagFilter AllowOnlyUnlockedOfficer(TagFilter _baseFilter)
        {
            TagFilterOperator advancedFilter = new TagFilterOperator(TagFilterOperatorType.And, _baseFilter, "!#_generic-officer-advanced");
            TagFilterOperator unlockedOfficerFilter = new TagFilterOperator(TagFilterOperatorType.Or, "!unlockable");
            foreach (var unlockItem in UnlocksModel)
            {
                if (unlockItem.isUnlocked && unlockItem.unlockKey.StartsWith(OFFICER_UNLOCK_PREFIX))
                {
                    unlockedOfficerFilter.AddFilter("#" + unlockItem.unlockKey.Substring(OFFICER_UNLOCK_PREFIX.Length));
                }
            }

            advancedFilter.AddFilter(unlockedOfficerFilter);
            return advancedFilter.ExtractSimplified();
        }

        public void MarkEventSeen(string _eventId)
        {
            // Removing the earlier occurrence before AddFirst keeps each id at most once when it
            // arrives through this method. Find returns only the first match.
            LinkedListNode<string> existingEventNode = lastSeenEvents.Find(_eventId);
            if (existingEventNode != null)
            {
                lastSeenEvents.Remove(existingEventNode);
            }
            lastSeenEvents.AddFirst(_eventId);
        }

        /// <summary>
        /// First prefers the earliest candidate in list order whose id is not in the history.
        /// Failing that, it walks the history from its tail, the least recent end, and returns the
        /// candidate matching the earliest-seen id. Example: candidates A and B with history C, A,
        /// B (most recent first) return B. Null candidates are skipped, and null is returned for an
        /// empty or all-null list.
        /// </summary>
        public EventDefinition GetOldestEventId(List<EventDefinition> _events)
        {
            EventDefinition oldestEvent = null;

            //First try to find an unseen event
            LinkedListNode<string> currentNode = lastSeenEvents.Last;
            for (int i=0; i < _events.Count; i++)
            {
                if (_events[i] != null && !lastSeenEvents.Contains(_events[i].Id))
                {
                    oldestEvent = _events[i];
                    break;
                }
            }
            //if all events seen, find the oldest seen
            if (oldestEvent == null)
            {
                while (currentNode != null)
                {
                    for (int i = 0; i < _events.Count; i++)
                    {
                        if (_events[i] != null && _events[i].Id == currentNode.Value)
                        {
                            oldestEvent = _events[i];
                            break;
                        }
                    }
                    if (oldestEvent != null)
                    {
                        break;
                    }
                    currentNode = currentNode.Previous;
                }
            }            

            return oldestEvent;
        }

        /// <summary>
        /// Returns 1 if the event was the last one seen, 2 for the one before, and so on; with
        /// history X, Y the event Y gives 2. An event never seen returns int.MaxValue, so it ranks
        /// as the farthest.
        /// </summary>
        public int GetEventDistanceFromLastOccurence(EventDefinition _event)
        {
            List<string> lastEventList = new List<string>(lastSeenEvents);
            int lastOccurenceIndex = lastEventList.IndexOf(_event.Id);
            if (lastOccurenceIndex >= 0)
            {
                return lastOccurenceIndex + 1;
            }
            return int.MaxValue;
        }
    }
}
