/*
 * Holds the editor-authored data for one battleship: structure life, grid footprint, hangar
 * limits, upgrade model, starting weapons, officers, squadrons and auxiliary systems, cosmetics,
 * boss power and achievement id. Dock counts come from the upgrade state. The initial counts use
 * an item's current level, and the limits use its max level. Faction, boss or player status and
 * tier are read from tags on the base definition. The difficulty region turns those tags into
 * expected hull bars, squadron waves, dock counts and squadron Mk levels.
 */
using System;
using System.Collections.Generic;
using CryingSuns.PlayerStatus;
using CryingSuns.Serialization;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Fight
{
    [CreateAssetMenu(fileName = "defaultBattleshipDefinition", menuName = "Crying Suns/Definitions/Battleship")]
    public class BattleshipDefinition : GenericDefinition
    {
        [Header("Life")]
        [SerializeField] private float structuresLife;

        [Header("Misc")]
        [SerializeField] private HexGabarit gridPositions;

        [Header("Hangar")]
        [SerializeField] private int maxWeaponsHangarCapacity = 12;
        [SerializeField] private int maxSquadronHangarCapacity = 12;

        [Header("Upgrade Model")]
        [SerializeField] private SerializableUpgradeState upgrades;
        
        [Header("Initial Deployables")]
        [SerializeField, GenericDatabaseId(DatabaseType.BattleshipWeapons, requiredReference: true)] private string[] initialWeaponsKey;
        [SerializeField, GenericDatabaseId(DatabaseType.Officers, requiredReference: true)] private string[] initialOfficersKey;
        [SerializeField] private int maxFullLifeSquadronByWave;

        [Header("Initial Auxiliary Systems")]
        [SerializeField, GenericDatabaseId(DatabaseType.AuxiliarySystems, requiredReference: true)] private List<string> initialAuxiliarySystems = new List<string>();
        [SerializeField] private int maxAuxiliarySystemCount = 2;

        [Header("Cosmetics")]
        [SerializeField] private List<BattleshipCosmeticsDefinition> battleshipCosmeticsCandidates;

        [SerializeField] private bool isAutomated;

        [SerializeField, GenericDatabaseId(DatabaseType.BossSuperPower, requiredReference: true)] private string bossSuperPowerId;

        [SerializeField, GenericDatabaseId(DatabaseType.Achievements, requiredReference: true)] private string achievementId;

        public int MaxAuxiliarySystemCount => maxAuxiliarySystemCount;
        public float StructuresLife => structuresLife;
        public HexGabarit GridPositions => gridPositions;
        public SerializableUpgradeState Upgrades => upgrades;
        /// <summary>
        /// The initial dock counts read the current level of the matching upgrade item. The Max
        /// counterparts below read that item's max level from the same upgrade state.
        /// </summary>
        public int InitialSquadronDockCount => Upgrades.GetLevelForUpgradeItem(UpgradeType.SquadronDock);
        public int InitialWeaponDockCount => Upgrades.GetLevelForUpgradeItem(UpgradeType.WeaponDock);

        public int MaxSquadronDockCount => Upgrades.GetMaxLevelForUpgradeItem(UpgradeType.SquadronDock);
        public int MaxWeaponDockCount => Upgrades.GetMaxLevelForUpgradeItem(UpgradeType.WeaponDock);

        /// <summary>
        /// Only Hull, Squadrons and Weapons map to an upgrade item. Any other room falls through
        /// the switch and gets a limit of 1.
        /// </summary>
        public int MaxSupportDockCountForRoom(BattleshipRoom _room)
        {
            switch (_room)
            {
                case BattleshipRoom.Hull:
                    return Upgrades.GetMaxLevelForUpgradeItem(UpgradeType.HullSupportDock);
                case BattleshipRoom.Squadrons:
                    return Upgrades.GetMaxLevelForUpgradeItem(UpgradeType.SquadronsSupportDock);
                case BattleshipRoom.Weapons:
                    return Upgrades.GetMaxLevelForUpgradeItem(UpgradeType.WeaponsSupportDock);
            }
            return 1;
        }

        public int MaxWeaponsHangarCapacity => maxWeaponsHangarCapacity;
        public int MaxSquadronHangarCapacity => maxSquadronHangarCapacity;
        public string[] InitialWeaponsKey => initialWeaponsKey;
        public IEnumerable<string> InitialOfficersKey => initialOfficersKey;
        public float MaxFullLifeSquadronByWave => maxFullLifeSquadronByWave;
        public IEnumerable<SquadronConfiguration> InitialSquadronsConfig => initialSquadronsConfig;
        public List<string> InitialAuxiliarySystems => initialAuxiliarySystems;

        public FactionName Faction
        {
            get
            {
                FactionName value;
                // The tag value is parsed case-insensitively. If parsing fails, the assert fires
                // and value keeps the default enum value that TryParse leaves on failure.
                if (HasTag("faction"))
                {
                    if (!Enum.TryParse(GetTagValue("faction"), true, out value))
                        Assert.IsFalse(true, $"Unable to get faction from tag : {(string)GetFirstTag("faction")}");
                }
                else
                {
                    // A definition with no faction tag is treated as empire, and that case is
                    // asserted to be valid only for stubs.
                    value = FactionName.empire;
                    Assert.IsTrue(IsStub(), $"No Faction tag : {this}");
                }

                return value;
            }
        }

        /// <summary>
        /// This is the backing list for InitialSquadronsConfig, which is declared above.
        /// </summary>
        [SerializeField] private List<SquadronConfiguration> initialSquadronsConfig = new List<SquadronConfiguration>();
        public BattleshipCosmeticsDefinition FirstAvailableCosmetic
        {
            get
            {
                // Returns the first authored candidate, or null when the list is null or empty.
                if (battleshipCosmeticsCandidates != null && battleshipCosmeticsCandidates.Count > 0)
                    return battleshipCosmeticsCandidates[0];
                return null;
            }
        }

        public bool IsAutomated => isAutomated;
        public string BossSuperPowerId => bossSuperPowerId;
        public BossSuperPowerDefinition BossSuperPowerDefinition
        {
            get
            {
                if (string.IsNullOrEmpty(BossSuperPowerId))
                    return null;

                // Each access resolves the id again through GameConfig; the result is not cached
                // here.
                return GameConfig.GetDefinition<BossSuperPowerDefinition>(DatabaseType.BossSuperPower, BossSuperPowerId, this);
            }
        }

        public bool IsBoss() => HasTag("boss");
        public bool IsPlayerBattleship => HasTag("player");
        public string AchievementRunId => achievementId;

        #region DIFFICULTY
        /// <summary>
        /// For a non-boss, the "tier" tag is read as "major-minor", so "2-1" gives MajorTier 2 and
        /// MinorTier 1. A boss reads its major tier from the "sector" tag and always has MinorTier
        /// 0.
        /// </summary>
        public int MajorTier => IsBoss() ? Int16.Parse(GetTagValue("sector")) : Int16.Parse(GetTagValue("tier").Split('-')[0]);
        public int MinorTier => IsBoss() ? 0 : Int16.Parse(GetTagValue("tier").Split('-')[1]);
        public bool IsInVeryFirstHalf => MajorTier == 1 && MinorTier == 0;
        public bool IsInLastHalf => MajorTier == 3 && MinorTier == 1;

        /// <summary>
        /// A tier-1 battleship gets one hull bar and later tiers get two. A boss instead gets
        /// MajorTier + 1, for example 4 bars in sector 3.
        /// </summary>
        public int NormalHullBarCount => MajorTier == 1 ? 1 : 2;
        public int ExpectedHullBarCount => IsBoss() ? MajorTier + 1 : NormalHullBarCount;
        public int ExpectedSquadronWavePerBar
        {
            get
            {
                // The base is empire 1, scrapper 4 and any other faction 2. A boss multiplies it
                // by 1.5 and rounds up, giving 2, 3 and 6.
                int value = 2;
                if (Faction == FactionName.empire)
                    value = 1;
                else if (Faction == FactionName.scrapper)
                    value = 4;

                if (IsBoss())
                    value = Mathf.CeilToInt((float)value * 1.5f);

                return value;
            }
        }
        public int ExpectedSquadronDockCount => IsBoss() ? MajorTier + 1 : MajorTier + MinorTier;
        /// <summary>
        /// Example: a non-boss scrapper with tier "2-1" has 2 + 1 = 3 docks, 2 hull bars and 4
        /// waves per bar, so 3 × 2 × 4 = 24 squadrons.
        /// </summary>
        public int ExpectedSquadronCount => ExpectedSquadronDockCount * ExpectedHullBarCount * ExpectedSquadronWavePerBar;
        /// <summary>
        /// The main Mk is clamped to 1..3. A non-boss at "2-1" gets 2 + 1 - 1 = 2, so Poorer is 1
        /// and Better is 2. Better is not clamped and equals MajorTier.
        /// </summary>
        public int MainSquadronMk => IsBoss() ? Mathf.Clamp(MajorTier, 1, 3) : Mathf.Clamp(MajorTier - 1 + MinorTier, 1, 3);
        public int BetterSquadronMk => MajorTier;
        public int PoorerSquadronMk => Mathf.Clamp(MainSquadronMk - 1, 1, 3);
        #endregion
        
        public BattleshipCosmeticsDefinition GetCosmeticFromFaction(SeededRandomizer _randomizer, string _factionName)
        {
            // A null or empty faction name skips the tag search and goes straight to a random pick
            // among all candidates.
            if (!string.IsNullOrEmpty(_factionName))
            {
                foreach (var cosmeticDef in battleshipCosmeticsCandidates)
                {
                    // A candidate matches only when its first "faction" tag has a specified value
                    // exactly equal to the requested name.
                    if (cosmeticDef.HasTag("faction") && cosmeticDef.GetFirstTag("faction").HasSpecifiedValue && cosmeticDef.GetFirstTag("faction").specifiedValue == _factionName)
                        return cosmeticDef;
                }

                // Reaching this point means no candidate matched. That is asserted to happen only
                // in confined mode outside NUnit tests, and the code then falls back to a random
                // candidate.
                Assert.IsTrue(RootScene.GameInConfinedMode == true && GameConfig.isRunningNUnitTests != true, $"GetCosmeticFromId returned null for faction name {_factionName} on definition {this}");
            }

            return _randomizer.PickFrom(battleshipCosmeticsCandidates);
        }

        public override void Init(string _id, TagsList _tags)
        {
            // After the base init, only structure life, grid positions and the weapon and officer
            // key arrays are cleared. Every other authored field keeps its value.
            base.Init(_id, _tags);
            structuresLife = 0;
            gridPositions = null;
            initialWeaponsKey = null;
            initialOfficersKey = null;
        }
    }
}
