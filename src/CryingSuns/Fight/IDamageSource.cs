/*
 * Three read-only flags and a heat factor that any damage source exposes.
 */
namespace CryingSuns.Fight
{
    public interface IDamageSource
    {
        bool IsAbleToPierceArmor { get; }
        bool NoFieldDamage { get; }
        bool NoBuffer { get; }
        float HeatFactor { get; }
    }
}
