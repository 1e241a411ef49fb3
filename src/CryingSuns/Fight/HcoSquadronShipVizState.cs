/*
 * Five visual states for a squadron ship; Idle is 0 and the default.
 */
namespace CryingSuns.Fight
{
    public enum HcoSquadronShipVizState
    {
        Idle,
        Stabilizing,
        Moving,
        Delayed,
        Orienting
    }
}
