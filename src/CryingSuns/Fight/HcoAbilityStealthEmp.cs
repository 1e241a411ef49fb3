/*
 * Passive ability that fires an EMP when its owner becomes visible. It listens to the owner's
 * attribute changes, and when Visibility goes from 0 to 1 it stuns nearby enemies for
 * StealthEmpDuration. It then requests the "effect-emp-1" effect at the owner's position. It skips
 * this when no Battlefield instance exists or the owner is being removed. A pooled list holds the
 * neighbours for the duration of one EMP.
 */
using CryingSuns.Tools;

namespace CryingSuns.Fight
{
    public class HcoAbilityStealthEmp : HcoAbility
    {
        #region Init

        public HcoAbilityStealthEmp(HexCellObject _hco)
            : base(HcoAbilityKind.Passive, HcoAbilityName.StealthEmp, _hco) { }

        #endregion
        #region Events

        protected override void OnAbilityAdded()
            => this.hco.attributes.OnAttributeChanged += OnAttributeChangedCb;

        private void OnAttributeChangedCb(HcoAttribute _attributeChanged, float _previousValue, float currentValue)
        {
            // The values are compared exactly against 0 and 1, so only a full switch from hidden
            // to visible triggers. The state check avoids firing while the owner is being removed.
            if(_attributeChanged == HcoAttribute.Visibility 
               && _previousValue == 0
               && currentValue == 1
               && Battlefield.HasInstance
               && hco.State != HcoState.beingRemoved)
            {
                Emp();
            }
        }

        protected override void OnAbilityRemoved()
            => this.hco.attributes.OnAttributeChanged -= OnAttributeChangedCb;

        #endregion

        #region Ability

        private void Emp()
        {
            HcoAbilitySettings abilitySettings = GameConfig.Configuration.FightConfiguration.HcoAbilities;
            var enemies = PoolList<HexCellObject>.Reserve();

            // Neighbours within the 0 to 1 range are gathered. The loop below excludes the owner
            // itself and anything that is not an enemy.
            this.hco.MainCell.FillWithHcoNeighbors(enemies, 0, 1);
            
            foreach(var enemy in enemies)
            {
                if(enemy != hco && hco.IsEnemyOf(enemy))
                {
                    enemy.Stun(this, abilitySettings.StealthEmpDuration, HcoAttributeModifierSubName.Emp);
                }
            }

            // Returns the list to the pool once the loop is done with it. It must not be used
            // after this.
            PoolList<HexCellObject>.Free(enemies);

            Battlefield.Instance.RequireEffect("effect-emp-1", hco.MainCell.Position);
        }

        #endregion
    }
}
