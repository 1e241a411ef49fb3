/*
 * Migrates a save from 1.0.4 to 1.0.5 on a copy of the input. It writes a fresh specialOfficers
 * array with one entry per id in SaveState.UNLOCKABLE_OFFICERS: already unlocked officers get the
 * configured maximum growth level and the others get 0. It also adds an empty
 * recentlyUnlockedBattleshipIds array when that key is absent, then stamps 1.0.5.
 */
using CryingSuns.Fight;
using LitJson;

namespace CryingSuns.Serialization
{
    public class SaveStatePromoter_V1_0_5 : AbstractSerializableStatePromoter
    {
        private const string ATTNAME_UNLOCKS_DATA = "unlocksData";
        private const string ATTNAME_UNLOCKS_ITEMS_DATA = "items";
        private const string ATTNAME_UNLOCKS_ITEM_KEY_DATA = "unlockKey";
        private const string ATTNAME_RECENTLY_UNLOCKED_BATTLESHIP_DATA = "recentlyUnlockedBattleshipIds";

        public SaveStatePromoter_V1_0_5() : base("1.0.4", "1.0.5")
        {
        }

        public override JsonData Promote(JsonData _sourceObject)
        {
            JsonData newData = JsonMapper.ToObject(_sourceObject.ToJson());
            InitSpecialOfficers(newData);
            InitRecentUnlockedBattleshipId(newData);
            SetToMaxVersion(newData);
            return newData;
        }

        private void InitRecentUnlockedBattleshipId(JsonData _object)
        {
            // An existing list is kept; only a missing key gets the empty array.
            if (GetJsonData(_object, ATTNAME_RECENTLY_UNLOCKED_BATTLESHIP_DATA) == null)
            {
                _object[ATTNAME_RECENTLY_UNLOCKED_BATTLESHIP_DATA] = JsonMapper.ToObject("[]");
            }
        }

        private void InitSpecialOfficers(JsonData _object)
        {
            JsonData specialOfficers = new JsonData();

            // A missing unlocksData is logged by EnsureGetJsonData, which marks this promoter
            // Failed.
            JsonData unlocksData = EnsureGetJsonData(_object, ATTNAME_UNLOCKS_DATA);
            JsonData unlockables = GetJsonDataIfNotNull(unlocksData, ATTNAME_UNLOCKS_ITEMS_DATA);

            foreach (string officerId in SaveState.UNLOCKABLE_OFFICERS)
            {
                JsonData specialOfficer = new JsonData();
                // Replace strips every occurrence of "officer-", so "officer-sample" is stored as
                // "sample". The unlock lookup below still uses the full id.
                specialOfficer["officerKey"] = officerId.Replace("officer-", "");
                specialOfficer["isInjured"] = false;
                specialOfficer["seed"] = 0;
                specialOfficer["dockIndex"] = 0;
                specialOfficer["dockType"] = DockType.supportSquadron.ToString();
                specialOfficer["growingLevel"] = IsOfficerUnlocked(unlockables, officerId)
                    ? GameConfig.Configuration.OfficerConfiguration.MaxSpecialOfficerGrowthLevel
                    : 0;

                specialOfficers.Add(specialOfficer);
            }

            // Replaces any specialOfficers array already present in the save.
            _object["specialOfficers"] = specialOfficers;
        }

        /// <summary>
        /// Scans the unlock items in order for an unlockKey equal to the full officer id. A null
        /// list means nothing is unlocked, and an item without unlockKey is logged and does not
        /// match.
        /// </summary>
        private bool IsOfficerUnlocked(JsonData _unlockables, string _officerId)
        {
            bool unlocked = false;
            if (_unlockables != null)
            {
                foreach (JsonData unlockData in _unlockables)
                {
                    string unlockableKey = EnsureGetString(unlockData, ATTNAME_UNLOCKS_ITEM_KEY_DATA);
                    if (unlockableKey == _officerId)
                    {
                        unlocked = true;
                        break;
                    }
                }
            }

            return unlocked;
        }
    }
}
