/*
 * Passive ability that turns on decoy mode for its owner when added and stops it when removed,
 * using AbilityDecoy as the modifier name.
 */
using UnityEngine;

namespace CryingSuns.Fight
{
    public class HcoAbilityDecoy : HcoAbility
    {
        public HcoAbilityDecoy(HexCellObject _hco) : base(HcoAbilityKind.Passive, HcoAbilityName.Decoy, _hco) { }

        protected override void OnAbilityAdded()
        {
            hco.SetDecoy(this, HcoAttributeModifierName.AbilityDecoy, true);
        }
        protected override void OnAbilityRemoved()
        {
            hco.StopDecoy(this, HcoAttributeModifierName.AbilityDecoy);
        }
    }
}
