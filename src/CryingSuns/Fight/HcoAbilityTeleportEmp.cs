/*
 * A passive ability that stuns enemy objects around its holder's cell each time the holder
 * teleports. The pulse fires only if the holder had a user-defined destination and is not a
 * squadron that should effectively undeploy. The teleport handler is hooked on add and unhooked on
 * remove. The pulse gathers neighbours into a pooled list, frees it, then plays the EMP effect at
 * the holder's cell.
 */
using System.Collections.Generic;
using CryingSuns.Tools;

namespace CryingSuns.Fight {
  public class HcoAbilityTeleportEmp : HcoAbility {
    public HcoAbilityTeleportEmp(HexCellObject _hco) : base(HcoAbilityKind.Passive, HcoAbilityName.TeleportEmp, _hco) { }

    protected override void OnAbilityAdded() {
      hco.OnTeleported += OnTeleported;
    }

    private void OnTeleported(HexCellObject _hco, UnityEngine.Vector3 _previousValue) {
      bool shouldEffectivelyUndeploy = hco is HcoSquadron && (hco as HcoSquadron).ShouldEffectivelyUndeploy();
      if(hco.HasUserDefinedDestination && !shouldEffectivelyUndeploy) {
        Emp();
      }
    }

    protected override void OnAbilityRemoved() {
      hco.OnTeleported -= OnTeleported;
    }

    private void Emp() {
      HcoAbilitySettings hcoAbilitySettings = GameConfig.Configuration.FightConfiguration.HcoAbilities;

      List<HexCellObject> neighbors = PoolList<HexCellObject>.Reserve();
      // The pooled list must be freed after use so that Reserve can hand it out again.
      hco.MainCell.FillWithHcoNeighbors(neighbors, 0, 1);
      foreach(HexCellObject neighbor in neighbors) {
        // The gathered list can hold the holder itself, so it is skipped along with every object
        // that is not an enemy.
        if(neighbor != hco && hco.IsEnemyOf(neighbor)) {
          neighbor.Stun(this, hcoAbilitySettings.TeleportEmpDuration, HcoAttributeModifierSubName.Emp);
        }
      }
      PoolList<HexCellObject>.Free(neighbors);

      Battlefield.Instance.RequireEffect("effect-emp-1", hco.MainCell.Position);
    }
  }
}
