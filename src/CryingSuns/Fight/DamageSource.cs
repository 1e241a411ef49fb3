/*
 * Immutable value that describes where damage comes from and how it applies: whether it pierces
 * armor, whether field damage or the buffer is skipped, and a heat multiplier. Equality and
 * hashing look only at RealSource, so two instances with different flags but the same source count
 * as equal.
 */
using CryingSuns;

namespace CryingSuns.Fight
{
    public struct DamageSource : IDamageSource
    {
        public bool IsAbleToPierceArmor { get; private set; }

        public bool NoFieldDamage { get; private set; }

        public bool NoBuffer { get; private set; }

        public float HeatFactor { get; private set; }

        public object RealSource { get; private set; }

        public DamageSource(object _realSource, bool _isAbleToPierceArmor = true, bool _noFieldDamage = false, bool _noBuffer = false, float _heatFactor = 1f)
        {
            RealSource = _realSource;
            IsAbleToPierceArmor = _isAbleToPierceArmor;
            NoFieldDamage = _noFieldDamage;
            NoBuffer = _noBuffer;
            HeatFactor = _heatFactor;
        }

        public override bool Equals(object obj)
        {
            if (obj is DamageSource)
            {
                // The == here is on object, so it checks reference identity of the sources; the
                // flags and HeatFactor play no part in the result.
                return ((DamageSource)obj).RealSource == RealSource;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return RealSource.GetHashCode();
        }
    }
}
