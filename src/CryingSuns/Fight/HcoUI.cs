/*
 * Draws the canvas overlay for one hex cell object: life bar and health ticks, ability icons and
 * timer, cooldown and aiming bars, status icons, shield number, and an attack indicator that turns
 * toward the engaged target. Init must run first; it stores the object, subscribes to its events,
 * sizes the life bar from maximum life and does a first full refresh. Update then repeats that
 * refresh every frame. The range overlay is built on first read of RangeGabarit as a sibling of
 * this UI and shown only while the object is hovered or selected. OnDestroy unsubscribes and
 * destroys that overlay.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using CryingSuns.Tools;
using CryingSuns.PlayerStatus;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Assertions;

namespace CryingSuns.Fight
{
    public class HcoUI : MonoBehaviour
    {
        /// <summary>
        /// When true, the UI is placed by converting the world position straight into canvas space
        /// with uiOffset, and the range overlay may be shown. When false, it is placed through a
        /// screen-space projection with uiFacingOffset, and ShouldDisplayRange always returns
        /// false.
        /// </summary>
        [SerializeField]
        private bool isOnBattlefieldCanvas = true;

        public HexCellObject HexCellObject { get; private set; }

        [SerializeField]
        private Image Background;
        [SerializeField]
        private Image unitType;
        [SerializeField]
        private RectTransform lifeBarContainer;
        [SerializeField]
        private Image lifeBarBack;
        [SerializeField]
        private Image lifeBarImage;
        [SerializeField]
        private Image lifeBarBorderImage;
        [SerializeField]
        private Image abilityTimerImage;
        [SerializeField]
        private AbilityViz timedAbilityViz;
        [SerializeField]
        private ShieldUI shieldUI;
        [SerializeField]
        private List<AbilityViz> passiveAbilityVizList;
        [SerializeField]
        private Image attackIndicator;
        [SerializeField]
        private GameObject abilitiesHolder;
        [SerializeField]
        private List<GameObject> healthTicks;
        [SerializeField]
        private Image coolDownBar;
        [SerializeField]
        private Image aimingBar;
        [SerializeField]
        private Image isDownIcon;
        [SerializeField]
        private Image isUpIcon;
        [SerializeField]
        private Image isStunnedIcon;
        [SerializeField]
        private Vector2 uiFacingOffset;

        /// <summary>
        /// Orientation the last rotation tween was started toward. A new tween starts only when the
        /// computed orientation differs, so the per-frame RefreshIndicatorTarget calls do not
        /// restart an unfinished turn.
        /// </summary>
        private Quaternion lastQuaternionLookAt;
        /// <summary>
        /// Current rotation sequence of the attack indicator. It is killed before a replacement is
        /// created, when the target is lost, and in OnDestroy.
        /// </summary>
        private Sequence attackIndicatorTween;

        private RectTransform rectTransform;
        /// <summary>
        /// Half the parent canvas size, set in Init. For example, a 1920x1080 canvas gives (960,
        /// 540), which GetCanvasPosition adds to the inverse-transformed point.
        /// </summary>
        private Vector2 uiOffset;

        /// <summary>
        /// Grandparent of this RectTransform, taken in Init as the canvas that all positions are
        /// expressed in.
        /// </summary>
        private RectTransform parentCanvasTransform;

        private HexGabaritUI rangedGabaritUI;

        /// <summary>
        /// Life represented by one health tick. LifeMax divided by this is rounded up and clamped
        /// to the number of tick objects, so a LifeMax of 100 lights 5 ticks.
        /// </summary>
        private const int TICK_VALUE = 20;

        /// <summary>
        /// Life bar width is MIN_BAR_SIZE plus (LifeMax - MIN_SQUADRON_HEALTH) /
        /// MAX_SQUADRON_HEALTH * MAX_BAR_SIZE, with no clamp. A LifeMax of 20 gives 20 and a
        /// LifeMax of 190 gives 20 + 170/170*28 = 48.
        /// </summary>
        private const int MIN_BAR_SIZE = 20;
        private const int MAX_BAR_SIZE = 28;

        /// <summary>
        /// MAX_SQUADRON_HEALTH is used as the span above MIN_SQUADRON_HEALTH, not as an upper
        /// bound: full extra width is reached at 20 + 170 life.
        /// </summary>
        private const int MIN_SQUADRON_HEALTH = 20;
        private const int MAX_SQUADRON_HEALTH = 170;

        /// <summary>
        /// DPS values last pushed into the range overlay. RefreshGabarit compares against them so
        /// that RefreshDps runs only when a value has changed.
        /// </summary>
        private float shownSkirmishDps;
        private float shownRangedDps;

        /// <summary>
        /// Visibility last applied to this object's CanvasGroup. Init sets it to true, so the first
        /// RefreshVisibility changes alpha only if the object starts hidden.
        /// </summary>
        private bool isUIVisible;

        private Camera uiCamera;

        /// <summary>
        /// Creates the overlay on first access. If CreateGabarit bails out because HexCellObject is
        /// null, this still returns null. If no range source exists, it returns a component that
        /// was never initialised.
        /// </summary>
        public HexGabaritUI RangeGabarit
        {
            get
            {
                if (rangedGabaritUI == null)
                {
                    CreateGabarit();
                }
                return rangedGabaritUI;
            }
        }

        /// <summary>
        /// Looks up the camera tagged "UICam" once and caches it for screen-to-canvas conversion in
        /// the facing placement mode.
        /// </summary>
        private Camera UICamera
        {
            get
            {
                if (uiCamera == null)
                {
                    uiCamera = GameObject.FindWithTag("UICam").GetComponent<Camera>();
                }
                return uiCamera;
            }
        }

        #region callbacks

        /// <summary>
        /// Cb to be called when Hco moves. Position indicator.
        /// </summary>
        /// <param name="_squadronObject">Hco that has moved</param>
        private void OnHcoMovedCb(HexCellObject _squadronObject)
        {
            UpdateUIPosition();
        }

        /// <summary>
        /// Callback ton be called when life of squadron changes
        /// </summary>
        /// <param name="_squadronObject"></param>
        /// <param name="_unused"></param>
        private void OnLifeChangedCb(HexCellObject _squadronObject, float _unused)
        {
            UpdateLifeFilling();
        }

        /// <summary>
        /// The range overlay is parented to this UI's parent, not to this object, so it has to be
        /// destroyed explicitly here. Each event handler is removed so the hex cell object no
        /// longer calls into a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            ResetAttackIndicatorTween();
            if (rangedGabaritUI != null)
            {
                GameObject.Destroy(rangedGabaritUI.gameObject);
            }

            if (HexCellObject != null)
            {
                HexCellObject.OnHoveredChanged -= OnHoveredChangedCb;
                HexCellObject.OnMoved -= OnHcoMovedCb;
                HexCellObject.OnLifeChanged -= OnLifeChangedCb;
                HexCellObject.OnRemove -= OnHcoRemoveCb;
                HexCellObject.OnStateChanged -= OnSquadronStateChangedCb;
                HexCellObject.OnSelectionChanged -= OnSelectionStateChangedCb;
                HexCellObject.OnShieldChanged -= OnShieldChangeCb;
                HexCellObject.OnTargetChanged -= OnTargetCHangedCb;
            }
        }

        /// <summary>
        /// Hides the range before self-destruction so the overlay does not stay visible between
        /// removal and OnDestroy.
        /// </summary>
        private void OnHcoRemoveCb(IRemovableUpdatable _updatable)
        {
            HideRange();
            Destroy(gameObject);
        }

        /// <summary>
        /// While selected, ShouldDisplayRange is already true and DisplayRange uses full alpha
        /// whether hovered or not. A hover change therefore only needs to re-evaluate the range
        /// when the object is not selected.
        /// </summary>
        private void OnHoveredChangedCb(IHoverable _hoverable)
        {
            if (!HexCellObject.Selected)
            {
                UpdateRangeIndicator();
            }

            RefreshAttackIndicatorAlpha();
        }

        public void OnTargetCHangedCb(HexCellObject _hco, HexCellObject _target)
        {
            RefreshIndicatorTarget();
        }

        /// <summary>
        /// Called to update hovered visual
        /// </summary>
        private void RefreshAttackIndicatorAlpha()
        {
            // The indicator is drawn at half opacity unless the object is hovered, selected or the
            // battlefield is paused. It requires a CanvasGroup on the indicator's GameObject.
            if (attackIndicator != null)
            {
                float hoveredAlpha = 0.5f;
                if (HexCellObject.Hovered || HexCellObject.Selected || Battlefield.IsPaused)
                {
                    hoveredAlpha = 1;
                }
                attackIndicator.GetComponent<CanvasGroup>().alpha = hoveredAlpha;
            }
        }

        private void OnSquadronStateChangedCb(ModelState<HcoState> _squadron, HcoState _previousState, HcoState _currentState)
        {
            // Leaving the beingRemoved state out avoids showing or refreshing a range for an
            // object that OnHcoRemoveCb is about to hide and destroy.
            if (_currentState != HcoState.beingRemoved)
            {
                UpdateRangeIndicator();
            }
        }

        private void OnSelectionStateChangedCb(ISelectable _unused)
        {
            UpdateRangeIndicator();
            RefreshAttackIndicatorAlpha();
        }

        #endregion

        /// <summary>
        /// Display or hide range of squadron
        /// </summary>
        /// <param name="_forceHideGabarit">Should we force hide ?</param>
        public void UpdateRangeIndicator(bool _forceHideGabarit = false)
        {
            // check if we display or hide
            if (ShouldDisplayRange(_forceHideGabarit))
            {
                DisplayRange();
            }
            else
            {
                HideRange();
            }
        }

        /// <summary>
        /// Only squadrons show the down, boosted and stunned icons, each mirroring IsDown,
        /// IsBoosted and IsDeactivated. Any other kind of object hides all three, and a missing
        /// icon reference is skipped.
        /// </summary>
        public void UpdateUpAndDownState()
        {
            HcoSquadron hcoSquadron = HexCellObject as HcoSquadron;

            if (hcoSquadron != null)
            {
                if (isDownIcon != null)
                {
                    isDownIcon.gameObject.SetActive(hcoSquadron.IsDown);
                }
                
                if (isUpIcon != null)
                {
                    isUpIcon.gameObject.SetActive(hcoSquadron.IsBoosted);
                }
                
                if (isStunnedIcon != null)
                {
                    isStunnedIcon.gameObject.SetActive(hcoSquadron.IsDeactivated);
                }
            }
            else
            {
                if (isDownIcon != null)
                {
                    isDownIcon.gameObject.SetActive(false);
                }
                if (isUpIcon != null)
                {
                    isUpIcon.gameObject.SetActive(false);
                }
                if (isStunnedIcon != null)
                {
                    isStunnedIcon.gameObject.SetActive(false);
                }
            }
        }

        #region internal methods

        /// <summary>
        /// create the gameObject, set it not active at start and then init it in init method.
        /// </summary>
        private void CreateGabarit()
        {
            // Guard so that the HexCellObject reads below cannot run before Init has stored the
            // object.
            if (HexCellObject == null)
            {
                Assert.IsNotNull(HexCellObject, "Should never happen hexcellobject should not be null");
                return;
            }

            // The overlay gets a RectTransform and the same parent as this UI, so it lives in the
            // same canvas space that CenterOnCoords positions in.
            GameObject gabaritUIInstantiation = new GameObject("GabaritUI for " + name, typeof(RectTransform));
            gabaritUIInstantiation.transform.SetParent(transform.parent);
            gabaritUIInstantiation.transform.localScale = Vector3.one;

            rangedGabaritUI = gabaritUIInstantiation.AddComponent<HexGabaritUI>();
            // DisplayRange reads this CanvasGroup to set the hover and selection alpha.
            gabaritUIInstantiation.AddComponent<CanvasGroup>();

            // build default range
            HexGabarit potentialGabarit = null;
            // Defaults to the enemy colour state and switches to the ally state for any team
            // allied with the player.
            HexGabaritCellState state = HexGabaritCellState.EnemyCruiserRange;
            if (HexCellObject.Team.IsAllyOf(Team.player))
            {
                state = HexGabaritCellState.AllyCruiserRange;
            }
            // The range source is chosen in order: base ranged weapon, then base skirmish weapon,
            // then the definition's special range. Only the special-range case draws cells with
            // the NoEffect state.
            if (HexCellObject.HasBaseRangedWeapon())
            {
                potentialGabarit = HexGabarit.GetNeighbourGabaritForRange(HexCellObject.RangedWeapon.Range);
            }
            else if (HexCellObject.HasBaseSkirmishWeapon())
            {
                potentialGabarit = HexGabarit.GetNeighbourGabaritForRange(HexCellObject.SkirmishWeapon.Range);
            }
            else if (HexCellObject.Definition.SpecialRange > 0)
            {
                potentialGabarit = HexGabarit.GetNeighbourGabaritForRange(HexCellObject.Definition.SpecialRange);
                state = HexGabaritCellState.NoEffect;
            }
            if (potentialGabarit != null)
            {
                // Keeps only coordinates that map to an existing cell holding no battleship part
                // of this object's own team, so the overlay does not paint over its own ship.
                CellFilter filter = new CellFilter((Coords _coordsToFilter) =>
                {
                    if (HexCellObject.MainCell == null)
                    {
                        Assert.IsNotNull(HexCellObject.MainCell, "HexCellObject MainCell should not be null");
                        return false;
                    }

                    HexCell cell = HexCellObject.MainCell.Grid.GetCellAt(_coordsToFilter);
                    return cell != null && !cell.HasBattleshipPart(HexCellObject.Team);
                });
                potentialGabarit = potentialGabarit.CloneWithFilter(filter);
                // The overlay is initialised hidden; DisplayRange shows it. The current DPS values
                // are recorded so that RefreshGabarit can detect later changes.
                bool isActive = false;
                HexGabaritCellUI gabaritCellToUse = PlayerController.Instance.HexGabaritCellUIPrefab;
                shownSkirmishDps = HexCellObject.SkirmishDps;
                shownRangedDps = HexCellObject.RangedDps;
                rangedGabaritUI.Init(HexCellObject.MainCell.Grid, potentialGabarit, gabaritCellToUse, state
                    , isActive
                    , HexCellObject.DpsByRange
                    , HexCellObject.Definition.SpecialIcon
                    );
            }
        }

        /// <summary>
        /// Called to refresh squadron UI
        /// </summary>
        private void RefreshGabarit()
        {
            // Both DPS values are compared, and RefreshDps runs only when at least one differs
            // from what is shown.
            if (shownSkirmishDps != HexCellObject.SkirmishDps ||
                shownRangedDps != HexCellObject.RangedDps)
            {
                shownSkirmishDps = HexCellObject.SkirmishDps;
                shownRangedDps = HexCellObject.RangedDps;
                RangeGabarit.RefreshDps(HexCellObject.DpsByRange);
            }
        }

        /// <summary>
        /// Called to display range indictaor of squadron
        /// </summary>
        private void DisplayRange()
        {
            // A hovered-only preview is drawn at quarter opacity, and a selected object's range at
            // full opacity.
            if (HexCellObject.Hovered &&
                !HexCellObject.Selected)
            {
                RangeGabarit.GetComponent<CanvasGroup>().alpha = 0.25f;
            }
            else
            {
                RangeGabarit.GetComponent<CanvasGroup>().alpha = 1;
            }
            RangeGabarit.Show();

            // The overlay is re-centred on the main cell on every display because the object may
            // have moved since it was last shown.
            RangeGabarit.CenterOnCoords(HexCellObject.MainCell.Coords, false);
            RefreshGabarit();
        }

        /// <summary>
        /// Called to decide if we should display range indicator
        /// </summary>
        /// <param name="_forceHideGabarit">Should we force it ?</param>
        /// <returns></returns>
        private bool ShouldDisplayRange(bool _forceHideGabarit)
        {
            // no range if no weapons Ranged, no that don't have a special range
            bool hasRange = HexCellObject.HasRangedWeapon() ||
                HexCellObject.HasSkirmishWeapon() ||
                (HexCellObject.Definition != null && HexCellObject.Definition.SpecialRange > 0);

            // don't display when cell is repelled
            bool hasNotBeenRepelled = !HexCellObject.IsBeingRepelled;

            // dont display enemy gabarit if not visible

            bool isEnemyVisible = HexCellObject.IsVisible || HexCellObject.Team == Team.player;
            // Despite its name, this is true whenever the object is not being removed.
            bool isTargettingOrBeingRemoved = HexCellObject.State != HcoState.beingRemoved;
            // Despite its name, this is true only when the player is not choosing a weapon target,
            // so ranges are hidden during targeting.
            bool isTargtting = (PlayerController.Instance.State != PlayerControllerState.WeaponTargetSelecting);
            bool show = isEnemyVisible && isTargettingOrBeingRemoved && isTargtting;

            // The range is shown only while the object is selected or hovered, and every other
            // condition here must also hold.
            bool shouldHover = HexCellObject.Selected || HexCellObject.Hovered;
            return isOnBattlefieldCanvas &&
                hasNotBeenRepelled &&
                show &&
                shouldHover &&
                !_forceHideGabarit &&
                hasRange;
        }

        /// <summary>
        /// Does nothing until the overlay has been created by a first read of RangeGabarit.
        /// </summary>
        private void HideRange(HcoSquadronViz _unused = null)
        {
            if (rangedGabaritUI != null)
            {
                rangedGabaritUI.Hide(true, false, true);
            }
        }

        /// <summary>
        /// Update UI position
        /// </summary>
        private void UpdateUIPosition()
        {
            // Chooses between direct canvas conversion and camera-projected conversion according
            // to isOnBattlefieldCanvas.
            if (isOnBattlefieldCanvas)
            {
                rectTransform.localPosition = GetCanvasPosition(HexCellObject, parentCanvasTransform, uiOffset);
            }
            else
            {
                rectTransform.localPosition = GetCanvasPositionFacing(HexCellObject, parentCanvasTransform, uiFacingOffset);
            }
        }

        /// <returns>The composition position of the Hco relative to the parent canvas</returns>
        /// <param name="_hco">HCO.</param>
        private Vector3 GetCanvasPosition(HexCellObject _hco, RectTransform _parentCanvasTransform, Vector2 _uiOffset)
        {
            // The world position is converted into the canvas's local space and its z is dropped.
            // The half-canvas offset is then added. A point at the canvas origin on a 1920x1080
            // canvas therefore lands at (960, 540).
            Vector3 hcoPosition = FightController.GetWorldPosition(_hco.Position);
            return (Vector2)_parentCanvasTransform.InverseTransformPoint(hcoPosition) + _uiOffset;
        }

        /// <returns>The composition position of the Hco relative to the parent canvas facing the camera</returns>
        /// <param name="_hco">HCO.</param>
        private Vector3 GetCanvasPositionFacing(HexCellObject _hco, RectTransform _parentCanvasTransform, Vector2 _uiOffset)
        {
            // The world position is projected to a screen point with the fight's reference camera,
            // then mapped back into the canvas rectangle through the UI camera before the offset
            // is added.
            Vector3 screenPointOfMapPosition = FightController.ReferenceCamera.WorldToScreenPoint(FightController.GetWorldPosition(_hco.Position));
            Vector2 rawUIPosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _parentCanvasTransform,
                screenPointOfMapPosition,
                UICamera,
                out rawUIPosition);
            return rawUIPosition + _uiOffset;
        }

        private void UpdateLifeFilling()
        {
            if (lifeBarContainer != null)
            {
                // A fraction in the range 0 to 1 when Life is between 0 and LifeMax. For example,
                // 30 of 120 life fills a quarter of the bar.
                float percentLife = HexCellObject.Life / HexCellObject.LifeMax;
                lifeBarImage.fillAmount = percentLife;

                // Blinking and the danger colour apply only to player units with a unit-type icon.
                // Leaving low life stops the blink and restores the team colour through
                // UpdateBarColor.
                if (unitType != null && HexCellObject.Team == Team.player)
                {
                    // update blink
                    UIGraphicColorBlink uiColorBlink = unitType.GetComponent<UIGraphicColorBlink>();
                    if (HexCellObject.IsLowLife)
                    {
                        uiColorBlink.StartBlinking();
                        lifeBarImage.color = GameConfig.Configuration.ColorsConfiguration.DefaultDanger;
                    }
                    else
                    {
                        uiColorBlink.StopBlinking();
                        UpdateBarColor();
                    }
                }
            }
        }


        private void OnShieldChangeCb(HexCellObject _hco)
        {
            // signaling shield change
            shieldUI.UpdateNumber((int) _hco.CurrentShield);
        }

        /// <summary>
        /// Starts from the object's team colour. Border, background and bar backing use darkened
        /// versions of the same colour, and the attack indicator uses it at half alpha.
        /// </summary>
        private void UpdateBarColor()
        {
            Color barColor = HexCellObject.Team.GetTeamColor();
            if (lifeBarContainer != null)
            {
                SquadronType squadronType = SquadronType.unknown;
                if (HexCellObject is HcoSquadron)
                {
                    squadronType = (HexCellObject as HcoSquadron).SquadronType;
                }
                // A turret's colour follows which battleship carries a pirate transponder. With
                // only the enemy's it takes the enemy team colour, with only the player's the
                // player's colour, with both the broken hull bar colour, and with neither it keeps
                // its own team colour.
                if (squadronType == SquadronType.turret && Battlefield.HasInstance)
                {
                    bool enemyInterference = Battlefield.Instance.EnemyBattleship.BattleshipState.HasAuxiliarySystemType(AuxiliarySystemType.PirateTransponder);
                    bool playerInterference = Battlefield.Instance.PlayerBattleship.BattleshipState.HasAuxiliarySystemType(AuxiliarySystemType.PirateTransponder);
                    // if enemy has jammer but not player, we set teamType of Turret to be enemy
                    if (enemyInterference && !playerInterference)
                    {
                        barColor = (Battlefield.Instance.EnemyBattleship.Team.GetTeamColor());
                    }
                    // if player has jammer but not enemy we set teamType of Turret to be player
                    else if (!enemyInterference && playerInterference)
                    {
                        barColor = (Battlefield.Instance.PlayerBattleship.Team.GetTeamColor());
                    }
                    // if both we use another color - broken beacon color
                    else if (enemyInterference && playerInterference)
                    {
                        barColor = GameConfig.Configuration.ColorsConfiguration.BrokenHullBarColor;
                    }
                }
                lifeBarImage.color = barColor;

                if (lifeBarBorderImage != null)
                {
                    lifeBarBorderImage.color = barColor.EDarken(0.75f, 0.5f);
                }

                if (Background != null)
                {
                    Background.color = barColor.EDarken(0.75f, 0.75f);
                }

                if (lifeBarBack != null)
                {
                    lifeBarBack.color = barColor.EDarken(0.75f, 0.75f);
                }

            }

            if (attackIndicator != null)
            {
                // This image alpha is multiplied by the CanvasGroup alpha from
                // RefreshAttackIndicatorAlpha, so an unhovered indicator ends at 0.25 overall.
                attackIndicator.color = barColor.EWithAlpha(0.5f);
            }
        }


        #endregion

        #region lifecycle
        /// <summary>
        /// Must be called once before Update runs, since every refresh reads HexCellObject and the
        /// cached transforms set here.
        /// </summary>
        public void Init(HexCellObject _hco)
        {
            isUIVisible = true;

            // save infos
            HexCellObject = _hco;
            rectTransform = GetComponent<RectTransform>();
            // Assumes the grandparent is the canvas RectTransform. All placement and the half-size
            // offset are computed against it.
            parentCanvasTransform = rectTransform.parent.parent as RectTransform;
            uiOffset = new Vector2(parentCanvasTransform.sizeDelta.x / 2, parentCanvasTransform.sizeDelta.y / 2);

            // set name for tests
            gameObject.name = "HcoUI for " + HexCellObject;

            // register to events
            HexCellObject.OnMoved += OnHcoMovedCb;
            HexCellObject.OnLifeChanged += OnLifeChangedCb;
            HexCellObject.OnRemove += OnHcoRemoveCb;
            HexCellObject.OnStateChanged += OnSquadronStateChangedCb;
            HexCellObject.OnSelectionChanged += OnSelectionStateChangedCb;
            HexCellObject.OnTargetChanged += OnTargetCHangedCb;
            // update display
            UpdateBarColor();
            HexCellObject.OnHoveredChanged += OnHoveredChangedCb;
            // The shield event is subscribed only when a shield widget exists to receive it.
            if (shieldUI != null)
            {
                HexCellObject.OnShieldChanged += OnShieldChangeCb;
                shieldUI.Init(HexCellObject);
            }
            RefreshAttackIndicatorAlpha();
            RefreshIndicatorTarget();
            UpdateLifeFilling();
            // The timed ability slot starts hidden and is shown again only if a non-passive
            // ability is found below.
            if (timedAbilityViz != null)
            {
                timedAbilityViz.Reset();
                timedAbilityViz.transform.parent.gameObject.SetActive(false);
            }

            foreach (var avz in passiveAbilityVizList)
            {
                avz.Reset();
            }
            // i counts filled passive slots. Passive abilities beyond the list's size are skipped.
            // Each non-passive ability re-initialises the single timed slot, so the last one in
            // the list is the one displayed.
            int i = 0;
            for (int abilityIndex = 0; abilityIndex < _hco.Abilities.abilities.Count; abilityIndex++)
            {
                HcoAbility ability = _hco.Abilities.abilities[abilityIndex];
                if (ability.Kind == HcoAbilityKind.Passive)
                {
                    if (i < passiveAbilityVizList.Count && passiveAbilityVizList[i] != null)
                    {
                        passiveAbilityVizList[i].Init(ability.AbilityName, _hco.Team, _hco.Definition as SquadronDefinition);
                        i++;
                    }
                }
                else if (timedAbilityViz != null) // Autonomous equiv.
                {
                    timedAbilityViz.transform.parent.gameObject.SetActive(true);
                    timedAbilityViz.Init(ability.AbilityName, _hco.Team, _hco.Definition as SquadronDefinition);
                }
            }
            // With no passive ability shown, the parent of the first passive slot is hidden.
            if (i == 0 && passiveAbilityVizList.Count > 0 && passiveAbilityVizList[0] != null)
            {
                passiveAbilityVizList[0].transform.parent.gameObject.SetActive(false);
            }

            // Squadrons show their squadron type icon and other objects show their definition
            // icon, or nothing when there is no definition. Without a unit-type image, the
            // background is hidden instead.
            if (unitType != null)
            {
                if (_hco is HcoSquadron)
                {
                    unitType.gameObject.SetActive(true);
                    unitType.sprite = (_hco as HcoSquadron).SquadronType.IconSprite();
                }
                else
                {
                    if (_hco.Definition != null)
                    {
                        unitType.gameObject.SetActive(true);
                        unitType.sprite = _hco.Definition.Icon;
                    }
                    else
                    {
                        unitType.gameObject.SetActive(false);
                    }
                }
            }
            else if(Background != null)
            {
                Background.gameObject.SetActive(false);
            }
            if (abilitiesHolder != null)
            {
                abilitiesHolder.SetActive(_hco.Abilities.abilities.Count > 0);
                // Needs an Image on the abilities holder; it is tinted with the darkened team
                // colour.
                abilitiesHolder.GetComponent<Image>().color = HexCellObject.Team.GetTeamColor().EDarken(0.75f, 0.75f);
            }
            UpdateUIPosition();

            // Update UI Life Bar size according to max lifes, and update Layout
            if (lifeBarContainer != null)
            {
                float addedBarPart = (HexCellObject.LifeMax - MIN_SQUADRON_HEALTH) / MAX_SQUADRON_HEALTH * MAX_BAR_SIZE;
                lifeBarContainer.sizeDelta = VectorExtensions.EWithX(lifeBarContainer.sizeDelta, MIN_BAR_SIZE + addedBarPart);
                // Forces the parent layout to recompute immediately so siblings are arranged
                // around the new bar width in this same frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(lifeBarContainer.parent as RectTransform);
            }

            if (healthTicks != null)
            {
                // With 4 tick objects and a LifeMax of 100, 5 ticks are wanted, so the clamp
                // lights all 4. Extra tick objects are switched off.
                int ticksCount = Mathf.Clamp(Mathf.CeilToInt(HexCellObject.LifeMax / TICK_VALUE), 0, healthTicks.Count);
                for (int tickIndex = 0; tickIndex < healthTicks.Count; tickIndex++)
                {
                    
                    if (tickIndex < ticksCount)
                    {
                        healthTicks[tickIndex].SetActive(true);
                    }
                    else
                    {
                        healthTicks[tickIndex].SetActive(false);
                    }
                }
            }
            // Runs the same refresh sequence as Update so the UI is already correct before the
            // first frame.
            RefreshVisibility();
            UpdateAbilitiesTimer();
            RefreshIndicatorTarget();
            RefreshCooldownBars();
            UpdateUIPosition();
            RefreshAttackIndicatorAlpha();
            UpdateUpAndDownState();
        }

        private void ResetAttackIndicatorTween()
        {
            // Only a tween that is still active is killed. The reference is cleared in every case
            // so a finished sequence is not reused.
            if (attackIndicatorTween != null && attackIndicatorTween.IsActive())
            {
                attackIndicatorTween.Kill();
            }
            attackIndicatorTween = null;
        }

        private void RefreshIndicatorTarget()
        {
            bool targetExist = HexCellObject.EngagedTargetHco != null;
            if (attackIndicator != null)
            {
                attackIndicator.gameObject.SetActive(targetExist);
                if (targetExist)
                {
                    Vector3 targetCanvasPosition = GetCanvasPosition(HexCellObject.EngagedTargetHco, parentCanvasTransform, uiOffset);
                    // The indicator is rotated in the canvas plane so that its up axis points from
                    // this UI toward the target's canvas position.
                    Quaternion targetOrientation = Quaternion.LookRotation(Vector3.forward, (targetCanvasPosition - transform.localPosition).normalized);
                    if (lastQuaternionLookAt != targetOrientation)
                    {
                        ResetAttackIndicatorTween();
                        attackIndicatorTween = DOTween.Sequence();
                        // An independent update makes the turn run in unscaled time, so it still
                        // plays while the game is paused.
                        attackIndicatorTween.SetUpdate(true);
                        // The indicator snaps instantly when HasMoved reports true; otherwise it
                        // turns over 0.3 seconds.
                        float duration = HexCellObject.HasMoved() ? 0 : 0.3f;
                        Quaternion initOrientation = attackIndicator.transform.localRotation;
                        // A dummy value is tweened from 0 to 1 and used to slerp from the
                        // orientation the indicator had when the tween started.
                        attackIndicatorTween.Append(
                            DOTween.To(() => 0f, (float _t) =>
                            {
                                attackIndicator.transform.localRotation = Quaternion.Slerp(initOrientation, targetOrientation, _t);
                            }, 1f, duration)
                        );
                        lastQuaternionLookAt = targetOrientation;
                    }
                }
                else
                {
                    ResetAttackIndicatorTween();
                }
            }
        }

        /// <summary>
        /// Update ability cooldown
        /// </summary>
        private void UpdateAbilitiesTimer()
        {
            // Full when the timed ability is active, its timer fraction otherwise, and empty when
            // there is no timed ability.
            float percent = 0;
            if (HexCellObject.Abilities.TimedAbility != null)
            {
                if (HexCellObject.Abilities.TimedAbility.IsStateActive)
                {
                    percent = 1;
                }
                else
                {
                    percent = HexCellObject.Abilities.TimedAbility.TimerPercent;
                }
            }
            if (abilityTimerImage != null)
            {
                abilityTimerImage.fillAmount = percent;
            }
        }


        /// <summary>
        /// Alpha is written only when visibility changes. Hidden non-player objects become fully
        /// transparent and hidden player objects half transparent. A CanvasGroup is required on
        /// this GameObject.
        /// </summary>
        private void RefreshVisibility()
        {
            bool isVisible = HexCellObject.IsVisible;
            if (isVisible != isUIVisible)
            {
                float alpha = 1;
                if (isVisible == false)
                {
                    if (HexCellObject.Team != Team.player)
                    {
                        alpha = 0;
                    }
                    else
                    {
                        alpha = 0.5f;
                    }
                }
                GetComponent<CanvasGroup>().alpha = alpha;
            }
            isUIVisible = isVisible;
        }

        /// <summary>
        /// Both bars must be assigned. In record mode they are hidden. Otherwise the ranged
        /// weapon's cooldown and aiming fractions take precedence over the skirmish weapon's, and
        /// both bars are hidden when the object has neither weapon.
        /// </summary>
        public void RefreshCooldownBars()
        {
            bool cooldownActive = false;
            if (coolDownBar != null && aimingBar != null)
            {
                if (!GameConfig.Configuration.RecordMode)
                {
                    if (HexCellObject.RangedWeapon != null)
                    {
                        cooldownActive = true;
                        coolDownBar.fillAmount = HexCellObject.RangedWeapon.CoolDownPercent;
                        aimingBar.fillAmount = HexCellObject.RangedWeapon.AimingPercent;
                    }
                    else if (HexCellObject.SkirmishWeapon != null)
                    {
                        cooldownActive = true;
                        coolDownBar.fillAmount = HexCellObject.SkirmishWeapon.CoolDownPercent;
                        aimingBar.fillAmount = HexCellObject.SkirmishWeapon.AimingPercent;
                    }
                }
                coolDownBar.gameObject.SetActive(cooldownActive);
                aimingBar.gameObject.SetActive(cooldownActive);
            }
        }

        /// <summary>
        /// Polls the object every frame for values that arrive without events: visibility, ability
        /// timer, target direction, weapon bars, position, indicator alpha and status icons.
        /// </summary>
        private void Update()
        {
            RefreshVisibility();
            UpdateAbilitiesTimer();
            RefreshIndicatorTarget();
            RefreshCooldownBars();
            UpdateUIPosition();
            RefreshAttackIndicatorAlpha();
            UpdateUpAndDownState();
        }
        #endregion
    }
}
