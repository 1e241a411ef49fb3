/*
 * Maps each UpgradeType to a sort key used to order upgrade lists. Keys are floats, so a type can
 * be slotted between two others, as HeatCapacitor at 3.5 sits between 3 and 4.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.PlayerStatus {
    public static class UpgradeTypeExtensions {
        public static float GetOrder(this UpgradeType _upgradeType) {
            switch (_upgradeType) {
                case UpgradeType.HullBar: return 1;
                case UpgradeType.Hull: return 2;
                case UpgradeType.HullSupportDock: return 3;
                case UpgradeType.HeatCapacitor: return 3.5f;
                case UpgradeType.SquadronDock: return 4;
                case UpgradeType.SquadronsSupportDock: return 5;
                case UpgradeType.SquadronLockReduction: return 6;
                case UpgradeType.WeaponDock: return 7;
                case UpgradeType.WeaponsSupportDock: return 8;
                case UpgradeType.Refuel: return 9;
                case UpgradeType.LongRangeScanner: return 10;
                case UpgradeType.ExpeditionImprovedRetreat: return 11;
                // Unmapped types fail an assertion and return int.MaxValue, so they sort after
                // every mapped type.
                default: Assert.IsFalse(true, $"GetOrder do not implement upgradeType {_upgradeType}"); return int.MaxValue;
            }
        }
    }
}
