/*
 * Holds one static enemy battleship state field shared by all code. It keeps its default until
 * assigned.
 */
using CryingSuns.PlayerStatus;

namespace CryingSuns.Fight
{
    public static class FightData
    {
        public static BattleshipState enemyBattleship;
    }
}
