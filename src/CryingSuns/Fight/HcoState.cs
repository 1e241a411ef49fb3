/*
 * HCO states numbered 0 to 4; idle comes first and is the default.
 */
namespace CryingSuns.Fight
{
    public enum HcoState
    {
        idle,
        moving,
        skirmish,
        fleeing,
        beingRemoved
    }
}
