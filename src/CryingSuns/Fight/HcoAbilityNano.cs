/*
 * Passive ability that makes its owner unattackable: adding it clears canBeAttacked, and removing
 * it sets the flag to true whatever it was before.
 */
namespace CryingSuns.Fight
{
    public class HcoAbilityNano : HcoAbility
    {
        #region Init

        public HcoAbilityNano(HexCellObject _hco)
            : base(HcoAbilityKind.Passive, HcoAbilityName.Nano, _hco) { }

        #endregion


        #region Actions

        protected override void OnAbilityAdded()
            => this.hco.canBeAttacked = false;

        protected override void OnAbilityRemoved()
            => this.hco.canBeAttacked = true;

        #endregion
    }
}
