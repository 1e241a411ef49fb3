/*
 * A hex object that takes up space but neither blocks nor can be attacked, with a fixed life of 1.
 * Its hover name comes from a translation key built from its type key, and its description and
 * icon come from the name of Abilities.TimedAbility.
 */
using UnityEngine;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;

namespace CryingSuns.Fight {
  [System.Serializable]
  public class HcoAbilityHolder : HexCellObject, IWithInfo {
    public const float LIFE = 1f;

    public HcoAbilityHolder(PlayerStatus.Team _team, string _typeKey) : base(_team, _typeKey) {
      canBeAttacked = false;
      isTakingSpace = true;
      isBlocking = false;

      LifeMax = LIFE;
      Life = LifeMax;
      absorbDamages = false;
    }

    string IWithInfo.Name {
      get { return i18n.t("cs.fight.hco.hover." + HcoTypeKey + ".name"); }
    }
    string IWithInfo.Info {
      get { return Abilities.TimedAbility.AbilityName.GetTranslatedDescription(null); }
    }
    Sprite IWithInfo.Icon {
      get { return Abilities.TimedAbility.AbilityName.GetIcon(); }
    }

  }
}
