/*
 * Holds the state of a run in progress and rebuilds it from JSON. A static list of version
 * promoters, sorted once, is walked in order, and each promoter that accepts the file's current
 * version rewrites the JSON. A file can therefore be stepped up through several promoters in one
 * pass. A single shared loader then fills the new object from the promoted JSON, and the public
 * fields below hold the loaded values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CryingSuns;
using LitJson;
using UnityEngine.Assertions;
using CryingSuns.Serialization.Navigation;
using UnityEngine.PlayerLoop;
using CryingSuns.Tools;

namespace CryingSuns.Serialization
{
    [System.Serializable]
    public class SerializableRunState : AbstractSerializableSaveData, IDefinitionSubItem
    {
        [JsonIgnore]
        public const string CURRENT_VERSION = "1.0.4";

        private static AbstractSerializableStatePromoter[] registeredPromoters;
        private static SerializableRunStateLoader singleInstanceLoader;

        /// <summary>
        /// Runs once for the type; Array.Sort orders the promoters by their own comparison, so the
        /// order written here does not decide the promotion order.
        /// </summary>
        static SerializableRunState()
        {
            registeredPromoters = new AbstractSerializableStatePromoter[] {
                new IncompatibleLaterVersionPromoter(CURRENT_VERSION),
                new BetaReleasePromoter(),
                new RunStatePromoter_V1_0_4()
            };

            singleInstanceLoader = new SerializableRunStateLoader();
            Array.Sort(registeredPromoters);
        }

        public SerializableRunState(string _version, AbstractSerializableStateLoader _loader) : base(_version, _loader)
        {
        }

        protected override string ErrorFileName { get { return "runstate_errors.txt"; } }

        public static SerializableRunState DeserializeFromJson(string _json)
        {
            // The loader is one static instance shared by every call, so state from the previous
            // deserialization is cleared first.
            singleInstanceLoader.Reset();

            SerializableRunState newRunState = new SerializableRunState(CURRENT_VERSION, singleInstanceLoader);
            JsonData fileData = JsonMapper.ToObject(_json);
            for (int i = 0; i < registeredPromoters.Length; i++)
            {
                AbstractSerializableStatePromoter promoter = registeredPromoters[i];
                // The version is read again on each pass because a promoter that matched earlier
                // may have rewritten it, which lets later promoters match the upgraded data.
                string fileVersion = LoadVersion(fileData);
                if (promoter.MatchesVersion(fileVersion))
                {
                    promoter.Reset();
                    newRunState.AddPromoter(promoter);

                    fileData = promoter.Promote(fileData);

                    // Once a promoter reports errors, no later promoter runs and loading is
                    // skipped. The object is returned still carrying the errors, with its fields
                    // unloaded.
                    if (newRunState.HasErrors)
                        break;
                }
            }

            if (!newRunState.HasErrors)
            {
                try
                {
                    singleInstanceLoader.Load(newRunState, fileData);
                }
                catch (Exception ex)
                {
                    // An exception escaping the loader turns the result into null, so callers must
                    // handle both a null return and an object with errors.
                    newRunState = null;
                    Debug.LogException(ex);
                    Assert.IsTrue(false, "Error during deserialization: " + ex.Message + "\n" + ex.StackTrace);
                }
            }

            return newRunState;
        }

        public SerializableSeededRandomizer runRandomizer;
        public SerializableSeededRandomizer sectorRandomizer;
        public int sectorNumber;
        public SerializableNavigationModel sectorNavigationModel;
        public int alertChangesRegistered;
        public int eventCountSinceLastNegativeEvent;
        public int anomalyEventCountSinceLastNegativeEvent;
        public int currentSystemIndex;
        public int currentPOIIndex;

        public string existingOfficerFilter;
        public int tier2OfficerGotCount;
        public Difficulty difficulty;
        public int chapterNumber;
        [GenericDatabaseIdAttribute(DatabaseType.Battleships, true)]
        public string battleshipId;
        public List<SerializableSquadronState> squadrons;
        public List<SerializableWeaponState> weapons;
        public List<SerializableOfficerState> officers;
        public SerializableUpgradeState upgrades;
        public List<SerializableAuxSysState> auxiliarySystems;
        public List<string> questsInProgress;
        public List<string> lastShopsSeen;
        public bool docksInitialized;
        public bool hasUpgradedFuel;

        public int totalSectorDifferentPoiVisited;
        public int fuelAmount;
        public int scrapAmount;
        public int commandoAmount;
        public int hullBarLost;
        public int fightWonCount;
    }
}
