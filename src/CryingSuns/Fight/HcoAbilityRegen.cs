/*
 * Action ability that heals its owner by the configured RegenAmount each time it acts, without
 * going over LifeMax. Its timer restarts unless the owner is idle and below full life.
 */
using UnityEngine;

namespace CryingSuns.Fight
{
    public class HcoAbilityRegen : HcoAbility
    {
        #region Getters

        public override float TimerDuration => GameConfig.Configuration.FightConfiguration.HcoAbilities.RegenDelay;

        #endregion


        #region Init

        public HcoAbilityRegen(HexCellObject _hco)
            : base(HcoAbilityKind.Action, HcoAbilityName.Regen, _hco) { }


        #endregion

        #region Has Ability

        /// <summary>
        /// For example, moving, attacking or sitting at full life each restart the countdown.
        /// </summary>
        protected override bool ShouldResetTimer()
            => hco.State != HcoState.idle || hco.Life == hco.LifeMax;
        

        #endregion

        #region Action

        protected override void Act()
        {
            // Clamped to the missing life. With LifeMax 10, Life 8 and RegenAmount 5, min(5, 10 -
            // 8) = 2 brings Life to exactly 10.
            var realRegenAmount = Mathf.Min(
                GameConfig.Configuration.FightConfiguration.HcoAbilities.RegenAmount,
                hco.LifeMax - hco.Life);

            hco.Life += realRegenAmount;
        }

        #endregion
    }
}
