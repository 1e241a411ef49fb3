/*
 * Asset-menu-creatable GenericDatabase that stores BattleshipWeaponDefinition entries.
 */
using UnityEngine;


namespace CryingSuns.Fight
{
    [CreateAssetMenu(fileName = "BattleshipWeaponDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Battleship Weapon Database")]
    public class BattleshipWeaponDatabase : GenericDatabase<BattleshipWeaponDefinition> { }
}
