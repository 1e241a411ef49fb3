/*
 * Action ability that, when its timer fires, creates a non-wrecked squadron from the configured
 * ReplicantSquadronId on the owner's main cell. It marks that squadron Krafted and sends it to the
 * nearest cell with space. The timer restarts whenever the owner takes damage and while it is
 * neither idle nor moving. The damage handler is hooked when the ability is added and unhooked
 * when it is removed.
 */
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns.Fight
{
    public class HcoAbilityReplicant : HcoAbility
    {
        public const int MAX_SHIELD = 3;

        #region Getters

        public override float TimerDuration => GameConfig.Configuration.FightConfiguration.HcoAbilities.ReplicantDelay;

        #endregion

        #region Init

        public HcoAbilityReplicant(HexCellObject _hco)
            : base(HcoAbilityKind.Action, HcoAbilityName.Replicant, _hco) { }

        #endregion

        #region Events

        protected override void OnAbilityAdded()
            => hco.OnTakingDamages += OnTakingDamagesCb;

        protected override void OnAbilityRemoved()
            => hco.OnTakingDamages -= OnTakingDamagesCb;

        private void OnTakingDamagesCb(HexCellObject _hco, float _amount, IDamageSource _source)
            => ResetTimer();

        #endregion

        #region Has Ability

        /// <summary>
        /// Idle and moving are the only states in which the countdown can progress.
        /// </summary>
        protected override bool ShouldResetTimer() => this.hco.State != HcoState.idle && this.hco.State != HcoState.moving;

        #endregion


        #region Action

        protected override void Act()
        {
            HcoSquadron replicant = HcoSquadronFactory.CreateFromDefinition(
                hco.Team, hco.MainCell, GameConfig.Configuration.FightConfiguration.HcoAbilities.ReplicantSquadronId, 
                _isWrecked: false);

            replicant.AddModifier(HcoAttributeModifierName.Krafted.ToString(), this, HcoAttribute.Krafted, AttributeModifierType.Set, 1, -1);

            // The replicant is created on the owner's own cell and then sent to
            // GetNearestWithSpace from there.
            HexCell closest = hco.MainCell.GetNearestWithSpace();
            replicant.MoveTo(closest, false);
        }

        #endregion
    }
}
