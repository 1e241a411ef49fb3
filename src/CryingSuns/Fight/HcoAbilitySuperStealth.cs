/*
 * A stealth ability that keeps HcoAbilityStealth's behaviour under the SuperStealth name and takes
 * its timer length from the SuperStealthDelay setting.
 */
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns.Fight {
  public class HcoAbilitySuperStealth : HcoAbilityStealth {
    public override float TimerDuration {
      get => GameConfig.Configuration.FightConfiguration.HcoAbilities.SuperStealthDelay;
    }

    public HcoAbilitySuperStealth(HexCellObject _hco) : base(_hco, HcoAbilityName.SuperStealth) {
    }
  }
}
