/*
 * Three weapon attribute keys, numbered 0 to 2.
 */
namespace CryingSuns.Fight
{
    public enum WeaponAttributes
    {
        ReloadSpeedFactor,
        HeatFactor,
        EffectLastingFactor
    }
}
