/*
 * Binds one BattleshipState model to the ship's side panel: weapon and squadron docks, the three
 * rooms, the candidate panels, the life widget, the critical-recovery badges and a red hit flash.
 * Init must run before anything else. It begins with Reset to drop any earlier state, then
 * subscribes to state, life, dock and panel events and builds the dock groups, rooms and life UI.
 * Each frame, Update advances the state and refreshes the squadron counter and the recovery
 * countdowns. The two mode switches move and resize the layout between command center and fight.
 * InitForFight and CleanAfterFight add and remove the officer hover handlers that draw a hex
 * gabarit on the battlefield.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CryingSuns.Fight;
using CryingSuns.UITools;
using System.Collections.Generic;
using UnityEngine.Events;
using CryingSuns.UI;
using TMPro;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Rendering;
using CryingSuns.Tutorial;
using UnityEngine.Assertions;

namespace CryingSuns.PlayerStatus
{
	/// <summary>
	/// Show, Hide and InstantHide fetch a UIGroupManager with GetComponent, so the same GameObject
	/// must carry one.
	/// </summary>
	public class BattleshipStateUI : MonoBehaviour
	{
		#region Constants
		public const float ENERGY_HEIGHT_FOR_FIGHT = 110f;
		public const float ENERGY_HEIGHT_FOR_COMMAND_CENTER = 65f;
		/// <summary>
		/// Dock cell dimensions that the two mode switches pass to DockUIGroup.SetCellSize.
		/// </summary>
		public const float DOCK_WIDTH_CC = 58f;
		public const float DOCK_WIDTH_FIGHT = 58f;
		public const float DOCK_HEIGHT_CC = 32f;
		public const float DOCK_HEIGHT_FIGHT = 38f;
		#endregion

		#region SerializeField Variables
		[SerializeField] RectTransform leftBarTransform = null;
		[SerializeField] RectTransform docksHolderTransform = null;
		/// <summary>
		/// Layout templates. The mode switches copy their anchoredPosition and sizeDelta onto
		/// leftBarTransform; these two are never moved themselves.
		/// </summary>
		[SerializeField] RectTransform transformForCommandCenter = null;
		[SerializeField] RectTransform transformForFight = null;

		[Header("Critical recovery")]
		[SerializeField] RectTransform weaponCriticalRecoveryHolder = null;
		[SerializeField] TMP_Text weaponCriticalRecoveryText = null;
		[SerializeField] RectTransform squadronCriticalRecoveryHolder = null;
		[SerializeField] TMP_Text squadronCriticalRecoveryText = null;
		/// <summary>
		/// Every holder in this list shares the hull's single recovery flag, and every text
		/// receives the same countdown. The two lists are walked separately, so their counts need
		/// not match.
		/// </summary>
		[SerializeField] List<RectTransform> hullCriticalRecoveryHolders = null;
		[SerializeField] List<TMP_Text> hullCriticalRecoveryTexts = null;

		[Header("Life")]
		[SerializeField] BattleshipLifeUI lifePrefab = null;
		[SerializeField] RectTransform lifeContainer = null;
		/// <summary>
		/// May be preset in the inspector. When it is null, BuildLifeUI instantiates lifePrefab
		/// under lifeContainer and stores the instance here, so later Init calls reuse it.
		/// </summary>
		[SerializeField] BattleshipLifeUI battleshipLifeUI = null;

		[SerializeField] RoomUI hullRoom = null;
		[SerializeField] RoomUI squadronsRoom = null;
		[SerializeField] RoomUI weaponsRoom = null;
		[SerializeField] DeployableCandidatesPanelUI officerCandidatesPanelUI = null;
		[SerializeField] DeployableCandidatesPanelUI squadronCandidatesPanelUI = null;
		[SerializeField] DeployableCandidatesPanelUI weaponCandidatesPanelUI = null;

		[Header("Squadrons Docks")]
		[SerializeField] DockUIGroup squadronsDockUIGroup = null;
		[SerializeField] TMP_Text squadronLeftCountText = null;

		[Header("Weapons Docks")]
		[SerializeField] DockUIGroup weaponDockUIGroup = null;
		[Header("Misc")]
		[SerializeField] UnitInfoPopupUI unitInfoPopup = null;
		/// <summary>
		/// Target positions for the info popup: SwitchToCombatMode uses the fight one and
		/// SwitchToCommandCenterMode the command-center one.
		/// </summary>
		[SerializeField] RectTransform unitInfoPopupFightPosition = null;
		[SerializeField] RectTransform unitInfoPopupCommandCenterPosition = null;
		[SerializeField] BattleshipState battleshipState = null;
		[SerializeField] Image impactImage = null;
		#endregion

		#region Private Variables
		/// <summary>
		/// Captured in Init so that SwitchToCommandCenterMode can restore the life container after
		/// SwitchToCombatMode re-anchors it.
		/// </summary>
		private Vector2 originalLifeContainerAnchorMin;
		private Vector2 originalLifeContainerAnchorMax;
		private Vector2 originalLifeContainerAnchoredPosition;
		/// <summary>
		/// May be null. Init forwards it to the dock groups, and PrepareDockForFight replaces it.
		/// </summary>
		private BattlefieldUI battlefieldUI = null;
		/// <summary>
		/// Set only by InitForFight. CleanAfterFight and the officer hover callback dereference it,
		/// so InitForFight must run before either of them.
		/// </summary>
		private HexGabaritUI officerGabarit = null;
		[SerializeField] HexGabaritCellUI officersGabaritCellUI = null;
		/// <summary>
		/// If this is left empty in the inspector, RefreshTutoButtonVisibility fills it from the
		/// children, including inactive ones.
		/// </summary>
		[SerializeField] TutorialShowButton[] tutorialButtons;
		private Sequence impactEffectSequence = null;
		/// <summary>
		/// The last tweened alpha factor, from 0 to 1. A new flash fades in starting from this
		/// value, so a hit during a running flash resumes from the current level instead of
		/// starting at zero.
		/// </summary>
		private float impactPercent;
		#endregion

		#region Properties
		public GameObject LifeContainer { get { return lifeContainer.gameObject; } }
		public BattleshipLifeUI BattleshipLifeUI { get { return battleshipLifeUI; } }
		/// <summary>
		/// Reflects the last SetDockVisibility call: true once the docks and the hull room have
		/// been hidden.
		/// </summary>
		public bool IsHidden { get; private set; }
		public RoomUI HullRoom { get { return hullRoom; } }
		public RoomUI SquadronsRoom { get { return squadronsRoom; } }
		public RoomUI WeaponsRoom { get { return weaponsRoom; } }
		public DeployableCandidatesPanelUI OfficerCandidatesPanelUI { get { return officerCandidatesPanelUI; } }
		public DeployableCandidatesPanelUI SquadronCandidatesPanelUI { get { return squadronCandidatesPanelUI; } }
		public DeployableCandidatesPanelUI WeaponCandidatesPanelUI { get { return weaponCandidatesPanelUI; } }
		public DockUIGroup SquadronsDockUIGroup { get { return squadronsDockUIGroup; } }
		public DockUIGroup WeaponDockUIGroup { get { return weaponDockUIGroup; } }
		public BattleshipState BattleshipState { get { return battleshipState; } }
		public UnitInfoPopupUI UnitInfoPopupUI { get { return unitInfoPopup; } }
		#endregion
		

		/// <summary>
		/// Undoes every subscription Init makes and clears the state reference. It can run before
		/// the first Init, because removing an unregistered handler has no effect. Unity also
		/// invokes a public MonoBehaviour method named Reset when the component is reset in the
		/// editor.
		/// </summary>
		public void Reset()
		{
			officerCandidatesPanelUI.OnCandidateHoveredChanged -= OnCandidateHoveredChangedCb;
			officerCandidatesPanelUI.OnCandidateSelectedForDock -= OnCandidateSelectedForDockCb;
			officerCandidatesPanelUI.OnShowingOrShown -= OnCandidatesShowingOrShownCb;
			weaponCandidatesPanelUI.OnCandidateHoveredChanged  -= OnCandidateHoveredChangedCb;
			weaponCandidatesPanelUI.OnCandidateSelectedForDock -= OnCandidateSelectedForDockCb;
			weaponCandidatesPanelUI.OnShowingOrShown           -= OnCandidatesShowingOrShownCb;
			squadronCandidatesPanelUI.OnCandidateHoveredChanged -= OnCandidateHoveredChangedCb;
			squadronCandidatesPanelUI.OnCandidateSelectedForDock -= OnCandidateSelectedForDockCb;
			squadronCandidatesPanelUI.OnShowingOrShown          -= OnCandidatesShowingOrShownCb;

			// Guarded because the state is null before the first Init and after a previous Reset.
			// The serialized panels above are unsubscribed unconditionally.
			if(battleshipState != null)
			{
				foreach(Dock dock in BattleshipState.weaponDocks)
				{
					dock.OnStateChanged -= OnDockStateChangedCb;
				}
				foreach(Dock dock in BattleshipState.SquadronDocks)
				{
					dock.OnStateChanged -= OnDockStateChangedCb; 
				}
				battleshipState.OnDockAdded -= OnDockAddedCb;
				battleshipState.OnOfficerListChanged -= OnOfficerListChangedCb;
				battleshipState.OnCriticalRecoveryStateChanged -= OnCriticalRecoveryStateChangedCb;
				if(battleshipState.BattleshipLife != null)
				{
					battleshipState.BattleshipLife.OnLifeChange -= OnHealthChange;
				}
				// Once this is cleared, a repeated Reset skips this whole block.
				battleshipState = null;
			}
			// Stops any running hit flash and hides the image, so a reused panel starts without an
			// overlay.
			ResetImpactEffect();
			CleanimpactEffectSequence();
		}

		/// <summary>
		/// Binds the panel to a state and may be called again for another state, because it starts
		/// with Reset. _battlefieldUI is optional and is only forwarded to the dock groups.
		/// </summary>
		public void Init(BattleshipState _state, BattlefieldUI _battlefieldUI = null)
		{
			Reset();
			battlefieldUI = _battlefieldUI;

			originalLifeContainerAnchorMin = lifeContainer.anchorMin;
			originalLifeContainerAnchorMax = lifeContainer.anchorMax;
			originalLifeContainerAnchoredPosition = lifeContainer.anchoredPosition;

			battleshipState = _state;
			battleshipState.OnOfficerListChanged += OnOfficerListChangedCb;
			battleshipState.OnCriticalRecoveryStateChanged += OnCriticalRecoveryStateChangedCb;
			// Unlike Reset, this line expects BattleshipLife to be set already.
			battleshipState.BattleshipLife.OnLifeChange += OnHealthChange;

			// Each group receives its dock type before AddDocks creates its dock UIs. Every model
			// dock then gets OnDockStateChangedCb, so that undeploying it can retarget an open
			// candidate panel.
			weaponDockUIGroup.Init(this, battlefieldUI, DockType.weapon);
			squadronsDockUIGroup.Init(this, battlefieldUI, DockType.squadron);
			weaponDockUIGroup.AddDocks(battleshipState.WeaponDocks, weaponCandidatesPanelUI);
			foreach(Dock dock in BattleshipState.weaponDocks)
			{
				dock.OnStateChanged += OnDockStateChangedCb;
			}
			squadronsDockUIGroup.AddDocks(battleshipState.SquadronDocks, squadronCandidatesPanelUI);
			foreach(Dock dock in BattleshipState.SquadronDocks)
			{
				dock.OnStateChanged += OnDockStateChangedCb;
			}
			HullRoom.AttachTo(this);
			SquadronsRoom.AttachTo(this);
			WeaponsRoom.AttachTo(this);
			BuildLifeUI();


			// The panels are initialised before the hover, selection and showing handlers are
			// attached to them.
			officerCandidatesPanelUI.Init();
			weaponCandidatesPanelUI.Init();
			squadronCandidatesPanelUI.Init();

			officerCandidatesPanelUI.OnCandidateHoveredChanged   += OnCandidateHoveredChangedCb;
			officerCandidatesPanelUI.OnCandidateSelectedForDock += OnCandidateSelectedForDockCb;
			officerCandidatesPanelUI.OnShowingOrShown            += OnCandidatesShowingOrShownCb;
			weaponCandidatesPanelUI.OnCandidateHoveredChanged   += OnCandidateHoveredChangedCb;
			weaponCandidatesPanelUI.OnCandidateSelectedForDock  += OnCandidateSelectedForDockCb;
			weaponCandidatesPanelUI.OnShowingOrShown            += OnCandidatesShowingOrShownCb;
			squadronCandidatesPanelUI.OnCandidateHoveredChanged += OnCandidateHoveredChangedCb;
			squadronCandidatesPanelUI.OnCandidateSelectedForDock += OnCandidateSelectedForDockCb;
			squadronCandidatesPanelUI.OnShowingOrShown            += OnCandidatesShowingOrShownCb;

			// Docks that the state gains after this point arrive through OnDockAddedCb, which
			// builds their UI and hooks their state changes.
			_state.OnDockAdded += OnDockAddedCb;

			// In confined mode the docks are always shown. Otherwise, a player ship whose save has
			// zero won fights starts with them hidden. Every other case leaves their active state
			// as it was.
			if(RootScene.GameInConfinedMode)
			{
				SetDockVisibility(true);
			}
			else
			{
				if(GameState.CurrentSaveState.fightWonCount == 0 && battleshipState.Team == Team.player)
				{
					SetDockVisibility(false);
				}
			}
			// Only the player's panel touches the tutorial buttons.
			if(battleshipState.Team == Team.player)
			{
				RefreshTutoButtonVisibility(GameState.MainScene == SceneName.Fight);
			}
			// Syncs the badges with the new state immediately instead of waiting for the next
			// OnCriticalRecoveryStateChanged.
			RefreshCriticalRecoveryHolders();
		}

		private void OnCriticalRecoveryStateChangedCb(BattleshipRoom _room)
		{
			RefreshCriticalRecoveryHolders();
		}

		/// <summary>
		/// Each room's badge is active only while that room is recovering from a critical.
		/// </summary>
		private void RefreshCriticalRecoveryHolders()
		{
			foreach(var holder in hullCriticalRecoveryHolders)
			{
				holder.gameObject.SetActive(BattleshipState.IsRoomRecoveringFromCritical(BattleshipRoom.Hull));
			}
			
			squadronCriticalRecoveryHolder.gameObject.SetActive(BattleshipState.IsRoomRecoveringFromCritical(BattleshipRoom.Squadrons));
			weaponCriticalRecoveryHolder.gameObject.SetActive(BattleshipState.IsRoomRecoveringFromCritical(BattleshipRoom.Weapons));
		}

		/// <summary>
		/// Runs every frame. Only rooms that are recovering get their text rewritten; hidden badges
		/// keep their last value.
		/// </summary>
		private void UpdateCriticalRecoveryCounters()
		{
			if(BattleshipState.IsRoomRecoveringFromCritical(BattleshipRoom.Hull))
			{
				foreach(var text in hullCriticalRecoveryTexts)
				{
					// The "0.0" format keeps one decimal, so 3.27 s left becomes "3.3". That value
					// is then substituted for DURATION in the localised short-seconds string.
					string s = BattleshipState.GetRoomCriticalRecoveryTimeLeft(BattleshipRoom.Hull).ToString("0.0");
                	string str = i18n.t("cs.global.units.seconds.short", new [] { "DURATION", s });
					text.text = str;		
				}
			}
			if(BattleshipState.IsRoomRecoveringFromCritical(BattleshipRoom.Squadrons))
			{
				string s = BattleshipState.GetRoomCriticalRecoveryTimeLeft(BattleshipRoom.Squadrons).ToString("0.0");
                string str = i18n.t("cs.global.units.seconds.short", new [] { "DURATION", s });
				squadronCriticalRecoveryText.text = str;
			}
			if(BattleshipState.IsRoomRecoveringFromCritical(BattleshipRoom.Weapons))
			{
				string s = BattleshipState.GetRoomCriticalRecoveryTimeLeft(BattleshipRoom.Weapons).ToString("0.0");
                string str = i18n.t("cs.global.units.seconds.short", new [] { "DURATION", s });
				weaponCriticalRecoveryText.text = str;
			}
		}

		/// <summary>
		/// When a squadron or weapon dock becomes undeployed while its type's candidate panel is
		/// open, this simulates a left click on that group's first available dock so the panel
		/// moves to it. Every sender is cast to Dock. Other states and other dock types are
		/// ignored.
		/// </summary>
		private void OnDockStateChangedCb(ModelState<DockState> _dock, DockState _pstate, DockState _state)
		{
			Dock dock = _dock as Dock;
			if(dock.State == DockState.undeployed)
			{
				if(dock.dockType == DockType.squadron )
				{
					if(squadronCandidatesPanelUI.ShownOrShowing && squadronsDockUIGroup.HasDock())
					{
						squadronsDockUIGroup.GetFirstAvailableDock().ClickLeft();
					}
				}
				else if(dock.dockType == DockType.weapon)
				{
					if(weaponCandidatesPanelUI.ShownOrShowing && weaponDockUIGroup.HasDock())
					{
						weaponDockUIGroup.GetFirstAvailableDock().ClickLeft();
					}
				}
			}
		}

		/// <summary>
		/// Keeps only one candidate panel open at a time. It detaches the panel from every dock UI
		/// except the one the showing panel belongs to, closes the room panels, then hides the
		/// other two panels over 0.5 s.
		/// </summary>
		private void OnCandidatesShowingOrShownCb(DeployableCandidatesPanelUI _showingPanelUI)
		{
			foreach(var dockUI in weaponDockUIGroup.dockUIs)
			{
				// A weapon dock keeps its panel only when the weapon panel is the one showing and
				// this dock owns it.
				if(_showingPanelUI != weaponCandidatesPanelUI || dockUI != weaponCandidatesPanelUI.DockUI)
				{
					dockUI.ForceCloseCandidatesPanelUI();
				}
			}
			foreach(var dockUI in squadronsDockUIGroup.dockUIs)
			{
				if(_showingPanelUI != squadronCandidatesPanelUI || dockUI != squadronCandidatesPanelUI.DockUI)
				{
					dockUI.ForceCloseCandidatesPanelUI();
				}
			}
			// For the officer panel, each room is given the panel's current dock; for any other
			// panel, the rooms are closed with no argument.
			if(_showingPanelUI == officerCandidatesPanelUI)
			{
				HullRoom.ForceCloseCandidatesPanelUI(officerCandidatesPanelUI.DockUI);
				SquadronsRoom.ForceCloseCandidatesPanelUI(officerCandidatesPanelUI.DockUI);
				WeaponsRoom.ForceCloseCandidatesPanelUI(officerCandidatesPanelUI.DockUI);
			}
			else
			{
				HullRoom.ForceCloseCandidatesPanelUI();
				SquadronsRoom.ForceCloseCandidatesPanelUI();
				WeaponsRoom.ForceCloseCandidatesPanelUI();
			}
			// The final else branch covers the officer panel and any other sender, hiding both the
			// weapon and the squadron panels.
			if(_showingPanelUI == weaponCandidatesPanelUI)
			{
				officerCandidatesPanelUI.Hide(.5f);
				squadronCandidatesPanelUI.Hide(.5f);
			}
			else if(_showingPanelUI == squadronCandidatesPanelUI)
			{
				officerCandidatesPanelUI.Hide(.5f);
				weaponCandidatesPanelUI.Hide(.5f);

			}
			else
			{
				weaponCandidatesPanelUI.Hide(.5f);
				squadronCandidatesPanelUI.Hide(.5f);
			}

		}

		/// <summary>
		/// Hides all three candidate panels instantly, then toggles both dock groups and the hull
		/// room. The squadron and weapon rooms are not toggled here.
		/// </summary>
		public void SetDockVisibility(bool _visible)
		{
			officerCandidatesPanelUI.Hide(0f);
			squadronCandidatesPanelUI.Hide(0f);
			weaponCandidatesPanelUI.Hide(0f);
			weaponDockUIGroup.gameObject.SetActive(_visible);
			squadronsDockUIGroup.gameObject.SetActive(_visible);
			hullRoom.gameObject.SetActive(_visible);
			IsHidden = !_visible;
		}

		/// <summary>
		/// Refreshes the officer panel only while it is attached to a dock that takes officers.
		/// With no dock attached, nothing happens.
		/// </summary>
		private void OnOfficerListChangedCb(BattleshipState _battleshipState)
		{
			if(officerCandidatesPanelUI.DockUI != null && officerCandidatesPanelUI.DockUI.Dock.deployableType == DeployableType.officer)
			{
				officerCandidatesPanelUI.UpdateFromDock();
			}
		}

		/// <summary>
		/// Builds the UI for a dock added after Init, hooks its state changes the same way as the
		/// initial docks, and resizes its group. The layout rebuild positions the new cell. Other
		/// deployable types only trigger the rebuild.
		/// </summary>
		private void OnDockAddedCb(Dock _dock)
		{
			switch(_dock.deployableType)
			{
				case DeployableType.squadron:
					squadronsDockUIGroup.AddDock(_dock, squadronCandidatesPanelUI);
					squadronsDockUIGroup.ResizeDockContainer();
					_dock.OnStateChanged += OnDockStateChangedCb;
					break;
				case DeployableType.weapon:
					weaponDockUIGroup.AddDock(_dock, weaponCandidatesPanelUI);
					_dock.OnStateChanged += OnDockStateChangedCb;
					weaponDockUIGroup.ResizeDockContainer();
					break;
			}
			LayoutRebuilder.MarkLayoutForRebuild(docksHolderTransform);
		}

		/// <summary>
		/// The widget is created once but re-initialised with the state's team and team colour on
		/// every Init.
		/// </summary>
		private void BuildLifeUI()
		{
			if(BattleshipLifeUI == null)
			{
				battleshipLifeUI =  GameObject.Instantiate(lifePrefab, lifeContainer);
			}
			BattleshipLifeUI.Init(battleshipState, battleshipState.Team.GetTeamColor(), battleshipState.Team);
		}

		/// <summary>
		/// These three calls delegate visibility to the UIGroupManager on this object; InstantHide
		/// passes false to it.
		/// </summary>
		public void Show()
		{
			gameObject.GetComponent<UIGroupManager>().Show();
		}

		public void Hide()
		{
			gameObject.GetComponent<UIGroupManager>().Hide();
		}

		public void InstantHide()
		{
			gameObject.GetComponent<UIGroupManager>().InstantHide(false);
		}

		/// <summary>
		/// Replaces the battlefield reference for a fight and forwards it to both dock groups.
		/// </summary>
		public void PrepareDockForFight(BattlefieldUI _battlefieldUI)
		{
			battlefieldUI = _battlefieldUI;
			weaponDockUIGroup.PrepareDocksForFight(battlefieldUI);
			squadronsDockUIGroup.PrepareDocksForFight(battlefieldUI);
		}

		/// <summary>
		/// The state receives a zero step whenever timeScale is 0. It also has no null check, so it
		/// relies on Init having set the state.
		/// </summary>
		private void Update()
		{
			float deltaTime = Time.timeScale == 0f ? 0f : Time.deltaTime;
			battleshipState.Update(deltaTime);
			UpdateSquadronCount();
			UpdateCriticalRecoveryCounters();
		}

		/// <summary>
		/// Panels without a counter text skip this update.
		/// </summary>
		private void UpdateSquadronCount()
		{
			if(squadronLeftCountText != null)
			{
				squadronLeftCountText.text = battleshipState.GetSquadronsThatCanDeployCount().ToString();
			}
		}

		/// <summary>
		/// CleanUponRemoval must come before Reset, because Reset clears battleshipState.
		/// </summary>
		void OnDestroy()
		{
			battleshipState.CleanUponRemoval();
			Reset();
		}

		#region Callbacks
		/// <summary>
		/// Takes the room as an int cast of BattleshipRoom. For Squadrons or Weapons, an open panel
		/// is toggled on its current dock; otherwise the panel opens on the group's first available
		/// dock. Nothing happens when the group has no dock, or for any other room.
		/// </summary>
		public void ToggleHangar(int _room)
		{
			if(_room == (int)BattleshipRoom.Squadrons)
			{
				if(squadronCandidatesPanelUI.ShownOrShowing)
				{
					squadronCandidatesPanelUI.Toggle(squadronCandidatesPanelUI.DockUI);
				}
				else
				{
					if(squadronsDockUIGroup.HasDock())
					{
						squadronCandidatesPanelUI.Toggle(squadronsDockUIGroup.GetFirstAvailableDock());
					}
				}
			}
			else if(_room == (int)BattleshipRoom.Weapons)
			{
				if(weaponCandidatesPanelUI.ShownOrShowing)
				{
					weaponCandidatesPanelUI.Toggle(weaponCandidatesPanelUI.DockUI);
				}
				else
				{
					if(weaponDockUIGroup.HasDock())
					{
						weaponCandidatesPanelUI.Toggle(weaponDockUIGroup.GetFirstAvailableDock());
					}
				}			
			}
		}

		/// <summary>
		/// Hides the popup only when it shows the deployable that just left and the dock is now
		/// empty. Swapping one deployable for another keeps the popup.
		/// </summary>
		public void OnDockDeployableChanged(Dock _dock, AbstractDeployable _previousDdeployable, AbstractDeployable _currentDeployable)
		{
			if(unitInfoPopup.IsLinkedTo(_previousDdeployable) && _currentDeployable == null)
			{
				unitInfoPopup.Hide();
			}
		}

		/// <summary>
		/// Expects the hoverable to be a DockUI. A squadron already deployed on the field that is
		/// visible or belongs to the player returns early, leaving the popup untouched. Otherwise
		/// the popup shows on hover and hides on unhover.
		/// </summary>
		public void OnDockHoveredChangedCb(IHoverable _hoverable)
		{
			DockUI dockUI = (_hoverable as DockUI);
			DeployableSquadron squadron = (dockUI.Dock.CurrentDeployable as DeployableSquadron);
			if(squadron != null)
			{
				if (squadron.HasSquadronDeployed && (squadron.Squadron.IsVisible || squadron.Squadron.Team == Team.player ))
				{
					return;
				}
			}
			if(_hoverable.Hovered && dockUI.Deployable != null)
			{
				RectTransform anchor = null;
				// Any other deployable kind leaves the anchor null.
				if(dockUI.Deployable is DeployableSquadron)
				{
					anchor = SquadronsRoom.UnitInfoPanelAnchor;
				}
				else if(dockUI.Deployable is DeployableWeapon)
				{
					anchor = WeaponsRoom.UnitInfoPanelAnchor;
				}
				unitInfoPopup.Show(dockUI.Deployable, (dockUI.transform as RectTransform), anchor);
			}
			else
			{
				unitInfoPopup.Hide(-1f);
			}
		}

		/// <summary>
		/// Selecting any candidate closes the info popup.
		/// </summary>
		private void OnCandidateSelectedForDockCb(AbstractDeployable _deployable, DockUI _docuUI)
		{
			unitInfoPopup.Hide();
		}

		/// <summary>
		/// For candidates whose squadron is deployed, or which are linked to a dock, neither Show
		/// nor Hide is called, so the popup stays as it was.
		/// </summary>
		private void OnCandidateHoveredChangedCb(DeployableCandidateUI _candidateUI)
		{
			bool is_visible_squadron = _candidateUI.DeployCandidate is DeployableSquadron && (_candidateUI.DeployCandidate as DeployableSquadron).HasSquadronDeployed ;
			bool in_action = _candidateUI.HasLinkedDock;
			bool hide = is_visible_squadron|| in_action;
			if(!hide)
			{
				if(_candidateUI.Hovered)
				{
					unitInfoPopup.Show(_candidateUI.DeployCandidate, (_candidateUI.transform as RectTransform));
				}
				else
				{
					unitInfoPopup.Hide();
				}
			}
		}

		/// <summary>
		/// Loads the buttons from the children when none are set, asserts that at least one exists,
		/// then deactivates each one.
		/// </summary>
		private void RefreshTutoButtonVisibility(bool show)
		{
			if(tutorialButtons == null || tutorialButtons.Length == 0)
			{
				tutorialButtons = GetComponentsInChildren<TutorialShowButton>(true);
			}
			Assert.IsNotNull(tutorialButtons, "Tutorial Button List should not be null");
			Assert.IsFalse(tutorialButtons.Length == 0, "Tutorial Button List should not be empty");
			foreach(var button in tutorialButtons)
			{
				button.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Also reachable from the component's inspector context menu. Restores the command-center
		/// layout: panels hide instantly, heat bars hide, the life container gets the anchors saved
		/// in Init, and the camera's field of view is set to 60 only when a
		/// PerspectiveCameraFieldMaintainer is present.
		/// </summary>
		[ContextMenu("SwitchToCommandCenterMode")]
		public void SwitchToCommandCenterMode()
		{
			leftBarTransform.anchoredPosition = transformForCommandCenter.anchoredPosition;
			leftBarTransform.sizeDelta = transformForCommandCenter.sizeDelta;
			weaponCandidatesPanelUI.Hide(0f);
			squadronCandidatesPanelUI.Hide(0f);
			officerCandidatesPanelUI.Hide(0f);
			squadronsDockUIGroup.SetCellSize( new Vector2(DOCK_WIDTH_CC, DOCK_HEIGHT_FIGHT), true);
			squadronsDockUIGroup.ResizeDockContainer();
			weaponDockUIGroup.SetCellSize( new Vector2(DOCK_WIDTH_CC, DOCK_HEIGHT_FIGHT), true);
			weaponDockUIGroup.ResizeDockContainer();
			HullRoom.Header.HideHeatBar();
			SquadronsRoom.Header.HideHeatBar();
			WeaponsRoom.Header.HideHeatBar();
			RefreshTutoButtonVisibility(false);
			lifeContainer.anchorMin = originalLifeContainerAnchorMin;
			lifeContainer.anchorMax = originalLifeContainerAnchorMax;
			lifeContainer.anchoredPosition = originalLifeContainerAnchoredPosition;
			unitInfoPopup.transform.position = unitInfoPopupCommandCenterPosition.position;
			PerspectiveCameraFieldMaintainer cameraFieldMaintained = UnityEngine.Camera.main.GetComponent<PerspectiveCameraFieldMaintainer>();
			if (cameraFieldMaintained != null)
			{
				cameraFieldMaintained.FieldOfView = 60f;
			}
			BattleshipLifeUI.RefreshHullPartsLife();

			// The docks stay hidden in the navigation scene and are shown in every other scene.
			SetDockVisibility(GameState.MainScene != SceneName.Navigation);

			// Removing hover handlers that were never added has no effect, so this also works when
			// CleanAfterFight already ran.
			foreach(DeployableOfficer officer in BattleshipState.DeployableOfficers)
			{
				officer.OnHoveredChanged -= OnOfficerHoveredChangedDuringFightCb;
			}

		}
	
		/// <summary>
		/// Fight layout. Here the camera component is dereferenced without a check, and the life
		/// container is pinned to the parent's top-left corner.
		/// </summary>
		[ContextMenu("SwitchToCombatMode")]
		public void SwitchToCombatMode()
		{	
			leftBarTransform.anchoredPosition				= transformForFight.anchoredPosition;
			leftBarTransform.sizeDelta						= transformForFight.sizeDelta;
			squadronsDockUIGroup.SetCellSize( new Vector2(DOCK_WIDTH_FIGHT, DOCK_HEIGHT_FIGHT), false);
			squadronsDockUIGroup.ResizeDockContainer();
			weaponDockUIGroup.SetCellSize( new Vector2(DOCK_WIDTH_FIGHT, DOCK_HEIGHT_FIGHT), false);
			weaponDockUIGroup.ResizeDockContainer();
			HullRoom.Header.ShowHeatBAr();
			SquadronsRoom.Header.ShowHeatBAr();
			WeaponsRoom.Header.ShowHeatBAr();
			RefreshTutoButtonVisibility(true);
			// Anchor (0,1) is the parent's top-left corner. The offset puts the container 22 units
			// below it and 6 units to its left.
			lifeContainer.anchorMin = Vector2.up;
			lifeContainer.anchorMax = Vector2.up;
			lifeContainer.anchoredPosition = Vector2.down * 22f + Vector2.left * 6f;
			unitInfoPopup.transform.position = unitInfoPopupFightPosition.position;
			PerspectiveCameraFieldMaintainer cameraFieldMaintained = UnityEngine.Camera.main.GetComponent<PerspectiveCameraFieldMaintainer>();
			cameraFieldMaintained.FieldOfView = cameraFieldMaintained.OriginalTargetFOV;
			BattleshipLifeUI.RefreshHullPartsLife();
		}

		/// <summary>
		/// Detaches the officer hover handlers and hides the gabarit; this needs officerGabarit
		/// from InitForFight.
		/// </summary>
		public void CleanAfterFight()
		{
			foreach(DeployableOfficer officer in BattleshipState.DeployableOfficers)
			{
				officer.OnHoveredChanged -= OnOfficerHoveredChangedDuringFightCb;
			}
			officerGabarit.Hide(true, false, true);
			squadronsDockUIGroup.CleanAfterFight();
		}

		/// <summary>
		/// Stores the gabarit and hides it at once, so it only appears while an officer is hovered.
		/// </summary>
		public void InitForFight(HexGabaritUI _officersGabarit)
		{
			foreach(DeployableOfficer officer in BattleshipState.DeployableOfficers)
			{
				officer.OnHoveredChanged += OnOfficerHoveredChangedDuringFightCb;
			}
			officerGabarit = _officersGabarit;
			officerGabarit.Hide(true, false, true);
		}

		/// <summary>
		/// While a support-hull officer is hovered, draws its area. Proximity defence shows the
		/// neighbour gabarit at its team's deploy cell, passing four copies of the configured DPS.
		/// A squadron healer shows the range-1 ring around the hull's main cell. Any other case,
		/// including unhover, hides the gabarit.
		/// </summary>
		private void OnOfficerHoveredChangedDuringFightCb(IHoverable _deployableOfficer)
		{
			// Both branches below read Battlefield.Instance, so the method asserts and returns
			// when it is gone.
			if(!Battlefield.HasInstance)
			{
				Assert.IsTrue(false, "BAttlefield has been destroyed before hover has been remove");
				return;
			}
			OfficerConfiguration config = GameConfig.Configuration.OfficerConfiguration;
			DeployableOfficer deployable = (_deployableOfficer as DeployableOfficer);
			bool proximityDefense = deployable.Hovered && deployable.OfficerAbilityType == OfficerAbilityType.proximityDefense && deployable.LinkedDock != null && deployable.LinkedDock.dockType == DockType.supportHull;
			bool healer           = deployable.Hovered && deployable.OfficerAbilityType == OfficerAbilityType.squadronHealer && deployable.LinkedDock != null && deployable.LinkedDock.dockType == DockType.supportHull;
			
			if(proximityDefense)
			{
				HexGabarit _gab = Battlefield.Instance.GetBattleshipNeighbourGabarit(BattleshipState.Team);
				officerGabarit.Init(Battlefield.Instance.HexGrid, _gab, officersGabaritCellUI, HexGabaritCellState.PersistantBSWeapon, false, new float[] { config.ProximityDefenseDPS, config.ProximityDefenseDPS, config.ProximityDefenseDPS, config.ProximityDefenseDPS});
				HexCell deployCell = Battlefield.Instance.GetDeployCell(BattleshipState.Team);
				officerGabarit.Show();
				officerGabarit.CenterOnCoords(deployCell.Coords, false);
			}
			else if(healer)
			{
				// The predicate is true for coordinates whose cell holds no battleship part of any
				// team.
				HexGabarit _gab = HexGabarit.GetNeighbourGabaritForRange(1).CloneWithFilter(delegate(Coords _coordsToFilter) { return !Battlefield.Instance.HexGrid.GetCellAt(_coordsToFilter).HasBattleshipPart(Team.all);});
				officerGabarit.Init(Battlefield.Instance.HexGrid, _gab, officersGabaritCellUI, HexGabaritCellState.Heal, false);
				HexCell deployCell =  deployable.BattleshipStateForFight.HullBattleshipPart.MainCell;
				officerGabarit.Show();
				officerGabarit.CenterOnCoords(deployCell.Coords, false);
			}
			else
			{
				officerGabarit.Hide(true, false, true);
			}
		}
		#endregion

		#region Fx
		/// <summary>
		/// A killed DOTween sequence does not fire its OnComplete, so an old flash cannot reset the
		/// image mid-way through a new one.
		/// </summary>
		void CleanimpactEffectSequence()
		{
			if (impactEffectSequence != null && impactEffectSequence.IsActive())
			{
				impactEffectSequence.Kill();
			}
			impactEffectSequence = null;
		}
		/// <summary>
		/// intensity = max(0.4, |amount| / 30): 6 damage gives 0.4 and 15 gives 0.5. The flash
		/// fades in over 0.15 s to alpha 0.4 × intensity, holds for 0.5 × intensity s, fades out
		/// over 1.5 s, then ResetImpactEffect hides the image.
		/// </summary>
		public void AddImpactEffect(float _amount)
		{
			if( impactImage != null)
			{
				float max = 30f;
				float intensity = Mathf.Max(0.4f, Mathf.Abs(_amount) / max);
				impactImage.color = impactImage.color.EWithAlpha(0f);
				impactImage.gameObject.SetActive(true);
				// The previous flash is killed here; the new fade-in starts from the impactPercent
				// it reached.
				CleanimpactEffectSequence();
				impactEffectSequence = DOTween.Sequence();
				impactEffectSequence.Append(DOTween.To(delegate(float x) {
					impactImage.color = impactImage.color.EWithAlpha( x * .4f *  intensity);
					impactPercent = x;
					}, impactPercent, 1f, .15f));
				impactEffectSequence.AppendInterval(.5f *  intensity);
				impactEffectSequence.Append(DOTween.To(delegate (float x) {
					impactImage.color = impactImage.color.EWithAlpha( x * .4f * intensity);
					impactPercent = x;
				}, 1f, 0f, 1.5f));
				impactEffectSequence.OnComplete(delegate() {
					ResetImpactEffect();
				});
			}
		}

		void ResetImpactEffect()
		{
			if(impactImage != null)
			{
				impactImage.color = impactImage.color.EWithAlpha(0f);
				impactImage.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Only damage, meaning a negative amount, on the player's ship in the fight scene triggers
		/// a flash. Healing, enemy ships and other scenes are ignored.
		/// </summary>
		void OnHealthChange(BattleshipLife _bsLife = null, float _amount = 0f)
		{
			if(_amount < 0f && battleshipState.Team == Team.player && GameState.MainScene == SceneName.Fight)
			{
				this.AddImpactEffect(_amount);
			}
		}
		#endregion

	}
}
