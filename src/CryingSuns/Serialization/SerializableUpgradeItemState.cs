/*
 * Serializable record pairing an UpgradeType key with its current and maximum level.
 */
using CryingSuns.PlayerStatus;

namespace CryingSuns.Serialization
{
    [System.Serializable]
    public struct SerializableUpgradeItemState
    {
        public UpgradeType upgradeKey;

        public int upgradeLevel;

        public int maxUpgradeLevel;
    }
}
