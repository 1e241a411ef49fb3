/*
 * Drives the sector navigation map through the PlayMakerFSM on this object, with one handler for
 * entering or leaving each named state. The flow is: Initializing hides the map, NavigationShowing
 * animates it in, and Idle listens for hover and clicks. A valid click stores `destination` and
 * sends "destinationChoosen". Propagating advances the sector model by one turn and waits for the
 * graph animation, then the hostile counter callback picks "startMoving" or "returnToIdle". Moving
 * animates the player marker, and NewSystemInit commits the move and clears `destination`.
 * `destination`, `currentSequence` and the run's `alertChangesRegistered` counter carry state
 * between these steps.
 */
using DG.Tweening;
using System.Collections;
using CryingSuns.PlayerStatus;
using CryingSuns.Space;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns.Navigation
{
	/// <summary>
	/// Each handler below sends its string events to the PlayMakerFSM this attribute requires, so
	/// the names must match states and transitions defined in that FSM.
	/// </summary>
	[RequireComponent(typeof(PlayMakerFSM))]
	public class NavigationControllerBehaviour : FsmListenerBehaviour
    {
		/// <summary>
		/// Bounds used by TriggerPropagationSound: a hostile share below 0.33 plays the low sound,
		/// above 0.66 the high sound, and anything in between the medium sound.
		/// </summary>
		private const double GLOBAL_HOSTILITY_THRESOLD_LOW = 0.33;
		private const double GLOBAL_HOSTILITY_THRESOLD_High = 0.66;

		#region Inspector
		[SerializeField]
		private NavigationSystemHoverController hoverPanel;
		[SerializeField]
		private ParticleSystem starParticles;
		[SerializeField]
		private SpriteRenderer bgNebulae;
		[SerializeField]
		private Image holobase;
		[SerializeField]
		private GameObject graphCaptions;
		[SerializeField]
		private Transform pictoExplanations;

		[SerializeField]
		private NavigationGraphViz graphViz;

		[SerializeField]
		private NavigationPlayerControllerViz playerViz;

		[SerializeField]
		private NavigationHostileCounter navigationHostileCounter;

		[SerializeField]
		private CanvasGroup graphCanvas;

		[SerializeField]
		private Transform graphStars;

		[SerializeField]
		private TMP_Text sectorName;
		[SerializeField]
		private TMP_Text systemName;

		[SerializeField]
		private CanvasGroup refuelPanel;
		#endregion

		public event UnityAction OnNavigationShown;
		public event UnityAction OnNavigationHidden;

		/// <summary>
		/// Holds the single show or hide tween; CleanCurrentSequence kills it before a new one is
		/// assigned, so two tweens never compete for the canvas alpha.
		/// </summary>
		private Sequence currentSequence;
		/// <summary>
		/// Set by a valid left click and read when propagation ends, in Moving and in
		/// NewSystemInit. NewSystemInit clears it, so a null value at propagation end means the
		/// turn passed without a move.
		/// </summary>
		private NavigationSystemViz destination;
		/// <summary>
		/// True from PrepareShow until Hide or InstantHide runs, so it is already true while the
		/// show animation is still playing.
		/// </summary>
		public bool isShownOrShowing;


		private ResourcesUI resourcesUI;
		/// <summary>
		/// Assigned in Awake and cleared in OnDestroy, so the most recently awakened controller
		/// wins.
		/// </summary>
		public static NavigationControllerBehaviour Instance
		{
			get; private set;
		}

		public CanvasGroup RefuelPanel
		{
			get
			{
				return refuelPanel;
			}
		}

		/// <summary>
		/// Searched for with FindObjectOfType on first access and cached; if no ResourcesUI exists,
		/// the search repeats on every access.
		/// </summary>
		public ResourcesUI ResourcesUI
		{
			get
			{
				if (resourcesUI == null)
				{
					resourcesUI = GameObject.FindObjectOfType<ResourcesUI>();
				}
				return resourcesUI;
			}
		}

		private bool allowHoverOnHero;

		/// <summary>
		/// Setting this also makes CommandCenterController refresh officer hover activation, so
		/// that controller's Instance must exist whenever the value is set.
		/// </summary>
		public bool AllowHoverOnHero
		{
			get
			{
				return allowHoverOnHero;
			}
			set
			{
				allowHoverOnHero = value;
				CommandCenterController.Instance.RefreshOfficerHoverActivation();
			}
		}

		#region MonoBehaviour implementation
		/// <summary>
		/// Subscribing to OnWaitForFuel here requires GameState.PlayerState to exist when this
		/// object awakes.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			
			Instance = this;

			GameState.PlayerState.OnWaitForFuel += OnWaitForFuelCb;
			DebugShortcuts.InitDebug();
		}

		/// <summary>
		/// Polls the flag set by OnWaitAndRefuelButtonClicked, which defers the wait to the next
		/// frame. The flag is cleared before the trigger so each request fires only once, and the
		/// trigger reaches OnWaitForFuelCb, which sends "waiting".
		/// </summary>
		void Update()
		{
			if (GameState.HasPlayerState && GameState.PlayerState.needToWaitForRefuel)
			{
				GameState.PlayerState.needToWaitForRefuel = false;
				GameState.PlayerState.TriggerWaitForFuel();
			}
		}

		/// <summary>
		/// Hover and click handling is live only while these are registered: from entering Idle
		/// until Idle exits, EnterSystem exits or the object is destroyed.
		/// </summary>
		private void RegisterGraphVizListeners()
		{
			graphViz.OnSystemClicked += OnSystemClickedCb;
			graphViz.OnSystemHoveredOff += HideHoverPanel;
			graphViz.OnSystemHoveredOn += OnSystemHoveredOnCb;
		}

		private void UnRegisterGraphVizListeners()
		{
			graphViz.OnSystemClicked -= OnSystemClickedCb;
			graphViz.OnSystemHoveredOff -= HideHoverPanel;
			graphViz.OnSystemHoveredOn -= OnSystemHoveredOnCb;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			graphViz.OnSystemClicked -= OnSystemClickedCb;

			UnRegisterGraphVizListeners();

			if (GameState.HasPlayerState)
			{
				GameState.PlayerState.OnWaitForFuel -= OnWaitForFuelCb;
				GameState.PlayerState.OnCurrentSystemChanged -= graphViz.OnCurrentSystemChangedCb;
			}

			Instance = null;

			CleanCurrentSequence();
		}
		#endregion

		private void OnWaitForFuelCb()
		{
			FiniteStateMachine.Event("waiting");
		}

		public void OnWaitAndRefuelButtonClicked()
		{
			GameState.PlayerState.needToWaitForRefuel = true;
		}

		/// <summary>
		/// Builds the view from the current sector model's graph, places the player marker on the
		/// viz of the player's current system, then refreshes the hostile counter with no follow-up
		/// callback.
		/// </summary>
		private void BuildVizFromGraph(NavigationGraph _graph)
		{
			graphViz.BuildViewFromModel(GameState.CurrentRunState.CurrentSectorNavigationModel.Graph);
			playerViz.Init();

			NavigationSystemViz systemViz = graphViz.GetSystemVizFromModel(GameState.PlayerState.CurrentSystem);

			playerViz.AttachTo(systemViz);

			navigationHostileCounter.RefreshTurnCounter(null, true);
		}

		/// <summary>
		/// Panel and cursor feedback apply only in the Idle state. The primary hover color is set
		/// first and overridden by the out-of-reach or no-fuel branches. The four cases are: the
		/// player's own system, a fuelled neighbour, a fuelled non-neighbour, and no fuel at all.
		/// </summary>
		private void OnSystemHoveredOnCb(NavigationSystemViz _systemViz)
		{
			if (CurrentStateStr == "Idle")
			{
				// Despite its name, this is true for the graph's root or end system, not for the
				// player's position; those two systems get no hover panel.
				bool isCurrentSystem = _systemViz.SystemModel == GameState.CurrentRunState.CurrentSectorNavigationModel.Graph.RootSystem || _systemViz.SystemModel == GameState.CurrentRunState.CurrentSectorNavigationModel.Graph.EndSystem;
				if (!isCurrentSystem)
				{
					hoverPanel.RefreshSystemData(_systemViz);
					hoverPanel.Show();
				}

				ColorsConfiguration colorConfig = GameConfig.Configuration.ColorsConfiguration;
				_systemViz.SetHoverColor(colorConfig.PrimaryColor);
				if (_systemViz.SystemModel == GameState.PlayerState.CurrentSystem)
				{
					MouseFeedback.Instance.ResetTextAndCursor();
				}
				else if (GameState.PlayerState.HasFuel && _systemViz.SystemModel.ConnectedSystems.Contains(GameState.PlayerState.CurrentSystem))
				{
					MouseFeedback.Instance.SetAdditionalText("cs.navigation.systemHover.navigationCost.label".t(), Positionning.TopCenter);
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.NavigationSystemHoverReachable);
				}
				else if (GameState.PlayerState.HasFuel)
				{
					MouseFeedback.Instance.SetAdditionalText("cs.navigation.systemHover.outOfReach".t(), Positionning.TopCenter);
					_systemViz.SetHoverColor(colorConfig.DefaultDeactivated);
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.NavigationSystemHoverOutOfReach);
				}
				else
				{
					MouseFeedback.Instance.SetAdditionalText("cs.navigation.systemHover.noFuel".t(), Positionning.TopCenter);
					_systemViz.SetHoverColor(colorConfig.DefaultDanger);
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.NavigationSystemHoverNoFuel);
				}
			}

			// Runs in every state: rotation freezes at the hovered system, and HideHoverPanel
			// restarts it.
			GetComponentInChildren<GraphRotation>().Freeze(_systemViz.transform.localPosition);
		}

		private void HideHoverPanel()
		{
			hoverPanel.Hide();
			MouseFeedback.Instance.ResetTextAndCursor();

			GetComponentInChildren<GraphRotation>().Restart();
		}
		
		/// <summary>
		/// Only the left button acts. A move needs the sector model to accept the destination and
		/// the player to have fuel, unless AllowNavTeleport bypasses both. On success the hover is
		/// cleared before the FSM advances.
		/// </summary>
		private void OnSystemClickedCb(NavigationSystemViz _systemViz, PointerEventData.InputButton _button)
		{
			if (_button == PointerEventData.InputButton.Left)
			{
				bool currentSectorValid = GameState.CurrentRunState.CurrentSectorNavigationModel.IsDestinationValid(_systemViz.SystemModel);
				bool canNavigate = currentSectorValid && GameState.PlayerState.HasFuel;

				if (canNavigate || GameConfig.Configuration.AllowNavTeleport)
				{
					graphViz.OnSystemHoveredOffCb();
					destination = _systemViz;
					FiniteStateMachine.Event("destinationChoosen");
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Validate_Gen);
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.NavigationDestinationValidated);
				}
				else
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.NavigationDestinationValidationFail);
				}
			}
		}

		/// <summary>
		/// Show and hide requests go through the FSM so they pass through the NavigationShowing and
		/// NavigationHidden handlers instead of animating directly.
		/// </summary>
		public void HideNavigation()
		{
			FiniteStateMachine.Event("HideNavigation");
		}

		public void ShowNavigation()
		{
			FiniteStateMachine.Event("ShowNavigation");
		}

		#region Chained actions
		/// <summary>
		/// The hostile counter runs this callback once its refresh finishes. A positive alert
		/// counter consumes this propagation: for example 2 becomes 1 and the FSM returns to Idle.
		/// Otherwise a stored destination starts the move, and with none the FSM returns to Idle.
		/// The graph view is refreshed in every case.
		/// </summary>
		private void OnPropagationEndedCb()
		{
			UnityAction alertChangesRegisteredEvent = delegate
			{
				if (GameState.CurrentRunState.alertChangesRegistered > 0)
				{
					GameState.CurrentRunState.alertChangesRegistered--;
					FiniteStateMachine.Event("returnToIdle");
				}
				else if (destination != null)
				{
					FiniteStateMachine.Event("startMoving");
				}
				else
				{
					FiniteStateMachine.Event("returnToIdle");
				}
				graphViz.Refresh();
			};

			navigationHostileCounter.RefreshTurnCounter(alertChangesRegisteredEvent);
		}

		private void OnMoveEndedCb()
		{
			FiniteStateMachine.Event("destinationReached");
		}
		#endregion

		#region Transitions
		/// <summary>
		/// Fades the canvas out over 0.3 s, then shrinks the stars over 0.3 s, then finishes with
		/// InstantHide. The hide sound plays only if the canvas was visible.
		/// </summary>
		private void Hide()
		{
			isShownOrShowing = false;

			CommandCenterController.Instance.RefreshPlayerBattleshipStateUIAndResources();
			CleanCurrentSequence();

			if (graphCanvas.alpha != 0f)
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.NavigationHideMap);
			}

			currentSequence = DOTween.Sequence()
				.Append(graphCanvas.DOFade(0f, 0.3f).SetEase(Ease.InSine))
				.Append(graphStars.DOScale(0f, 0.3f).SetEase(Ease.InBack))
				.OnComplete(InstantHide);
		}

		/// <summary>
		/// Final hidden state, used as the hide tween's completion and called directly on
		/// Initializing to skip the animation; OnNavigationHidden is raised only here.
		/// </summary>
		private void InstantHide()
		{
			isShownOrShowing = false;
			CleanCurrentSequence();
			graphViz.Hide();
			starParticles.gameObject.SetActive(false);
			bgNebulae.gameObject.SetActive(false);
			holobase.gameObject.SetActive(false);
			graphCaptions.SetActive(false);

			graphStars.localScale = Vector3.zero;
			graphCanvas.alpha = 0f;

			if (OnNavigationHidden != null)
			{
				OnNavigationHidden();
			}
		}

		/// <summary>
		/// Grows the stars over 0.5 s, then fades the canvas in over 0.3 s. InstantShow, at the
		/// end, repeats PrepareShow and snaps scale and alpha to their final values before raising
		/// OnNavigationShown.
		/// </summary>
		private void Show()
		{
			PrepareShow();

			currentSequence = DOTween.Sequence()
				.Append(graphStars.DOScale(1f, 0.5f).SetEase(Ease.InBack))
				.Append(graphCanvas.DOFade(1f, 0.3f))
				.OnComplete(InstantShow);

			WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.NavigationShowMap);
		}

		private void PrepareShow()
		{
			isShownOrShowing = true;
			CommandCenterController.Instance.RefreshPlayerBattleshipStateUIAndResources();
			CleanCurrentSequence();
			graphViz.StartShowing();
			starParticles.gameObject.SetActive(true);
			bgNebulae.gameObject.SetActive(true);
			holobase.gameObject.SetActive(true);
			graphCaptions.SetActive(true);

			// Localized templates are filled by placeholder name; for example, sector 3 with a
			// maximum of 5 fills SECTOR_INDEX with "3" and SECTOR_MAX with "5".
			sectorName.text = "cs.exploration.nextSectorOverlay.label".t(
				"SECTOR_INDEX", GameState.CurrentRunState.SectorNumber.ToString(),
				"SECTOR_MAX", GameConfig.Configuration.MaxSectorNumberForAllPlayMode.ToString());

			systemName.text = "cs.navigation.systemHover.title".t(
				"NAME", GameState.PlayerState.CurrentSystem.VisibleName);
		}

		public void HideNavPictos()
		{
			pictoExplanations.gameObject.SetActive(false);
		}
		public void ShowNavPictos()
		{
			pictoExplanations.gameObject.SetActive(true);
		}

		/// <summary>
		/// Kill(false) stops the tween without completing it, so an interrupted hide never reaches
		/// InstantHide and an interrupted show never raises OnNavigationShown.
		/// </summary>
		void CleanCurrentSequence()
		{
			if (currentSequence != null && currentSequence.IsActive())
			{
				currentSequence.Kill(false);
			}
			currentSequence = null;
		}

		private void InstantShow()
		{
			PrepareShow();

			graphStars.localScale = Vector3.one;
			graphCanvas.alpha = 1f;

			if (OnNavigationShown != null)
			{
				OnNavigationShown();
			}
		}
		#endregion

		#region FSM event handling
		/// <summary>
		/// In confined mode the navigation mode is cleared and "NavigationInitialized" is not sent,
		/// so the FSM stays in Initializing. Removing before adding keeps exactly one
		/// OnCurrentSystemChanged subscription however often this state is entered.
		/// </summary>
		[FsmListenerMethod("Initializing", FsmListenerPhase.OnEntered)]
		private void OnInitializeEntered(FsmListenerPhase _phase, string _state, string _fromState)
		{
			if(RootScene.GameInConfinedMode)
			{
				CommandCenterController.Instance.SetNavigationMode(null);
			}
			InstantHide();
			GameState.PlayerState.OnCurrentSystemChanged -= graphViz.OnCurrentSystemChangedCb;
			GameState.PlayerState.OnCurrentSystemChanged += graphViz.OnCurrentSystemChangedCb;

			if (!RootScene.GameInConfinedMode)
			{
				FiniteStateMachine.Event("NavigationInitialized");
			}
		}

		/// <summary>
		/// Once the map is hidden, hovering the hero is allowed again; NavigationShowing turns it
		/// off.
		/// </summary>
		[FsmListenerMethod("NavigationHidden", FsmListenerPhase.OnEntered)]
		private void OnNavigationHiddenEntered(FsmListenerPhase _phase, string _state, string _fromState)
		{
			Hide();
			AllowHoverOnHero = true;
		}

		/// <summary>
		/// The view is rebuilt only when the sector model's graph is a different object from the
		/// one already shown. The FSM then waits for graphViz to raise OnGraphShown before sending
		/// "NavigationShown", not for the tween to end.
		/// </summary>
		[FsmListenerMethod("NavigationShowing", FsmListenerPhase.OnEntered)]
		private void OnNavigationShowingEntered(FsmListenerPhase _phase, string _state, string _fromState)
		{
			AllowHoverOnHero = false;

			if (graphViz.NavigationGraph != GameState.CurrentRunState.CurrentSectorNavigationModel.Graph)
			{
				BuildVizFromGraph(GameState.CurrentRunState.CurrentSectorNavigationModel.Graph);
			}
			graphViz.OnGraphShown += OnGraphShownCb;
			Show();
		}
		public void OnGraphShownCb()
		{
			FiniteStateMachine.Event("NavigationShown");
		}
		[FsmListenerMethod("NavigationShowing", FsmListenerPhase.OnExited)]
		private void OnNavigationShowingExited(FsmListenerPhase _phase, string _state, string _fromState)
		{
			graphViz.OnGraphShown -= OnGraphShownCb;
		}

		/// <summary>
		/// A negative alert counter skips the turn entirely: for example -1 becomes 0 and
		/// OnPropagationEndedCb runs at once without NextTurn. Otherwise refuel is blocked until
		/// NewSystemInit, the hostile alert is queued at the root if predicted, and the model
		/// advances one turn from the player's current system.
		/// </summary>
		[FsmListenerMethod("Propagating", FsmListenerPhase.OnEntered)]
		private void OnPropagatingEntered(FsmListenerPhase _phase, string _state, string _fromState)
		{
			if (GameState.CurrentRunState.alertChangesRegistered < 0)
			{
				GameState.CurrentRunState.alertChangesRegistered ++;
				OnPropagationEndedCb();
				return;
			}
			
			CommandCenterView.Instance.RefuelBlockedByPropagation = true;
			graphViz.SetDisplayNextPropagation(false);
			
			HideHoverPanel();

			if (GameState.CurrentRunState.CurrentSectorNavigationModel.HostileAlertWillBeHere())
			{
				GameState.CurrentRunState.CurrentSectorNavigationModel.Graph.RootSystem.PrepareAlertLevelIncrease(NavigationAlertLevel.Hostile);
			}

			GameState.CurrentRunState.CurrentSectorNavigationModel.NextTurn(GameState.PlayerState.CurrentSystem);
			
			// Remove-then-add keeps a single subscription across repeated propagations; Moving
			// removes it.
			graphViz.OnPropagationEnded -= OnPropagationEndedCb;
			graphViz.OnPropagationEnded += OnPropagationEndedCb;

			TriggerPropagationSound();
			
			graphViz.UpdateVisualPropagation();
		}

		/// <summary>
		/// Runs after NextTurn, so it counts the hostile states the new turn produced by
		/// enumerating every system viz in graphViz.
		/// </summary>
		private void TriggerPropagationSound()
		{
			int totalSystems = 0;
			int hostileSystems = 0;
			foreach (NavigationSystemViz graphSystems in graphViz)
			{
				++totalSystems;
				if (graphSystems.SystemModel.State == NavigationAlertLevel.Hostile)
				{
					++hostileSystems;
				}
			}

			// The cast avoids integer division: 3 hostile systems out of 10 gives 0.3 (low) rather
			// than 0. With no systems, 0/0f is NaN, both comparisons are false and the medium
			// sound plays.
			float hostilityRatio = hostileSystems / (float) totalSystems;
			if (hostilityRatio < GLOBAL_HOSTILITY_THRESOLD_LOW)
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.NavigationStartPropagationWithLowHostility);
			}
			else if (hostilityRatio > GLOBAL_HOSTILITY_THRESOLD_High)
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.NavigationStartPropagationWithHighHostility);
			}
			else
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.NavigationStartPropagationWithMediumHostility);
			}
		}

		/// <summary>
		/// Propagation listening stops here so a late OnPropagationEnded cannot re-enter
		/// OnPropagationEndedCb. The stellar system moves into the interstice only after the
		/// command center finishes lightening.
		/// </summary>
		[FsmListenerMethod("Moving", FsmListenerPhase.OnEntered)]
		private void OnMovingEntered(FsmListenerPhase _phase, string _state, string _fromState)
		{
			HideHoverPanel();
			navigationHostileCounter.HideDescription();
			
			graphViz.OnPropagationEnded -= OnPropagationEndedCb;
			
			playerViz.OnMoveEnded += OnMoveEndedCb;
			if (destination != null)
			{
				playerViz.StartMovingTo(destination);
			}
			CommandCenterView.Instance.NavigationMap.Hide();
			CommandCenterView.Instance.LightenCommandCenter(delegate
			{
				StellarSystemController.Instance.MoveIntoInterstice();
			});
		}

		[FsmListenerMethod("Moving", FsmListenerPhase.OnExited)]
		private void OnMovingExited(FsmListenerPhase _phase, string _state, string _fromState)
		{
			playerViz.OnMoveEnded -= OnMoveEndedCb;
		}

		/// <summary>
		/// Sends "propagate" after the given delay.
		/// </summary>
		private IEnumerator StartPropagationAfter(float _seconds)
		{
			yield return new WaitForSeconds(_seconds);
			FiniteStateMachine.Event("propagate");
		}

		/// <summary>
		/// A true `destination` commits the move. A positive alert counter then schedules another
		/// propagation after 1 s. Otherwise the FSM enters the system if it moved or the POI has an
		/// event, and returns to Idle if neither. `destination` is cleared after this choice so the
		/// EnterSystem check can still see it.
		/// </summary>
		[FsmListenerMethod("NewSystemInit", FsmListenerPhase.OnEntered)]
		private void OnNewSystemInitEntered(FsmListenerPhase _phase, string _state, string _fromState)
		{
			if(destination)
			{
				GameState.PlayerState.ChangeCurrentSystem(destination.SystemModel);
			}

			graphViz.SetDisplayNextPropagation(true);

			if (GameState.CurrentRunState.alertChangesRegistered > 0)
			{
				StartCoroutine(StartPropagationAfter(1f));
			}
			else if (destination != null || GameState.PlayerState.CurrentPOI.HasEvent)
			{
				FiniteStateMachine.Event("EnterSystem");
			}
			else
			{
				FiniteStateMachine.Event("returnToIdle");
			}
			destination = null;

			CommandCenterView.Instance.RefuelBlockedByPropagation = false;
		}

		/// <summary>
		/// Each arrival in Idle refreshes the star map toggle and hostile counter, re-enables graph
		/// input and schedules a save.
		/// </summary>
		[FsmListenerMethod("Idle", FsmListenerPhase.OnEntered)]
		private void OnIdleEntered(FsmListenerPhase _phase, string _state, string _fromState)
		{
			CommandCenterController.Instance.RefreshToggleStarMap();
			navigationHostileCounter.RefreshTurnCounter(null);
			RegisterGraphVizListeners();
			GameState.ScheduleSave();
		}

		/// <summary>
		/// When no CommandCenterController instance exists, both the toggle refresh and the
		/// listener removal are skipped.
		/// </summary>
		[FsmListenerMethod("Idle", FsmListenerPhase.OnExited)]
		private void OnIdleExited(FsmListenerPhase _phase, string _state, string _fromState)
		{
			if (CommandCenterController.Instance != null)
			{
				CommandCenterController.Instance.RefreshToggleStarMap();
				UnRegisterGraphVizListeners();
			}
		}

		/// <summary>
		/// The entry sound is skipped when coming from Idle. The system view opens only outside
		/// confined mode and when no dialog is active or pending, and once the view is set the
		/// stellar system moves out of the interstice.
		/// </summary>
		[FsmListenerMethod("EnterSystem", FsmListenerPhase.OnEntered)]
		private void OnEnterSystemEntered(FsmListenerPhase _phase, string _state, string _fromState)
		{
			if (_fromState != "Idle")
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.NavigationEnterSystem);
			}
			bool dialogsActive = CommandCenterController.Instance.DialogController.DialogIsActive || CommandCenterController.Instance.DialogController.DialogIsPending;
			if (!RootScene.GameInConfinedMode && !dialogsActive)
			{
				CommandCenterController.Instance.SetSystemViewMode(delegate
				{
				StellarSystemController.Instance.MoveFromInterstice();
				});
			}
		}

		[FsmListenerMethod("EnterSystem", FsmListenerPhase.OnExited)]
		private void OnEnterSystemExited(FsmListenerPhase _phase, string _state, string _fromState)
		{
			UnRegisterGraphVizListeners();
		}
		#endregion
	}
}
