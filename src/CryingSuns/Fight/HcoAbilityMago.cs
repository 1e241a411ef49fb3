/*
 * Action ability that teleports its owner to its destination cell and then triggers a named Wwise
 * sound link. It can only act while the owner has a path to follow. Its timer is restarted while a
 * guerilla engagement is active or the owner is in skirmish. The timer runs faster when the owner
 * team's battleship carries the QuickUndeployer auxiliary system and that system applies to this
 * owner.
 */
using CryingSuns.PlayerStatus;
using UnityEngine;
using static CryingSuns.PlayerStatus.AuxiliarySystemType;
using CryingSuns.Tools.Audio;


namespace CryingSuns.Fight
{
    public class HcoAbilityMago : HcoAbility
    {
        #region Getters

        /// <summary>
        /// Reads the same MagoDelay value that HcoAbilityName.Delay returns for Mago.
        /// </summary>
        public override float TimerDuration => GameConfig.Configuration.FightConfiguration.HcoAbilities.MagoDelay;

        public override float TimerSpeedFactor
        {
            get
            {
                // Both conditions must hold for the faster factor to apply. Otherwise the factor
                // is 1 and the timer runs at normal speed.
                if (Battlefield.Instance.GetBattleship(hco.Team).BattleshipState.HasAuxiliarySystemType(QuickUndeployer) && AuxSysQuickUndeployer.IsApplicableTo(hco))
                    return GameConfig.Configuration.AuxiliarySystemsConfig.QuickUndeploySpeedFactor;

                return 1f;
            }
        }

        #endregion

        #region Init

        public HcoAbilityMago(HexCellObject _hco)
            : base(HcoAbilityKind.Action, HcoAbilityName.Mago, _hco) { }

        #endregion

        #region Has Ability

        /// <summary>
        /// Keeps the countdown from completing while the owner is in close combat.
        /// </summary>
        protected override bool ShouldResetTimer()
            => this.hco.HasGuerillaEngaged() || hco.State == HcoState.skirmish;

        protected override bool CanAct()
            => base.CanAct()
               && this.hco.HasAPathToFollow();

        #endregion

        #region Action

        protected override void Act()
        {
            hco.TeleportTo(hco.DestinationCell);
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Wea_SpaceBender_Impact);
        }

        public override void Update(float _deltaTime)
        {
            base.Update(_deltaTime);

            // Besides whatever base.Update does, this calls Act directly whenever CanAct holds and
            // the owner's destination was neither set by the user nor comes from a chase.
            if (CanAct() && !hco.HasUserDefinedDestination && !hco.IsChasing)
                Act();
        }

        #endregion
    }
}
