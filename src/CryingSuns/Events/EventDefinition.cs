/*
 * Describes one event: its tags plus the id of the dialog it plays. It turns tag values into the
 * scene objects placed in space. Foreground values map to the prefab id "foreground-<value>". The
 * "battleship-any" wildcard resolves through a seeded random pick, and damaged battleships fall
 * back to their undamaged prefab. Middleground and background values become filter ids that a
 * randomizer resolves to a prefab or an ambiance. The dialog is fetched from DialogDatabase by id,
 * and can be wrapped in a DialogModel or run through a path simulation.
 */
using System.Linq;
using CryingSuns.Dialogs;
using CryingSuns.Space;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;
#pragma warning disable 0649 // Field is never assigned

namespace CryingSuns.Events {
    [System.Serializable]
    [CreateAssetMenu(fileName = "EventDefinition.asset", menuName = "Crying Suns/Definitions/Event Definition")]
    public class EventDefinition : GenericDefinition {
        [SerializeField] [GenericDatabaseId(DatabaseType.Dialogs, true)] private string dialogLocalizerId;

        public bool IncludeQuest => HasTag(EventDatabase.TAG_IS_QUEST);
        public bool HasStoryTag => HasTag(EventDatabase.TAG_STORY);

        /// <summary>
        /// Sets up the base id and tags first, then stores the dialog id used by
        /// GetLocalizedDialog.
        /// </summary>
        public void Init(string _id, TagsList _tags, string _dialogLocalizerId) {
            base.Init(_id, _tags);
            dialogLocalizerId = _dialogLocalizerId;
        }

        #region DIALOG STUFF

        public string DialogLocalizerId => dialogLocalizerId;

        #endregion

        #region FOREGROUND STUFF

        /// <summary>
        /// Any foreground value containing both "battleship" and "-damaged" counts, for example
        /// "battleship-pirate-damaged".
        /// </summary>
        public bool NeedDamagedBattleship => RawForegroundContext.Contains("battleship") && RawForegroundContext.Contains(EventDatabase.DAMAGED_SUFFIX);

        /// <summary>
        /// A missing foreground tag becomes an empty string, so the Contains and Replace calls here
        /// never run on null.
        /// </summary>
        public string RawForegroundContext => GetTagValue(EventDatabase.TAG_FOREGROUND) ?? string.Empty;
        public string CleanedForegroundContext => NeedDamagedBattleship ? RawForegroundContext.Replace(EventDatabase.DAMAGED_SUFFIX, string.Empty) : RawForegroundContext;

        public bool IsBossEvent => HasTag(EventDatabase.BOSS_SUFFIX.ToLower());

        /// <summary>
        /// Builds a new simulation from the dialog on each call.
        /// </summary>
        public AllPathDialogSimulation GetSimulation(bool _forceReRun = false) {
            return AllPathDialogSimulation.RunSimulation(GetLocalizedDialog());
        }

        public bool ForceNothingAtForeground() => HasTag(EventDatabase.TAG_FOREGROUND_NOTHING);

        public PrefabDefinition GetSpaceFrontObjectPrefab(SeededRandomizer _randomizer) {
            PrefabDefinition prefab = null;
            // No prefab is returned for an empty value, "nothing" or "hidden".
            if (!string.IsNullOrEmpty(RawForegroundContext) && RawForegroundContext != EventDatabase.TAG_VALUE_FOREGROUND_NOTHING && RawForegroundContext != EventDatabase.TAG_VALUE_FOREGROUND_HIDDEN) {
                string id = null;
                if (RawForegroundContext == EventDatabase.TAG_VALUE_FOREGROUND_BATTLESHIP_ANY) {
                    // The randomizer decides which of the six faction battleships is used, so the
                    // choice is repeatable for the same seed.
                    id = ForegroundTagValueToPrefabId(EventDatabase.TAG_VALUES_FOREGROUND_BATTLESHIP_ANY.EPickOne(_randomizer));
                }
                else {
                    // A damaged battleship uses its undamaged prefab: "battleship-church-damaged"
                    // becomes "foreground-battleship-church".
                    id = NeedDamagedBattleship ? ForegroundTagValueToPrefabId(CleanedForegroundContext) : ForegroundTagValueToPrefabId(RawForegroundContext);
                }

                // When the computed id has no prefab, the assertion reports it and the scrapper
                // battleship prefab is used instead. During import mode the assertion throws, so
                // the fallback is not reached.
                if (!GameConfig.DefinitionExists(DatabaseType.Prefabs, id, this)) {
                    Assert.IsTrue(false, "Space foreground item not found in prefab: " + id);
                    id = "foreground-battleship-scrapper";
                }

                prefab = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, id, this);
            }

            return prefab;
        }

        public static string ForegroundTagValueToPrefabId(string _tagValue) => "foreground-" + _tagValue;

        #endregion

        #region MIDDLEGROUND STUFF

        public bool ForceNothingAtMiddleGround() => HasTag(EventDatabase.TAG_MIDDLEGROUND_NOTHING);

        public PrefabDefinition GetSpaceMiddleObjectPrefab(SeededRandomizer _randomizer) {
            PrefabDefinition prefab = null;
            string tagValue = GetTagValue(EventDatabase.TAG_MIDDLEGROUND);
            if (!string.IsNullOrEmpty(tagValue) && tagValue != EventDatabase.TAG_VALUE_MIDDLEGROUND_NOTHING && tagValue != EventDatabase.TAG_VALUE_MIDDLEGROUND_HIDDEN) {
                string filterId = MiddlegroundTagValueToFilterId(tagValue);
                // The filter id, for example "middleground-beacon", is resolved to one prefab with
                // the randomizer.
                prefab = GameConfig.GetDefinitionFromFilterId<PrefabDefinition>(DatabaseType.Prefabs, filterId, _randomizer, this);
            }

            return prefab;
        }

        public static string MiddlegroundTagValueToFilterId(string _tagValue) => "middleground-" + _tagValue;

        #endregion

        #region BACKGROUND STUFF

        public bool ForceNothingAtBackground() => HasTag(EventDatabase.TAG_BACKGROUND_NOTHING);

        public StellarObjectAmbianceDefinition GetSunAmbianceDefinition(SeededRandomizer _randomizer, SystemAmbianceDefinition _systemAmbiance) {
            StellarObjectAmbianceDefinition ambiance = null;
            string tagValue = GetTagValue(EventDatabase.TAG_BACKGROUND);
            // Only "nothing" is excluded here. Any other background value, such as "planet-ice",
            // is looked up as "background-planet-ice" on the system ambiance.
            if (!string.IsNullOrEmpty(tagValue) && tagValue != EventDatabase.TAG_VALUE_BACKGROUND_NOTHING) {
                string filterId = BackgroundTagValueToFilterId(tagValue);
                ambiance = _systemAmbiance.GetSunDefinitionFromFilterId(filterId, _randomizer);
            }

            return ambiance;
        }

        public StellarObjectAmbianceDefinition GetPlanetAmbianceDefinition(SeededRandomizer _randomizer, SystemAmbianceDefinition _systemAmbiance) {
            StellarObjectAmbianceDefinition ambiance = null;
            string tagValue = GetTagValue(EventDatabase.TAG_BACKGROUND);
            if (!string.IsNullOrEmpty(tagValue) && tagValue != EventDatabase.TAG_VALUE_BACKGROUND_NOTHING) {
                string filterId = BackgroundTagValueToFilterId(tagValue);
                ambiance =  _systemAmbiance.GetPlanetDefinitionFromFilterId(filterId, _randomizer);
                // Unlike the sun lookup, this asserts that a planet ambiance was found.
                Assert.IsNotNull(ambiance, "Unable to find planet ambiance definition for event " + this);
            }

            return ambiance;
        }

        public static string BackgroundTagValueToFilterId(string _tagValue) => "background-" + _tagValue;

        #endregion

        public DialogDefinition GetLocalizedDialog(SupportedLanguages _requiredLocale = SupportedLanguages.EN) {
            return DialogDatabase.GetRealDialog(this.dialogLocalizerId);
        }

        /// <summary>
        /// Creates a new DialogModel on each call, seeded with the given randomizer.
        /// </summary>
        public DialogModel InstantiateLocalizedDialogModel(SeededRandomizer _randomizer, SupportedLanguages _requiredLocale = SupportedLanguages.EN) {
            return new DialogModel(GetLocalizedDialog(_requiredLocale), _randomizer);
        }

        /// <summary>
        /// Maps lose-hull tags of sizes s, m and l to thresholds 1, 2 and 3 on the hull count. For
        /// example, if the last intact hull part is at index 1, the count is 2. Then a medium or
        /// large hull loss returns true, and a small one does not.
        /// </summary>
        public bool CanKillPlayer() {
            bool isSmallHull = HasTag("outcome-id=lose-hull-s") || HasTag("condition=resources-lose-hull-s");
            bool isMediumHull = HasTag("outcome-id=lose-hull-m") || HasTag("condition=resources-lose-hull-m");
            bool isBigHull = HasTag("outcome-id=lose-hull-l") || HasTag("condition=resources-lose-hull-l");

            // The index is zero-based, so adding 1 turns it into the number of hull parts up to
            // and including the last intact one.
            int playerHullIndex = GameState.CurrentRunState.PlayerState.Battleship.BattleshipLife.GetLastNonBrokenHullPartIndex() + 1;
            return (isSmallHull && playerHullIndex <= 1) || (isMediumHull && playerHullIndex <= 2) || (isBigHull && playerHullIndex <= 3);
        }
    }
}
