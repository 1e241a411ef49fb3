/*
 * Serializable tuning data for ship upgrades: per-type cost lists, refuel roll tables, scanner
 * visibility ranges, heat and squadron lock tables, and expedition retreat parameters. GetCosts
 * maps an upgrade type to its cost list. That list sets both the maximum level (its length) and
 * the price (the entry at the current level), so adding levels means adding cost entries. Other
 * tables are indexed directly by level. The expedition values are derived from defaults read from
 * GameConfig.ProdConfiguration.
 */
using CryingSuns.Navigation;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns
{
    [System.Serializable]
    public class UpgradeConfiguration : IDefinitionSubItem
    {
        #region public stuff
        #region getters
        public int SunRefuelMaxAverageDist => sunRefuelMaxAverageDist;
        public int SunRefuelMinAverageDist => sunRefuelMinAverageDist;
        public float ExpieditionRetreatLossReductionPerUpgradeLevel => expieditionRetreatLossReductionPerUpgradeLevel;

        public int GetLifeAdded() => lifeAddedByLifeBar;
        /// <summary>
        /// Returns the serialized list itself, so a caller that modifies it changes the
        /// configuration. An unlisted type fails the assertion and yields null.
        /// </summary>
        public List<int> GetCosts(PlayerStatus.UpgradeType _type)
        {
            List<int> cost = null;
            switch (_type)
            {
                case PlayerStatus.UpgradeType.Hull:
                    cost = costsForHull;
                    break;
                case PlayerStatus.UpgradeType.ExpeditionImprovedRetreat:
                    cost = costsForExpeditionRetreat;
                    break;
                case PlayerStatus.UpgradeType.Refuel:
                    cost = costsForRefuel;
                    break;
                case PlayerStatus.UpgradeType.LongRangeScanner:
                    cost = costsForScanner;
                    break;
                case PlayerStatus.UpgradeType.SquadronDock:
                    cost = costsForSquadronDock;
                    break;
                case PlayerStatus.UpgradeType.WeaponDock:
                    cost = costsForWeaponDock;
                    break;
                case PlayerStatus.UpgradeType.HullBar:
                    cost = costsForHullBar;
                    break;
                case PlayerStatus.UpgradeType.SquadronLockReduction:
                    cost = costsForSquadronsLockReduction;
                    break;
                case PlayerStatus.UpgradeType.SquadronsSupportDock:
                    cost = costsForSquadronsSupportDock;
                    break;
                case PlayerStatus.UpgradeType.WeaponsSupportDock:
                    cost = costsForWeaponsSupportDock;
                    break;
                case PlayerStatus.UpgradeType.HullSupportDock:
                    cost = costsForHullSupportDock;
                    break;
                case PlayerStatus.UpgradeType.HeatCapacitor:
                    return costsForHeatCapacitor;
                default:
                    Assert.IsTrue(false, $"Upgrade Type \"{_type}\" not implemented");
                    break;
            }
            return cost;
        }

        /// <summary>
        /// Prices the next purchase, using the item's current level as the index into its cost
        /// list.
        /// </summary>
        public int GetUpgradePrice(PlayerStatus.UpgradeItem _upgradeItem) => GetUpgradePrice(_upgradeItem.Type, _upgradeItem.CurrentLevel);

        /// <summary>
        /// Example with costs [100, 200, 300]: level 0 costs 100 and level 2 costs 300. Level 3
        /// reaches the maximum of 3, fails the assertion and returns -1. A negative level is
        /// clamped to index 0. The clamp's upper bound is never reached, because levels at or above
        /// the maximum have already returned.
        /// </summary>
        public int GetUpgradePrice(PlayerStatus.UpgradeType _upgradeType, int _upgradeLevel)
        {
            var costs = GetCosts(_upgradeType);
            int maxLevel = GetMaxLevel(_upgradeType);
            Assert.IsTrue(_upgradeLevel < maxLevel, $"Trying to get upgrade price for level {_upgradeLevel} of {_upgradeType}, max level is {maxLevel}");
            if (_upgradeLevel >= maxLevel)
            {
                return -1;
            }
            else
            {
                //To avoid rare crash, but this should not be necessary
                int price = Mathf.Clamp(_upgradeLevel, 0, maxLevel);
                return costs[price];
            }
        }
        /// <summary>
        /// The level count equals the number of cost entries, so a type with an empty list has
        /// maximum level 0 and can never be priced.
        /// </summary>
        public int GetMaxLevel(PlayerStatus.UpgradeType _type) => GetCosts(_type).Count;
        /// <summary>
        /// Indexed directly by lock level, so the list needs an entry for every level passed in,
        /// starting at 0.
        /// </summary>
        public float GetSquadronLockTime(int _lockTimeLevel) => squadronLockTimePerUpgradeLevel[_lockTimeLevel];

        /// <summary>
        /// Level 1 gives the configured default loss percent, and each further level subtracts the
        /// reduction. With the 0.25 default, level 3 gives the default minus 0.5, while level 0
        /// would add 0.25. No lower bound is applied.
        /// </summary>
        public float GetExpeditionRetreatPercent(int _expeditionRetreatLevel)
        {
            return GameConfig.ProdConfiguration.ExpeditionConfiguration.DefaultExpieditionRetreatLossPercent - ((_expeditionRetreatLevel - 1) * ExpieditionRetreatLossReductionPerUpgradeLevel);
        }
        /// <summary>
        /// Number of time the expedition can stop at the same system without losing resources
        /// </summary>
        /// <param name="_expeditionRetreatLevel"></param>
        /// <returns></returns>
        public int GetExpeditionSafeStopCount(int _expeditionRetreatLevel)
        {
            // Each retreat level adds one stop on top of the configured default.
            return GameConfig.ProdConfiguration.ExpeditionConfiguration.DefaultSafeStopCount + _expeditionRetreatLevel;
        }
        /// <summary>
        /// With the field defaults, level 0 allows 2, level 1 allows 4, and every other level,
        /// including negative ones, falls back to 3.
        /// </summary>
        public int GetMaxConsecutiveMin(int _level)
        {
            switch (_level)
            {
                case 0:
                    return sunRefuelMaxConsecutiveMinLvl0;
                case 1:
                    return sunRefuelMaxConsecutiveMinLvl1;
                default:
                    return sunRefuelMaxConsecutiveMinOther;
            }
        }

        /// <summary>
        /// Matches the floor in RollRefuelValues, which turns a zero total into 1 once any refuel
        /// level is owned.
        /// </summary>
        public int GetMinPossibleTotalRefuel(int _level) => _level > 0 ? 1 : 0;
        /// <summary>
        /// The additional table is offset by one: level 1 uses entry 0, so the list needs at least
        /// as many entries as the highest level passed.
        /// </summary>
        public int GetMaxPossibleAdditionalRefuel(int _level) => _level > 0 ? additionalRefuelPercentsByLevel[_level - 1].MaxPossible : 0;
        /// <summary>
        /// The level is not used, because the base table applies at every level.
        /// </summary>
        public int GetMaxPossibleBaseRefuel(int _level) => baseRefuelPercents.MaxPossible;

        /// <summary>
        /// Draw order matters for seeded replay. The base roll always consumes the randomizer
        /// first, and the additional roll comes second, only when _level is above 0. The out value
        /// is the total minus the base roll, so the cheat bump and the zero floor both count as
        /// upgrade fuel. Example: level 1 with base 0 and additional 0 returns 1, all of it from
        /// the upgrade. Level 2 with base 2, additional 0 and the cheat flag returns 3, with 1 from
        /// the upgrade.
        /// </summary>
        public int RollRefuelValues(
            int _level,
            Tools.SeededRandomizer _randomizer,
            out int _fuelGeneratedByUpgrade,
            bool _cheatForPlayer = false)
        {
            int max = GetMaxLevel(PlayerStatus.UpgradeType.Refuel);
            // This bound is inclusive: a level equal to the refuel cost count is accepted here,
            // unlike in GetUpgradePrice.
            Assert.IsTrue(_level <= max, $"Trying to get refuel percents for level {_level}, max level is {max}");

            int result = baseRefuelPercents.RollFuel(_randomizer);
            int baseRoll = result;
            if (_level > 0)
            {
                var addRefuel = additionalRefuelPercentsByLevel[_level - 1];
                int additionalRefuel = addRefuel.RollFuel(_randomizer);
                if ((additionalRefuel == 0 && _level > 1) && _cheatForPlayer)
                {
                    additionalRefuel = 1;
                }
                result += additionalRefuel;
            }
            if (result == 0 && _level > 0)
            {
                result = 1;
            }

            _fuelGeneratedByUpgrade = result - baseRoll;
            return result;
        }

        /// <summary>
        /// Levels 1 to 3 make every system at least Distant, and those within that distance Known.
        /// Level 4 makes all systems Known. Level 0 leaves both ranges at 0, so only distance 0 is
        /// Known and everything else is Hidden. Example at level 2: distance 2 is Known and
        /// distance 3 is Distant. An unhandled level asserts and then treats every system as Known.
        /// </summary>
        public SystemVisibilityType GetSystemVisibility(int _longRangeScannerLevel, int _distanceFromPlayer)
        {
            int distant = 0;
            int known = 0;
            switch (_longRangeScannerLevel)
            {
                case 1:
                    distant = int.MaxValue;
                    known = 1;
                    break;
                case 2:
                    distant = int.MaxValue;
                    known = 2;
                    break;
                case 3:
                    distant = int.MaxValue;
                    known = 3;
                    break;
                case 4:
                    distant = int.MaxValue;
                    known = int.MaxValue;
                    break;
                case 0:
                    break;
                default:
                    Assert.IsTrue(false, "Unhandled long range scanner level: " + _longRangeScannerLevel);
                    distant = int.MaxValue;
                    known = int.MaxValue;
                    break;
            }

            if (_distanceFromPlayer <= known)
            {
                return SystemVisibilityType.Known;
            }
            else if (_distanceFromPlayer <= distant)
            {
                return SystemVisibilityType.Distant;
            }
            return SystemVisibilityType.Hidden;
        }
        /// <summary>
        /// Indexed directly by capacitor level, so level 0 reads the first entry.
        /// </summary>
        public int GetMaxHeat(int _level) => maxHeatForHeatCapacitor[_level];
        /// <summary>
        /// Adds the base table's average, which is told whether any refuel level is owned, to the
        /// additional table's average. The additional average is only added from level 2 and is
        /// read at index _level - 1.
        /// </summary>
        public float ComputeAverageRefuel(int _level)
        {
            return baseRefuelPercents.ComputeAverageRefuel(_level > 0) +
                   (_level > 1 ? additionalRefuelPercentsByLevel[_level - 1].ComputeAverageRefuel() : 0);
        }
        #endregion getters
        #endregion public stuff
        #region private stuff
        #region serialized fields
        [Header("Hull")]
        [SerializeField] List<int> costsForHull;

        [SerializeField] int lifeAddedByLifeBar;
        [SerializeField] List<int> costsForHullBar;
        //2 numbers, (100,150) wold mean that it would cost 100 for the first heat cpacitor and 150 for the second one
        [SerializeField] List<int> costsForHeatCapacitor;
        [SerializeField] List<int> maxHeatForHeatCapacitor;

        [Header("Docks")]
        [SerializeField] List<int> costsForSquadronDock;
        [SerializeField] List<int> costsForWeaponDock;
        [SerializeField] List<int> costsForSquadronsSupportDock;
        [SerializeField] List<int> costsForWeaponsSupportDock;
        [SerializeField] List<int> costsForHullSupportDock;


        [Header("Neo-n refill")]
        [SerializeField] List<int> costsForRefuel;
        public RefuelPercents baseRefuelPercents;
        /// <summary>
        /// Entry i applies at refuel level i + 1; level 0 uses no entry.
        /// </summary>
        public List<RefuelPercents> additionalRefuelPercentsByLevel;
        [SerializeField] int sunRefuelMaxAverageDist = 5;
        [SerializeField] int sunRefuelMinAverageDist = -4;
        [SerializeField] int sunRefuelMaxConsecutiveMinLvl0 = 2;
        [SerializeField] int sunRefuelMaxConsecutiveMinLvl1 = 4;
        [SerializeField] int sunRefuelMaxConsecutiveMinOther = 3;

        [Header("Long range scanner")]
        [SerializeField] List<int> costsForScanner;

        [Header("Expedition Retreat")]
        [SerializeField] List<int> costsForExpeditionRetreat;
        /// <summary>
        /// GetExpeditionRetreatPercent subtracts this from the default retreat loss once per level
        /// above 1.
        /// </summary>
        [SerializeField] float expieditionRetreatLossReductionPerUpgradeLevel = 0.25f;

        [Header("Squadron Locking")]
        [SerializeField] List<int> costsForSquadronsLockReduction;
        [SerializeField] List<float> squadronLockTimePerUpgradeLevel;

        #endregion serialized fields
        #endregion private stuff
    }

}
