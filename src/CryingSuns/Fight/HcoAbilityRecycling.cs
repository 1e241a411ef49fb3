/*
 * Action ability that, when its timer fires, marks its owner as being removed and spawns wrecked
 * squadrons on the owner's main cell. It reads the squadron count, life and squadron id from the
 * officer configuration using the tier set by InitTier. Each spawned squadron gets an Invincible
 * modifier and a Krafted modifier from this ability. Its timer is never reset by state, so it
 * counts down regardless of what the owner does.
 */
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns.Fight
{
    public class HcoAbilityRecycling : HcoAbility
    {
        #region Members

        /// <summary>
        /// Tier is 1-based and read as tier - 1. If InitTier is never called it stays 0, and -1 is
        /// passed to the configuration lookups.
        /// </summary>
        private int tier;

        #endregion

        #region Getters

        public override float TimerDuration => GameConfig.Configuration.FightConfiguration.HcoAbilities.RecyclingDelay;

        #endregion

        #region Init

        public HcoAbilityRecycling(HexCellObject _hco) 
            : base(HcoAbilityKind.Action, HcoAbilityName.Recycling, _hco) { }

        #endregion

        #region Has Ability

        protected override bool ShouldResetTimer() => false;


        #endregion

        #region Action

        public void InitTier(int _tier)
            => this.tier = _tier;

        protected override void Act()
        {
            OfficerConfiguration config = GameConfig.Configuration.OfficerConfiguration;
            // The owner is moved to beingRemoved before its replacements are created on its main
            // cell.
            hco.ChangeState(HcoState.beingRemoved);
            var recycledLife = config.GetRecycledLife(tier - 1);
            var recycledCount = config.GetRecycledCount(tier - 1);
            var recycledSquadronId = config.GetRecycledSquadronId(tier - 1);

            for (var i = 0; i < recycledCount; i++)
            {
                // With a count of 0 or less the loop does nothing, and the owner is still removed.
                var squadron = Battlefield.Instance.CreateSquadron(new SquadronConfiguration(hco.MainCell.Coords, new[] { recycledSquadronId }), hco.Team, recycledLife);
                squadron.Wrecked = true;
                // Both modifiers are keyed by modifier name with this ability as source.
                // Invincible gets 1.5 as its last argument and Krafted gets -1.
                squadron.AddModifier(HcoAttributeModifierName.Invincible.ToString(), this, HcoAttribute.Invincibility, AttributeModifierType.Set, 1, 1.5f);
                squadron.AddModifier(HcoAttributeModifierName.Krafted.ToString(), this, HcoAttribute.Krafted, AttributeModifierType.Set, 1, -1);
            }
        }

        #endregion

    }
}
