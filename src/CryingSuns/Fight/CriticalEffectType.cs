/*
 * Three critical effects, numbered 0 to 2.
 */
namespace CryingSuns.Fight
{
    public enum CriticalEffectType
    {
        damages,
        breach,
        fire
    }
}
