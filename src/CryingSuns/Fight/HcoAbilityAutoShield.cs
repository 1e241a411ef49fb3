/*
 * Action ability that grants one shield point at a time, up to one above the owner's normal
 * maximum. The first point is given as soon as the ability is added, then one more after each full
 * configured interval. Taking damage restarts the charge. Charging is held at zero while the bonus
 * point is already present or the owner is in skirmish.
 */
using UnityEngine;

namespace CryingSuns.Fight
{
    public class HcoAbilityAutoShield : HcoAbility
    {
        public static int MAX_SHIELD = 1;
        public override float TimerDuration => GameConfig.Configuration.FightConfiguration.HcoAbilities.AutoShieldTimeBetweenDistribution;

        public HcoAbilityAutoShield(HexCellObject _hco) : base(HcoAbilityKind.Action, HcoAbilityName.AutoShield, _hco) { }

        protected override void OnAbilityAdded()
        {
            // This grants the first point at once instead of after a full interval.
            Act();
            hco.OnTakingDamages += OnTakingDamagesCb;
        }
        protected override void OnAbilityRemoved()
        {
            hco.OnTakingDamages -= OnTakingDamagesCb;
        }

        private void OnTakingDamagesCb(HexCellObject _hco, float _amount, IDamageSource _source)
        {
            ResetTimer();
        }

        protected override bool ShouldResetTimer()
        {
            return hco.CurrentShield == hco.MaxShield + MAX_SHIELD || hco.State == HcoState.skirmish;
        }

        protected override void Act()
        {
            if (hco.CurrentShield < hco.MaxShield + MAX_SHIELD)
            {
                hco.CurrentShield++;
            }
        }
    }
}
