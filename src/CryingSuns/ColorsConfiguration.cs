/*
 * Holds the game's UI colour palette as Unity-serialized fields, set in the inspector and grouped
 * by screen area through Header attributes. Each field is exposed through a read-only property,
 * and a few properties derive a variant from another colour each time they are read rather than
 * storing it. Callers either read a property directly, look up a faction's colour in the
 * serialized faction array, or fetch any Color property by its name through reflection.
 */
using System;
using System.Reflection;
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns
{
  /// <summary>
  /// Marked Serializable so Unity can store an instance as a nested field of a component or asset,
  /// which is where the inspector values come from.
  /// </summary>
  [Serializable]
  public class ColorsConfiguration
  {
    // -- Overall UI Variables --
    [SerializeField]
		private Color	defaultNeutral;
    public Color	DefaultNeutral			=> defaultNeutral;
    /// <summary>
    /// Recomputed on every read from DefaultNeutral through the EWithAlpha extension, so changing
    /// defaultNeutral also changes this value.
    /// </summary>
    public Color	DefaultNeutralBg		=> DefaultNeutral.EWithAlpha(.5f);
    /// <summary>
    /// Fixed to Color.black rather than backed by a field, so it cannot be changed from the
    /// inspector.
    /// </summary>
    public Color  DefaultBlack        => Color.black;

    [SerializeField]
    private Color	defaultPositive;
    public Color	DefaultPositive			=> defaultPositive;
    /// <summary>
    /// Derived on each read by calling EDarken(0.5f) on DefaultPositive; DefaultNegativeDark and
    /// DefaultWarningDark are built the same way from their own base colours.
    /// </summary>
    public Color	DefaultPositiveDark	=> DefaultPositive.EDarken(0.5f);

    /// <summary>
    /// Has no field of its own and returns DefaultDanger, so editing defaultDanger changes both
    /// DefaultDanger and DefaultNegative.
    /// </summary>
    public Color	DefaultNegative			=> DefaultDanger;
    public Color	DefaultNegativeDark	=> DefaultNegative.EDarken(0.5f);

    [SerializeField]
		private Color	defaultBroken;
    public Color	DefaultBroken				=> defaultBroken;

    [SerializeField]
		private Color	defaultWarning;
    public Color	DefaultWarning			=> defaultWarning;
    public Color	DefaultWarningDark	=> DefaultWarning.EDarken(0.5f);

    [SerializeField]
		private Color	defaultDanger;
    public Color	DefaultDanger				=> defaultDanger;

    [SerializeField]
    private Color	defaultDeactivated;
    public Color	DefaultDeactivated	=> defaultDeactivated;

    [SerializeField]
    private Color	defaultTransparent;
    public Color	DefaultTransparent	=> defaultTransparent;

    /// <summary>
    /// The initializer makes this field start as black until a serialized value replaces it; the
    /// fields below it without an initializer start as default(Color), which is all zeros.
    /// </summary>
    [SerializeField]
    private Color dialogBoxOpaqueBackground = Color.black;
    public Color DialogBoxOpaqueBackground => dialogBoxOpaqueBackground;

    [SerializeField]
    private Color primaryColor;
    public Color PrimaryColor => primaryColor;
    /// <summary>
    /// Keeps r, g and b and halves only alpha using float division, so an alpha of 0.8 gives 0.4
    /// and an alpha of 1 gives 0.5.
    /// </summary>
    public Color PrimaryColorHalf => new Color(primaryColor.r, primaryColor.g, primaryColor.b, primaryColor.a / 2);

    [SerializeField]
    private Color textBackgroundColor;
    public Color TextBackgroundColor => textBackgroundColor;

    [SerializeField]
    private Color warningColor;
    public Color WarningColor => warningColor;

    [SerializeField]
    private Color warningBackgroundColor;
    public Color WarningBackgroundColor => warningBackgroundColor;


    /// <summary>
    /// Header only adds a label in the inspector and has no effect on the values at runtime.
    /// </summary>
    [Header("Hull Bar")]
    [SerializeField]
    private Color playerHullBarColor;
    public Color PlayerHullBarColor => playerHullBarColor;

    [SerializeField]
    private Color brokenHullBarColor;
    public Color BrokenHullBarColor => brokenHullBarColor;

    [SerializeField]
    private Color onFireHullBarColor;
    public Color OnFireHullBarColor => onFireHullBarColor;

    [SerializeField]
    private Color enemyHullBarColor;
    public Color EnemyHullBarColor => enemyHullBarColor;

    // -- Fight UI Variables --
    [Header("Fight")]
    [SerializeField]
    private Color enemyColorDefault;
    public Color EnemyColorDefault => enemyColorDefault;

    [SerializeField]
    private Color criticalColorDefault;
    public Color CriticalColorDefault => criticalColorDefault;

    [SerializeField]
    private Color criticalDeactivatedColor;
    public Color CriticalDeactivatedColor => criticalDeactivatedColor;

    [SerializeField]
    private Color enemyDarkColor;
    public Color EnemyDarkColor => enemyDarkColor;

    [SerializeField]
    private Color criticalDarkColor;
    public Color CriticalDarkColor => criticalDarkColor;

    [SerializeField]
    private Color playerColorDefault;
    public Color PlayerColorDefault => playerColorDefault;

    [SerializeField]
    private Color playerDarkDefault;
    public Color PlayerDarkDefault => playerDarkDefault;

    // -- DockZone UI Variables --
    [Header("Dock UI")]
    [SerializeField]
    private Color emptyDockBackground;
    public Color EmptyDockBackground => emptyDockBackground;

    [SerializeField]
    private Color fullDockBackground;
    public Color FullDockBackground => fullDockBackground;

    [SerializeField]
    private Color selectedDockBackground;
    public Color SelectedDockBackground => selectedDockBackground;

    [SerializeField]
    private Color selectedUnitInDock;
    public Color SelectedUnitInDock => selectedUnitInDock;

    [SerializeField]
    private Color criticalDockBackground;
    public Color CriticalDockBackground => criticalDockBackground;

    [SerializeField]
    private Color hoveredDockBackground;
    public Color HoveredDockBackground => hoveredDockBackground;

    [SerializeField]
    private Color inactiveDeployable;
    public Color InactiveDeployable => inactiveDeployable;

    [SerializeField]
    private Color damagedDeployable;
    public Color DamagedDeployable => damagedDeployable;

    // -- Navigation UI Variables --
    [Header("Navigation")]
    [SerializeField]
    private Color navigationFuelCost;
    public Color NavigationFuelCost => navigationFuelCost;

    [SerializeField]
    private Color neutralAlert;
    public Color NeutralAlert => neutralAlert;

    [SerializeField]
    private Color neutralAlertDark;
    public Color NeutralAlertDark => neutralAlertDark;

    [SerializeField]
    private Color suspiciousAlert;
    public Color SuspiciousAlert => suspiciousAlert;

    [SerializeField]
    private Color suspiciousAlertDark;
    public Color SuspiciousAlertDark => suspiciousAlertDark;

    [SerializeField]
    private Color hostileAlert;
    public Color HostileAlert => hostileAlert;

    [SerializeField]
    private Color hostileAlertDark;
    public Color HostileAlertDark => hostileAlertDark;

    // -- Skill UI Variables --
    [Header("Skill")]
    [SerializeField]
    private Color computedSkillBackground;
    public Color ComputedSkillBackground => computedSkillBackground;

    [SerializeField]
    private Color precomputedSkillBackground;
    public Color PrecomputedSkillBackground => precomputedSkillBackground;

    [SerializeField]
    private Color activeSkill;
    public Color ActiveSkill => activeSkill;

    [SerializeField]
    private Color unactiveSkill;
    public Color UnactiveSkill => unactiveSkill;

    [SerializeField]
    private Color perfectMatching;
    public Color PerfectMatching => perfectMatching;

    [SerializeField]
    private Color partialMatching;
    public Color PartialMatching => partialMatching;

    [SerializeField]
    private Color noneMatching;
    public Color NoneMatching => noneMatching;

    // -- OfficerState UI Variables --
    [Header("Officer State")]
    [SerializeField]
    private Color injuredOfficer;
    public Color InjuredOfficer => injuredOfficer;

    [SerializeField]
    private Color healthyOfficer;
    public Color HealthyOfficer => healthyOfficer;

    // -- CommandCenter UI Variables --
    [Header("Command Center")]
    [SerializeField]
    private Color commandCenterTintedGlass = default;
    public Color CommandCenterTintedGlass => commandCenterTintedGlass;

    [SerializeField]
    private Color commandCenterDarkerGlass = default;
    public Color CommandCenterDarkerGlass => commandCenterDarkerGlass;

    [SerializeField]
    private Color commandCenterClearGlass = default;
    public Color CommandCenterClearGlass => commandCenterClearGlass;

    // -- Hex Gabarit Cell Colors --
    [Header("Hex Gabarit Cell Colors")]
    [SerializeField]
    private Color allyCruiserRangeBackground = default;
    public Color AllyCruiserRangeBackground => allyCruiserRangeBackground;

    [SerializeField]
    private Color enemyCruiserRangeBackground = default;
    public Color EnemyCruiserRangeBackground => enemyCruiserRangeBackground;

    [SerializeField]
    private Color standardBSWeaponRangeBackground = default;
    public Color StandardBSWeaponRangeBackground => standardBSWeaponRangeBackground;

    [SerializeField]
    private Color persistantBSWeaponRangeBackground = default;
    public Color PersistantBSWeaponRangeBackground => persistantBSWeaponRangeBackground;

    [SerializeField]
    private Color deployRangeBackground = default;
    public Color DeployRangeBackground => deployRangeBackground;

    [SerializeField]
    private Color noEffectRangeBackground = default;
    public Color NoEffectRangeBackground => noEffectRangeBackground;

    // -- Factions --
    [Header("Factions")]
    [SerializeField]
    private FactionColor[] factionsColor = default;
    /// <summary>
    /// Returns the serialized array itself rather than a copy, so changes a caller makes to its
    /// elements are seen by GetColorForFaction.
    /// </summary>
    public FactionColor[] FactionColors => factionsColor;

    /// <summary>
    /// Looks up the colour for a faction by comparing each entry's Name with the argument and
    /// returning that entry's Color.
    /// </summary>
    public Color GetColorForFaction(FactionName _factionName)
    {
      // White is what a faction with no matching entry gets, which includes the case of an empty
      // array.
      Color factionColor = Color.white;

      // The loop does not stop at the first match, so if two entries share a Name, the later one
      // in the array wins.
      foreach (var factionColors in factionsColor)
      {
        if (_factionName == factionColors.Name)
        {
          factionColor = factionColors.Color;
        }
      }

      return factionColor;
    }

    /// <summary>
    /// Resolves a colour from a string holding the name of one of this class's public properties,
    /// so a colour can be chosen from text data rather than in code.
    /// </summary>
    public Color GetByName(string _colorName)
    {
      // PrimaryColor is the fallback for a null or empty name and for a name that matches no
      // property.
      Color color = PrimaryColor;

      if (!string.IsNullOrEmpty(_colorName))
      {
        // GetProperty(string) matches public properties only and is case-sensitive, so
        // "HostileAlert" finds the property while "hostileAlert" finds nothing and falls back to
        // PrimaryColor. Private fields are never matched, but derived properties such as
        // DefaultNeutralBg are.
        PropertyInfo propertyInfo = this.GetType().GetProperty(_colorName);
        if (propertyInfo != null)
        {
          // The value is unboxed to Color, so the name must belong to a Color property; a name
          // such as "FactionColors", whose property returns an array, makes the cast throw
          // InvalidCastException.
          color = (Color)propertyInfo.GetValue(this, null);
        }
      }

      return color;
    }
  }
}
