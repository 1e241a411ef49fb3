/*
 * Passive ability with no behaviour beyond the base class.
 */
using UnityEngine;

namespace CryingSuns.Fight
{
    public class HcoAbilityBasicTechnology : HcoAbility
    {
        public HcoAbilityBasicTechnology(HexCellObject _hco) : base(HcoAbilityKind.Passive, HcoAbilityName.BasicTechnology, _hco) { }
    }
}
