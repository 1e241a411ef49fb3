/*
 * Serializable pair of a weapon key, tagged with the BattleshipWeapons database, and a dock index.
 */
using System;

namespace CryingSuns.Serialization
{
    [Serializable]
    public struct SerializableWeaponState
    {
        [GenericDatabaseId(DatabaseType.BattleshipWeapons, true)]
        public string weaponKey;

        public int dockIndex;
    }
}
