using System;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Fight {
  /// <summary>
  /// Maps attribute modifiers to the icon and tint shown for them, working either from enum values
  /// or from string names and sub-names parsed without regard to case. An icon comes from the
  /// sub-name first and falls back to the main name when the sub-name is null, None, unparsable or
  /// has no icon. A few main names fix the colour, and every other colour is decided by the
  /// sub-name. Unparsable strings and unhandled enum values fail an assertion and return null or
  /// white.
  /// </summary>
  public static class HcoAttributeModifierExtensions {
    public static Sprite GetIcon(this string _name, string _subKey) {
      Sprite icon = null;

      // Only the exact text "None" is skipped here. A differently cased "none" still parses to
      // None and returns a null icon, so it falls through to the main name anyway.
      if(_subKey != null && _subKey != HcoAttributeModifierSubName.None.ToString()) {
        if(Enum.TryParse(_subKey, true, out HcoAttributeModifierSubName effectSubName)) {
          icon = GetIcon(effectSubName);
        } else {
          Assert.IsTrue(false, "Unable to parse HcoAttributeModifierSubName: " + _name);
        }
      }

      // This is reached when there is no sub-key or when the sub-key gave nothing. For example,
      // sub-key "Emp" returns the stun icon and the name is never parsed, while sub-key "None"
      // leaves the icon null and the name decides.
      if(icon == null) {
        if(Enum.TryParse(_name, true, out HcoAttributeModifierName effectName)) {
          icon = GetIcon(effectName);
        } else {
          Assert.IsTrue(false, "Unable to parse HcoAttributeModifierName: " + _name);
        }
      }

      return icon;
    }

    /// <summary>
    /// Many modifiers return null, so no icon is shown for them. A value missing from this switch
    /// fails the assertion instead.
    /// </summary>
    public static Sprite GetIcon(this HcoAttributeModifierName _name) {
      switch(_name) {
        case HcoAttributeModifierName.Invincible: return null;
        case HcoAttributeModifierName.DamageOnDeath: return GameConfig.Configuration.IconsConfiguration.DamageOnDeathIcon;
        case HcoAttributeModifierName.Stun: return GameConfig.Configuration.IconsConfiguration.StunIcon;
        case HcoAttributeModifierName.Stealth: return null;
        // Stasis reuses the icon of the Stasis ability rather than one from the icons
        // configuration.
        case HcoAttributeModifierName.Stasis: return HcoAbilityName.Stasis.GetIcon();
        case HcoAttributeModifierName.SquadronCritical: return null;
        case HcoAttributeModifierName.SquadronCriticalRecovery: return null;
        case HcoAttributeModifierName.AsteroidField: return null;
        case HcoAttributeModifierName.Krafted: return GameConfig.Configuration.IconsConfiguration.KraftedIcon;
        case HcoAttributeModifierName.AbilityBull: return null;
        case HcoAttributeModifierName.AbilityDecoy: return null;
        case HcoAttributeModifierName.AbilityGuerilla: return null;
        case HcoAttributeModifierName.SquadronFleeing: return null;
        case HcoAttributeModifierName.OfficerBoostRateOfFire: return null;
        case HcoAttributeModifierName.OfficerBoostSpeed: return null;
        case HcoAttributeModifierName.AuxSysQuickUndeploy: return null;
        case HcoAttributeModifierName.AuxSysStealthEngine: return null;
        default:
          Assert.IsTrue(false, "Unimplemented sprite for HcoAttributeModifier " + _name);
          return null;
      }
    }

    public static Sprite GetIcon(this HcoAttributeModifierSubName _subName) {
      switch(_subName) {
        case HcoAttributeModifierSubName.DefaultBuff: return GameConfig.Configuration.IconsConfiguration.BuffIcon;
        case HcoAttributeModifierSubName.DefaultDebuff: return GameConfig.Configuration.IconsConfiguration.DebuffIcon;
        // Emp and Freeze both show the generic stun icon.
        case HcoAttributeModifierSubName.Emp: return GameConfig.Configuration.IconsConfiguration.StunIcon;
        case HcoAttributeModifierSubName.Freeze: return GameConfig.Configuration.IconsConfiguration.StunIcon;
        case HcoAttributeModifierSubName.None: return null;
        default:
          Assert.IsTrue(false, "Unimplemented sprite for HcoAttributeModifier " + _subName);
          return null;
      }
    }

    /// <summary>
    /// A null sub-name counts as None. An unparsable name, or a non-null sub-name that fails to
    /// parse, falls through to the assertion and returns white.
    /// </summary>
    public static Color GetIconColor(this string _name, string _subName) {
      if(Enum.TryParse(_name, true, out HcoAttributeModifierName name)) {
        HcoAttributeModifierSubName subname = HcoAttributeModifierSubName.None;
        if(_subName == null || Enum.TryParse(_subName, true, out subname)) {
          return GetIconColor(name, subname);
        }
      }

      Assert.IsTrue(false, "Unable to parse HcoAttributeModifier: " + _name + "/" + _subName);
      return UnityEngine.Color.white;
    }

    /// <summary>
    /// Invincible, DamageOnDeath and Krafted are always white and Stasis is always the negative
    /// colour, whatever the sub-name.
    /// </summary>
    public static Color GetIconColor(this HcoAttributeModifierName _name, HcoAttributeModifierSubName _subName) {
      switch(_name) {
        case HcoAttributeModifierName.Invincible:
        case HcoAttributeModifierName.DamageOnDeath:
        case HcoAttributeModifierName.Krafted:
          return UnityEngine.Color.white;
        case HcoAttributeModifierName.Stasis:
          return GameConfig.Configuration.ColorsConfiguration.DefaultNegative;
      }

      // Every other name needs a buff or debuff sub-name. For example, GetIconColor("Stun", null)
      // reaches this switch with None and ends on the assertion and white.
      switch(_subName) {
        case HcoAttributeModifierSubName.DefaultBuff: return GameConfig.Configuration.ColorsConfiguration.DefaultPositive;
        case HcoAttributeModifierSubName.DefaultDebuff: return GameConfig.Configuration.ColorsConfiguration.DefaultNegative;
        default:
          Assert.IsTrue(false, "Unimplemented sprite for HcoAttributeModifier subname " + _subName);
          return UnityEngine.Color.white;
      }
    }
  }
}
