/*
 * Passive ability that slows whatever its owner damages. On each OnDamageDealt it removes any
 * Stasis modifier from the damaged object and applies a rate-of-fire factor and a speed factor,
 * both keyed Stasis with this ability as source. Both last StatisEffectDuration. No team or type
 * check is made on the damaged object.
 */
using CryingSuns.Tools;

namespace CryingSuns.Fight
{
    public class HcoAbilityStasis : HcoAbility
    {
        #region Getters
        
        private float StatisSpeedFactor => GameConfig.Configuration.FightConfiguration.HcoAbilities.StasisSpeedFactor;

        private float StatisFireRateFactor => GameConfig.Configuration.FightConfiguration.HcoAbilities.StatisFireRateFactor;

        private float StatisEffectDuration => GameConfig.Configuration.FightConfiguration.HcoAbilities.StasisEffectDuration;

        #endregion

        #region Init
        public HcoAbilityStasis(HexCellObject _hco)
            : base(HcoAbilityKind.Passive, HcoAbilityName.Stasis, _hco) { }

        #endregion

        #region Events

        public void OnDamageDealtCb(Projectile _projectile, HexCellObject _damagedHco)
        {
            // this clean previous effect start time so that the countdown restart from ZERO
            _damagedHco.RemoveModifierFrom(HcoAttributeModifierName.Stasis.ToString());

            // The fire-rate and speed effects share the Stasis key and duration, so a later hit
            // clears and restarts both together.
            _damagedHco.AddRateOfFireFactor(
                _source: this,
                _key: HcoAttributeModifierName.Stasis,
                _factor: StatisFireRateFactor,
                _duration: StatisEffectDuration);

            _damagedHco.AddSpeedFactor(HcoAttributeModifierName.Stasis, this, StatisSpeedFactor, StatisEffectDuration);

        }

        protected override void OnAbilityAdded()
            => this.hco.OnDamageDealt += OnDamageDealtCb;

        protected override void OnAbilityRemoved()
            => this.hco.OnDamageDealt -= OnDamageDealtCb;

        #endregion

    }
}
