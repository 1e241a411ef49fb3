/*
 * An asset type that lists battleship definitions; all of its behaviour comes from the generic
 * database base class.
 */
using UnityEngine;
using CryingSuns;
using CryingSuns.PlayerStatus;

namespace CryingSuns.Fight
{
    [CreateAssetMenu(fileName = "BattleshipDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Battleship Database")]
    public class BattleshipDatabase : GenericDatabase<BattleshipDefinition>
    {

    }
}
