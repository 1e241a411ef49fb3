/*
 * Holds the persistent player profile and rebuilds it from JSON with the same promote-then-load
 * pass as the run state. Promoters sorted once in the static constructor are applied in order to
 * whichever file version they match, then the shared SerializableSaveStateLoader fills the fields.
 * The officer record struct is also used by the run state's officer list.
 */
using System.Collections.Generic;
using LitJson;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using CryingSuns.Fight;
using CryingSuns.PlayerStatus;

namespace CryingSuns.Serialization
{
	[System.Serializable]
	public struct SerializableOfficerState
    {
		[GenericDatabaseIdAttribute(DatabaseType.Officers, fromPrefs:true)]
        public string officerKey;
        public bool isInjured;
		public int seed;
        public int dockIndex;
        public DockType dockType;
        public int growingLevel;

        /// <summary>
        /// SerializableOfficerState is a struct, so calling this on a copy, such as a value read
        /// out of a List, changes only that copy; the entry must be written back to keep the new
        /// level.
        /// </summary>
        public void ChangeGrowingLevel(int _level)
        {
            growingLevel = _level;
        }
	}

	[System.Serializable]
	public class SerializableSaveState : AbstractSerializableSaveData
    {
        [JsonIgnore]
        public const string CURRENT_VERSION = "1.0.5";

        private static AbstractSerializableStatePromoter[] registeredPromoters;
        private static SerializableSaveStateLoader singleInstanceLoader;

        public int launchCount;

        public bool hasSeenFolderAnim;
        public bool hasDoneFirstExpedition;
        public bool isExpeditionFastForward;
        public int fightWonCount;
        public int anomalyEventDoneCount;
        public SerializableStoryEventData storyEventsData;
        public SerializableUnlocksModelData unlocksData;

        public int seed;
        public int randomGenerated = 0;
        public Difficulty difficulty;
        public List<string> recentlyUnlockedOfficerIds;
        public List<string> recentlyUnlockedBattleshipIds;
        public int chapterNumber;
        public List<string> endedTutorialKeys;
        public List<string> lastSeenEvents;
        public List<string> achievements;
        public List<SerializableOfficerState> officerStartingRoster;
        public List<SerializableOfficerState> specialOfficers;

        public bool firstGameOver;
        public bool firstStartDone;
        public bool firstStartChapter5Done;

        static SerializableSaveState()
        {
            registeredPromoters = new AbstractSerializableStatePromoter[] {
                new IncompatibleLaterVersionPromoter(CURRENT_VERSION),
                new BetaReleasePromoter(),
                new SaveStatePromoter_V1_0_4(),
                new SaveStatePromoter_V1_0_5()
            };

            singleInstanceLoader = new SerializableSaveStateLoader();
            Array.Sort(registeredPromoters);
        }

        public SerializableSaveState(string _version, AbstractSerializableStateLoader _loader) : base(_version, _loader)
        { }

        protected override string ErrorFileName { get { return "savestate_errors.txt"; } }

        public static SerializableSaveState DeserializeFromJson(string _json)
        {
            singleInstanceLoader.Reset();

            SerializableSaveState newSaveState = new SerializableSaveState(CURRENT_VERSION, singleInstanceLoader);
            JsonData fileData = JsonMapper.ToObject(_json);
            // The file version is reread on each pass because a matching promoter may rewrite it,
            // so one file can go through several promoters in sorted order.
            for (int i = 0; i < registeredPromoters.Length; i++)
            {
                AbstractSerializableStatePromoter promoter = registeredPromoters[i];
                string fileVersion = LoadVersion(fileData);
                if (promoter.MatchesVersion(fileVersion))
                {
					promoter.Reset();
                    newSaveState.AddPromoter(promoter);

					fileData = promoter.Promote(fileData);

					// Promotion stops at the first error; loading is then skipped and the returned
					// object still carries the errors.
					if (newSaveState.HasErrors)
                        break;
                }
            }

			if (!newSaveState.HasErrors)
			{
				try
				{
					singleInstanceLoader.Load(newSaveState, fileData);
				}
				catch (Exception ex)
				{
					// An exception escaping the loader yields null, so callers must handle null as
					// well as an object with errors.
					newSaveState = null;
					Debug.LogException(ex);
					Assert.IsTrue(false, "Error during deserialization: " + ex.Message + "\n" + ex.StackTrace);
				}
			}

			return newSaveState;
        }
    }
}
