/*
 * Defines a Unity asset type that stores battleground definitions through the shared generic
 * database base.
 */
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns
{
    [CreateAssetMenu(fileName = "BattlegroundDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Battleground Database")]
    public class BattlegroundDatabase : GenericDatabase<BattlegroundDefinition>
    {
    }
}
