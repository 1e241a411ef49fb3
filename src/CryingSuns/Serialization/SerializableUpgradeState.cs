/*
 * Serializable list of upgrade entries with lookups by upgrade type. A missing list or entry
 * yields level 0, and the maximum level falls back to the game configuration.
 */
using System;
using System.Collections.Generic;
using CryingSuns.PlayerStatus;

namespace CryingSuns.Serialization
{
    [Serializable]
    public struct SerializableUpgradeState : IDefinitionSubItem
    {
        public List<SerializableUpgradeItemState> items;

        /// <summary>
        /// Copies into a new list so the copy does not share the source's list, as a plain struct
        /// copy would; the source's items must not be null, since the List constructor rejects a
        /// null collection.
        /// </summary>
        public SerializableUpgradeState(SerializableUpgradeState _srcToCopy)
        {
            items = new List<SerializableUpgradeItemState>(_srcToCopy.items);
        }

        public int GetLevelForUpgradeItem(PlayerStatus.UpgradeType _upgradeType)
        {
            int level = 0;
            if (items != null)
            {
                foreach (SerializableUpgradeItemState state in items)
                {
                    // The first entry for the type wins; later duplicates are ignored.
                    if (state.upgradeKey == _upgradeType)
                    {
                        level = state.upgradeLevel;
                        break;
                    }
                }
            }

            return level;
        }

        public int GetMaxLevelForUpgradeItem(PlayerStatus.UpgradeType _upgradeType)
        {
            int maxLevel = GameConfig.ProdConfiguration.UpgradeConfiguration.GetMaxLevel(_upgradeType);

            if(items != null)
            {
                foreach(SerializableUpgradeItemState state in items)
                {
                    // A negative maxUpgradeLevel means the configured maximum is kept and the
                    // entry is skipped, so a later entry for the same type may still apply.
                    // Example: configured 3 with an entry of -1 gives 3, and with an entry of 5
                    // gives 5.
                    if(state.upgradeKey == _upgradeType && state.maxUpgradeLevel >= 0)
                    {
                        maxLevel = state.maxUpgradeLevel;
                        break;
                    }
                }
            }

            return maxLevel;
        }
    }
}
