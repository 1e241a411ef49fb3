/*
 * Tracks the current level of every upgrade type for one battleship and converts those levels to
 * and from save data. The constructor creates one item per UpgradeType at level 0. Each item's cap
 * is the global configured maximum, or a lower per-ship value from the battleship definition.
 * Items are sorted by GetOrder. Within this class, levels change only in ApplyOneUpgrade, which
 * ApplyMultipleUpgradesOfType and LoadFromData both go through. Each step raises OnLevelUpgraded,
 * or OnMaxUpgradeLevelReached when a step is refused at the cap. ToSerializableData snapshots
 * levels and caps, and the enumerator exposes items in the sorted order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CryingSuns.Fight;
using UnityEngine.Events;
using UnityEngine.Assertions;
using CryingSuns.Serialization;

namespace CryingSuns.PlayerStatus {
    [Serializable]
    public class UpgradeModel : IEnumerable<UpgradeItem> {
        /// <summary>
        /// The reference is readonly, but the list and its items can still be changed by callers.
        /// After construction its order follows GetOrder.
        /// </summary>
        readonly public List<UpgradeItem> upgradesLevels = new List<UpgradeItem>();

        BattleshipDefinition battleshipDef;
        public UnityAction<UpgradeItem> OnLevelUpgraded;
        public UnityAction<UpgradeItem> OnMaxUpgradeLevelReached;

        public UpgradeModel(BattleshipDefinition _battleshipDef) {
            battleshipDef = _battleshipDef;
            // One entry per declared enum value, so GetUpgradeItem finds a match for any defined
            // UpgradeType.
            foreach(UpgradeType currentType in Enum.GetValues(typeof(UpgradeType))) {
                int maxLevelForUpgrade = GetMaxLevelForUpgrade(currentType, battleshipDef);
                upgradesLevels.Add(new UpgradeItem(currentType, maxLevelForUpgrade, 0));
            }

            // List.Sort is not stable, so types sharing an order value may end up in either
            // relative order. Types GetOrder doesn't map get int.MaxValue and sort last.
            upgradesLevels.Sort((UpgradeItem itemA, UpgradeItem itemB) => { 
                return itemA.Type.GetOrder().CompareTo(itemB.Type.GetOrder()); 
            });
        }

        /// <summary>
        /// Recomputes the cap from the ship definition rather than reading the item's MaxLevel; for
        /// example, cap 4 and current level 1 give 3.
        /// </summary>
        public int GetNumberOfUpgradesToReachMax(UpgradeType _type) {
            int maxLevelForUpgrade = GetMaxLevelForUpgrade(_type, battleshipDef);
            int currentLevelForType = GetUpgradeCurrentLevel(_type);
            return (maxLevelForUpgrade-currentLevelForType);
        }

        /// <summary>
        /// -1 means no per-ship override, and only the first entry matching the type counts.
        /// Example: global 5 with a ship entry of 3 gives 3. A ship entry of 7 fails the assertion,
        /// and Math.Min still clamps it to 5. A ship entry of -1 is itself read as no override.
        /// </summary>
        int GetMaxLevelForUpgrade(UpgradeType _type, BattleshipDefinition _battleshipDef) {
            int globalMaxLevel = GameConfig.ProdConfiguration.UpgradeConfiguration.GetMaxLevel(_type);
            int specificMaxLevel = -1;
            int result = globalMaxLevel;

            if (_battleshipDef.Upgrades.items != null) {
                foreach (SerializableUpgradeItemState itemState in _battleshipDef.Upgrades.items) {
                    if (itemState.upgradeKey == _type) {
                        specificMaxLevel = itemState.maxUpgradeLevel;
                        break;
                    }
                }
            }

            if (specificMaxLevel != -1) {
                Assert.IsTrue(specificMaxLevel <= globalMaxLevel, $"{_battleshipDef.Id} : specific max level ({specificMaxLevel}) for upgrade {_type.ToString()} is greater than global max level for this type ({globalMaxLevel})");
                result = Math.Min(globalMaxLevel, specificMaxLevel);
            }
            
            return result;
        }

        public int GetUpgradeCurrentLevel(UpgradeType _type) {
            return GetUpgradeItem(_type).CurrentLevel;
        }

        public UpgradeItem GetUpgradeItem(UpgradeType _type) {
            // Returns null for a value that isn't in the list, which makes GetUpgradeCurrentLevel
            // throw.
            return upgradesLevels.Find((UpgradeItem _item) => { return _item.Type == _type; });
        }

        /// <summary>
        /// Parsing ignores case; a string that doesn't parse as an UpgradeType returns 0 instead of
        /// raising an error.
        /// </summary>
        public static float GetAverageUpgradeCostForType(string _typeAsString) {
            UpgradeType upgradeType;
            if (Enum.TryParse<UpgradeType>(_typeAsString, true, out upgradeType)) {
                return GetAverageUpgradeCostForType(upgradeType);
            }
            return 0;
        }

        /// <summary>
        /// Plain mean of the configured per-level costs; for example, 10, 20 and 30 give 20. An
        /// empty cost list makes the float division 0/0, which is NaN.
        /// </summary>
        static float GetAverageUpgradeCostForType(UpgradeType _type) {
            int costSum = 0;
            List<int> costs = GameConfig.Configuration.UpgradeConfiguration.GetCosts(_type);
            foreach(int cost in costs) {
                costSum += cost;
            }
 
            return (float)costSum / (float)costs.Count;
        }

        public void ApplyMultipleUpgradesOfType(UpgradeType _type, int _numberOfUpgrade) {
            for(int index = 0; index < _numberOfUpgrade; index++) {
                ApplyOneUpgrade(_type);
            }
        }

        public void ApplyOneUpgrade(UpgradeType _type) {
            // An undefined value (such as an int cast to the enum) or a missing item only trips an
            // assertion. When Unity assertions are compiled out, the call then does nothing.
            if (Enum.IsDefined(typeof(UpgradeType), _type)) {
                UpgradeItem currentUpgrade = upgradesLevels.Find((UpgradeItem _item) => {
                    return _item.Type == _type;
                });

                if (currentUpgrade != null) {
                    // If the next level isn't allowed, the max-level event fires only when the
                    // item reports being at its cap; otherwise nothing happens.
                    if (currentUpgrade.CanChangeToLevel(currentUpgrade.CurrentLevel+1)) {
                        currentUpgrade.CurrentLevel++;
                        OnLevelUpgraded?.Invoke(currentUpgrade);
                    }
                    else if(currentUpgrade.IsAtMaxLevel) {
                        OnMaxUpgradeLevelReached?.Invoke(currentUpgrade);
                    }
                            
                }
                else {
                    Assert.IsNotNull(currentUpgrade, "Trying to load upgradeType " + _type + " but could not find it");
                }
            }
            else {
                Assert.IsTrue(false, "Trying to load upgradeType " + _type + " is not defined");
            }
        }

        public IEnumerator<UpgradeItem> GetEnumerator() {
            return upgradesLevels.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return upgradesLevels.GetEnumerator();
        }

        /// <summary>
        /// Replays each saved level one step at a time on top of the current levels, so it expects
        /// a freshly constructed model, and every step raises the usual events. The saved
        /// maxUpgradeLevel is not read; caps come from the ship definition. A null items list makes
        /// the foreach throw.
        /// </summary>
        public void LoadFromData(SerializableUpgradeState _upgrades) {
            foreach (SerializableUpgradeItemState itemState in _upgrades.items) {
                for(int index=0; index<itemState.upgradeLevel; index++) {
                    ApplyOneUpgrade(itemState.upgradeKey);
                }
            }
        }
        
        /// <summary>
        /// Writes one entry per item in list order, including its cap.
        /// </summary>
        public SerializableUpgradeState ToSerializableData() {
            SerializableUpgradeState memento = new SerializableUpgradeState();
            memento.items = new List<SerializableUpgradeItemState>();
            foreach (UpgradeItem item in upgradesLevels) {
                SerializableUpgradeItemState itemMemento = new SerializableUpgradeItemState();
                itemMemento.upgradeKey = item.Type;
                itemMemento.upgradeLevel = item.CurrentLevel;
                itemMemento.maxUpgradeLevel = item.MaxLevel;
                memento.items.Add(itemMemento);
            }
            return memento;
        }
    }
}
