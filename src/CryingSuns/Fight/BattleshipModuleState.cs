/*
 * Module state, from Intact at 0 through Damaged to Destroyed at 2.
 */
namespace CryingSuns.Fight
{
    public enum BattleshipModuleState
    {
        Intact,
        Damaged,
        Destroyed
    }
}
