/*
 * Turns the player's mouse clicks, hovers and dock keys into fight orders for squadrons and
 * battleship weapons, driven by a PlayMaker state machine. Raycaster selection events are routed
 * to a different callback depending on the active state: Idle and SquadronSelected pick units,
 * SquadronDestinationSelecting picks move or chase targets, and WeaponTargetSelecting picks shot
 * cells. Selection goes through SelectSelectable, which tears down the previous selection and then
 * raises the FSM events that move it into the next state. The FSM listener methods subscribe and
 * unsubscribe the callbacks and draw the range and path overlays. Weapon shots made while the
 * battle is paused are recorded so they can be cancelled, and that record is cleared on unpause or
 * fight reset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using System.Linq;
using System;
using CryingSuns.Tools;
using UnityEngine.EventSystems;
using CryingSuns.PlayerStatus;
using CryingSuns.Tutorial;
using CryingSuns.Tools.Audio;
using System.Resources;

namespace CryingSuns.Fight
{
	/// <summary>
	/// The PlayMaker FSM on the same object holds the selection and targeting states; the methods
	/// tagged with FsmListenerMethod below run on that FSM's state entries, updates and exits.
	/// </summary>
	[RequireComponent(typeof(PlayMakerFSM))]
	public class PlayerController : AbstractAdmiralController
	{
		[SerializeField][Header("Debug")]
		public bool debug = false;

		/// <summary>
		/// Range overlay for the selected or hovered battleship weapon. It is rebuilt by
		/// InitWeaponGabarit and stays null until InitPlayerControllerForFight provides it.
		/// </summary>
		[Header("PlayerController")]
		HexGabaritUI battleshipWeaponGabarit;
		public HexGabaritUI BattleshipWeaponGabarit
		{
			get
			{
				return battleshipWeaponGabarit;
			}
		}

		/// <summary>
		/// Second weapon overlay, showing the ring of cells where a teleporting projectile may
		/// land; it is only initialised when the weapon has a positive teleport distance.
		/// </summary>
		HexGabaritUI battleshipDesinationWeaponGabarit;

		HexPathUI hexPathUI;

        /// <summary>
        /// Deployment zone overlay used when a squadron is first teleported out of its dock;
        /// DestinationIsReachable tests clicked cells against it.
        /// </summary>
        HexGabaritUI deployTeleportGabaritUI;

		/// <summary>
		/// Last hovered cell seen by the destination-selecting update; DestinationIsReachable reads
		/// it once and then resets it to null.
		/// </summary>
		HexCellUI previousHoveredCell;

		[SerializeField]
		HexGabaritCellUI hexGabaritCellUIPrefab;
		public HexGabaritCellUI HexGabaritCellUIPrefab
		{
			get
			{
				return hexGabaritCellUIPrefab;
			}
		}

		[SerializeField]
		DeployableCandidatesPanelUI[] deployableCandidatesPanels;


		[SerializeField]
		BattleshipStateUI PlayerBattleshipStateUi;

		static PlayerController instance;
		/// <summary>
		/// Lazily finds the scene's controller on first access and caches it, so later calls skip
		/// the scene search.
		/// </summary>
		public static PlayerController Instance
		{
			get
			{
				if (instance == null)
					instance = FindObjectOfType<PlayerController>();
				return instance;
			}
		}

		ISelectable selectedSelectable;
		public  ISelectable SelectedSelectable
		{
			get
			{
				return selectedSelectable;
			}
		}

		/// <summary>
		/// Target cell and target unit chosen by the last destination or weapon click. They are
		/// read when the FSM reaches the matching "Acknowledged" state, and a non-null targetHco
		/// takes priority over the cell.
		/// </summary>
		HexCellUI targetCellUI;
		HexCellObject targetHco;

		/// <summary>
		/// Waypoints added by Ctrl or Command clicks while choosing a squadron destination, in
		/// click order. They are cleared when the selecting state exits.
		/// </summary>
		List<HexCell> pathControlPoints = new List<HexCell>();

		/// <summary>
		/// Guards against subscribing the battlefield selection callback twice, since both Idle and
		/// SquadronSelected entries try to subscribe.
		/// </summary>
		[SerializeField]
		bool isListeningToRaycaster = false;
		/// <summary>
		/// Set by destination clicks and consumed by the next destination-selecting update, which
		/// sends the squadron along the path cut at the last waypoint.
		/// </summary>
		bool needToApplyControlledMove = false;

		/// <summary>
		/// Pending pause-time actions, whose HasPendingAction flags are reset when they are
		/// cleared.
		/// </summary>
		Dictionary<HcoSquadron, ActionDescriptor> squadronMovementBeforePause = new Dictionary<HcoSquadron, ActionDescriptor> ();
		/// <summary>
		/// Weapons given a shot while paused, kept so a reselection or undeploy can cancel the shot
		/// before it resolves.
		/// </summary>
		List<ISelectable> weaponsFiredDuringPause = new List<ISelectable> ();
		public override Team Team
		{
			get
			{
				return Team.player;
			}
		}

		/// <summary>
		/// Subscribes to every candidate panel so that picking a candidate for a dock triggers a
		/// deploy; OnDestroy removes the same handlers.
		/// </summary>
		protected override void Awake ()
		{
			base.Awake ();
			if (deployableCandidatesPanels != null)
			{
				foreach(DeployableCandidatesPanelUI deployableCandidatesPanel in deployableCandidatesPanels)
				{
					deployableCandidatesPanel.OnCandidateSelectedForDock += OnDeployableCandidateSelection;
				}
			}
			else
			{
				Debug.LogWarning("deployableCandidatesPanel not found");
			}
			selectedSelectable = null;
		}

        /// <summary>
        /// Runs the battleship's initial deployments after the base initialisation.
        /// </summary>
        public override void Init()
        {
            base.Init();
            BattleshipState.InitialDeployments();
        }

		/// <summary>
		/// Subscribes only when not already subscribed and only while the main scene is the fight
		/// scene. A missing raycaster at that point fails an assertion instead of subscribing.
		/// </summary>
		void ListenToSquadronSelection()
		{
			// each time, ensure one listener
			if (!isListeningToRaycaster && GameState.MainScene == SceneName.Fight)
			{
				if (Raycaster.Instance) {
					Raycaster.Instance.OnSelection += OnSelectUnitOnBattlefieldCb;
					isListeningToRaycaster = true;
				} else {
					Assert.IsTrue (false, "Unable to find the raycaster when needed");
				}
			}
		}

		/// <summary>
		/// Clears the flag even when the raycaster is already gone, so the next
		/// ListenToSquadronSelection will subscribe again.
		/// </summary>
		void UnlistenToSquadronSelection()
		{
			if (Raycaster.Instance) {
				Raycaster.Instance.OnSelection -= OnSelectUnitOnBattlefieldCb;
			}
			isListeningToRaycaster = false;
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			if (deployableCandidatesPanels != null)
			{
				foreach(DeployableCandidatesPanelUI deployableCandidatesPanel in deployableCandidatesPanels)
				{
					deployableCandidatesPanel.OnCandidateSelectedForDock -= OnDeployableCandidateSelection;
				}
			}
		}

		/// <summary>
		/// Officer docks open their candidate list instead of selecting anything; other deployables
		/// that are selectable become the current selection.
		/// </summary>
		public void ActivateDockAction(DockUI _dockUI, bool _cancelPreviousAction = true)
		{
			if(_dockUI.Deployable is DeployableOfficer)
			{
				_dockUI.ShowCandidates();
			}
			else if (_dockUI.Deployable is ISelectable)
			{
				SelectSelectable(_dockUI.Deployable as ISelectable, _cancelPreviousAction);
			}
		}

		/// <summary>
		/// Must run before any fight state uses the overlays, since weapon and path drawing
		/// dereference these references. It then fires fightStarted to start the fight flow;
		/// FightRelatedReset undoes the subscription and the references.
		/// </summary>
		public void InitPlayerControllerForFight(HexGabaritUI _battleshipWeaponGabarit, HexGabaritUI _battleshipDesinationWeaponGabarit, HexPathUI _hexPathUI, HexGabaritUI _hexGabaritUI)
		{
			battleshipWeaponGabarit = _battleshipWeaponGabarit;
			battleshipDesinationWeaponGabarit = _battleshipDesinationWeaponGabarit;
			hexPathUI = _hexPathUI;
			deployTeleportGabaritUI = _hexGabaritUI;

			BattlefieldUI.Instance.OnPauseStatusChanged += OnPauseStatusChangedCb;
			FiniteStateMachine.Event(PlayerControllerEvent.fightStarted);
		}

		/// <summary>
		/// Resuming play discards the record of pause-time actions, so those shots and moves can no
		/// longer be cancelled.
		/// </summary>
		public void OnPauseStatusChangedCb(bool _isPaused)
		{
			if (!_isPaused)
			{
				ClearMemorizedActions();
			}
		}

		/// <summary>
		/// Resets every pending flag before clearing both collections; entries in the weapon list
		/// are cast to DeployableWeapon.
		/// </summary>
		public void ClearMemorizedActions()
		{
			foreach (HcoSquadron hcoSquadron in squadronMovementBeforePause.Keys)
			{
				hcoSquadron.HasPendingAction = false;
			}
			squadronMovementBeforePause.Clear();

			foreach (ISelectable deployableWeapon in weaponsFiredDuringPause)
			{
				((DeployableWeapon)deployableWeapon).HasPendingAction = false;
			}
			weaponsFiredDuringPause.Clear();
		}

		/// <summary>
		/// Before dropping references, removes the hover handler from every docked deployable in
		/// the weapon docks and switches off the target marker of each weapon that has a target. It
		/// then clears pause records and sends outOfFight to the FSM.
		/// </summary>
		public void FightRelatedReset()
		{
			if(Battlefield.HasInstance)
			{
				foreach(Dock dock in Battlefield.Instance.PlayerBattleship.WeaponDocks)
				{
					if (dock.CurrentDeployable != null)
					{
						DeployableWeapon deployableWeapon = (dock.CurrentDeployable as DeployableWeapon);
						deployableWeapon.OnHoveredChanged -= OnWeaponHovered;
						if(deployableWeapon.Weapon != null && deployableWeapon.Weapon.target != null)
						{
							(deployableWeapon.Weapon.target as HexCell).ToggleTargetWithWeapon(deployableWeapon.Weapon, false);
						}
					}
				}
				BattlefieldUI.Instance.OnPauseStatusChanged -= OnPauseStatusChangedCb;
			}

			battleshipWeaponGabarit = null;
			battleshipDesinationWeaponGabarit = null;
			hexPathUI = null;
			battleshipStateForFight = null;

			ClearMemorizedActions();

			FiniteStateMachine.Event(PlayerControllerEvent.outOfFight);
		}

		/// <summary>
		/// A free dock deploys the candidate directly. If the dock is occupied and the candidate is
		/// a deployable officer, the current occupant is undeployed at once (start and finalize
		/// back to back) and the candidate is deployed in its place.
		/// </summary>
		void OnDeployableCandidateSelection(AbstractDeployable _deployable, DockUI _dockUI)
		{
			if(_dockUI.Dock.CanDeploy() && _deployable.CanDeploy())
			{
				TryDeployFromDock(_deployable, _dockUI.Dock);
			}
			else if (_deployable.CanDeploy() && _deployable is DeployableOfficer)
			{
				_dockUI.Dock.StartUndeploying();
				_dockUI.Dock.FinalizeUndeploying();
				TryDeployFromDock(_deployable, _dockUI.Dock);
			}
		}

		/// <summary>
		/// Active in Idle and SquadronSelected. A left click on units selects the first viz under
		/// the cursor, and a left click on empty space sends squadronUnselected. A right click only
		/// deselects when something is selected. The two button checks are independent.
		/// </summary>
		void OnSelectUnitOnBattlefieldCb(PointerEventData.InputButton _button, HexCellUI _cellUI, List<HcoSquadronViz> _squadronVizs)
		{
			bool hasSelection = _squadronVizs.Count > 0;
			if(_button == PointerEventData.InputButton.Left)
			{
				if(hasSelection)
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightSelectSquadronPlayerAction);
					SelectSelectable(_squadronVizs[0]);
				}
				else
				{
					FiniteStateMachine.Event(PlayerControllerEvent.squadronUnselected);
				}
			}
			if(_button == PointerEventData.InputButton.Right && selectedSelectable != null)
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightUnselectPlayerAction);
				DeselectSelectable();
			}
		}

		/// <summary>
		/// A right click undoes the last waypoint and asks the next update to re-send the shortened
		/// route; with no waypoints it drops the selection.
		/// </summary>
		void OnSquadronDestinationSelectionCb(PointerEventData.InputButton _button, HexCellUI _cellUI, List<HcoSquadronViz> _squadronVizs)
		{
			if(_button == PointerEventData.InputButton.Left)
			{
				SelectSquadronDestination(_cellUI, _squadronVizs);
			}
			if(_button == PointerEventData.InputButton.Right)
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightUnselectPlayerAction);
				// Example: waypoints [A, B] become [A], and the squadron is re-routed through A
				// only.
				if (pathControlPoints.Count>0)
				{
					pathControlPoints.RemoveAt(pathControlPoints.Count - 1);
					needToApplyControlledMove = true;
				}
				else
				{
					DeselectSelectable();
				}
			}
		}

		/// <summary>
		/// Clicking outside the grid (null cell) always deselects. A right click also deselects;
		/// calling it a second time has no effect because SelectSelectable returns early when the
		/// selection is already null.
		/// </summary>
		void OnWeaponTargetSelectionCb(PointerEventData.InputButton _button, HexCellUI _cellUI, List<HcoSquadronViz> _squadronVizs)
		{
			if(_cellUI == null)
			{
				DeselectSelectable();
			}
			else if(_button == PointerEventData.InputButton.Left)
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightValidateWeaponShotPlayerAction);
				SelectWeaponTarget(_cellUI);
			}
			if(_button == PointerEventData.InputButton.Right)
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightUnselectPlayerAction);
				DeselectSelectable();
			}
		}

		/// <summary>
		/// Control mode is on while either Ctrl key or either Command key is held.
		/// </summary>
		public bool IsControlMode()
		{
			return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand) ;
		}

		/// <summary>
		/// The move descriptor is built from the cell under the cursor, not from the clicked cell,
		/// but reachability is checked against both. Control-mode clicks on empty cells only add a
		/// waypoint, while clicks on a target or normal clicks fire squadronDestinationSelected.
		/// The FSM then reaches SquadronDestinationAcknowledged, which chases targetHco or follows
		/// the drawn path.
		/// </summary>
		void SelectSquadronDestination(HexCellUI _cellUI, List<HcoSquadronViz> _squadronVizs)
        {
			HexCellUI hoveredCell = Raycaster.Instance.CurrentHoveredCell;
			ActionDescriptor actionDescriptor = ActionDescriptor.BuildMoveType(selectedSelectable as IMovable, hoveredCell ? hoveredCell.Cell : null);
			HcoSquadron squadron = GetSelectedHcoSquadron();
			HcoSquadronViz squadronViz = GetSelectedHcoSquadronViz();

			// A squadron viz under the cursor is preferred as target. Otherwise the clicked cell's
			// battleship part is used, and failing that its first visible enemy occupant; a null
			// cell gives no target.
			HcoSquadronViz hoveredVizSquadron = _squadronVizs.Count > 0 ? _squadronVizs[0] : null;
			if(hoveredVizSquadron != null)
			{
				targetHco = hoveredVizSquadron.Squadron;
			}
			else
			{
				// Battleship parts are indivisible: n both case single HCO so no need to test if it's in range as in the new case
				targetHco = _cellUI == null || _cellUI.Cell == null ? null : _cellUI.Cell.GetBattleshipPart()
					??
					_cellUI.Cell.GetFirstVisibleEnemyOccupants(Team);
			}
			// Targets on the selected squadron's own team are dropped, so clicking a friendly unit
			// becomes a plain move to its cell.
			if (targetHco != null && squadron != null && squadron.Team == targetHco.Team)
			{
				targetHco = null;
			}

			// An action that is valid but not applicable, or not reachable, falls through both
			// branches and changes nothing.
			bool actionOk = actionDescriptor.CanApply() && DestinationIsReachable(_cellUI, hoveredCell);

			if(!actionDescriptor.IsValid())
			{
				FiniteStateMachine.Event(PlayerControllerEvent.squadronUnselected);
			}
			else if(actionOk)
			// new destination
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightValidateSquadronMoveOrChasePlayerAction);
				// The reachability check is repeated without the hovered cell so that the
				// control-mode blocking test applies to the clicked cell itself.
				if(IsControlMode() && squadron != null && DestinationIsReachable(_cellUI))
				{
					needToApplyControlledMove = true;

					// the fstm will validate the control point
					if (targetHco == null)
					{
						pathControlPoints.Add(_cellUI.Cell);
						squadron.SetLastControlPoint(_cellUI.Cell);
					}
					else
					{
						squadron.SetLastControlPoint(null);
						FiniteStateMachine.Event(PlayerControllerEvent.squadronDestinationSelected);
					}
					if (squadronViz != null)
					{
						squadronViz.HexPathUI.IsControlledPath = true;
					}
				}
				else
				{
					if (squadron != null)
					{
						squadron.CleanLastControlPoint();
					}
					if (squadronViz != null)
					{
						squadronViz.HexPathUI.IsControlledPath = false;
					}
					targetCellUI = _cellUI;
					FiniteStateMachine.Event(PlayerControllerEvent.squadronDestinationSelected);
				}
			}
		}

		/// <summary>
		/// Starts from true and turns false when the selected squadron has a guerilla engagement,
		/// or when in control mode the cell blocks the squadron and no target is set. For a
		/// squadron teleporting out of a deploying dock, the result is recomputed from scratch: the
		/// clicked cell, the hovered cell and the last remembered hovered cell must all lie inside
		/// the deploy overlay. _cellUI must be non-null whenever its Cell is read.
		/// </summary>
		bool DestinationIsReachable(HexCellUI _cellUI, HexCellUI _hoveredCell = null)
		{
			bool result = true;
			FightConfiguration fightConfig = GameConfig.Configuration.FightConfiguration;
			bool firstdepoyForSquadron = selectedSelectable != null && selectedSelectable is DeployableSquadron && (selectedSelectable as DeployableSquadron).LinkedDock.State == DockState.deploying;
			HexCellObject selectedHco = GetSelectedHcoSquadron();
			if(selectedHco != null && selectedHco.HasGuerillaEngaged())
			{
				result = false;
			}

			if (IsControlMode() && _cellUI.Cell != null && _cellUI.Cell.IsBlockingFor(selectedHco) && targetHco == null)
			{
				result = false;
			}

			// additional filters
			if(firstdepoyForSquadron)
			{
				result = _cellUI.Cell != null && deployTeleportGabaritUI.Contains(_cellUI.Cell.Coords);
				if (result && _hoveredCell != null)
				{
					result &= _hoveredCell.Cell != null && deployTeleportGabaritUI.Contains(_hoveredCell.Cell.Coords);
				}
				if (result && previousHoveredCell != null)
				{
					result &= previousHoveredCell.Cell != null && deployTeleportGabaritUI.Contains(previousHoveredCell.Cell.Coords);
					// The remembered hover cell is used for one check only, so a stale cell from
					// an earlier frame cannot veto a later click.
					previousHoveredCell = null;
				}
			}

			return result;
		}
	
		/// <summary>
		/// Reselecting the current selection returns at once, so no FSM event is sent twice. The
		/// previous selection is torn down before the field is overwritten, because DeselectWeapon
		/// reads selectedSelectable to find the dock to unsubscribe from. The new value is stored
		/// even outside a running fight, but it is only flagged Selected, and FSM events only fire,
		/// while the fight is InProgress.
		/// </summary>
		public void SelectSelectable(ISelectable _selectable, bool _cancelPreviousAction = true)
		{
            if (_selectable == selectedSelectable)
            {
				return;
			}
			if(selectedSelectable != null)
			{
				selectedSelectable.Selected = false;

				if (selectedSelectable is IMovable)
				{
					DeselectMovable();
				}
				else if (selectedSelectable is DeployableWeapon)
				{
					DeselectWeapon();
				}
			}

			selectedSelectable = _selectable;

			if(selectedSelectable != null && Battlefield.HasInstance && Battlefield.Instance.CurrentFightState == Battlefield.FightState.InProgress)
			{
				selectedSelectable.Selected = true;

				if (_selectable is IMovable)
				{
					SelectMovable(selectedSelectable as IMovable, _cancelPreviousAction);
				}
				else if (_selectable is DeployableWeapon)
				{
					DeployableWeapon deployableWeapon = selectedSelectable as DeployableWeapon;
					SelectWeapon(deployableWeapon);
				}
			}
		}

		/// <summary>
		/// Passing null runs only the teardown half of SelectSelectable.
		/// </summary>
		public void DeselectSelectable()
		{
			SelectSelectable(null);
		}

		/// <summary>
		/// Always enters the squadron-selected flow first, then tells the FSM whether a destination
		/// may be chosen now.
		/// </summary>
		void SelectMovable(IMovable _movable, bool _cancelPreviousAction = true)
		{
			FiniteStateMachine.Event(PlayerControllerEvent.squadronSelected);
			if (_movable.CanMove())
			{
				FiniteStateMachine.Event(PlayerControllerEvent.userCanMoveSquadron);
			}
			else
			{
				FiniteStateMachine.Event(PlayerControllerEvent.userCannotMoveSquadron);
			}
		}
	
		/// <summary>
		/// Reselecting a weapon cancels any shot it queued during the pause, so the player can
		/// re-aim it. Any state change of its dock will deselect it through
		/// OnSelectedDockStateChanged.
		/// </summary>
		void SelectWeapon(DeployableWeapon _deployableWeapon, bool _cancelPreviousAction = true)
		{
			if(_cancelPreviousAction)
			{
				CancelPendingWeaponActionIfPossible();
			}
			FiniteStateMachine.Event(PlayerControllerEvent.weaponSelected);
			_deployableWeapon.LinkedDock.OnStateChanged += OnSelectedDockStateChanged;
		}

		void DeselectMovable()
		{
			FiniteStateMachine.Event(PlayerControllerEvent.squadronUnselected);
		}

		/// <summary>
		/// Must run while the weapon is still the selection, so the same dock handler added in
		/// SelectWeapon is removed.
		/// </summary>
		void DeselectWeapon()
		{
			DeployableWeapon deployableWeapon = selectedSelectable as DeployableWeapon;
			Assert.IsNotNull(deployableWeapon, "There must be a selected DeployableWeapon when deselecting the weapon");
			deployableWeapon.LinkedDock.OnStateChanged -= OnSelectedDockStateChanged;

			FiniteStateMachine.Event(PlayerControllerEvent.weaponTargetSelectionCanceled);
		}
		/// <summary>
		/// Any dock transition, such as the weapon starting to undeploy, drops the selection so no
		/// stale weapon stays armed.
		/// </summary>
		void OnSelectedDockStateChanged(ModelState<DockState> _dock, DockState _oldDockState, DockState _newDockState)
		{
			DeselectSelectable();
		}

		void SelectWeaponTarget(HexCellUI _cellUI)
		{
			targetCellUI = _cellUI;
			FiniteStateMachine.Event(PlayerControllerEvent.weaponTargetSelected);
		}

		/// <summary>
		/// Only records while the battle is paused; the given weapon wins over the current
		/// selection.
		/// </summary>
		void RememberWeaponActionIfNeeded(DeployableWeapon _deployableWeapon = null)
		{
			if(Battlefield.IsPaused)
			{
				DeployableWeapon deployableWeapon = _deployableWeapon == null ? selectedSelectable as DeployableWeapon : _deployableWeapon;
				weaponsFiredDuringPause.Add(deployableWeapon);
				deployableWeapon.HasPendingAction = true;
			}
		}

		/// <summary>
		/// Acts only on weapons recorded during a pause: it cancels the firing order, clears the
		/// pending flag and forgets the weapon. Other weapons are left untouched.
		/// </summary>
		void CancelPendingWeaponActionIfPossible(DeployableWeapon _deployableWeapon = null)
		{
			DeployableWeapon deployableWeapon = _deployableWeapon == null ? selectedSelectable as DeployableWeapon : _deployableWeapon;
			if (weaponsFiredDuringPause.Contains(deployableWeapon))
			{
				deployableWeapon.Weapon.CancelFiring();
				deployableWeapon.HasPendingAction = false;
				weaponsFiredDuringPause.Remove(deployableWeapon);
			}
		}

		/// <summary>
		/// Resolves the battlefield squadron behind either a docked deployable or its viz; any
		/// other movable, or no selection, gives null.
		/// </summary>
		HcoSquadron GetSelectedHcoSquadron(IMovable _movable = null)
		{
			IMovable movable = _movable != null ? _movable : selectedSelectable as IMovable;

			HcoSquadron hcoSquadron = null;

			if(movable is DeployableSquadron)
			{
				hcoSquadron = (movable as DeployableSquadron).Squadron;
			}
			else if(movable is HcoSquadronViz)
			{
				hcoSquadron = (movable as HcoSquadronViz).Squadron;
			}

			return hcoSquadron;
		}

		/// <summary>
		/// A docked deployable is mapped to its viz through the battlefield UI lookup; a viz is
		/// returned as is.
		/// </summary>
		HcoSquadronViz GetSelectedHcoSquadronViz(IMovable _movable = null)
		{
			IMovable movable = _movable != null ? _movable : selectedSelectable as IMovable;

			HcoSquadronViz hcoSquadronViz = null;

			if (movable is DeployableSquadron)
			{
				hcoSquadronViz = BattlefieldUI.Instance.GetSquadronVizFromSquadron((movable as DeployableSquadron).GetHcoSquadron());
			}
			else if (movable is HcoSquadronViz)
			{
				hcoSquadronViz = movable as HcoSquadronViz;
			}

			return hcoSquadronViz;
		}

		HexCellObject GetSelectedHco(IMovable _movable = null)
		{
			IMovable movable = _movable != null ? _movable : selectedSelectable as IMovable;

			HexCellObject hco = null;

			if (movable is HexCellObject)
			{
				hco = (movable as DeployableSquadron).Squadron;
			}
			else
			{
				hco = GetSelectedHcoSquadron(_movable);
			}

			return hco;
		}

		/// <summary>
		/// Only the squadron dock group is scanned; it returns the first dock whose deployable is
		/// selectable and currently selected, or null.
		/// </summary>
		DockUI GetSelectedDockUI()
		{
			foreach(DockUI dockUI in PlayerBattleshipStateUi.SquadronsDockUIGroup.dockUIs)
			{
				if(dockUI.Dock.CurrentDeployable != null && dockUI.Dock.CurrentDeployable is ISelectable && (dockUI.Dock.CurrentDeployable as ISelectable).Selected)
				{
					return dockUI;
				}
			}
			return null;
		}

		/// <summary>
		/// A pending paused shot is cancelled and the selection dropped before undeploying.
		/// Undeploy completes immediately during the battle's first pause, for a dock still
		/// deploying under pause with less than 0.1 of its timer elapsed, or for an officer dock.
		/// Otherwise only the undeploy timer is started.
		/// </summary>
		public void UndeployFromDock(Dock _dock)
		{
			if(_dock.CurrentDeployable is DeployableWeapon)
			{
				CancelPendingWeaponActionIfPossible(_dock.CurrentDeployable as DeployableWeapon);
			}
			DeselectSelectable();

			if(_dock.CanUnDeploy())
			{
				bool canFinalizeUndeploying = (Battlefield.HasInstance && Battlefield.Instance.isDuringFirstPause) ||
											  (GameState.IsInFight && Battlefield.IsPaused && _dock.State == DockState.deploying && _dock.TimerPercent < 0.1f) ||
											  _dock.deployableType == DeployableType.officer;
				_dock.StartUndeploying();
				if (canFinalizeUndeploying)
				{
					_dock.FinalizeUndeploying();
				}
			}
		}

		public void DeployOnDock(Dock _dock, AbstractDeployable _deployable)
		{
			// When a squadron that is on the field and undeploying is deployed again, it either
			// leaves a battleship-part cell for the team's deploy destination cell or simply
			// stops, so it stays on the battlefield instead of finishing its return.
			_dock.StartDeploying(_deployable);

			if (_deployable is DeployableSquadron)
			{
				var deployedSquad = (_deployable as DeployableSquadron);
				if (deployedSquad.HasSquadronDeployed && deployedSquad.Squadron.IsUnDeploying())
				{
					if (deployedSquad.Squadron.MainCell.HasBattleshipPart(Team.all))
					{
						var destinationCell = Battlefield.Instance.GetDeployDestCell(deployedSquad.Team);
						deployedSquad.Squadron.MoveTo(destinationCell, false);
					}
					else
					{
						deployedSquad.Squadron.StopMovement(false,true);
					}
				}
			}
		}

		/// <summary>
		/// When the hover starts on a weapon that has a target, both overlays are rebuilt and
		/// centred on that target. When the hover ends, they are hidden unless a weapon is
		/// selected, since the targeting state then still uses them.
		/// </summary>
		void OnWeaponHovered(IHoverable _hoveredWeapon)
		{
			if (_hoveredWeapon != null && _hoveredWeapon.Hovered)
			{
				DeployableWeapon deployableWeapon = _hoveredWeapon as DeployableWeapon;
				if(deployableWeapon != null && deployableWeapon.Weapon != null && deployableWeapon.Weapon.target != null)
				{
					InitWeaponGabarit(deployableWeapon);
					if (battleshipWeaponGabarit != null)
					{
						battleshipWeaponGabarit.CenterOnCoords((deployableWeapon.Weapon.target as HexCell).Coords);
					}
					if (battleshipDesinationWeaponGabarit != null)
					{
						battleshipDesinationWeaponGabarit.CenterOnCoords((deployableWeapon.Weapon.target as HexCell).Coords);
					}
				}
			}
			else if(!(selectedSelectable is DeployableWeapon))
			{
				if (battleshipWeaponGabarit != null)
				{
					battleshipWeaponGabarit.Hide();
				}
				if (battleshipDesinationWeaponGabarit != null)
				{
					battleshipDesinationWeaponGabarit.Hide();
				}
			}
		}

		// BEGIN FSM EVENT CALLS ***************************************************************************
		[FsmListenerMethod("Idle", FsmListenerPhase.OnEntered)]
		void OnIdleEntered(FsmListenerPhase _phase, string _state, string _fromState)
		{
			// Entering Idle always clears the selection before listening for new unit picks.
			DeselectSelectable();
			ListenToSquadronSelection();
		}

		[FsmListenerMethod("Idle", FsmListenerPhase.OnExited)]
		void OnIdleExited(FsmListenerPhase _phase, string _state, string _fromState)
		{
			UnlistenToSquadronSelection();
		}

		[FsmListenerMethod("SquadronSelected", FsmListenerPhase.OnEntered)]
		void OnSquadronSelectedEntered(FsmListenerPhase _phase, string _state, string _fromState)
		{
			ListenToSquadronSelection();
		}


		/// <summary>
		/// Runs every frame while a squadron is selected. A selection that became unselectable is
		/// dropped. For a player squadron, the critical-lock cursor is shown while the squadrons
		/// room recovers; otherwise the can-move or cannot-move event is re-sent so the FSM follows
		/// the squadron's current state.
		/// </summary>
		[FsmListenerMethod("SquadronSelected", FsmListenerPhase.OnUpdate)]
		void OnSquadronSelectedUpdated(FsmListenerPhase _phase, string _state, string _fromState)
		{
			if (selectedSelectable != null && !selectedSelectable.IsSelectable)
			{
				DeselectSelectable();
			}

			HcoSquadron squadron = GetSelectedHcoSquadron();
			if (squadron != null && squadron.Team == Team.player)
			{
				if (BattleshipState.IsRoomRecoveringFromCritical(BattleshipRoom.Squadrons))
				{
					MouseFeedback.Instance.SetCursor(GameConfig.Configuration.CursorsConfiguration.CriticalLockedCursor);
				}
				else
				{
					MouseFeedback.Instance.ResetAll();
					if (squadron.CanMove())
					{
						FiniteStateMachine.Event(PlayerControllerEvent.userCanMoveSquadron);
					}
					else
					{
						FiniteStateMachine.Event(PlayerControllerEvent.userCannotMoveSquadron);
					}
				}
			}
			else
			{
				MouseFeedback.Instance.ResetAll();
			}
		}

		[FsmListenerMethod("SquadronSelected", FsmListenerPhase.OnExited)]
		void OnSquadronSelectedExited(FsmListenerPhase _phase, string _state, string _fromState)
		{
			MouseFeedback.Instance.ResetAll();
			UnlistenToSquadronSelection();
		}


		/// <summary>
		/// A unit target makes the squadron chase; otherwise it follows the path cells currently
		/// drawn by hexPathUI, which the selecting update built from the hovered cell and the
		/// waypoints.
		/// </summary>
		[FsmListenerMethod("SquadronDestinationAcknowledged", FsmListenerPhase.OnEntered)]
		void OnSquadronDestinationAcknowledged(FsmListenerPhase _phase, string _state, string _fromState)
		{
			IMovable movable = (selectedSelectable as IMovable);
			if (targetHco != null)
			{
				TryChaseHco(movable, targetHco);
			}
			else if (targetCellUI)
			{
				TryMoveSquadron(movable, hexPathUI.CellsPath);
			}
		}

		/// <summary>
		/// The shot callback is subscribed before validation, so the exit handler's unsubscribe
		/// stays balanced even when the state is left at once.
		/// </summary>
		[FsmListenerMethod("WeaponTargetSelecting", FsmListenerPhase.OnEntered)]
		void WeaponTargetSelectingEntered(FsmListenerPhase _phase, string _state, string _fromState)
		{
			Raycaster.Instance.OnSelection += OnWeaponTargetSelectionCb;
			DeployableWeapon deployableWeapon = selectedSelectable as DeployableWeapon;
			if(deployableWeapon == null || !deployableWeapon.IsSelectable)
			{
				DeselectSelectable();
				Assert.IsFalse(true, "OnWeaponTargetSelectingEntered selectedSelectable was null or not selected. Shoul never happen " + deployableWeapon);
				return;
			}
			InitWeaponGabarit(deployableWeapon);
			
			// forcing back the RangeIndicator at its place
			if(Raycaster.Instance.CurrentHoveredCell != null)
			{
				battleshipWeaponGabarit.CenterOnCoords(Raycaster.Instance.CurrentHoveredCell.Cell.Coords);
			}

			// choix du curseur 
			MouseFeedback.Instance.SetDefaultCursor(GameConfig.Configuration.CursorsConfiguration.TargetCursor);
		}

		/// <summary>
		/// The projectile's overlay is a copy of the weapon's overlay without off-grid cells and
		/// without cells holding player battleship parts. If the weapon teleports, a second ring
		/// overlay is built: cells from the minimum to the maximum teleport distance, minus any
		/// battleship part or blocking cell.
		/// </summary>
		void InitWeaponGabarit(DeployableWeapon _deployableWeapon)
		{
			ProjectileData projectileData = _deployableWeapon.Weapon.projectileData;
			HexGabaritCellState gabaritState;
			if(_deployableWeapon.HasPersistantDamage())
			{
				gabaritState = HexGabaritCellState.PersistantBSWeapon;
			}
			else
			{
				gabaritState = HexGabaritCellState.StandardBSWeapon;
			}
			// Filtrer cases ou il y a des parties de vaisseau pour la portée maximale (garantit qu'un contour de cible minimale sera toujours affiché dans la zone autorisée) 

			projectileData.gabarit = _deployableWeapon.Weapon.Gabarit.CloneWithFilter((_coordsToFilter) =>
			{
				HexCell hexCell = Battlefield.Instance.HexGrid.GetCellAt(_coordsToFilter);
				return hexCell != null && !hexCell.HasBattleshipPart(Team.player);
			});
			battleshipWeaponGabarit.Init(Battlefield.Instance.HexGrid, projectileData.gabarit, hexGabaritCellUIPrefab, gabaritState);
            battleshipWeaponGabarit.Hide(false, false, false);
            
            battleshipWeaponGabarit.AssociateToProjectile(projectileData);
			battleshipWeaponGabarit.Show();

			ProjectileData teleportProjectileData = _deployableWeapon.WeaponData.ProjectileData;
			if(teleportProjectileData.weaponHcoData.teleportDistance > 0)
			{
				// Gabarit de départ (centré sur le vaisseau, couvre la portée entre distance minimale et maximale)
				HexGabarit teleportGabaritMax = HexGabarit.GetNeighbourGabaritForRange(Mathf.Max(teleportProjectileData.weaponHcoData.teleportDistanceMax, teleportProjectileData.weaponHcoData.teleportDistance));

				// Moitié du gabarit de départ à supprimer (contour à l'extérieur de la portée minimale)
				// On fait Max-1 pour inclure toutes les cellules à la distance déjà prise en compte par le gabarit
				HexGabarit teleportGabaritMin = HexGabarit.GetNeighbourGabaritForRange(teleportProjectileData.weaponHcoData.teleportDistance - 1);

				// Gabarit de la zone de téléportation finale
				HexGabarit teleportGarabit = teleportGabaritMax.Substract(teleportGabaritMin).CloneWithFilter((_coordsToFilter) =>
				{
					HexCell hexCell = Battlefield.Instance.HexGrid.GetCellAt(_coordsToFilter);
					return hexCell != null && !hexCell.HasBattleshipPart(Team.all) && !hexCell.IsBlocking();
				});

				battleshipDesinationWeaponGabarit.Init(Battlefield.Instance.HexGrid, teleportGarabit, hexGabaritCellUIPrefab, HexGabaritCellState.Teleport);
				battleshipDesinationWeaponGabarit.Hide(false, false, false);
				battleshipDesinationWeaponGabarit.Show();
			}
		}

		/// <summary>
		/// Undoes the entry: stops listening for shot clicks, hides both overlays and restores the
		/// default cursor.
		/// </summary>
		[FsmListenerMethod("WeaponTargetSelecting", FsmListenerPhase.OnExited)]
		void WeaponTargetSelectingExited(FsmListenerPhase _phase, string _state, string _fromState)
		{
			Raycaster.Instance.OnSelection -= OnWeaponTargetSelectionCb;
			battleshipWeaponGabarit.Hide();
			battleshipDesinationWeaponGabarit.Hide();

			MouseFeedback.Instance.ResetDefaultCursor();
			MouseFeedback.Instance.ResetAll();
		}


		/// <summary>
		/// Fires at the cell stored by SelectWeaponTarget. A shot made while paused is recorded
		/// first, so it can still be cancelled.
		/// </summary>
		[FsmListenerMethod("WeaponTargetAcknowledged", FsmListenerPhase.OnEntered)]
		void WeaponTargetAcknowledged(FsmListenerPhase _phase, string _state, string _fromState)
		{
			DeployableWeapon sourceWeapon = selectedSelectable as DeployableWeapon;
			// listening on hover to display the target
			// no unlistening since we want to keep the indicator when we cancel or fire the shot
			sourceWeapon.OnHoveredChanged -= OnWeaponHovered;
			sourceWeapon.OnHoveredChanged += OnWeaponHovered;

			RememberWeaponActionIfNeeded();
			TryFireWeaponAt(sourceWeapon, targetCellUI.Cell);
		}

		/// <summary>
		/// For a player squadron, the waypoint tutorial is offered when the run's fightWonCount
		/// equals 2. The removal hook lets the FSM leave this state if the chosen squadron
		/// disappears.
		/// </summary>
		[FsmListenerMethod("SquadronDestinationSelecting", FsmListenerPhase.OnEntered)]
		void SquadronDestinationSelecting(FsmListenerPhase _phase, string _state, string _fromState)
		{
			// Start tutorial
			HcoSquadron squadron = GetSelectedHcoSquadron();
			if(GameState.CurrentRunState.fightWonCount == 2 && squadron != null && squadron.Team == Team.player)
			{
				TutorialController.Instance.TryStartTutorialFrom(TutorialKey.squadron_control_point, 0.2f);
			}
			Raycaster.Instance.OnSelection += OnSquadronDestinationSelectionCb;
			if (selectedSelectable is HcoSquadronViz)
			{
				(selectedSelectable as HcoSquadronViz).Squadron.OnRemove += OnSquadronRemovedCb;
			}
		}

		/// <summary>
		/// Runs every frame while a destination is being chosen. It draws the deploy overlay for
		/// teleports, recomputes the path or chase preview toward the hovered cell, applies pending
		/// waypoint moves, refreshes the path icon, time and range indicator, and picks the path
		/// colour and cursor from reachability.
		/// </summary>
		[FsmListenerMethod("SquadronDestinationSelecting", FsmListenerPhase.OnUpdate)]
		void OnSquadronDestinationSelectingUpdate(FsmListenerPhase _phase, string _state, string _fromState)
		{
			HexCellObject selectedHco = GetSelectedHcoSquadron();

			if(selectedSelectable == null || !selectedSelectable.IsSelectable)
			{
				FiniteStateMachine.Event(PlayerControllerEvent.squadronUnselected);
				Assert.IsNotNull(selectedSelectable, "OnSquadronDestinationSelectingUpdate selectedSelectable was null or not selected. Shoul never happen");
			}
			else
			{
				ColorsConfiguration colorConfigurations = GameConfig.Configuration.ColorsConfiguration;
				CursorsConfiguration cursorConfigurations = GameConfig.Configuration.CursorsConfiguration;
				Vector2 selectedPosition = (Vector2) (selectedSelectable as IMovable).Position;
				bool teleport = selectedSelectable is DeployableSquadron && (selectedSelectable as DeployableSquadron).LinkedDock.State == DockState.deploying;
				bool isMagoViz = selectedSelectable is HcoSquadronViz && (selectedSelectable as HcoSquadronViz).Squadron.Abilities.Has(HcoAbilityName.Mago);
				bool isChasing = false;

				// For a squadron leaving a deploying dock, the deployment overlay is centred on
				// the cell at the squadron's position and excludes player battleship parts and big
				// asteroids.
				HexGabarit gabaritUI = HexGabarit.GetNeighbourGabaritForRange(BattleshipStateForFight.GetDeploymentGabaritSize());

				if(teleport)
				{
					HexCell playerFlagshipHexCell = Battlefield.Instance.HexGrid.GetCellAt(selectedPosition);
					gabaritUI = gabaritUI.CloneWithFilter(_coordToFilter =>
						{
							HexCell hexCell = Battlefield.Instance.HexGrid.GetCellAt(_coordToFilter);
							bool noPlayerBattleshipPart = hexCell != null && !hexCell.HasBattleshipPart(Team.player);
							bool noBigAsteroid = hexCell != null && !hexCell.HasBigAsteroid();
							return noPlayerBattleshipPart && noBigAsteroid;
						});
					HexGabaritCellState gabaritCellState = HexGabaritCellState.Deploy;
					deployTeleportGabaritUI.Init(Battlefield.Instance.HexGrid, gabaritUI, hexGabaritCellUIPrefab, gabaritCellState, false);
					deployTeleportGabaritUI.Show();
			
					// forcing back the RangeIndicator at its place
					deployTeleportGabaritUI.CenterOnCoords(playerFlagshipHexCell.Coords);
				}

				HexCellUI hoveredCellUI = Raycaster.Instance.CurrentHoveredCell;
				HcoSquadron hoveredSquadron = Battlefield.Instance.GetHoveredSquadron();

				if ( GameState.IsInFight && selectedSelectable is IMovable && hoveredCellUI != null && (selectedHco == null || !selectedHco.HasGuerillaEngaged()))
				{
					HcoUI hcoUI = BattlefieldUI.Instance.GetHcoUIFromHco(selectedHco);
					IMovable movable = selectedSelectable as IMovable;
					HexCellObject hcoHoveredTarget = null;
					// Units with skirmish or ranged weapons preview a chase. The hovered squadron
					// overrides the cell occupant when it is visible and either an enemy or the
					// current chase target, and the path is then aimed at its main cell.
					bool hasRangedWeapon = hcoUI != null && hcoUI.HexCellObject !=null && (hcoUI.HexCellObject.HasSkirmishWeapon() || hcoUI.HexCellObject.HasRangedWeapon()) && ( hoveredCellUI.Cell != null || hoveredSquadron != null);
					if (hasRangedWeapon)
					{
						if (hoveredCellUI.Cell != null)
						{
							hcoHoveredTarget = hoveredCellUI.Cell.GetFirstVisibleEnemyOccupants(Team, true, movable.TargetToChase);
						}
						if(hoveredSquadron != null)
						{
							if (hoveredSquadron.IsVisible && (hoveredSquadron == movable.TargetToChase || hoveredSquadron.Team.IsEnemyOf(Team)))
							{
								hcoHoveredTarget = hoveredSquadron;
								hoveredCellUI = HexGridUI.Instance.GetCellUIFromCell(hoveredSquadron.MainCell);
							}
						}
					}
					else
					{
						if (hcoUI != null)
						{
							Assert.IsNotNull(hcoUI.HexCellObject, "hcoUI.HexCellObject should not be null #1");
						}
						Assert.IsNotNull(hoveredCellUI.Cell, "hoveredCellUI.Cell should not be null #2");
					}
					isChasing = hasRangedWeapon && hcoHoveredTarget != null;
					if(hexPathUI != null )
					{
						// Existing waypoints keep the path controlled even after the modifier key
						// is released. A first waypoint equal to the squadron's current cell has
						// been reached and is dropped.
						bool forceToControl = pathControlPoints.Count > 0;
						bool controlledPath = IsControlMode() || forceToControl; // control cursor skip the nest move-command
						if (selectedHco != null && forceToControl &&  pathControlPoints[0] == selectedHco.MainCell)
						{
							pathControlPoints.RemoveAt(0);
						}
						hexPathUI.IsControlledPath = controlledPath;
						hexPathUI.UpdatePath(movable, hoveredCellUI.Cell, teleport || isMagoViz, hcoHoveredTarget, controlledPath ? pathControlPoints : null); // utilisé pour choisir l'image du curseur
						// update also the changes on path for control
						HcoSquadronViz viz = selectedSelectable is HcoSquadronViz ? selectedSelectable as HcoSquadronViz : null;
						if (viz != null && pathControlPoints.Count>0)
						{
							if (viz.HexPathUI.ControlPoints == null)
							{
								viz.HexPathUI.ControlPoints = new List<HexCell>();
							}
							viz.HexPathUI.ControlPoints.Clear();
							viz.HexPathUI.ControlPoints.AddRange(pathControlPoints);
						}
					}
					else
					{
						Assert.IsNotNull(hexPathUI, "hexPathUI should not be null #3");
					}

					// The route is cut after the last occurrence of the newest waypoint. For
					// example, with waypoints [A, B] and a path [S, x, A, y, B, z, T],
					// LastIndexOf(B) is 4 and the squadron gets [S, x, A, y, B]. With no waypoints
					// the index stays -1 and the range is empty.
					if (needToApplyControlledMove)
					{
						needToApplyControlledMove = false;
						// clear as much path as possible
						int indexToCut=-1;
						if (pathControlPoints.Count > 0)
						{
							indexToCut = hexPathUI.CellsPath.LastIndexOf(pathControlPoints[pathControlPoints.Count - 1]);
						}
						TryMoveSquadron(movable, hexPathUI.CellsPath.GetRange(0,indexToCut+1));
					}

					if (hcoUI != null && hcoUI.HexCellObject != null && hoveredCellUI.Cell != null && hexPathUI != null)
					{
						hexPathUI.RefreshUnitIcon(hcoUI.HexCellObject.Definition.Icon);
						hexPathUI.RefreshPathTime(hcoUI.HexCellObject as HcoSquadron);
						hcoUI.UpdateRangeIndicator(isChasing);
						
						// The range indicator is centred on the path's last cell, so it shows
						// coverage from where the unit will stop.
						if(hexPathUI.CellsPath != null && hexPathUI.CellsPath.Count > 0 && hcoUI.RangeGabarit != null)
						{
							hcoUI.RangeGabarit.CenterOnCoords(hexPathUI.CellsPath[hexPathUI.CellsPath.Count - 1].Coords);
						}
						else
						{
							Assert.IsNotNull(hexPathUI.CellsPath, "hexPathUI.CellsPAth should not be null #4");
							Assert.IsNotNull(hcoUI.RangeGabarit, "hcoUI.RangeGabarit should not be null #5");
						}
					}
					else if (selectedSelectable is DeployableSquadron)
					{
						if(hexPathUI != null)
						{
							hexPathUI.RefreshUnitIcon((selectedSelectable as DeployableSquadron).GetDefinition().Icon);
							hexPathUI.RefreshPathTime(selectedSelectable as DeployableSquadron);
						}
						else
						{
							Assert.IsNotNull(hexPathUI, "hexPathUI should not be null #6");
						}
						Assert.IsNotNull(hoveredCellUI.Cell, "hoveredCellUI.Cell should not be null #7");
						if (hcoUI != null)
						{
							Assert.IsNotNull(hcoUI.HexCellObject, "hcoUI.HexCellObject should not be null #8");
						}
					}
				}
			
				// An unreachable but applicable action greys the path and shows the not-possible
				// cursor. Among reachable ones, control mode takes cursor priority over chase, and
				// chase over plain move.
				ActionDescriptor actionDescriptor = ActionDescriptor.BuildMoveType(selectedSelectable as IMovable, hoveredCellUI? hoveredCellUI.Cell : null);
				if(actionDescriptor.CanApply())
				{
					bool canMove = DestinationIsReachable(hoveredCellUI);
					previousHoveredCell = hoveredCellUI; // very ugly but needed because RefreshPath is refreshed AFTER for movables
					if(canMove)
					{
						hexPathUI.UpdateColor(colorConfigurations.PrimaryColor);
						if (IsControlMode())
						{
							MouseFeedback.Instance.SetCursor(cursorConfigurations.ControlCursor);
						}
						else if (isChasing)
						{
							MouseFeedback.Instance.SetCursor(cursorConfigurations.ChaseCursor);
						}
						else
						{
							MouseFeedback.Instance.SetCursor(cursorConfigurations.MoveCursor);
						}
					}
					else
					{
						hexPathUI.UpdateColor(new Color(0.5f, 0.5f, 0.5f));
						MouseFeedback.Instance.SetCursor(cursorConfigurations.ActionNotPossible);
					}
				}
				else
				{
					hexPathUI.UpdateColor(new Color(0.5f, 0.5f, 0.5f));
					// A grey path with no cursor change marks a hover that is not even a valid
					// move target.
					if (actionDescriptor.IsValid())
					{
						MouseFeedback.Instance.SetCursor(cursorConfigurations.ActionNotPossible);
					}
				}
			}

			// by default, clear  the memory, b = the state will be reentered otherwise
			if (!IsControlMode() && pathControlPoints.Count>0)
			{
				// Releasing the modifier while waypoints exist ends the controlled-path session by
				// dropping the selection, which leaves this state and clears the waypoints.
				DeselectSelectable();
			}
		}
	


		/// <summary>
		/// Removes the destination click handler and hides the path and deploy overlays. It resets
		/// cursor, waypoints and the pending-move flag so the next selection starts clean, and
		/// removes the squadron-removal hook if one was added.
		/// </summary>
		[FsmListenerMethod("SquadronDestinationSelecting", FsmListenerPhase.OnExited)]
		void OnSquadronDestinationSelectingExit(FsmListenerPhase _phase, string _state, string _fromState)
		{
			if(Raycaster.Instance != null)
			{
				Raycaster.Instance.OnSelection -= OnSquadronDestinationSelectionCb;
			}
			if(hexPathUI != null)
			{
				hexPathUI.Hide();
			}
			needToApplyControlledMove = false;
			
			if(deployTeleportGabaritUI != null)
			{
				deployTeleportGabaritUI.Hide(true, false, true);
			}
			MouseFeedback.Instance.ResetAll();
			if (pathControlPoints != null)
			{
				pathControlPoints.Clear();
			}

			if (selectedSelectable != null && selectedSelectable is HcoSquadronViz)
			{
				var squadron = (selectedSelectable as HcoSquadronViz).Squadron;
				if(squadron != null)
				{
					squadron.OnRemove -= OnSquadronRemovedCb;
				}
			}
		}

		/// <summary>
		/// Reports the selected squadron's removal to the FSM by event name.
		/// </summary>
		void OnSquadronRemovedCb(IRemovableUpdatable _updatable)
		{
			FiniteStateMachine.Event("squadronRemoved");
		}
		// END FSM EVENT CALLS ***************************************************************************

		protected override void Update ()
		{
			base.Update();
			// The dock chosen by input this frame is clicked unless its deployable is already the
			// selection, so pressing the key again does not toggle it off.
			DockUI dockUI = InputManager.GetDockUIByInputForThisFrame(PlayerBattleshipStateUi);

			if(dockUI != null)
			{
				if(dockUI.Dock.CurrentDeployable == null || dockUI.Dock.CurrentDeployable != selectedSelectable)
				{
					dockUI.ClickLeft();
				}
			}

			// The undeploy key acts on the dock named by input, or else on the currently selected
			// squadron dock, through a right click.
			if (InputManager.IsUndeployKeyDown())
			{
				dockUI = InputManager.GetDockUIByInputFor(PlayerBattleshipStateUi);

				if(dockUI == null)
				{
					dockUI = GetSelectedDockUI();
				}

				if (dockUI != null)
				{
					dockUI.ClickRight();
				}
			}
		}
	}
}
