/*
 * A weapon unit aboard a battleship. Its fire rate is not stored: each read fetches the weapon's
 * configuration entry from the weapons database, using the unit's id as the key.
 */
using CryingSuns.Fight;
using UnityEngine.Assertions;

namespace CryingSuns.PlayerStatus
{
    [System.Serializable]
    public class BattleshipWeaponState : FleetUnitState, IBattleshipWeapon
    {
        public float FireBySecond => GetDefinition().FireBySecond;
        /// <summary>
        /// The base rate is the same value as the current rate, because nothing here changes it.
        /// </summary>
        public float BaseFireBySecond => FireBySecond;

        public BattleshipWeaponState(string _weaponKey, BattleshipState _bs) : base(_weaponKey, _bs)
        {
        }

        public override GenericDefinition GetGenericDefinition()
        {
            return GetDefinition();
        }
        public BattleshipWeaponDefinition GetDefinition()
        {
            BattleshipWeaponDefinition returned = GameConfig.GetDefinition<BattleshipWeaponDefinition>(DatabaseType.BattleshipWeapons, Id, null);
            // Fails when no entry matches the id. If Unity assertions are compiled out, the null
            // is returned to the caller instead.
            Assert.IsNotNull(returned, "Unable to find def for weapon with id:" + Id);
            return returned;
        }
    }
}
