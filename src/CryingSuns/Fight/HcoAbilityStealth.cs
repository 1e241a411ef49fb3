/*
 * Status ability that hides its owner while active. Activation applies a Stealth visibility
 * modifier, and deactivation removes it. The timer restarts when the owner takes damage, on every
 * projectile from its skirmish or ranged weapon, and while inactive in skirmish. Shots fired while
 * active have damage and heat multiplied by StealthDamageFactor. While active, time with an
 * adjacent enemy squadron builds up in discoverTimer, and reaching the configured discover time
 * deactivates stealth.
 */
using CryingSuns.Tools;

namespace CryingSuns.Fight
{
    public class HcoAbilityStealth : HcoAbility
    {
        /// <summary>
        /// Counts continuous time an enemy squadron stays adjacent while stealth is active. It is
        /// set back to 0 only when, while active, no enemy squadron is adjacent.
        /// </summary>
        public float discoverTimer;
        
        #region Getters

        public override float TimerDuration => GameConfig.Configuration.FightConfiguration.HcoAbilities.StealthDelay;

        #endregion

        #region Init

        /// <summary>
        /// Lets derived abilities reuse all of this behaviour under another ability name.
        /// </summary>
        protected HcoAbilityStealth(HexCellObject _hco, HcoAbilityName _abilityName)
            : base(HcoAbilityKind.Status, _abilityName, _hco) { }

        public HcoAbilityStealth(HexCellObject _hco)
            : this(_hco, HcoAbilityName.Stealth) { }

        #endregion

        #region Events

        protected override void OnAbilityAdded()
        {
            hco.OnTakingDamages += OnTakingDamagesCb;

            // Only weapons present when the ability is added are subscribed. The null checks let
            // units lacking either weapon still use the ability.
            if (hco.SkirmishWeapon != null)
                hco.SkirmishWeapon.OnProjectileCreated += OnProjectileCreatedCb;

            if (hco.RangedWeapon != null)
                hco.RangedWeapon.OnProjectileCreated += OnProjectileCreatedCb;
        }

        protected override void OnAbilityRemoved()
        {
            hco.OnTakingDamages -= OnTakingDamagesCb;

            if (hco.SkirmishWeapon != null)
                hco.SkirmishWeapon.OnProjectileCreated -= OnProjectileCreatedCb;

            if (hco.RangedWeapon != null)
                hco.RangedWeapon.OnProjectileCreated -= OnProjectileCreatedCb;
        }

        /// <summary>
        /// The boost is applied before the timer reset, so the shot fired while hidden is still
        /// multiplied even though firing restarts the countdown.
        /// </summary>
        private void OnProjectileCreatedCb(Weapon _weapon, Projectile _projectile)
        {
            if (IsActive)
            {
                _projectile.MulitplyDamages(GameConfig.Configuration.FightConfiguration.HcoAbilities.StealthDamageFactor);
                _projectile.MulitplyHeatFactor(GameConfig.Configuration.FightConfiguration.HcoAbilities.StealthDamageFactor);
            }

            ResetTimer();
        }

        private void OnTakingDamagesCb(HexCellObject _hco, float _amount, IDamageSource _source)
            => ResetTimer();

        #endregion

        protected override void Activate()
        {
            base.Activate();

            hco.SetVisibility(HcoAttributeModifierName.Stealth, this, false);
        }

        protected override void Deactivate()
        {
            base.Deactivate();

            hco.StopVisibility(HcoAttributeModifierName.Stealth, this);
        }

        public override void Update(float _deltaTime)
        {
            base.Update(_deltaTime);

            if (!IsActive && hco.State == HcoState.skirmish)
                this.ResetTimer();

            if (IsActive)
            {
                if (!hco.MainCell.EveryHcoNeighbors(
                        _neighbour =>
                        {
                            // The opposing team is derived from the owner's team, so any team
                            // other than player is treated as fighting the player.
                            var neighbourTeam = hco.Team == PlayerStatus.Team.player ? PlayerStatus.Team.enemy : PlayerStatus.Team.player;
                            // The predicate holds for every neighbour that is not an enemy
                            // squadron, so a false result from EveryHcoNeighbors means at least
                            // one enemy squadron is adjacent.
                            return !(_neighbour is HcoSquadron && _neighbour.Team == neighbourTeam);
                        }, 1))
                {
                    // For example, with a discover time of 2 and a delta of 0.5, four consecutive
                    // frames next to an enemy squadron end stealth.
                    discoverTimer += _deltaTime;
                    if (discoverTimer >= GameConfig.Configuration.FightConfiguration.HcoAbilities.SquadronAbilityStealthDiscoverTime)
                    {
                        Deactivate();
                    }
                }
                else
                {
                    discoverTimer = 0;
                }
            }
        }
    }
}
