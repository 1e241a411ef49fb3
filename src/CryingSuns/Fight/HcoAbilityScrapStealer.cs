/*
 * Passive ability that turns damage dealt by its owner's projectiles to battleship parts into
 * stolen scrap. The amount is capped per ability instance by a maximum that grows with the owner's
 * tier. The result is added to or taken from the shared Battlefield.stolenScrapForPlayer,
 * depending on which team was hit. The handler is hooked to the owner's OnDamageDealt on add and
 * unhooked on remove.
 */
using CryingSuns.PlayerStatus;
using UnityEngine;

namespace CryingSuns.Fight
{
    public class HcoAbilityScrapStealer : HcoAbility
    {
        #region Getters

        /// <summary>
        /// MaxScrap = base + perTier * tier. For example, base 10, perTier 5 and tier 2 give 20.
        /// GetMaxScrapForTier applies the same formula to an explicit tier for descriptions.
        /// </summary>
        private float MaxScrap => GameConfig.Configuration.FightConfiguration.HcoAbilities.ScrapStealerMaxBase +
                                  GameConfig.Configuration.FightConfiguration.HcoAbilities.ScrapStealerMaxByTier * hco.Tier;

        private float ScrapStolenByDamage => GameConfig.Configuration.FightConfiguration.HcoAbilities.ScrapStealerScrapStolenByDamage;

        #endregion

        #region Members

        /// <summary>
        /// Running total for this instance. It starts at 0 and grows until it reaches MaxScrap.
        /// </summary>
        private float currentStolenSrap;

        #endregion
        
        #region Init

        public HcoAbilityScrapStealer(HexCellObject _hco)
            : base(HcoAbilityKind.Passive, HcoAbilityName.ScrapStealer, _hco) { }

        public static float GetMaxScrapForTier(int _tier)
        {
            HcoAbilitySettings abilities = GameConfig.Configuration.FightConfiguration.HcoAbilities;
            return abilities.ScrapStealerMaxBase + abilities.ScrapStealerMaxByTier * _tier;
        }

        public void OnDamageDealtCb(Projectile _projectile, HexCellObject _damagedHco)
        {
            // Damage to anything other than a battleship part steals nothing.
            if (_damagedHco is HcoBattleshipPart)
            {
                // For example, a factor of 0.5 and 8 damage give 4. If 18 has already been stolen
                // against a MaxScrap of 20, the clamp below lowers this to 2, and any later hit
                // adds 0.
                var stolenAmount = ScrapStolenByDamage * _projectile.Damages;

                if (currentStolenSrap + stolenAmount > MaxScrap)
                    stolenAmount = MaxScrap - currentStolenSrap;

                currentStolenSrap += stolenAmount;

                // If the player's part is hit, the player's stolen total drops. A hit on any other
                // team's part raises it.
                if (_damagedHco.Team == Team.player)
                    Battlefield.stolenScrapForPlayer -= stolenAmount;
                else
                    Battlefield.stolenScrapForPlayer += stolenAmount;
            }
        }

        #endregion

        #region Events

        protected override void OnAbilityAdded()
            => this.hco.OnDamageDealt += OnDamageDealtCb;

        protected override void OnAbilityRemoved()
            => this.hco.OnDamageDealt -= OnDamageDealtCb;

        #endregion
    }
}
