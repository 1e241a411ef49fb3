/*
 * Action ability that, each time it acts, adds one shield point to each neighbouring ally squadron
 * or ability holder. It only does so while that unit's shield is below its MaxShield plus
 * MAX_SHIELD. The timer restarts when the owner takes damage, while it has a path to follow, and
 * while no neighbour qualifies. Act and HasNoShieldReceiver apply the same eligibility test.
 */
using CryingSuns.Tools;

namespace CryingSuns.Fight
{
    public class HcoAbilityShieldGenerator : HcoAbility
    {
        /// <summary>
        /// Extra shield allowed above a unit's own MaxShield. With MaxShield 2 the generator raises
        /// shields up to 3. The description also shows this value.
        /// </summary>
        public static int MAX_SHIELD = 1;
        #region Getters

        public override float TimerDuration => GameConfig.Configuration.FightConfiguration.HcoAbilities.ShieldGeneratorTimeBetweenDistribution;

        #endregion


        #region Init

        public HcoAbilityShieldGenerator(HexCellObject _hco)
            : base(HcoAbilityKind.Action, HcoAbilityName.ShieldGenerator, _hco) { }

        #endregion

        #region Events

        protected override void OnAbilityAdded()
            => hco.OnTakingDamages += OnTakingDamagesCb;

        protected override void OnAbilityRemoved()
            => hco.OnTakingDamages -= OnTakingDamagesCb;

        private void OnTakingDamagesCb(HexCellObject _hco, float _amount, IDamageSource _source)
            => ResetTimer();
            
        #endregion

        #region Has ability

        protected override bool ShouldResetTimer()
            => hco.HasAPathToFollow() || HasNoShieldReceiver();
        

        #endregion

        #region Action

        protected override void Act()
        {
            // The increment is a side effect of the predicate. Returning true for each neighbour
            // keeps the overall result true.
            hco.MainCell.EveryHcoNeighbors(_hco => { if (hco.IsAllyOf(_hco) && _hco.CurrentShield < _hco.MaxShield + MAX_SHIELD && (_hco is HcoSquadron || _hco is HcoAbilityHolder)) _hco.CurrentShield++; return true; }, 1);
        }

        private bool HasNoShieldReceiver()
        {
            // True when every neighbour fails the eligibility test that Act uses, so change both
            // conditions together.
            return hco.MainCell.EveryHcoNeighbors(_hco =>
            {
                return !(hco.IsAllyOf(_hco) && _hco.CurrentShield < _hco.MaxShield + MAX_SHIELD &&
                         (_hco is HcoSquadron || _hco is HcoAbilityHolder));
            }, 1);
        }

        #endregion
    }
}
