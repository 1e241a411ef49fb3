/*
 * Passive ability that turns on guerilla mode for its owner when added and stops it when removed,
 * passing itself and the AbilityGuerilla modifier name to both calls.
 */
using UnityEngine;
using UnityEngine.Events;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;

namespace CryingSuns.Fight
{
    public class HcoAbilityGuerilla : HcoAbility
    {
        public HcoAbilityGuerilla(HexCellObject _hco) : base(HcoAbilityKind.Passive, HcoAbilityName.Guerilla, _hco) { }

        protected override void OnAbilityAdded()
        {
            hco.SetGuerilla(this, HcoAttributeModifierName.AbilityGuerilla, true);
        }
        protected override void OnAbilityRemoved()
        {
            hco.StopGuerilla(this, HcoAttributeModifierName.AbilityGuerilla);
        }
    }
}
