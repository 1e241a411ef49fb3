/*
 * Serializable unlock record that stores the unlock time as a string, unlike UnlockItem's
 * DateTime.
 */
namespace CryingSuns.Serialization
{
    [System.Serializable]
    public struct SerializableUnlockItemData
    {
        public string unlockKey;
        public string unlockedAt;
    }
}
