/*
 * Passive ability that gives its owner an on-death damage modifier sized by tier: base plus
 * per-tier amount times tier, so base 10, per tier 5 and tier 3 give 25.
 */
namespace CryingSuns.Fight
{
    public class HcoAbilityKamikaze : HcoAbility
    {
        public HcoAbilityKamikaze(HexCellObject _hco) : base(HcoAbilityKind.Passive, HcoAbilityName.Kamikaze, _hco) { }

        public static float Damages(int _tier)
        {
            FightConfiguration config = GameConfig.Configuration.FightConfiguration;
            return config.HcoAbilities.KamikazeDamagesBase + config.HcoAbilities.KamikazeDamagesPerTier * _tier;
        }

        protected override void OnAbilityAdded()
        {
            // The amount is fixed from the tier at the moment the ability is added.
            hco.AddModifier(HcoAttributeModifierName.DamageOnDeath.ToString(), this, HcoAttribute.DamageOnDeath, CryingSuns.Tools.AttributeModifierType.Add, Damages(hco.Tier));
        }
        protected override void OnAbilityRemoved()
        {
        }
    }
}
