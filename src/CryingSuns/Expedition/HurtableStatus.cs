/*
 * Three health states; Healthy is 0 and the default.
 */
namespace CryingSuns.Expedition
{
    public enum HurtableStatus
    {
        Healthy,
        Injured,
        OutOfCombat
    }
}
