/*
 * Represents one unit on the hex-grid battlefield. It holds life, a hit-counting shield,
 * float-based attributes changed by keyed modifiers, a skirmish weapon and an optional ranged
 * weapon, and movement along a list of cells traced as a Bezier curve. Each Update call runs one
 * frame for the unit: chase upkeep, repel or path movement, shield recovery, target choice and
 * firing, then ability and attribute timers. Moving onto a cell subscribes the unit to
 * neighbouring cells. Their add and remove events fill the enemy-neighbour list that drives melee
 * target choice. The target setters keep each target's list of attackers in step, and threat
 * values on nearby cells follow visibility, state and targets.
 */
using System;
using UnityEngine;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using UnityEngine.Events;
using System.Collections.Generic;
using CryingSuns.UI;
using System.Collections.ObjectModel;
using DG.Tweening;
using UnityEngine.Assertions;
using CryingSuns.Tools.Internationalization;

namespace CryingSuns.Fight
{
    /// <summary>
    /// Serializable, so Unity serializes the fields marked SerializeField (selected, hovered, life,
    /// position, mainCell) wherever an instance sits in a serialized field.
    /// </summary>
    [Serializable]
    public class HexCellObject : ModelState<HcoState>, IRemovableUpdatable, ITeamed, IWithPosition, IMovable, ISelectable, IHoverable
    {
        /// <summary>
        /// Holds the IsDeactivated value from the previous Update. When the current value differs,
        /// Update refreshes risks so that nearby cells start or stop counting this unit's threat.
        /// </summary>
        private bool wasDeactivated;

        /// <summary>
        /// AddFleeModifiers applies this as a Multiply speed modifier while the state is fleeing. A
        /// base speed of 4 drops to 1.
        /// </summary>
        public const float FLEEING_SPEED_FACTOR = 0.25f;
        public const float SLOWED_SPEED_FACTOR = 0.5f;
        /// <summary>
        /// Threshold for IsLowLife, which compares Life / LifeMax against it. With Life 30 and
        /// LifeMax 100 the ratio is 0.3, so the unit counts as low life.
        /// </summary>
        private const float LOW_LIFE_PERCENT = 0.33f;
        private HcoAbilityList abilities;
        

        /// <summary>
        /// Flag attributes are stored as floats. The Set helpers below write 1 or 0 through Set
        /// modifiers, and these getters read the resolved value back through GetBoolValue.
        /// </summary>
        public bool IsInvincible => attributes.GetBoolValue(HcoAttribute.Invincibility);

        /// <summary>
        /// Operator precedence makes this IsBeingRepelled OR (all three current values are zero AND
        /// at least one base value is nonzero). Any repelled unit is deactivated. A unit whose base
        /// speed and both base DPS values are zero is never deactivated by the second clause.
        /// </summary>
        public bool IsDeactivated => IsBeingRepelled || (Speed == 0 && SkirmishDps == 0 && RangedDps == 0) && (BaseSpeed != 0 || BaseSkirmishDps != 0 || BaseRangedDps != 0);

        public bool IsVisible => attributes.GetBoolValue(HcoAttribute.Visibility);

        public bool IsDecoy => attributes.GetBoolValue(HcoAttribute.Decoy);
        public bool IsGuerilla => attributes.GetBoolValue(HcoAttribute.Guerilla);
        /// <summary>
        /// Plain gameplay flags. Update reads isTakingSpace to push the unit off a crowded cell.
        /// Neighbour tracking and target searches skip any unit whose canBeAttacked is false.
        /// TryReceiveDamages and ranged target searches consult isArmoured.
        /// </summary>
        public bool isTakingSpace;
        public bool isBlocking;
        public bool canBeAttacked;
        public bool isArmoured;
        protected bool absorbDamages = false;
        

        /// <summary>
        /// In seconds.
        /// </summary>
        public float elapsedTimeSinceLastNotVisible = 0;
        /// <summary>
        /// Speed reads the value after modifiers. BaseSpeed passes true to GetValue, and
        /// IsDeactivated and MoveAmount use it as the unmodified speed.
        /// </summary>
        public virtual float Speed => attributes.GetValue(HcoAttribute.Speed);
        public virtual float BaseSpeed => attributes.GetValue(HcoAttribute.Speed, true);
        /// <summary>
        /// A missing weapon counts as zero DPS, which feeds IsDeactivated.
        /// </summary>
        public float SkirmishDps => SkirmishWeapon == null ? 0 : SkirmishWeapon.DPS;
        public float BaseSkirmishDps => SkirmishWeapon == null ? 0 : SkirmishWeapon.BaseDPS;
        public float RangedDps => RangedWeapon == null ? 0 : RangedWeapon.DPS;
        public float BaseRangedDps => RangedWeapon == null ? 0 : RangedWeapon.BaseDPS;
        public float DamageOnDeath => attributes.GetValue(HcoAttribute.DamageOnDeath);
        public bool IsUnmovable => attributes.GetBoolValue(HcoAttribute.Unmovable);

        
        public bool IsKrafted => attributes.GetBoolValue(HcoAttribute.Krafted);

        /// <summary>
        /// Per-projectile damage of each weapon, or 0 when the weapon is absent.
        /// </summary>
        public float RangedDamage => RangedWeapon != null ? RangedWeapon.projectileData.damages : 0;
        public float SkirmishDamage => SkirmishWeapon != null ? SkirmishWeapon.projectileData.damages : 0;
       
        /// <summary>
        /// Attribute store for the unit. The two reload-acceleration attributes are redirected to
        /// the weapons by AddModifier and the related methods, so their base values here only act
        /// as defaults.
        /// </summary>
        public readonly ModifiableAttributes<HcoAttribute> attributes = new ModifiableAttributes<HcoAttribute>();

        /// <summary>
        /// Called once from init, before any modifier exists. Speed starts at 0 until FromDef
        /// writes the definition speed. The reload accelerations start at 1, the neutral
        /// multiplier.
        /// </summary>
        private void InitializeAttributes()
        {
            attributes.SetBaseValue(HcoAttribute.Speed, 0);
            attributes.SetBaseValue(HcoAttribute.Visibility, true);
            attributes.SetBaseValue(HcoAttribute.Decoy, false);
            attributes.SetBaseValue(HcoAttribute.MeleeFireReloadTimeAcceleration, 1);
            attributes.SetBaseValue(HcoAttribute.RangedFireReloadTimeAcceleration, 1);
            attributes.SetBaseValue(HcoAttribute.RepelStrength, 0);
            attributes.SetBaseValue(HcoAttribute.RepelTimer, 0);
            attributes.SetBaseValue(HcoAttribute.Guerilla, false);
            attributes.SetBaseValue(HcoAttribute.Invincibility, false);
            attributes.SetBaseValue(HcoAttribute.Unmovable, false);
            attributes.SetBaseValue(HcoAttribute.DamageOnDeath, 0);
            attributes.SetBaseValue(HcoAttribute.Krafted, false);
        }


        public float GetStunDuration()
        {
            // Repelling counts as a stun, so the remaining repel time is the starting value.
            float biggestTime = repelCountDown;
            
            attributes.EveryModifiersOf(HcoAttribute.Speed, (_modifier) =>
            {
                // Only Speed modifiers whose key parses case-insensitively to Stun are considered.
                // Their remaining time raises the maximum, so a repel of 0.5 s and a stun with 2 s
                // left give 2.
                if (Enum.TryParse<HcoAttributeModifierName>(_modifier.Key, true, out var modifierName)
                    && modifierName == HcoAttributeModifierName.Stun)
                {
                    if (_modifier.modifierTimer.IsInitialized)
                        biggestTime = Mathf.Max(biggestTime, _modifier.modifierTimer.TimeLeft);
                    else
                    {
                        // A stun without an initialized timer has no end. The result becomes -1
                        // and the callback returns false for it.
                        biggestTime = -1f;
                        return false;
                    }
                }
                return true;
            });

            return biggestTime;
        }
        /// <summary>
        /// Multiplies the Value of every Speed modifier whose key is not Stun, whatever its
        /// modifier type. Keys that fail to parse are included. A fleeing factor of 0.25 combined
        /// with a 0.5 slow gives 0.125.
        /// </summary>
        public float GetSpeedFactorsNoStun()
        {
            float speedFactor = 1;
            attributes.EveryModifiersOf(HcoAttribute.Speed, (_modifier) =>
            {
                if (!(Enum.TryParse<HcoAttributeModifierName>(_modifier.Key, true, out var modifierName)
                    && modifierName == HcoAttributeModifierName.Stun))
                {
                    speedFactor *= _modifier.Value;
                }

                return true;
            });

            return speedFactor;
        }
        /// <summary>
        /// Adds a Multiply modifier on Speed under the enum name. The default duration of -1 is the
        /// same value AddModifiers passes for modifiers without an initialized timer.
        /// </summary>
        public void AddSpeedFactor(HcoAttributeModifierName _key, object _source, float _speedFactor, float _duration = -1, HcoAttributeModifierSubName _subKey = HcoAttributeModifierSubName.None)
        {
            AddModifier(_key.ToString(), _source, HcoAttribute.Speed, AttributeModifierType.Multiply, _speedFactor, _duration, _subKey.ToString());
        }

        public void RemoveSpeedFactor(HcoAttributeModifierName _key, object _source = null)
        {
            RemoveModifierFrom(_key.ToString(), HcoAttribute.Speed, _source);
        }

        /// <summary>
        /// Goes through AddModifier, so a real visibility flip also resets the visible timer and
        /// refreshes cell risks.
        /// </summary>
        public void SetVisibility(HcoAttributeModifierName _key,object _source, bool _visible)
        {
            AddModifier(_key.ToString(), _source, HcoAttribute.Visibility, AttributeModifierType.Set, _visible?1:0);
        }

        public void StopVisibility(HcoAttributeModifierName _key, object _source = null)
        {
            RemoveModifierFrom(_key.ToString(), HcoAttribute.Visibility, _source);
        }

        /// <summary>
        /// The parameter order here (source, key) is reversed compared with SetVisibility (key,
        /// source).
        /// </summary>
        public void SetDecoy(object _source, HcoAttributeModifierName _key, bool _isDecoy)
        {
            AddModifier(_key.ToString(), _source, HcoAttribute.Decoy, AttributeModifierType.Set, _isDecoy ? 1 : 0);
        }

        public void StopDecoy(object _source, HcoAttributeModifierName _key)
        {
            RemoveModifierFrom(_key.ToString(), HcoAttribute.Decoy, _source);
        }


        public void SetGuerilla(object _source, HcoAttributeModifierName _key, bool _isGuerilla)
        {
            AddModifier(_key.ToString(), _source, HcoAttribute.Guerilla, AttributeModifierType.Set, _isGuerilla ? 1 : 0);
        }

        public void StopGuerilla(object _source, HcoAttributeModifierName _key)
        {
            RemoveModifierFrom(_key.ToString(), HcoAttribute.Guerilla, _source);
        }


        /// <summary>
        /// Writes the same factor to both reload attributes. AddModifier forwards each one to the
        /// matching weapon's ReloadSpeedFactor, and a missing weapon is skipped without error.
        /// </summary>
        public void AddRateOfFireFactor(object _source, HcoAttributeModifierName _key, float _factor, float _duration = -1)
        {
            AddModifier(_key.ToString(), _source, HcoAttribute.MeleeFireReloadTimeAcceleration, AttributeModifierType.Multiply, _factor, _duration);
            AddModifier(_key.ToString(), _source, HcoAttribute.RangedFireReloadTimeAcceleration, AttributeModifierType.Multiply, _factor, _duration);
        }

        /// <summary>
        /// Sets speed and both reload accelerations to 0 under the Stun key. GetStunDuration later
        /// reads the Speed copy of this modifier.
        /// </summary>
        public void Stun(object _source, float _duration, HcoAttributeModifierSubName _subKey)
        {
            // HasModifiersFrom also searches the weapons. A second stun from the same source is
            // therefore ignored and does not extend the first.
            if (HasModifiersFrom(HcoAttributeModifierName.Stun.ToString(), _source)) return;
            AddModifier(HcoAttributeModifierName.Stun.ToString(), _source, HcoAttribute.Speed, AttributeModifierType.Set, 0, _duration, _subKey.ToString());
            AddModifier(HcoAttributeModifierName.Stun.ToString(), _source, HcoAttribute.MeleeFireReloadTimeAcceleration, AttributeModifierType.Set, 0, _duration, _subKey.ToString());
            AddModifier(HcoAttributeModifierName.Stun.ToString(), _source, HcoAttribute.RangedFireReloadTimeAcceleration, AttributeModifierType.Set, 0, _duration, _subKey.ToString());
        }

        /// <summary>
        /// Uses the same routing as AddModifier but does not snapshot visibility, so a visibility
        /// change made here neither resets the timer nor refreshes risks.
        /// </summary>
        public void ModifyOrAddModifier(string _key, object _source, HcoAttribute _attributeName, AttributeModifierType _type, float _value, float _duration = -1, string _subKey = null)
        {
            switch (_attributeName)
            {
                case HcoAttribute.MeleeFireReloadTimeAcceleration:
                    SkirmishWeapon?.Attributes.ModifyOrAddModifier(_key, _source, WeaponAttributes.ReloadSpeedFactor, _type, _value, _duration, _subKey);
                    break;
                case HcoAttribute.RangedFireReloadTimeAcceleration:
                    RangedWeapon?.Attributes.ModifyOrAddModifier(_key, _source, WeaponAttributes.ReloadSpeedFactor, _type, _value, _duration, _subKey);
                    break;
                default:
                    attributes.ModifyOrAddModifier(_key, _source, _attributeName, _type, _value, _duration, _subKey);
                    break;
            }
        }

        public void AddModifier(string _key,object _source, HcoAttribute _attributeName,AttributeModifierType _type, float _value,float _duration=-1,string _subKey=null)
        {
            // Visibility is captured before the change so the effect of the modifier can be
            // detected afterwards.
            bool wasVisible = IsVisible;

            switch (_attributeName)
            {
                case HcoAttribute.MeleeFireReloadTimeAcceleration:
                    SkirmishWeapon?.Attributes.AddModifier(_key, _source, WeaponAttributes.ReloadSpeedFactor, _type, _value, _duration, _subKey);
                    break;
                case HcoAttribute.RangedFireReloadTimeAcceleration:
                    RangedWeapon?.Attributes.AddModifier(_key, _source, WeaponAttributes.ReloadSpeedFactor, _type, _value, _duration, _subKey);
                    break;
                default:
                    attributes.AddModifier(_key, _source, _attributeName, _type, _value, _duration,_subKey);
                    break;
            }

            // A unit that becomes visible restarts its visible timer for IsVisibleSince. Any flip
            // refreshes risks, because hidden units register no threat on cells.
            if (wasVisible != IsVisible)
            {
                if (!wasVisible && IsVisible)
                {
                    elapsedTimeSinceLastNotVisible = 0;
                }
                RefreshRisks();
            }
        }

        /// <summary>
        /// Removes the key from both weapons' ReloadSpeedFactor and from every attribute of the
        /// unit. Unlike the overload below, it does not restart the visible timer when the unit
        /// reappears.
        /// </summary>
        public void RemoveModifierFrom(string _key,object _source = null)
        {
            bool wasVisible = IsVisible;
            SkirmishWeapon?.Attributes.RemoveModifierFrom(_key, WeaponAttributes.ReloadSpeedFactor, _source);
            RangedWeapon?.Attributes.RemoveModifierFrom(_key, WeaponAttributes.ReloadSpeedFactor, _source);
            attributes.RemoveModifierFrom(_key,_source);
            if (wasVisible != IsVisible)
            {
                RefreshRisks();
            }
        }

        /// <summary>
        /// Removes the key from one attribute only, using the same weapon routing as AddModifier,
        /// and reacts to visibility changes the same way.
        /// </summary>
        public void RemoveModifierFrom(string _key, HcoAttribute _attributeName, object _source = null)
        {
            bool wasVisible = IsVisible;
            switch (_attributeName)
            {
                case HcoAttribute.MeleeFireReloadTimeAcceleration:
                    SkirmishWeapon?.Attributes.RemoveModifierFrom(_key, WeaponAttributes.ReloadSpeedFactor, _source);
                    break;
                case HcoAttribute.RangedFireReloadTimeAcceleration:
                    RangedWeapon?.Attributes.RemoveModifierFrom(_key, WeaponAttributes.ReloadSpeedFactor, _source);
                    break;
                default:
                    attributes.RemoveModifierFrom(_key, _attributeName, _source);
                    break;
            }
            if (wasVisible != IsVisible)
            {
                if (!wasVisible && IsVisible)
                {
                    elapsedTimeSinceLastNotVisible = 0;
                }
                RefreshRisks();
            }
        }

        /// <summary>
        /// Copies every modifier of another attribute set onto this unit. A timed modifier is
        /// copied with its remaining time, so the copy expires when the original would. Untimed
        /// modifiers pass -1.
        /// </summary>
        public void AddModifiers(ModifiableAttributes<HcoAttribute> _attributesToAddModifierFrom)
        {
            foreach (var item in _attributesToAddModifierFrom)
            {
                foreach (AttributeModifier<HcoAttribute> modifier in item.Modifiers)
                {
                    // An uninitialized timer marks an untimed modifier.
                    float modifierDuration = modifier.modifierTimer.IsInitialized ? modifier.modifierTimer.TimeLeft : -1;
                    AddModifier(modifier.Key, modifier.Source, item.AttributeName, modifier.Type, modifier.Value, modifierDuration, modifier.SubKey);
                }
            }
        }

        /// <summary>
        /// Each entry removes its key and source from all attributes and both weapons, not only
        /// from the attribute it came from. One entry can therefore clear several modifiers.
        /// </summary>
        public void RemoveModifiers(ModifiableAttributes<HcoAttribute> _attributesToAddModifierFrom)
        {
            foreach (var item in _attributesToAddModifierFrom)
            {
                foreach (AttributeModifier<HcoAttribute> modifier in item.Modifiers)
                {
                    RemoveModifierFrom(modifier.Key, modifier.Source);
                }
            }
        }

        /// <summary>
        /// Reload modifiers live on the weapons, so all three stores are searched.
        /// </summary>
        public bool HasModifiersFrom(string _key, object _source = null)
        {
            return attributes.HasModifierFrom(_key, _source)
                || (SkirmishWeapon != null && SkirmishWeapon.Attributes.HasModifierFrom(_key, _source))
                || (RangedWeapon != null && RangedWeapon.Attributes.HasModifierFrom(_key, _source));
        }

        public event UnityAction<IHoverable> OnHoveredChanged;
        public event UnityAction<ISelectable> OnSelectionChanged;
        public event UnityAction<HexCellObject> OnMoved;
        public event UnityAction<IRemovableUpdatable> OnRemove;
        public event UnityAction<HexCellObject,float,IDamageSource> OnTakingDamages;
        public event UnityAction<HexCellObject, float> OnLifeChanged;
        public event UnityAction<HexCellObject> OnShieldChanged;
        public event UnityAction<Projectile, HexCellObject> OnDamageDealt;
        public HcoAbilityList Abilities => abilities;

        
        /// <summary>
        /// Each constructor takes the current value as its Id and then increments it. After
        /// ResetCounter, new units are numbered from 0 again.
        /// </summary>
        public static int CounterForId { get; private set; }
        public static void ResetCounter()
        {
            CounterForId = 0;
        }
        [SerializeField] private bool selected = false;
        private bool hasPendingAction = false;
        [SerializeField] private bool hovered;
        [SerializeField] private float life;
        private float currentShield;
        public bool AbsorbDamages => absorbDamages;
        public int Tier => Definition.Tier;
        public HcoDefinition Definition { get; private set; }

        /// <summary>
        /// Lowering LifeMax does not clamp Life again until the next assignment to Life.
        /// </summary>
        public float LifeMax { get; set; }
        public virtual float RealLifeMax { get; protected set; }
        public Weapon SkirmishWeapon { get; private set; }
        public Weapon RangedWeapon { get; private set; }
        /// <summary>
        /// Builds an array indexed by hex distance, with length max(skirmish range, ranged range) +
        /// 1. With skirmish range 1 and ranged range 3 the result is [0, skirmish DPS, ranged DPS,
        /// ranged DPS].
        /// </summary>
        public float[] DpsByRange
        {
            get
            {
                // Fallback ranges are used when a weapon is absent or its fire rate is zero.
                // Without a ranged weapon and with skirmish range 1, the array is [0, DPS, 0].
                int skirmishRange = 1;
                int rangedRange = 2;
                if (HasSkirmishWeapon())
                {
                    skirmishRange = SkirmishWeapon.Range;
                }
                if (HasRangedWeapon())
                {
                    rangedRange = RangedWeapon.Range;
                }

                int count = Mathf.Max(skirmishRange, rangedRange) + 1;
                float[] allPossibleDps = new float[count];
                for (int i = 0; i < count; i++)
                {
                    if (HasSkirmishWeapon() && i == skirmishRange)
                        allPossibleDps[i] = SkirmishWeapon.DPS;
                    else if (HasRangedWeapon() && i > skirmishRange && i <= rangedRange)
                        allPossibleDps[i] = RangedWeapon.DPS;
                    else
                        allPossibleDps[i] = 0;
                }

                return allPossibleDps;
            }
        }
        public float MaxShield { get; private set; }
        public float ShieldRecoverDelay { get; private set; }
        public float ShieldRecoverAmount { get; private set; }

        /// <summary>
        /// Forwards to the explicit interface implementation, so the change check and the event
        /// live in one place.
        /// </summary>
        public bool Selected { get => ((ISelectable)this).Selected; set => ((ISelectable)this).Selected = value; }

        bool ISelectable.Selected
        {
            get => selected;
            set
            {
                if (selected != value)
                {
                    selected = value;
                    OnSelectionChanged?.Invoke(this);
                }
            }
        }

        public event UnityAction<ISelectable> OnHasActionPendingChanged;

        public bool HasPendingAction
        {
            get => hasPendingAction;
            set
            {
                if (value != hasPendingAction)
                {
                    hasPendingAction = value;
                    OnHasActionPendingChanged?.Invoke(this);
                }
            }
        }

        public bool Hovered
        {
            get => hovered;
            set
            {
                if (hovered != value)
                {
                    hovered = value;
                    OnHoveredChanged?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Player units are always selectable. Units of other teams are selectable only while
        /// visible.
        /// </summary>
        public bool IsSelectable => IsVisible || Team == CryingSuns.PlayerStatus.Team.player;

        /// <summary>
        /// The new life is clamped to [0, LifeMax], and the event reports the actual change rather
        /// than the requested one. Setting -5 from 10 gives life 0 and a delta of -10. The event
        /// fires even when the delta is 0.
        /// </summary>
        public float Life
        {
            get => life;
            set
            {
                float previousLife = life;
                life = Mathf.Clamp(value, 0, LifeMax);
                var deltaLife = life - previousLife;

                OnLifeChanged?.Invoke(this, deltaLife);
            }
        }
        /// <summary>
        /// When LifeMax is 0, Life is clamped to 0 as well; 0/0 is NaN, so the comparison returns
        /// false.
        /// </summary>
        public bool IsLowLife => Life / LifeMax < LOW_LIFE_PERCENT;

        /// <summary>
        /// The shield counts hits rather than damage points, because TryReceiveDamages subtracts 1
        /// per absorbed hit. The event fires only when the value changes.
        /// </summary>
        public float CurrentShield
        {
            get => currentShield;
            set
            {
                if (currentShield != value)
                {
                    currentShield = value;
                    OnShieldChanged?.Invoke(this);
                }
            }
        }
        public float ShieldRecoverCountDown { get; private set; }
        /// <summary>
        /// No battlefield, zero life, or the beingRemoved state each mark the unit for removal.
        /// </summary>
        public virtual bool ShouldBeRemoved => !Battlefield.HasInstance || Life <= 0 || State == HcoState.beingRemoved;
        public int Id { get; private set; }
        public string HcoTypeKey { get; protected set; }

        /// <summary>
        /// Gives the key of the prefab the viz should use.
        /// </summary>
        public string HcoVizPrefabKey => KeyToPrefabVizKey(HcoTypeKey);
        /// <summary>
        /// Gives the key of the prefab the ui should use.
        /// </summary>
        public string HcoUIPrefabKey => KeyToPrefabUIKey(HcoTypeKey);
        public string HcoUIHudPrefabKey => KeyToPrefabUIHudKey(HcoTypeKey);
        public string Name { get; set; }
        public Vector3 Position { get => position; private set { position = value; } }
        public Quaternion Orientation { get; private set; }
        /// <summary>
        /// The order matters. CleanMainCell runs while mainCell still points to the old cell, so it
        /// unsubscribes there and clears that cell's risks. The new cell is then registered, and
        /// the event receives the previous cell.
        /// </summary>
        public HexCell MainCell
        {
            get => mainCell;
            set
            {
                if (value != mainCell)
                {
                    CleanMainCell();
                    var previousCellValue = mainCell;
                    mainCell = value;
                    RegisterOnMainCell();

                    OnMainCellChanged?.Invoke(this, previousCellValue);
                }
            }
        }
        public event UnityAction<HexCellObject, HexCell> OnMainCellChanged;

        [SerializeField] private Vector3 position;
        [SerializeField] private HexCell mainCell;
        /// <summary>
        /// Cells still to reach: the head is the next cell and the last element is the destination.
        /// An empty list means no movement, and a single entry equal to MainCell means recentring
        /// inside the current cell.
        /// </summary>
        private List<HexCell> cellsPath = new List<HexCell>();
        /// <summary>
        /// Cleared at the start of each Update on a cell and set by Move or MoveFromRepelling, so
        /// HasMoved reports movement during the last frame only.
        /// </summary>
        private bool hasMoved = true;
        /// <summary>
        /// Curve from the current position to cellsPath[0], rebuilt by UpdateBezierPath whenever
        /// the path or its head changes.
        /// </summary>
        private Bezier bezierPath;
        public List<HexCell> CellsPath => cellsPath;

        //neighbours
        private bool enemyNeighbourChanged;
        /// <summary>
        /// Enemy units on this cell or adjacent cells, filled through the neighbour cell events
        /// subscribed in RegisterOnMainCell.
        /// </summary>
        private readonly List<HexCellObject> enemyNeighbours = new List<HexCellObject>();

        /// <summary>
        /// Back-reference lists. Other units add and remove themselves here from their own
        /// EngagedTargetHco and CurrentRangedTarget setters.
        /// </summary>
        private readonly List<HexCellObject> enemiesTargetingMeFromMelee = new List<HexCellObject>();
        private readonly List<HexCellObject> enemiesRangeTargetingMe = new List<HexCellObject>();

        public UnityAction<HexCellObject, HexCellObject> OnTargetChanged;

        private HexCellObject engagedTargetHco;
        private HexCellObject currentRangedTarget;
        public HexCellObject TargetToChase { get; protected set; }
        public bool IsChasing { get; private set; }
        public Bezier BezierPath => bezierPath;
        public Team Team { get; private set; }
        public float MoveStartAt { get; private set; }
        public float MeleeAttackStartAt { get; private set; }

        /// <summary>
        /// Recent hits in the order they arrived, stamped with Time.unscaledTime. CleanDamageLog
        /// can drop expired entries from the front because of this order.
        /// </summary>
        protected readonly Queue<DamageLog> damageLogs = new Queue<DamageLog>();

        /// <summary>
        /// Cells this unit covers. RegisterSkirmishRisks reads them, and so does the
        /// cells-targeting-me helpers of other units.
        /// </summary>
        public List<HexCell> occupiedCells = new List<HexCell>();
        public bool occupateEngagedCell = true;


        /// <summary>
        /// Assigns the Id from the static counter and builds a Name of the form HCO_key_id_team.
        /// Values that come from a definition are set later by FromDef.
        /// </summary>
        public HexCellObject(Team _team, string _hcoTypeKey)
        {
            Team = _team;
            Id = CounterForId;
            CounterForId++;
            Name = "HCO_" + _hcoTypeKey+"_" + Id+"_"+Team;
            HcoTypeKey = _hcoTypeKey;

            init();
        }

        /// <summary>
        /// Subscribes to the unit's own state changes, so every state change refreshes risks and
        /// adds or removes the fleeing slow.
        /// </summary>
        private void init()
        {
            elapsedTimeSinceLastNotVisible = 0;
            abilities = new HcoAbilityList(this);

            OnStateChanged += OnStateChangedCb;

            InitializeAttributes();
        }

        /// <summary>
        /// Returns true if this hco was visible during _duration seconds.
        /// </summary>
        /// <param name="_duration">Seconds</param>
        /// <returns></returns>
        public bool IsVisibleSince(float _duration)
        {
            // Strictly greater than. A counter of 1.2 with a duration of 1 returns true. The
            // counter grows every Update, including while hidden, and is reset only on becoming
            // visible or on teleport.
            return elapsedTimeSinceLastNotVisible > _duration;
        }

        /// <summary>
        /// Forwards weapon damage events to OnDamageDealt. Each call adds another subscription, so
        /// calling it twice raises the event twice per hit.
        /// </summary>
        public void AddWeaponsListener()
        {
            if (SkirmishWeapon != null)
                SkirmishWeapon.OnDamageDealt += OnDamageDealtCb;
            // This check reads Definition rather than RangedWeapon, so Definition must already be
            // set.
            if (Definition.HasRangedWeapon())
                RangedWeapon.OnDamageDealt += OnDamageDealtCb;
        }

        /// <summary>
        /// Always creates a skirmish weapon, and creates a ranged weapon only when the definition
        /// has one. Life, shield and speed come from the definition, and each listed ability is
        /// added.
        /// </summary>
        protected virtual void FromDef(HcoDefinition _definition)
        {
            Definition = _definition;
            SkirmishWeapon = new Weapon(_definition.SkirmishWeapon, _owner: this as IFleetMember);
            if (_definition.HasRangedWeapon())
            {
                RangedWeapon = new Weapon(_definition.RangedWeapon, _owner: this as IFleetMember);
            }

            AddWeaponsListener();

            // LifeMax is set before Life because the Life setter clamps to LifeMax; in the reverse
            // order life would clamp to the old maximum.
            LifeMax = _definition.Life;
            Life = LifeMax;

            MaxShield = _definition.Shield.maxValue;
            ShieldRecoverDelay = _definition.Shield.recoverDelay;
            ShieldRecoverAmount = _definition.Shield.recoverAmount;

            // The shield starts full and the recovery countdown starts at the full delay.
            CurrentShield = MaxShield;
            ShieldRecoverCountDown = ShieldRecoverDelay;

            attributes.SetBaseValue(HcoAttribute.Speed, _definition.Speed);

            foreach (var ability in _definition.Abilities)
            {
                Abilities.AddAbilityType(ability);
            }
        }
        public virtual bool IsImmuneToBattleshipWeaponDamage()
        {
            return false;
        }

        public virtual bool AllowsPropagation()
        {
            return true;
        }

        /// <summary>
        /// Weapons damage callback, simstant triggering
        /// </summary>
        /// <param name="_projectile"></param>
        /// <param name="_damagedObject"></param>
        private void OnDamageDealtCb(Projectile _projectile, HexCellObject _damagedObject)
        {
            OnDamageDealt?.Invoke(_projectile, _damagedObject);
        }

        /// <summary>
        /// Only weapons whose current fire rate is nonzero receive the new owner, because the Has
        /// checks test FireBySecond.
        /// </summary>
        protected void SetWeaponOwner(IFleetMember _owner)
        {
            if (HasSkirmishWeapon())
                SkirmishWeapon.SetOwner(_owner);
            if (HasRangedWeapon())
                RangedWeapon.SetOwner(_owner);
        }

        public bool IsEnemyOf(ITeamed _teamed)
        {
            return Team.IsEnemyOf(_teamed.Team);
        }

        public bool IsAllyOf(ITeamed _teamed)
        {
            return Team.IsAllyOf(_teamed.Team);
        }

        /// <summary>
        /// The Base variants test the unmodified fire rate, so a stunned unit still has a base
        /// weapon. UnregisterRangedRisks relies on this to clear risks after the current rate has
        /// fallen to zero.
        /// </summary>
        public bool HasBaseRangedWeapon()
        {
            return RangedWeapon != null && RangedWeapon.BaseFireBySeconds != 0;
        }

        public bool HasRangedWeapon()
        {
            return RangedWeapon != null && RangedWeapon.FireBySecond != 0;
        }

        public bool HasBaseSkirmishWeapon()
        {
            return SkirmishWeapon != null && SkirmishWeapon.BaseFireBySeconds != 0;
        }

        public bool HasSkirmishWeapon()
        {
            return SkirmishWeapon != null && SkirmishWeapon.FireBySecond != 0;
        }

        /// <summary>
        /// Produces Name, the main cell coordinates when present, the state, and "(ch)" while
        /// chasing, for example HCO_&lt;key&gt;_3_player_[2, 5]_moving(ch).
        /// </summary>
        public override string ToString()
        {
            string result = Name;

            if (MainCell != null)
                result += "_[" + MainCell.X + ", " + MainCell.Y + "]";
            result += "_" + State + (IsChasing ? "(ch)" : "");
            return result;
        }

        /// <summary>
        /// Risks are refreshed first, because fleeing and removal both end threat registration.
        /// </summary>
        private void OnStateChangedCb(ModelState<HcoState> _this, HcoState _previousState, HcoState _currentState)
        {
            RefreshRisks();
            if (_currentState == HcoState.fleeing)
            {
                AddFleeModifiers();
            }
            else
            {
                RemoveFleeModifiers();
            }
        }

        public void RemoveFleeModifiers()
        {
            RemoveSpeedFactor(HcoAttributeModifierName.SquadronFleeing, this);
        }

        /// <summary>
        /// The guard prevents stacking. Without it, a second entry into fleeing would multiply the
        /// factor again, giving 0.0625.
        /// </summary>
        public void AddFleeModifiers()
        {
            if (!HasModifiersFrom(HcoAttributeModifierName.SquadronFleeing.ToString(), this))
                AddSpeedFactor(HcoAttributeModifierName.SquadronFleeing, this, FLEEING_SPEED_FACTOR);
        }

        /// <summary>
        /// Runs one frame of simulation. A unit without a main cell only advances its visible timer
        /// and cleans up chasing. On a cell the steps run in fixed order: movement, shield, ranged
        /// weapon timer, target choice and fire, battleship check, abilities, attributes, then
        /// deferred re-targeting and the deactivation check.
        /// </summary>
        public virtual void Update(float _deltaTime)
        {
            // Advances every frame; IsVisibleSince compares against it.
            elapsedTimeSinceLastNotVisible += _deltaTime;
            SanitizeChasing();
           
            // Exactly one movement branch runs per frame. Repelling overrides path following, and
            // the push off a crowded cell only happens when the unit is idle, takes space and can
            // move.
            if (mainCell != null)
            {
                hasMoved = false;
                UpdateChasingPath();

                if (IsBeingRepelled)
                {
                    MoveFromRepelling(_deltaTime);
                }
                else if (HasAPathToFollow())
                {
                    Move(_deltaTime);
                }
                else if (!mainCell.HasSpaceFor(this) && isTakingSpace && CanMove())
                {
                    var moveTo = mainCell.GetNearestWithSpaceFor(mainCell, this);
                    MoveTo(moveTo);
                }

                //shield
                if (CurrentShield < MaxShield)
                {
                    // Recovery adds ShieldRecoverAmount once per elapsed delay and carries the
                    // overshoot forward. With a delay of 2, one point is added once the countdown
                    // passes below 0, and the next countdown starts near 2. At most one recovery
                    // happens per frame.
                    ShieldRecoverCountDown -= _deltaTime;
                    if (ShieldRecoverCountDown < 0)
                    {
                        CurrentShield = Mathf.Min(CurrentShield + ShieldRecoverAmount, MaxShield);
                        ShieldRecoverCountDown += ShieldRecoverDelay;
                    }
                }
                else
                {
                    // While the shield is full the countdown stays at the full delay, so the first
                    // recovery after a hit takes the whole delay.
                    ShieldRecoverCountDown = ShieldRecoverDelay;
                }

                //weapons
                if (RangedWeapon != null)
                    RangedWeapon.Update(_deltaTime);

                // Target choice comes before firing so that both weapons act on the target chosen
                // this frame.
                UpdateSkirmishTarget();
                TryRangedFire();
                UpdateFireOnEngagedEnemies(_deltaTime);

                //check if battleship should always be alive
                if (Battlefield.HasInstance)
                {
                    // A unit whose team battleship is no longer alive is switched to beingRemoved.
                    var bs = Battlefield.Instance.GetBattleship(Team);
                    if (bs != null)
                    {
                        if (!bs.BattleshipState.BattleshipLife.IsAlive())
                        {
                            ChangeState(HcoState.beingRemoved);
                        }
                    }
                }
                Abilities.Update(_deltaTime);

                attributes.Update(_deltaTime);

                
                // Neighbour changes reported by cell events during the frame are handled here
                // once, after ability and attribute timers have moved.
                if(enemyNeighbourChanged)
                {
                    UpdateSkirmishTarget();
                    enemyNeighbourChanged = false;
                }

                SanitizeChasing();

                // Deactivation can change through attribute timers with no state change, so this
                // comparison catches it.
                if (wasDeactivated!=IsDeactivated)
                {
                    RefreshRisks();
                    wasDeactivated = IsDeactivated;
                }
            }
        }

        /// <summary>
        /// Chooses the state by priority: a path gives fleeing when melee attackers are present and
        /// the destination is another cell, otherwise moving; an engaged target gives skirmish;
        /// anything else gives idle. beingRemoved is never left from here.
        /// </summary>
        public void RefreshState()
        {
            if (State != HcoState.beingRemoved)
            {
                var tempState = State;
                if (HasAPathToFollow())
                {
                    // A one-cell path back to MainCell while engaged counts as moving, not
                    // fleeing.
                    if (IsTargetedByEnemiesFromMelee() && DestinationCell != MainCell)
                        tempState = HcoState.fleeing;
                    else
                        tempState = HcoState.moving;
                }
                else if (HasSkirmishTarget())
                {
                    tempState = HcoState.skirmish;
                }
                else
                {
                    tempState = HcoState.idle;
                }
                if (State != tempState)
                {
                    ChangeState(tempState);
                }
            }
        }

        /// <summary>
        /// Registers the unit on its new main cell, then subscribes to add and remove events on
        /// cells at distance 0 to 1. The enemy list is seeded from units already there, then
        /// target, state and risks are recomputed.
        /// </summary>
        protected virtual void RegisterOnMainCell()
        {
            if (MainCell != null)
            {
                // positionForcedSet is true only when this runs from SetPosition.
                MainCell.AddOccupant(this, positionForcedSet);


                // Seeding goes through OnNeighborHcoAdded, which drops units that cannot be
                // attacked and duplicates.
                MainCell.DoOnNeighbors((_cell) =>
                {
                    _cell.OnHcoAdded += OnNeighborHcoAdded;
                    _cell.OnHcoRemoved += OnNeighborHcoRemoved;

                    var otherHcos = _cell.GetOccupants();
                    for (int i = 0; i < otherHcos.Count; i++)
                    {
                        if (IsEnemyOf(otherHcos[i]))
                        {
                            OnNeighborHcoAdded(_cell, otherHcos[i]);
                        }
                    }
                    return true;
                }, 0, 1);

                UpdateSkirmishTarget();
                RefreshState();
                RefreshRisks();

                // A unit repelled mid-path re-paths from the new cell to its old destination.
                if (DestinationCell != null && IsBeingRepelled)
                {
                    MoveTo(DestinationCell);
                }
            }
        }

        /// <summary>
        /// Undoes RegisterOnMainCell for the current MainCell. The MainCell setter calls it before
        /// changing the field, so the unsubscription and risk removal target the cell being left.
        /// </summary>
        protected virtual void CleanMainCell()
        {
            if (MainCell != null)
            {
                MainCell.DoOnNeighbors((_cell) =>
                {
                    _cell.OnHcoAdded -= OnNeighborHcoAdded;
                    _cell.OnHcoRemoved -= OnNeighborHcoRemoved;

                    return true;
                }, 0, 1);
                MainCell.RemoveOccupant(this);

                UnregisterSkirmishRisks();
                UnregisterRangedRisks();


            }
            // Runs even without a main cell; the set flag makes the next Update re-evaluate the
            // skirmish target.
            enemyNeighbours.Clear();
            enemyNeighbourChanged = true;
        }
        #region Hp

        /// <summary>
        /// Asserts that the amount is not negative. The Life setter caps the result at LifeMax.
        /// </summary>
        public void Heal(float _healedLifePoints)
        { 
            Assert.IsFalse(_healedLifePoints < 0, "Should not try to heal negative like point (use Receive damages!)");
            Life += _healedLifePoints;
        }
        #endregion Hp

        /// <summary>
        /// The search covers distance 0, so the unit itself must be excluded. Battleship parts do
        /// not count as allies here. MainCell must not be null.
        /// </summary>
        public bool IsIsolatedFromAlly(int _range = 2)
        {
            return !MainCell.AtLeastOneHcoNeighbour(_neighbor=>IsAllyOf(_neighbor) && !(_neighbor is HcoBattleshipPart) && this != _neighbor, 0, _range);
        }

        /// <summary>
        /// Only enemies that can move count as a threat, unless _unmovableCanThreat is true.
        /// Battleship parts are always ignored.
        /// </summary>
        public bool IsIsolatedFromEnemy(int _range = 2, bool _unmovableCanThreat=false)
        {
            return !MainCell.AtLeastOneHcoNeighbour(_neighbor=>IsEnemyOf(_neighbor) && !(_neighbor is HcoBattleshipPart)&& (_unmovableCanThreat || _neighbor.CanMove()), 0, _range);
        }

        /// <summary>
        /// True when an allied battleship part is within _range of the main cell.
        /// </summary>
        public bool IsCloseToHome(int _range = 2)
        {
            return MainCell.AtLeastOneHcoNeighbour(_neighbor=>IsAllyOf(_neighbor) && (_neighbor is HcoBattleshipPart), _maxDistIncluded: _range);
        }

        /// <summary>
        /// Tears the unit out of every relation before removal: its own targets, units targeting
        /// it, cell registration and destination counters, then raises OnRemove last.
        /// </summary>
        public virtual void CleanUponRemoval()
        {
            // Ends repelling first so IsBeingRepelled and IsDeactivated no longer hold during the
            // teardown.
            StopRepelling();

            if (SkirmishWeapon != null)
            {
                SkirmishWeapon.Attributes.ClearModifiers();
                SkirmishWeapon.OnDamageDealt -= OnDamageDealtCb;
            }
            if (RangedWeapon != null)
            {
                RangedWeapon.Attributes.ClearModifiers();
                RangedWeapon.OnDamageDealt -= OnDamageDealtCb;
            }

            if (CurrentRangedTarget != null)
            {
                CurrentRangedTarget = null;
            }
            if (EngagedTargetHco != null)
            {
                EngagedTargetHco = null;
            }
            if (TargetToChase != null)
            {
                TargetToChase = null;
            }


            // Clearing an attacker's EngagedTargetHco runs its setter, which removes that attacker
            // from this list, so index 0 is reused. If the count did not drop by one, the assert
            // fires and i advances so the loop still ends.
            int i = 0;
            while (EnemiesTargetingMeFromMelee.Count > i)
            {
                int tempCount = EnemiesTargetingMeFromMelee.Count;
                EnemiesTargetingMeFromMelee[i].EngagedTargetHco = null;
                if (EnemiesTargetingMeFromMelee.Count != tempCount - 1)
                {
                    Assert.IsTrue(false, "Error for when removing attacker " + EnemiesTargetingMeFromMelee[i] + " from " + this);
                    i++;
                }
            }

            i = 0;
            while (EnemiesTargetingMeFromRange.Count > i)
            {
                int tempCount = EnemiesTargetingMeFromRange.Count;
                EnemiesTargetingMeFromRange[i].CurrentRangedTarget = null;
                if (EnemiesTargetingMeFromRange.Count != tempCount - 1)
                {
                    Assert.IsTrue(false, "Engaged unit error for when removing " + EnemiesTargetingMeFromRange[i] + " from " + this);
                    i++;
                }
            }

            
            // Only timed modifiers are cleared here; untimed ones remain on the attributes.
            attributes.ClearTimedModifiers();

            // Setting MainCell to null runs CleanMainCell, which unsubscribes from neighbours,
            // leaves the cell, and clears skirmish and ranged risks.
            MainCell = null;

            ChangeState(HcoState.beingRemoved);
            Abilities.DeactivateAllAbilities();
            CurrentShield = MaxShield;
            // Undoes the increment TriggerOnDestinationChanged made on the destination cell's
            // per-team counter.
            if (LastDestination != null)
            {
                if (Team == Team.player)
                {
                    LastDestination.destinationCountForPlayer--;
                }
                else if (Team == Team.enemy)
                {
                    LastDestination.destinationCountForEnemy--;
                }
                LastDestination = null;
            }
            // Raised after all cleanup, so listeners see the unit with no cell and in
            // beingRemoved.
            OnRemove?.Invoke(this);
        }

        /// <summary>
        /// Return a concatenation of a constant string and the given _key
        /// </summary>
        /// <param name="_key"></param>
        /// <returns></returns>
        public static string KeyToPrefabVizKey(string _key)
        {
            // For key "abc" the result is "hco-abc-viz"; the two methods below add "-ui" and
            // "-ui-hud" the same way.
            return "hco-" + _key + "-viz";
        }

        /// <summary>
        /// Return a concatenation of a constant string and the given _key
        /// </summary>
        /// <param name="_key"></param>
        /// <returns></returns>
        public static string KeyToPrefabUIKey(string _key)
        {
            return "hco-" + _key + "-ui";
        }

        /// <summary>
        /// Return a concatenation of a constant string and the given _key
        /// </summary>
        /// <param name="_key"></param>
        /// <returns></returns>
        public static string KeyToPrefabUIHudKey(string _key)
        {
            return "hco-" + _key + "-ui-hud";
        }

        #region FightHelpers


        /// <summary>
        /// AsReadOnly wraps the live list, so these views reflect later changes, including those
        /// made during the loops in CleanUponRemoval.
        /// </summary>
        public ReadOnlyCollection<HexCellObject> EnemyNeighbours => enemyNeighbours.AsReadOnly();
        public ReadOnlyCollection<HexCellObject> EnemiesTargetingMeFromMelee => enemiesTargetingMeFromMelee.AsReadOnly();
        public ReadOnlyCollection<HexCellObject> EnemiesTargetingMeFromRange => enemiesRangeTargetingMe.AsReadOnly();

        /// <summary>
        /// Changing the melee target also maintains the attacker lists on both the old and the new
        /// target and refreshes their states.
        /// </summary>
        public HexCellObject EngagedTargetHco
        {
            get
            {
                return engagedTargetHco;
            }
            set
            {
                if (engagedTargetHco != value)
                {
                    // The previous target loses this attacker and re-evaluates its state, for
                    // example leaving fleeing.
                    if (engagedTargetHco != null)
                    {
                        engagedTargetHco.enemiesTargetingMeFromMelee.Remove(this);
                        engagedTargetHco.RefreshState();
                    }

                    engagedTargetHco = value;

                    // The skirmish timer restarts and MeleeAttackStartAt records when this
                    // engagement began.
                    if (engagedTargetHco != null)
                    {
                        SkirmishWeapon.ResetTimer();

                        MeleeAttackStartAt = Time.time;
                    }

                    if (engagedTargetHco != null)
                    {
                        // StopMovement with its default recentring re-paths the unit to the middle
                        // of MainCell, cancelling any chase.
                        StopMovement(true);
                        engagedTargetHco.enemiesTargetingMeFromMelee.Add(this);

                        // A moving target is pinned in place unless it is heading back to its
                        // deploy cell or has the Mago ability.
                        if (engagedTargetHco.State == HcoState.moving && !engagedTargetHco.IsUnDeploying() && !engagedTargetHco.Abilities.Has(HcoAbilityName.Mago))
                        {
                            engagedTargetHco.StopMovement(true);
                        }
                        else if (engagedTargetHco.EngagedTargetHco is HcoBattleshipPart && engagedTargetHco.Team == Team.enemy)
                        {
                            // Otherwise an enemy-team target fighting a battleship part switches
                            // to this unit. That assignment runs this setter on the target, which
                            // adds the target to this unit's attacker list.
                            engagedTargetHco.EngagedTargetHco = this;
                        }

                        engagedTargetHco.RefreshState();
                    }

                    RefreshState();

                    OnTargetChanged?.Invoke(this, engagedTargetHco);
                }
            }
        }
        /// <summary>
        /// Maintains only the target's ranged-attacker list; unlike the melee setter, no state
        /// refresh happens.
        /// </summary>
        public HexCellObject CurrentRangedTarget
        {
            get
            {
                return currentRangedTarget;
            }
            private set
            {
                if (value != currentRangedTarget)
                {
                    // The old target must drop this unit before the new one adds it, so a unit
                    // appears in at most one target's ranged list.
                    if (currentRangedTarget != null)
                    {
                        currentRangedTarget.enemiesRangeTargetingMe.Remove(this);
                    }

                    currentRangedTarget = value;

                    if (currentRangedTarget != null)
                    {
                        currentRangedTarget.enemiesRangeTargetingMe.Add(this);
                    }
                }
            }
        }

        public bool HasTarget()
        {
            return HasRangedTarget() || HasSkirmishTarget();
        }

        public bool HasRangedTarget()
        {
            return CurrentRangedTarget != null;
        }

        public bool HasSkirmishTarget()
        {
            return EngagedTargetHco != null;
        }

        /// <summary>
        /// Checks this unit's own ranged and engaged targets, the same condition as HasTarget.
        /// </summary>
        public bool IsTargeted()
        {
            return CurrentRangedTarget != null || EngagedTargetHco != null;
        }

        public bool IsTargetedByEnemiesFromMelee()
        {
            return EnemiesTargetingMeFromMelee.Count > 0;
        }

        public bool IsTargetedByEnemiesFromRange()
        {
            return EnemiesTargetingMeFromRange.Count > 0;
        }

        /// <summary>
        /// Decides whether the unit threatens adjacent cells. It must have a working skirmish
        /// weapon, be free (not engaged and not attacked in melee), and not be repelled, fleeing,
        /// being removed or deactivated.
        /// </summary>
        public bool IsMenacingSkirmishCells()
        {
            return !IsBeingRepelled && HasSkirmishWeapon()
                 && !IsTargetedByEnemiesFromMelee()
                 && !HasSkirmishTarget()
                 && State != HcoState.fleeing
                 && State != HcoState.beingRemoved
                 && !IsDeactivated;
        }
        /// <summary>
        /// Adds to CouldMenaceRangedCells the rule that a unit aiming at a decoy threatens no
        /// ranged cells.
        /// </summary>
        public bool IsMenacingRangedCells()
        {
            return CouldMenaceRangedCells()
                && !IsTargetingADecoy();
        }
        /// <summary>
        /// Ranged threat requires a stationary unit with no path, not in melee, and in an active
        /// state.
        /// </summary>
        public bool CouldMenaceRangedCells()
        {
            return !IsBeingRepelled && HasRangedWeapon() && !HasAPathToFollow()
                 && !IsTargetedByEnemiesFromMelee()
                 && State != HcoState.fleeing
                 && State != HcoState.beingRemoved
                 && !IsDeactivated;
        }
        public bool IsTargetingADecoy()
        {
            return (EngagedTargetHco != null && EngagedTargetHco.IsDecoy) || (CurrentRangedTarget != null && CurrentRangedTarget.IsDecoy);
        }

        /// <summary>
        /// Returns the first decoy in enemy-neighbour order. A preferred neighbour that is itself a
        /// decoy wins whatever its position. With neighbours [A, decoy B, decoy C] and C preferred,
        /// the result is C. A preferred neighbour that is not a decoy is never returned.
        /// </summary>
        public HexCellObject GetFirstDecoyNeighbour(HexCellObject _preferedNeighbour)
        {
            HexCellObject target = null;
            foreach (var candidate in EnemyNeighbours)
            {
                // This is true only for the preferred neighbour, and only when it is a decoy.
                bool isSpecialCandidate = _preferedNeighbour != null && candidate.IsDecoy && candidate == _preferedNeighbour;
                if ((candidate.IsDecoy && target == null) || isSpecialCandidate)
                    target = candidate;
            }

            return target;
        }
        /// <summary>
        /// A decoy neighbour becomes the only candidate, and its visibility is not checked. Without
        /// one, all visible enemy neighbours are candidates.
        /// </summary>
        private void FillWithPossibleSkirmishTarget(List<HexCellObject> _possibleTargets)
        {
            var firstDecoyNeighbour = GetFirstDecoyNeighbour(TargetToChase);
            if (firstDecoyNeighbour != null)
            {
                _possibleTargets.Add(firstDecoyNeighbour);
            }
            else
            {
                // Non-player units already attacked in melee do not consider battleship parts.
                bool citiesCanBeEngaged = Team == Team.player || !IsTargetedByEnemiesFromMelee();
                foreach (var enemy in EnemyNeighbours)
                {
                    bool cityCondition = citiesCanBeEngaged || !(enemy is HcoBattleshipPart);
                    if (enemy.IsVisible && cityCondition)
                        _possibleTargets.Add(enemy);
                }
            }

        }

        /// <summary>
        /// Chooses the melee target for this frame and assigns it through the EngagedTargetHco
        /// setter. When the entry conditions fail, the target becomes null and the unit disengages.
        /// </summary>
        public void UpdateSkirmishTarget()
        {
            HexCellObject target = null;
            // Engaging requires room on the current cell.
            bool thereIsASpaceForMe = MainCell != null && MainCell.HasSpaceFor(this);
            bool hasPath = HasAPathToFollow();
            // A hidden unit may still engage as long as it is standing still.
            bool isVisible = IsVisible || !hasPath;

            // Mago units on a path, fleeing, deactivated or undeploying units, and units without a
            // working skirmish weapon never engage.
            if (!(hasPath && Abilities.Has(HcoAbilityName.Mago)) && HasSkirmishWeapon() && thereIsASpaceForMe && isVisible && State != HcoState.fleeing && !IsDeactivated && !IsUnDeploying())
            {
                // The pooled list is reserved here and freed at the end of this block, so every
                // path through it reaches the Free call.
                var possibleTargets = PoolList<HexCellObject>.Reserve();
                FillWithPossibleSkirmishTarget(possibleTargets);

                if (possibleTargets.Count > 0)
                {
                    bool hasCurrentTarget = EngagedTargetHco != null;

                    // The current target is kept only while it is still a candidate. A different
                    // chased target that is a candidate forces re-selection.
                    bool currentTargetIsValid = hasCurrentTarget && possibleTargets.Contains(EngagedTargetHco);
                    bool chasedTargetIsValid = TargetToChase != EngagedTargetHco && TargetToChase != null && possibleTargets.Contains(TargetToChase);
                    bool hasRangedTarget = HasRangedTarget();

                    // A unit holding a ranged target keeps its current melee target as is, even
                    // when it is no longer a candidate.
                    if ((!hasCurrentTarget || !currentTargetIsValid || chasedTargetIsValid) && !hasRangedTarget)
                    {
                        // While on a path, a candidate stays only if it has a working skirmish
                        // weapon and is not already engaged. Enemy-team units also keep candidates
                        // that have a working ranged weapon. Everything else is dropped.
                        if (hasPath)
                        {
                            for (int i = 0; i < possibleTargets.Count; i++)
                            {
                                HexCellObject candidate = possibleTargets[i];
                                var isChasedTarget = candidate == TargetToChase;
                                var thereisSomethingToKill = candidate.HasSkirmishWeapon() && !candidate.HasSkirmishTarget();
                                if (Team == Team.enemy)
                                    thereisSomethingToKill = thereisSomethingToKill || candidate.HasRangedWeapon();

                                if (!(isChasedTarget && !hasPath) && !thereisSomethingToKill)
                                {
                                    possibleTargets.RemoveAt(i);
                                    i--;
                                    continue;
                                }
                            }
                        }

                        if (possibleTargets.Count > 0)
                        {
                            // The chased target wins when it is a candidate; otherwise the
                            // battlefield randomizer picks one, so this needs a battlefield
                            // instance.
                            if (chasedTargetIsValid || possibleTargets.Contains(TargetToChase))
                            {
                                target = TargetToChase;
                            }
                            else
                            {
                                var randomizer = Battlefield.Instance.randomizer;
                                target = possibleTargets[randomizer.Range(0, possibleTargets.Count)];
                            }
                        }
                    }
                    else
                    {
                        // Keeping the same value leaves the setter with nothing to change, so no
                        // events fire.
                        target = EngagedTargetHco;
                    }
                }

                PoolList<HexCellObject>.Free(possibleTargets);
            }

            EngagedTargetHco = target;
            NotifyUnitIsUnderAttack(EngagedTargetHco);
            // With no melee target the skirmish reload restarts, so a later engagement begins from
            // a fresh timer.
            if (HasSkirmishWeapon() && !HasSkirmishTarget())
                SkirmishWeapon.ResetTimer();
        }

        /// <summary>
        /// Only marks the list as changed; re-targeting waits for Update.
        /// </summary>
        private void OnNeighborHcoRemoved(HexCell _neighborCell, HexCellObject _neighborHcoRemoved)
        {
            if (IsEnemyOf(_neighborHcoRemoved) && EnemyNeighbours.Contains(_neighborHcoRemoved))
            {
                enemyNeighbours.Remove(_neighborHcoRemoved);

                enemyNeighbourChanged = true;
            }
        }

        /// <summary>
        /// Called both by cell events and by the seeding loop in RegisterOnMainCell, so the
        /// Contains check keeps each enemy in the list once.
        /// </summary>
        private void OnNeighborHcoAdded(HexCell _cell, HexCellObject _hco)
        {
            if (IsEnemyOf(_hco) && _hco.canBeAttacked && !EnemyNeighbours.Contains(_hco))
            {
                enemyNeighbours.Add(_hco);
                enemyNeighbourChanged = true;
            }
        }

        /// <summary>
        /// Runs the skirmish weapon for this frame and fires at the engaged target when allowed;
        /// otherwise the reload timer is reset.
        /// </summary>
        private void UpdateFireOnEngagedEnemies(float _deltaTime)
        {
            if (SkirmishWeapon != null)
            {
                // The weapon timer advances every frame, even when it ends up reset below.
                SkirmishWeapon.Update(_deltaTime);

                // Melee fire stops while a ranged target is held or while the unit is only
                // recentring within its own cell.
                if (!IsDeactivated && HasSkirmishWeapon() && !HasRangedTarget() && EngagedTargetHco != null && !IsMovingFartherThanCurrentCell())
                {
                    // Fires as many shots as the weapon reports ready in this frame.
                    while (SkirmishWeapon.IsReadyToFire())
                    {
                        SkirmishWeapon.StartFiring(EngagedTargetHco);
                    }
                }
                else
                {
                    SkirmishWeapon.ResetTimer();
                }
            }
        }

        /// <summary>
        /// AddUnique keeps a cell once even when several attackers cover it.
        /// </summary>
        public HexCellGroup AddCellsTargetingMeFromMelee(HexCellGroup _groupToFill)
        {
            foreach (var enemy in EnemiesTargetingMeFromMelee)
            {
                _groupToFill.AddUnique(enemy.occupiedCells);
            }
            return _groupToFill;
        }

        public HexCellGroup AddCellsTargetingMeFromRanged(HexCellGroup _groupToFill)
        {
            foreach (var enemy in EnemiesTargetingMeFromRange)
            {
                _groupToFill.AddUnique(enemy.occupiedCells);
            }
            return _groupToFill;
        }

        public bool IsRangedWeaponLoaded()
        {
            return RangedWeapon != null && RangedWeapon.IsReadyToFire();
        }

        /// <summary>
        /// All five conditions must hold, and both range limits are inclusive: with range 2 to 3, a
        /// target at distance 3 passes.
        /// </summary>
        public bool IsTargetAtAValidRange(HexCellObject _target, int _rangeMin, int _rangeMax, bool _allowArmored = true)
        {
            var distance = MainCell.Distance(_target.MainCell);
            bool isEnemy =  IsEnemyOf(_target);
            bool isEngageable = _target.canBeAttacked;
            bool isVisible = _target.IsVisible;
            bool isArmorOk = _allowArmored || !_target.isArmoured;
            bool isDistanceOk = distance >= _rangeMin && distance <= _rangeMax;
            return isEnemy && isEngageable && isVisible && isArmorOk && isDistanceOk;
        }

        /// <summary>
        /// Returns the nearest valid enemy within the distance ring around MainCell, by 2D
        /// distance, but any decoy takes priority. Once a decoy has been seen, only decoys compete.
        /// With enemy A at 1.5 and decoy B at 3, the result is B; a later decoy C at 2.5 replaces
        /// B.
        /// </summary>
        public HexCellObject GetNearestValidTarget(int _rangeMin, int _rangeMax, bool _allowArmored = true)
        {
            HexCellObject nearestTarget = null;
            float nearestDist = 1e9f;
            var hasNearbyEnemyWithDecoy = false;

            // Stationary units search even while hidden; moving units search only while visible.
            if (IsVisible || Speed == 0)
            {
                mainCell.EveryHcoNeighbors((_hcoNeighbor) =>
                {
                    if (IsEnemyOf(_hcoNeighbor) && _hcoNeighbor.canBeAttacked && _hcoNeighbor.IsVisible && (_allowArmored || !_hcoNeighbor.isArmoured))
                    {
                        // The first decoy found replaces any non-decoy regardless of distance.
                        if (!hasNearbyEnemyWithDecoy)
                        {
                            var dist = Vector2.Distance(_hcoNeighbor.Position, Position);
                            if (dist < nearestDist || _hcoNeighbor.IsDecoy)
                            {
                                nearestTarget = _hcoNeighbor;
                                nearestDist = dist;
                            }

                            hasNearbyEnemyWithDecoy |= _hcoNeighbor.IsDecoy;
                        }
                        else
                        {
                            if (_hcoNeighbor.IsDecoy)
                            {
                                var dist = Vector2.Distance(_hcoNeighbor.Position, Position);
                                if (dist < nearestDist)
                                {
                                    nearestTarget = _hcoNeighbor;
                                    nearestDist = dist;
                                }
                            }
                        }
                    }

                    return true;
                }, _rangeMin, _rangeMax);
            }

            return nearestTarget;
        }

        /// <summary>
        /// Returns true if the ranged target is still in range and is not being removed.
        /// </summary>
        /// <param name="_candidate"></param>
        /// <returns></returns>
        private bool IsValidRangedTarget(HexCellObject _candidate)
        {
            // A removed target keeps distance 0 and fails the check. Otherwise the target must lie
            // from 2 up to the ranged weapon's Range; visibility is not checked.
            bool isRemoved = _candidate.State == HcoState.beingRemoved;
            int distToCandidate = 0;
            if (!isRemoved)
                distToCandidate = MainCell.Distance(_candidate.mainCell);
            return distToCandidate > 1 && distToCandidate <= RangedWeapon.Range;
        }

        /// <summary>
        /// Chooses and fires at the ranged target for this frame, and keeps the weapon's target and
        /// the player notification in step.
        /// </summary>
        public void TryRangedFire()
        {
            // CouldMenaceRangedCells returns false when RangedWeapon is null, so the RangedWeapon
            // accesses below only run with a weapon present.
            if (CouldMenaceRangedCells())
            {
                // The armour flag comes from the projectile: non-piercing projectiles skip
                // armoured targets.
                var target = GetNearestValidTarget(2, RangedWeapon.Range, RangedWeapon.projectileData.isAbleToPierceArmour);

                if (target != null)
                {
                    //prevent "zigzag" target acquisition
                    var currentTarget = CurrentRangedTarget;
                    // A decoy found by the search always wins; the chase and current-target
                    // preferences below apply only to non-decoys.
                    bool targetIsADecoy = target != null && target.IsDecoy;
                    if(!targetIsADecoy)
                    {
                        if (TargetToChase != null && IsTargetAtAValidRange(TargetToChase, 2, RangedWeapon.Range, RangedWeapon.projectileData.isAbleToPierceArmour))
                        {
                            // There is a target to chase and at a valid range, always prefer that one
                            target = TargetToChase;
                        }
                        else if (currentTarget != null && IsValidRangedTarget(currentTarget))
                        {
                            // The currently acquired target is still at range, prefer that one
                            target = currentTarget;
                        }
                    }
                }

                // When the search finds nothing, the target becomes null even if the previous
                // target would still be valid.
                CurrentRangedTarget = target;

                // Fires once per call when loaded; ranged reloading advances in Update.
                if (HasRangedTarget() && IsRangedWeaponLoaded())
                {
                    RangedWeapon.StartFiring(CurrentRangedTarget);
                }

                
            }
            else
            {
                // Units that cannot threaten ranged cells drop their ranged target.
                CurrentRangedTarget = null;
            }

            // The weapon receives the target, and the player is warned only when the fire rate is
            // nonzero.
            if (HasRangedWeapon())
            {
                RangedWeapon.SetTarget(CurrentRangedTarget);
                NotifyUnitIsUnderAttack(CurrentRangedTarget);
            }

        }

        /// <summary>
        /// Warns only about player units that are not being removed: squadrons give
        /// UnitUnderAttack, battleship parts give BattleshipUnderAttack, and any other type gives
        /// nothing. It is called every frame a target is held.
        /// </summary>
        private void NotifyUnitIsUnderAttack(HexCellObject _hco)
        {
            if ( _hco!=null && _hco.State!=HcoState.beingRemoved &&  _hco.Team==Team.player)
            {
                if (_hco is HcoSquadron)
                {
                    if (Battlefield.HasInstance)
                        Battlefield.Instance.RequireNotification(NotificationType.UnitUnderAttack);
                }
                else
                if(_hco is HcoBattleshipPart)
                {
                    if (Battlefield.HasInstance)
                        Battlefield.Instance.RequireNotification(NotificationType.BattleshipUnderAttack);

                }
            }
        }

        #region risks
        /// <summary>
        /// Called on state, visibility, deactivation and repel changes, so cell risks follow the
        /// unit's current threat.
        /// </summary>
        private void RefreshRisks()
        {
            RefreshRangedRisks();
            RefreshSkirmishRisks();
        }
        /// <summary>
        /// Hidden units never register skirmish risk.
        /// </summary>
        private void RefreshSkirmishRisks()
        {
            if (IsMenacingSkirmishCells() && IsVisible)
            {
                RegisterSkirmishRisks();
            }
            else
            {
                UnregisterSkirmishRisks();
            }
        }

        /// <summary>
        /// Collects the cells at distance 1 around every occupied cell into a unique group and adds
        /// this unit's skirmish DPS as risk on each.
        /// </summary>
        private void RegisterSkirmishRisks()
        {
            if (MainCell != null)
            {
                HexCellGroup neighborsAndMine = new HexCellGroup();

                var neighborAndMineBuffer = PoolList<HexCell>.Reserve();
                foreach (var cell in this.occupiedCells)
                {
                    // The buffer is reused for every occupied cell, and AddUnique removes cells
                    // shared between neighbourhoods.
                    cell.FillWithNeighbors(neighborAndMineBuffer, 1, 1);
                    neighborsAndMine.AddUnique(neighborAndMineBuffer);
                }
                PoolList<HexCell>.Free(neighborAndMineBuffer);

                foreach (var cell in neighborsAndMine)
                {
                    // Risk is only added where this unit has none yet, so repeated refreshes do
                    // not stack. A DPS change is not applied until the risk is removed and added
                    // again.
                    if (SkirmishWeapon!=null && cell.risks.GetRiskOf(this,CellRiskType.Skirmish) == 0)
                    {
                        cell.risks.AddRisk(this, CellRiskType.Skirmish, SkirmishWeapon.DPS);
                    }
                }
            }
        }
        /// <summary>
        /// Clears skirmish risk from this unit on cells within distance 1 of MainCell. It runs
        /// while MainCell still refers to the cell being left.
        /// </summary>
        private void UnregisterSkirmishRisks()
        {
            if (MainCell != null)
            {
                MainCell.DoOnNeighbors((_cell) =>
                {
                    _cell.risks.RemoveAllRisksFrom(this, CellRiskType.Skirmish);
                    return true;
                }, _maxDistIncluded: 1);
            }
        }

        private void RefreshRangedRisks()
        {
            if (IsMenacingRangedCells() && IsVisible)
            {
                RegisterRangedRisks();
            }
            else
            {
                UnregisterRangedRisks();
            }
        }
        /// <summary>
        /// Registers risk on the ring from distance 2 to Range around MainCell, using the same
        /// add-only-if-absent rule as skirmish risk.
        /// </summary>
        private void RegisterRangedRisks()
        {
            if (HasRangedWeapon() && MainCell != null)
            {
                MainCell.DoOnNeighbors((_neighbor) =>
                {
                    if (_neighbor.risks.GetRiskOf(this,CellRiskType.Ranged) == 0)
                    {
                        _neighbor.risks.AddRisk(this, CellRiskType.Ranged, RangedWeapon.DPS);
                    }
                    return true;
                }, _maxDistIncluded: RangedWeapon.Range, _minDistIncluded: 2);
            }
        }
        /// <summary>
        /// Uses the base fire-rate check, so risk is removed even after the current rate has
        /// dropped to zero. The ring is computed from the current Range, matching the registered
        /// ring only while Range is unchanged.
        /// </summary>
        private void UnregisterRangedRisks()
        {
            if (HasBaseRangedWeapon() && MainCell != null)
            {
                MainCell.DoOnNeighbors((_neighbor) =>
                {
                    _neighbor.risks.RemoveAllRisksFrom(this, CellRiskType.Ranged);
                    return true;
                }, _maxDistIncluded: RangedWeapon.Range, _minDistIncluded: 2);
            }
        }
        #endregion risks

        /// <summary>
        /// True when a logged hit from an equal source is still inside the buffer time, which makes
        /// TryReceiveDamages ignore repeated hits from one source.
        /// </summary>
        public bool WasDamagedDuringBufferTime(IDamageSource _source)
        {
            bool wasDamagedDuringBufferTime = false;
            var bufferTime = GameConfig.Configuration.FightConfiguration.ActionBufferTime;
            foreach (var damageLog in damageLogs)
            {
                if (damageLog.IsInBufferTime() && damageLog.damageSource.Equals(_source))
                {
                    wasDamagedDuringBufferTime = true;
                    break;
                }
            }
            return wasDamagedDuringBufferTime;
        }
        /// <summary>
        /// Expired entries are dropped before adding, so the queue only holds hits within the
        /// buffer window.
        /// </summary>
        protected virtual void AddDamageLog(IDamageSource _source)
        {
            CleanDamageLog();
            // Unscaled time keeps the buffer in real seconds regardless of Time.timeScale.
            damageLogs.Enqueue(new DamageLog() { damageSource = _source, damageTime = Time.unscaledTime });
        }
        /// <summary>
        /// Stops at the first entry still inside the buffer; this relies on entries being queued in
        /// time order.
        /// </summary>
        private void CleanDamageLog()
        {
            while (damageLogs.Count > 0 && !damageLogs.Peek().IsInBufferTime())
            {
                damageLogs.Dequeue();
            }
        }
        /// <summary>
        /// Applies one hit. It returns true only when life was reduced: a hit taken by the shield
        /// or resisted by armour returns false. On the change from positive life to zero, death
        /// damage is dealt once.
        /// </summary>
        public bool TryReceiveDamages(float _damages, IDamageSource _source = null)
        {
            float previousLife = Life;
            bool damagesDone = false;

            // Armour resists unless the source can pierce it; a null source never pierces.
            bool resistedDueToArmor = this.isArmoured && (_source == null || !_source.IsAbleToPierceArmor);
            // The configuration invincibility switches apply only while the application is
            // playing.
            var inv = Application.isPlaying && (GameConfig.Configuration.InvincibleHCOs || (Team == Team.player && GameConfig.Configuration.InvinciblePlayer));
            var sourceIsProjectile = _source is Projectile;
            var projectileIsFromBS = sourceIsProjectile && (_source as Projectile).WeaponOrigin != null && ((_source as Projectile).WeaponOrigin.Owner is BattleshipStateForFight);
            var immuneThanksToBlockade = IsImmuneToBattleshipWeaponDamage() && projectileIsFromBS;
            // Sources flagged NoFieldDamage have no effect on unarmoured units.
            var immuneThanksNoBufferDamges = !isArmoured && _source != null && _source.NoFieldDamage;
            // Any one of these reasons rejects the hit entirely, so no log entry, shield loss or
            // life loss occurs.
            if (!WasDamagedDuringBufferTime(_source) && !immuneThanksToBlockade && !inv && !IsInvincible && !immuneThanksNoBufferDamges)
            {
                // NoBuffer sources are not logged, so they can hit again immediately.
                if (_source != null && !_source.NoBuffer)
                    AddDamageLog(_source);

                // Every accepted hit restarts shield recovery.
                ShieldRecoverCountDown = ShieldRecoverDelay;
                // The shield absorbs the whole hit at the cost of one point whatever the damage:
                // shield 2 against 50 damage leaves shield 1 and life unchanged.
                if (CurrentShield > 0)
                {
                    CurrentShield -= 1;
                }
                else if (!resistedDueToArmor)
                {
                    Life -= _damages;

                    if (OnTakingDamages != null && _damages > 0)
                        OnTakingDamages(this, _damages, _source);

                    damagesDone = true;


                }
            }
            else
            {
                // These texts appear only for rejected hits. An armour resist on an accepted hit
                // shows no text, and several texts can appear for one hit.
                if (immuneThanksToBlockade)
                {
                    Battlefield.Instance.RequireDisapearingText(Position, i18n.t("cs.fight.feedback.immune"), FeedbackColorType.Neutral);
                }
                if (resistedDueToArmor)
                {
                    Battlefield.Instance.RequireDisapearingText(Position, i18n.t("cs.fight.feedback.resist"), FeedbackColorType.Neutral);
                }
                if (IsInvincible && projectileIsFromBS)
                {
                    Battlefield.Instance.RequireDisapearingText(Position, i18n.t("cs.fight.feedback.invincible"), FeedbackColorType.Neutral);
                }
                if (immuneThanksNoBufferDamges)
                {
                    Battlefield.Instance.RequireDisapearingText(Position, i18n.t("cs.fight.feedback.noeffect"), FeedbackColorType.Neutral);
                }
            }
            
            float newLife = Life;

            // Life is clamped at 0, so a dead unit has previousLife 0 on later hits and death
            // damage cannot repeat.
            if (previousLife > 0 && newLife <= 0)
            {
                DealOnDeathDamages();                
            }

            return damagesDone;
        }

        /// <summary>
        /// When DamageOnDeath is positive, damages every cell DoOnNeighbors visits around MainCell
        /// with its default range. Each hit goes through TryReceiveDamages, so a killed neighbour
        /// with its own DamageOnDeath continues the chain.
        /// </summary>
        private void DealOnDeathDamages()
        {
            var baseDamages = DamageOnDeath;
            if (MainCell!=null && baseDamages > 0)
            {
                MainCell.DoOnNeighbors((_neighbourCell) =>
                {

                    _neighbourCell.RequestBlip(GameConfig.Configuration.ColorsConfiguration.DefaultDanger.EWithAlpha(0.6f));

                    // A damage absorber on a cell takes the whole amount instead of the units
                    // there.
                    var absorbant = _neighbourCell.GetFirstDamageAbsorber();
                    if (absorbant != null)
                    {
                        var damageSource = new DamageSource(this, true, false, false, 1);
                        if (absorbant.TryReceiveDamages(baseDamages, damageSource))
                        {
                            if (Battlefield.HasInstance)
                                Battlefield.Instance.RequireDisapearingTextAndIcon(absorbant.Position, baseDamages.ToString(), GameConfig.Configuration.IconsConfiguration.DamageIcon, FeedbackColorType.Negative);

                        }
                    }
                    else
                    {
                        // Occupants, plus those the cell adds through AddPreviousOccupants, are
                        // copied into a pooled list, so units leaving the cell as they die do not
                        // disturb the loop.
                        var tempHcos = PoolList<HexCellObject>.Reserve();
                        tempHcos.AddRange(_neighbourCell.GetOccupants());
                        _neighbourCell.AddPreviousOccupants(tempHcos);
                        foreach (var hco in tempHcos)
                        {
                            var actualDamages = baseDamages;

                            // Battleship parts take half, rounded by Mathf.Round, which rounds .5
                            // to the even number: 5 gives 2, 7 gives 4.
                            if (hco is HcoBattleshipPart)
                            {
                                actualDamages = Mathf.Round(actualDamages / 2);
                            }

                            var damageSource = new DamageSource(this, true, false, false, 1);
                            if (hco.TryReceiveDamages(actualDamages, damageSource))
                            {
                                if (Battlefield.HasInstance) 
                                    Battlefield.Instance.RequireDisapearingTextAndIcon(hco.Position, baseDamages.ToString(), GameConfig.Configuration.IconsConfiguration.DamageIcon, FeedbackColorType.Negative);
                            }
                        }

                        PoolList<HexCellObject>.Free(tempHcos);
                    }

                    return true;
                });
            }
        }

        /// <summary>
        /// Builds extra path weights from melee attackers: each attacker adds its skirmish DPS to
        /// every cell around it. Cells shared by attackers with DPS 3 and 4 get 7.
        /// UpdateChasingPath uses these weights to steer chases away from attackers.
        /// </summary>
        public void AddAdditionalSkirmishRisksIfFleeing(Dictionary<HexCell, float> _additionalPathWeight)
        {
            _additionalPathWeight.Clear();
            foreach (var hco in EnemiesTargetingMeFromMelee)
            {
                hco.MainCell.DoOnNeighbors((_neighbour) =>
                {
                    float weightForNeighbour;
                    _additionalPathWeight.TryGetValue(_neighbour, out weightForNeighbour);

                    weightForNeighbour += hco.SkirmishWeapon.DPS;
                    _additionalPathWeight[_neighbour] = weightForNeighbour;
                    return true;
                });
            }
        }
        #endregion FightHelpers

        #region Movement

        public event UnityAction<HexCellObject> OnDestinationChanged;
        public event UnityAction<HexCellObject, Vector3> OnTeleported;

        public bool HasUserDefinedDestination { get; private set; }
        /// <summary>
        /// Repel counts down in MoveFromRepelling; any positive time left means the unit is being
        /// repelled.
        /// </summary>
        public bool IsBeingRepelled => repelCountDown > 0;
        /// <summary>
        /// Goes from 0 to 1 as the countdown falls from the full duration to 0.
        /// </summary>
        public float RepellPercent => 1 - repelCountDown / repelDuration;
        /// <summary>
        /// OutCubic eases the progress so movement is fast at first: at 0.5 progress the position
        /// is 1 - 0.5³ = 0.875 of the way.
        /// </summary>
        public float RepellPositionPercent => DOVirtual.EasedValue(0, 1, RepellPercent, Ease.OutCubic);

        public Vector3 RepellPosition => repelOrigin + (repelDestination - repelOrigin) * RepellPositionPercent;
        public HexCell BeforeLastDestination { get; private set; }
        public HexCell LastDestination { get; private set; }
        /// <summary>
        /// Is the Chasing following a path by using control point i.e LastEnemyPlaceEncounterd.
        /// </summary>
        public bool PathIsControlled { get; set; } = false;
        /// <summary>
        /// A point in the map where an enemy was seen but couldnt be reached. 
        /// </summary>
        private HexCell LastControlPoint { get; set; }

        /// <summary>
        /// When you stop chasing someone you should also clean last place where the enemy encountered i.e _lastControlPoint _pathIsControlled 
        /// </summary>
        public void CleanLastControlPoint()
        {
            LastControlPoint = null;
            PathIsControlled = false;
            
        }
        /// <summary>
        /// A null argument keeps the previous control point but still marks the path as controlled.
        /// </summary>
        public void SetLastControlPoint(HexCell _controPoint = null)
        {
            if (_controPoint != null)
            {
                LastControlPoint = _controPoint;
            }
            PathIsControlled = true;
        }

        /// <summary>
        /// True only while SetPosition assigns MainCell, so RegisterOnMainCell can pass that fact
        /// to AddOccupant.
        /// </summary>
        private bool positionForcedSet = false;
        /// <summary>
        /// The position is set before MainCell, so registration on the new cell already sees the
        /// new position.
        /// </summary>
        public void SetPosition(HexCell _deployCell)
        {
            positionForcedSet = true;
            this.Position = _deployCell.Position;
            this.MainCell = _deployCell;
            positionForcedSet = false;
            OnMoved?.Invoke(this);
        }

        /// <summary>
        /// Places the unit on the cell, clears its path without recentring, ends repelling and
        /// restarts the visible timer, then reports the old position.
        /// </summary>
        public virtual void TeleportTo(HexCell _destinationCell)
        {
            var previousPos = Position;
            SetPosition(_destinationCell);
            // Recentring is disabled because the unit already sits on the cell centre.
            StopMovement(true, false);
            StopRepelling();
            elapsedTimeSinceLastNotVisible = 0;
            OnTeleported?.Invoke(this, previousPos);
        }

        public bool HasGuerillaEngaged()
        {
            foreach (var engager in enemiesTargetingMeFromMelee)
            {
                if (engager.IsGuerilla)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the path. A user-given path cancels chasing. A guerilla holding the unit in
        /// melee blocks any real move. A one-cell path to the current position is cleared entirely;
        /// otherwise the start time is recorded. The curve, state and destination counters then
        /// follow.
        /// </summary>
        public void SetDestinations(IList<HexCell> _destinations, bool _fromUser = true)
        {
            HasUserDefinedDestination = _fromUser;
            if (_fromUser)
            {
                IsChasing = false;
            }

            cellsPath.Clear();
            // A null or empty list becomes [MainCell], which means recentring within the current
            // cell.
            if (_destinations == null || _destinations.Count == 0)
            {
                cellsPath.Add(MainCell);
            }
            else
            {
                cellsPath.AddRange(_destinations);
            }
            var isNoDestination = cellsPath.Count == 1 && cellsPath[0] == MainCell;

            // A path that is just MainCell counts as no destination, so recentring remains allowed
            // while a guerilla holds the unit.
            if (HasGuerillaEngaged() && !isNoDestination)
            {
                StopMovement();
                return;
            }

            var moveDistance = Vector2.Distance(cellsPath[0].Position, Position);
            // A single target cell within float.Epsilon of the current position needs no movement,
            // so the path is emptied.
            if (cellsPath.Count == 1 && moveDistance < float.Epsilon)
            {
                cellsPath.Clear();
            }
            else
            {
                MoveStartAt = Battlefield.Instance.Time;
            }

            var pathCount = cellsPath.Count;
            UpdateBezierPath();
            RefreshState();

            TriggerOnDestinationChanged();
        }

        /// <summary>
        /// Moves the per-team destination counter from the old destination to the new one:
        /// decrement, store, raise the event, increment. Only player and enemy units are counted,
        /// and calling it again with the same destination nets zero.
        /// </summary>
        private void TriggerOnDestinationChanged()
        {
            if (LastDestination != null)
            {
                if (Team == Team.player)
                {
                    LastDestination.destinationCountForPlayer--;
                }
                else if (Team == Team.enemy)
                {
                    LastDestination.destinationCountForEnemy--;
                }
            }
            LastDestination = DestinationCell;

            OnDestinationChanged?.Invoke(this);

            if (LastDestination != null)
            {
                if (Team == Team.player)
                {
                    LastDestination.destinationCountForPlayer++;
                }
                else if (Team == Team.enemy)
                {
                    LastDestination.destinationCountForEnemy++;
                }
            }
        }

        /// <summary>
        /// Builds a cubic curve to the next cell. The first control point follows the unit's
        /// facing, and the second sits before the cell along the direction to the cell after it.
        /// With an empty path the old curve is kept.
        /// </summary>
        private void UpdateBezierPath()
        {
            if (CellsPath.Count > 0)
            {
                Vector3 destination = CellsPath[0].Position;
                Vector3 start = Position;

                Vector3 dirOrigin = destination - start;

                float controlPointDistance = 0.1f;
                // Control points lie at most 0.1 away, and at a quarter of the distance for short
                // hops: 0.2 away gives 0.05, and 2 away gives 0.1.
                float maxDistance = Mathf.Min(dirOrigin.magnitude / 4, controlPointDistance);

                if (CellsPath.Count > 1)
                {
                    dirOrigin = CellsPath[1].Position - CellsPath[0].Position;
                }

                var dirOriginVec3 = Orientation * Vector3.up;
                dirOriginVec3.Normalize();
                dirOrigin.Normalize();
                Vector3 originMainDir = (destination - start).normalized;

                // When the unit faces away from the target, a perpendicular direction replaces its
                // facing, so the curve turns aside instead of looping backwards.
                if (Vector3.Dot(dirOriginVec3, originMainDir) < 0)
                {
                    dirOriginVec3 = Vector3.Cross(originMainDir, Vector3.forward);
                }

                // With a single cell left, the second control point uses the start-to-destination
                // direction.
                Vector3 control1 = start + dirOriginVec3 * maxDistance;
                Vector3 control2 = destination - dirOrigin * maxDistance;

                bezierPath.UpdatePath(start, control1, control2, destination);
            }
        }

        /// <summary>
        /// Both the plain flag and the Unmovable attribute must allow movement.
        /// </summary>
        public bool CanMove()
        {
            return canMove && !this.IsUnmovable; 
        }
        public bool canMove = true;

        private Vector3 repelDestination;
        private Vector3 repelOrigin;
        private float repelCountDown;
        private float repelDuration;

        /// <summary>
        /// Starts a repel that pushes the unit _baseStrength world units away from the origin cell
        /// over _duration seconds.
        /// </summary>
        public void TryRepelFrom(HexCell _origin, float _baseStrength, float _duration)
        {
            // When MainCell is the origin cell, the normalized direction is zero: the countdown
            // still runs, but the unit is not displaced.
            var dir = (MainCell.Position - _origin.Position).normalized;
            repelCountDown = _duration;
            repelDuration = _duration;
            repelOrigin = this.Position;
            repelDestination = this.Position + dir * _baseStrength;
            RefreshSkirmishRisks();
            RefreshRangedRisks();
        }

        /// <summary>
        /// Moves the unit along the eased repel line each frame and keeps its cell and path in step
        /// with the new position.
        /// </summary>
        private void MoveFromRepelling(float _deltaTime)
        {
            hasMoved = true;
            position = RepellPosition;
            // Only x is clamped between the grid's TopLeft and BottomRight cells; y is not
            // clamped.
            position = new Vector3(
                Mathf.Min(Mathf.Max(mainCell.Grid.TopLeft.Position.x, position.x), mainCell.Grid.BottomRight.Position.x),
                position.y,
                position.z
                );
            // Assigning the nearest cell can change MainCell, with the full cell re-registration,
            // and the destination is re-pathed from there.
            var nearestCell = mainCell.Grid.GetNearest(position);
            var currentDest = DestinationCell;
            MainCell = nearestCell;
            if (currentDest != null)
                MoveTo(currentDest);
            repelCountDown -= _deltaTime;
            // On the frame the repel ends, a unit without a path is recentred, and risks are
            // recomputed because repelled units register none.
            if (!IsBeingRepelled)
            {
                if (cellsPath.Count == 0)
                {
                    StopMovement(true);
                }
                RefreshSkirmishRisks();
                RefreshRangedRisks();
            }
            OnMoved?.Invoke(this);
        }
        private void StopRepelling()
        {
            repelCountDown = 0;


        }

        /// <summary>
        /// Computes the safest path from MainCell to the destination for this team and hands it to
        /// SetDestinations. This requires a battlefield instance.
        /// </summary>
        public void MoveTo(HexCell _destination, bool _fromUser = false)
        {
            List<HexCell> fullPath = new List<HexCell>();

            float cost = Battlefield.Instance.HexGrid.FillWithSafestPathBetween(fullPath, MainCell, _destination, Team);
            // A path cost above 99999 is treated as starting on a blockade cell.
            bool isOnABlockadeCell = cost > 99999;
            // When the current cell is neither blocking nor full, the unit recentres and stays
            // instead of following the path.
            bool allyIsOnTheWay = MainCell != null && !MainCell.IsBlockingFor(this) && MainCell.HasSpaceFor(this);
            if (isOnABlockadeCell && allyIsOnTheWay)
            {
                StopMovement(true);
                return;
            }

            // The first element of the computed path is dropped. A one-cell result becomes empty,
            // which SetDestinations turns into [MainCell].
            if (fullPath.Count > 0)
            {
                fullPath.Remove(fullPath[0]);
            }

            SetDestinations(fullPath, _fromUser);
        }
        /// <summary>
        /// The path is taken as given; unlike MoveTo, no leading cell is removed.
        /// </summary>
        public void MovePath(IList<HexCell> _fullPath, bool _fromUser = false)
        {
            SetDestinations(_fullPath, _fromUser);
        }
        /// <summary>
        /// With recentring, the unit re-paths to the centre of MainCell, and only when that cell is
        /// neither blocking nor full; otherwise the current path is kept. _cancelChase reaches
        /// SetDestinations as _fromUser, which is how it clears IsChasing.
        /// </summary>
        public void StopMovement(bool _cancelChase = false, bool _goToCenterOfCell = true)
        {
            if (_goToCenterOfCell)
            {
                if (!MainCell.IsBlockingFor(this) && MainCell.HasSpaceFor(this))
                {
                    MoveTo(MainCell, _cancelChase);
                }
            }
            else if (cellsPath.Count > 0)
            {
                // Without recentring, the path is cleared on the spot and the destination counters
                // are updated.
                IsChasing = false;
                cellsPath.Clear();

                TriggerOnDestinationChanged();
            }
        }

        public bool HasAPathToFollow()
        {
            return cellsPath.Count > 0;
        }

        /// <summary>
        /// Despite the name, true only when the single remaining cell is MainCell, which means
        /// recentring within the current cell.
        /// </summary>
        public bool IsMovingFartherThanCurrentCell()
        {
            return HasAPathToFollow() && cellsPath.Count == 1 && cellsPath[0] == MainCell;
        }

        public bool IsIdle()
        {
            return State == HcoState.idle;
        }

        /// <summary>
        /// Advances the unit by Speed × deltaTime along the path. Arriving ends a chase.
        /// </summary>
        public virtual void Move(float _deltaTime)
        {
            // Mago units only move when recentring within their own cell.
            if (!(cellsPath.Count == 1 && cellsPath[0] == MainCell) && abilities.Has(HcoAbilityName.Mago))
            {
                return;
            }
            hasMoved = true;
            // Resets the recursion guard once per frame before MoveAmount may call itself.
            moveAmountCallCount = 0;
            if (MoveAmount(_deltaTime * Speed) && IsChasing)
            {
                IsChasing = false;
            }
            RefreshState();
            OnMoved?.Invoke(this);
        }

        /// <summary>
        /// True when the last path cell is the team's deploy cell.
        /// </summary>
        public bool IsUnDeploying()
        {
            bool isUnDeploying = false;
            if(cellsPath!=null && cellsPath.Count>0 && Battlefield.HasInstance)
            {
                var deployCell = Battlefield.Instance.GetDeployCell(Team);
                if(deployCell!=null)
                {
                    var destination = cellsPath[cellsPath.Count - 1];
                    isUnDeploying = deployCell == destination;
                }
            }
            return isUnDeploying;
        }

        /// <summary>
        /// Finds the cell nearest to the current position that has room, and re-paths there when it
        /// differs from the current destination. The return value tells MoveAmount to restart with
        /// the new path.
        /// </summary>
        private bool CheckAndAdaptPathTo(HexCell _desiredDestination)
        {
            var nearest = _desiredDestination.Grid.GetNearestWithSpaceFor(this.Position, this);
            if (nearest != DestinationCell)
            {
                MoveTo(nearest);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Counts nested MoveAmount calls within one Move call.
        /// </summary>
        private int moveAmountCallCount = 0;

        /// <summary>
        /// Move the hco along the cells path for a given distance.
        /// If more distance should be traveled after destination is lost by the hco, function recalls itself with the remaining distance
        /// set to _amountToMove.
        /// </summary>
        /// <param name="_amountToMove">The distance to travel.</param>
        /// <returns></returns>
        private bool MoveAmount(float _amountToMove)
        {
            moveAmountCallCount++;
            // More than 10 nested calls in one frame trigger an assertion and stop movement for
            // the frame with false.
            if (moveAmountCallCount > 10)
            {
                Assert.IsFalse(true, "MoveAmount called more than 10 times in a row, there is probably an infinite loop in here !");
                return false;
            }
            bool arrivedToDestination = false;

            if (cellsPath.Count > 0)
            {
                if (BaseSpeed == 0)
                {
                    Debug.LogWarning("Trying to move an hco without speed " + this);
                }



                // A one-cell path means recentring, which is allowed even on a blocking cell.
                bool isMovingIntoSameCell = cellsPath.Count == 1;

                // A blocking main cell re-paths the unit, and the same distance is retried on the
                // new path.
                bool isBlockedByUnmovable = MainCell.IsBlockingFor(this) && !isMovingIntoSameCell;
                if (isBlockedByUnmovable && CheckAndAdaptPathTo(MainCell))
                {
                    return MoveAmount(_amountToMove);
                }

                //Start / destination
                var destinationCell = cellsPath[0];
                // A blocking next cell also triggers re-pathing.
                if (destinationCell.IsBlockingFor(this) && CheckAndAdaptPathTo(destinationCell))
                {
                    return MoveAmount(_amountToMove);
                }

                float baseDistToDestination = Vector2.Distance(Position, destinationCell.Position);



                Vector3 previousPosition = Position;
                Vector3 newPosition = Position;
                // The return value is treated as the distance actually covered on the curve, which
                // may be less than requested at the curve's end.
                float travelledDistance = BezierPath.GetPointAtDistance(_amountToMove, out newPosition);

                Position = newPosition;
                float distToMainCell;

                if (_amountToMove > 0)
                {
                    // The unit first faces its movement direction, then turns toward the next cell
                    // at up to 60 degrees per second of Time.deltaTime.
                    Vector2 dirToFace = (Position - previousPosition).normalized;
                    Orientation = Quaternion.LookRotation(Vector3.forward, dirToFace);

                    Vector3 cellPath = destinationCell.Position - Position;
                    if (cellPath.sqrMagnitude > 0)
                    {
                        var desiredRotation = Quaternion.LookRotation(Vector3.forward, cellPath);
                        Orientation = Quaternion.RotateTowards(Orientation, desiredRotation, 60 * Time.deltaTime);
                    }
                }



                // MainCell switches to the next cell once the unit is closer to it than to the
                // current one, comparing squared distances. The switch re-registers neighbours and
                // risks.
                distToMainCell = (Position - MainCell.Position).sqrMagnitude;
                if ((Position - destinationCell.Position).sqrMagnitude < distToMainCell)
                {
                    MainCell = destinationCell;
                }

                // The step reaches the next cell: it is popped, the curve is rebuilt, and any
                // leftover distance continues on the next segment.
                if ((baseDistToDestination - Mathf.Epsilon <= _amountToMove))
                {
                    if (cellsPath.Count > 0)
                    {
                        cellsPath.RemoveAt(0);
                    }

                    UpdateBezierPath();

                    // With an amount of 1.0 and a segment of 0.6 travelled, the recursion moves
                    // the remaining 0.4.
                    if (_amountToMove > travelledDistance && cellsPath.Count > 0)
                    {
                        arrivedToDestination = MoveAmount(_amountToMove - travelledDistance);
                    }
                    else
                    {
                        // Arrival needs the path to be empty and the amount to strictly exceed the
                        // distance; an exact landing pops the last cell but returns false.
                        arrivedToDestination = (_amountToMove > baseDistToDestination) && cellsPath.Count == 0;
                    }
                }
                else
                {
                    UpdateBezierPath();
                }

            }
            else
            {
                // With no path the unit counts as already arrived.
                arrivedToDestination = true;
            }

            return arrivedToDestination;
        }

        /// <summary>
        /// With no path given, compares _destination against the destination, or MainCell when
        /// idle. With a path, any difference in length or in any cell counts as different, and a
        /// unit without a path always differs.
        /// </summary>
        public bool IsMoveDifferentFrom(IList<HexCell> _newPath, HexCell _destination)
        {
            if (_newPath == null)
            {
                return (DestinationCell == null ? MainCell : DestinationCell) != _destination;
            }
            else
            {
                if (HasAPathToFollow())
                {
                    if (_newPath.Count != CellsPath.Count)
                        return true;

                    for (int i = 0; i < _newPath.Count; i++)
                    {
                        if (_newPath[i] != CellsPath[i])
                            return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only reflects the last Update in which the unit had a main cell.
        /// </summary>
        public bool HasMoved()
        {
            return hasMoved;
        }

        public bool WillMove()
        {
            return cellsPath.Count > 0;
        }

        /// <summary>
        /// Predicts how a stay on the given cell would end. An enemy neighbour around the current
        /// cell means skirmish. Otherwise the units around the given cell are scanned: the first
        /// one already fighting means skirmish, and the first enemy means near an enemy. Failing
        /// both, an enemy within ranged reach means a ranged shot, and a unit without a path is not
        /// moving.
        /// </summary>
        public SquadronPositionInfo GetPositionInfo(HexCell _cellForInfo)
        {
            var _moveInfo = new SquadronPositionInfo(MovementEndType.WithoutConsequence, null);

            // This reads the unit's current neighbours, not those of _cellForInfo.
            if (EnemyNeighbours.Count > 0)
            {
                _moveInfo = new SquadronPositionInfo(MovementEndType.EndsInSkirmish, null);
            }
            else
            {
                // The scan stops at the first matching unit, so visiting order decides between
                // skirmish and near-enemy.
                _cellForInfo.EveryHcoNeighbors((_neighbor) =>
                {
                    var isEnemy = _neighbor.Team.IsEnemyOf(Team);
                    // An allied unit already in skirmish also gives EndsInSkirmish, with a null
                    // target.
                    if (_neighbor.EnemyNeighbours.Count > 0)
                    {
                        HexCellObject targetAtSkirmish = isEnemy ? _neighbor : null;
                        _moveInfo = new SquadronPositionInfo(MovementEndType.EndsInSkirmish, targetAtSkirmish);
                        return false;
                    }
                    else if (isEnemy)
                    {
                        _moveInfo = new SquadronPositionInfo(MovementEndType.EndsNearEnemy, _neighbor);
                        return false;
                    }
                    return true;
                });


                // Only checked when nothing closer was found and the ranged weapon currently
                // fires.
                if (_moveInfo.EndType == MovementEndType.WithoutConsequence && HasRangedWeapon())
                {
                    var neighbors = PoolList<HexCellObject>.Reserve();
                    Battlefield.Instance.HexGrid.FillWithHcoNeighbors(_cellForInfo, neighbors, 2, RangedWeapon.Range);
                    if (neighbors.Count > 0)
                    {
                        foreach (var neighbor in neighbors)
                        {
                            if (neighbor.Team.IsEnemyOf(Team))
                            {
                                _moveInfo = new SquadronPositionInfo(MovementEndType.EndsCanRangeShotAtEnemy, null);
                                break;
                            }
                        }
                    }
                    PoolList<HexCellObject>.Free(neighbors);
                }
            }

            // The not-moving case replaces only the no-consequence result.
            if (!HasAPathToFollow() && _moveInfo.EndType == MovementEndType.WithoutConsequence)
            {
                _moveInfo = new SquadronPositionInfo(MovementEndType.NotMoving, null);
            }

            return _moveInfo;
        }
        public SquadronPositionInfo GetMovementEndInfo()
        {
            Assert.IsNotNull(DestinationCell, "Should not be trying to get movement end info if hco is not moving");

            return GetPositionInfo(DestinationCell);
        }

        public SquadronPositionInfo GetCurrentPositionInfo()
        {
            return GetPositionInfo(this.MainCell);
        }
        /// <summary>
        /// The last path cell, or null when the path is empty.
        /// </summary>
        public HexCell DestinationCell
        {
            get
            {
                if (cellsPath.Count > 0)
                {
                    return cellsPath[cellsPath.Count - 1];
                }
                else
                {
                    return null;
                }
            }
        }
        public HexCell DestinationOrMainCell
        {
            get
            {
                if (cellsPath.Count > 0)
                {
                    return cellsPath[cellsPath.Count - 1];
                }
                else
                {
                    return MainCell;
                }
            }
        }
        /// <summary>
        /// Starts chasing _target and computes a path to it immediately. A null target only clears
        /// IsChasing and leaves TargetToChase as is.
        /// </summary>
        public void Chase(HexCellObject _target)
        {
            if (_target != null)
            {
                IsChasing = true;
                TargetToChase = _target;

                previousControlPath.Clear();

                // With a control point set, the current path is kept so the part up to that point
                // can be reused by UpdateChasingPath.
                if (this.LastControlPoint != null)
                {
                    previousControlPath.AddRange(cellsPath);
                }

                cellsPath.Clear();
                UpdateSkirmishTarget();

                UpdateChasingPath();
            }
            else
            {
                IsChasing = false;
            }
        }
        /// <summary>
        /// Path built for the chase. SetDestinations copies it into cellsPath, so this list can be
        /// reused.
        /// </summary>
        List<HexCell> previousControlPath = new List<HexCell>();

        /// <summary>
        /// Truncates the list after the last occurrence of LastControlPoint: [a, b, c, d] with
        /// point b becomes [a, b]. When the point is absent, LastIndexOf gives -1 and the list is
        /// emptied.
        /// </summary>
        private void RemoveComputedCellFromControledPath()
        {
            //remove every cell after lastControlPoint
            for (int index = previousControlPath.Count - 1, targetIndex = previousControlPath.LastIndexOf(LastControlPoint); index > targetIndex; index--)
            {
                previousControlPath.RemoveAt(index);
            }
        }

        /// <summary>
        /// Drops a chase target that is being removed or is hidden, stopping the unit if it was
        /// chasing. A chase flag without a target is also cleared, along with any control point.
        /// </summary>
        private void SanitizeChasing()
        {
            bool chasingTargetIsInvalid = TargetToChase != null && (TargetToChase.State == HcoState.beingRemoved || !TargetToChase.IsVisible);
            bool targetToChaseIsNull = TargetToChase == null && IsChasing;

            if (chasingTargetIsInvalid)
            {
                if (IsChasing)
                {
                    StopMovement(true);
                    IsChasing = false;
                    CleanLastControlPoint();
                }
                TargetToChase = null;
            }
            else if (targetToChaseIsNull)
            {
                IsChasing = false;
                CleanLastControlPoint();
            }
        }

        /// <summary>
        /// Runs every Update while chasing and rebuilds the path toward the target's current cell.
        /// The path, curve and destination counters are therefore refreshed each frame.
        /// </summary>
        private void UpdateChasingPath()
        {
            SanitizeChasing();

            if (IsChasing)
            {
                // The control point is discarded when missing, or when the unit stands on it and
                // it no longer belongs to the kept path.
                bool controlPointIsNull = LastControlPoint == null;
                //fix issue where last control point is not from the same path anymore 
                bool isLastControlPointInCurrentPath = LastControlPoint == MainCell && previousControlPath.IndexOf(LastControlPoint) == -1;
                if (controlPointIsNull || isLastControlPointInCurrentPath)
                {
                    LastControlPoint = null;
                    previousControlPath.Clear();
                }

                // This distance-to-target value goes to the pathfinder: 0 for a controlled path, 1
                // otherwise.
                var minCellDist = PathIsControlled ? 0 : 1;
                if (previousControlPath.Count > 0)
                {
                    //use control point
                    List<HexCell> partialPath = new List<HexCell>();
                    // The kept path is cut at the control point, then extended with a path from
                    // the control point to the target without its first cell.
                    RemoveComputedCellFromControledPath();

                    MainCell.Grid.FillWithPathWithSpaceAtDest(this, LastControlPoint, TargetToChase.MainCell, partialPath, minCellDist, Team, _attack: true);
                    if (partialPath.Count > 0)
                        partialPath.RemoveAt(0);//remove the cell the hco is on
                    previousControlPath.AddRange(partialPath);
                }
                else
                {
                    //no control point
                    Dictionary<HexCell, float> additionalWeights = null;
                    // A unit in melee that is not on a controlled path weights cells around its
                    // attackers, so its chase route avoids them.
                    if (this.IsTargetedByEnemiesFromMelee() && !PathIsControlled)
                    {
                        additionalWeights = PoolDictionary<HexCell, float>.Reserve();
                        AddAdditionalSkirmishRisksIfFleeing(additionalWeights);
                    }
                    MainCell.Grid.FillWithPathWithSpaceAtDest(this, MainCell, TargetToChase.MainCell, previousControlPath, minCellDist, Team, _attack: true, _additionalWeights: additionalWeights);
                    if (additionalWeights != null)
                        PoolDictionary<HexCell, float>.Free(additionalWeights);
                }

                // The path must not start with the cell the unit already occupies.
                if(previousControlPath.Count > 1 && previousControlPath[0] == MainCell)
                    previousControlPath.RemoveAt(0);//remove the cell the hco is on

                // Passed as not from the user, so IsChasing survives the call.
                SetDestinations(previousControlPath, false);
            }
        }
        #endregion Movement
        /// <summary>
        /// One logged hit. IsInBufferTime reads the configured buffer on every call and uses a
        /// strict comparison: with a buffer of 0.5 and a hit at 10.0, the hit counts at 10.4 but
        /// not at 10.5.
        /// </summary>
        protected struct DamageLog
        {

            public IDamageSource damageSource;

            public float damageTime;

            public bool IsInBufferTime()
            {
                var bufferTime = GameConfig.Configuration.FightConfiguration.ActionBufferTime;
                return Time.unscaledTime - this.damageTime < bufferTime;
            }
        }
    }
}
