/*
 * Drives the on-screen slot for one Dock model. Init binds a Dock, a shared candidates panel and a
 * candidate display, registers with the Dock's state machine provider, and pushes the PlayMaker
 * FSM into the state that matches the model. Clicks on the candidate display are routed by the
 * FSM's active state name into PlayerController actions or FSM events. FSM state entries and exits
 * call the listener methods at the end, which rebuild the candidate display, track officer damage
 * and hand the single candidates panel from dock to dock. Update polls the model every frame to
 * refresh the squadron path preview, lock countdown, breach and tutorial overlays and the plus
 * icon, while Reset undoes subscriptions from Init and on destroy.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Assertions;
using CryingSuns.UITools;
using CryingSuns.Tools.Audio;

namespace CryingSuns.Fight
{
    [RequireComponent(typeof(PlayMakerFSM))]
    public class DockUI : FsmListenerBehaviour, Tools.IHoverable
    {
        //
        // --- Public properties -------------------------------------------------------
        //
        /// <summary>
        /// Event called when the hovered state is changed
        /// </summary>
        public event UnityAction<Tools.IHoverable> OnHoveredChanged;
        /// <summary>
        /// Model Dock that will be displayed and manage by this UI
        /// </summary>
        public Dock Dock { get; private set; }
        /// <summary>
        /// Retrieve the hexPathUI associated with this dock UI.
        /// Will be null if the dock is an officer one.
        /// </summary>
        public HexPathUI HexPathUI
        {
            // Only assigned in Init for squadron docks, so it stays null for every other
            // deployable type, not just officers.
            get { return hexPathUI; }
        }
        /// <summary>
        /// Reference to the representation of the Deployable of the UI (not the candidates)
        /// </summary>
        public AbstractDeployable Deployable => Dock?.CurrentDeployable;
        //
        // --- Public delegates -------------------------------------------------------
        // 
        /// <summary>
        /// Event called when the dock UI is left click and empty of deployable.
        /// </summary>
        public event UnityAction OnUndeployedDockclicked;
        //
        // --- Serialized Variables -------------------------------------------------------
        //
        /// <summary>
        /// Prefab containing the representation of the path of the dock UI
        /// </summary>
        [SerializeField]
        private HexPathUI hexPathUIPrefab = null;
        //
        // --- Private Variables -------------------------------------------------------
        //
        private HexPathUI hexPathUI;
        /// <summary>
        /// Last deployable handed to the candidate display by the FSM callbacks. Entering Deployed
        /// compares it with Dock.CurrentDeployable to skip a rebuild, and entering UnDeployed uses
        /// it to unsubscribe an officer's damage event.
        /// </summary>
        private AbstractDeployable currentDeployable;
        /// <summary>
        /// Reference to the candidate display of the dock.
        /// </summary>
        [SerializeField]
        private DeployableCandidateUI deployableUI = null;
        /// <summary>
        /// Shared panel passed to Init; its DockUI property tells which dock currently owns it, and
        /// DoShowDeployCandidates moves that ownership between docks.
        /// </summary>
        private DeployableCandidatesPanelUI candidatesPanelUI = null;
        /// <summary>
        /// Used to show the locked (incoming danger) state of the dock
        /// </summary>
        [SerializeField]
        private UIGroupManager lockedHolder;
        /// <summary>
        /// Used to show the locked (incoming danger) state of the dock : displays the remaining time in
        /// seconds
        /// </summary>
        [SerializeField]
        private TMP_Text lockedText;
        /// <summary>
        /// Used to show the locked (incoming danger) state of the dock : displays the remaining
        /// time in secs but just elapse the seconds not the milli seconds
        /// </summary>
        [SerializeField]
        private Image lockedGauge;
        /// <summary>
        /// Used to show the breached (HP at 0) state of the dock
        /// </summary>
        [SerializeField]
        private UIGroupManager breachedOverlay;
        /// <summary>
        /// Used to show the locked for tuto state of the dock
        /// </summary>
        [SerializeField]
        private UIGroupManager lockedForTutoOverlay;
        /// <summary>
        /// Running tween for the plus-icon rotation and the hover fade; CleanRotationSequence kills
        /// it before each new one is built, so an older sequence does not keep animating the same
        /// objects.
        /// </summary>
        private DG.Tweening.Sequence rotationSequence;
        /// <summary>
        /// Overlay faded in while this dock's candidates are shown, and deactivated once it has
        /// faded out.
        /// </summary>
        [SerializeField]
        private UIGroupManager hoveredCandidate;
        /// <summary>
        /// Rotated to 45 degrees while candidates are shown; UpdatePlusVisibility also hides it
        /// when the dock cannot deploy, belongs to the enemy or is locked.
        /// </summary>
        [SerializeField]
        private Transform plusIcon;
        private bool selected = false;
        //
        // --- Properties used for state management -------------------------------------------------------
        //
        /// <summary>
        /// Check if the deployable can be deployed (the dock can accept it, it has all the resources necessary
        /// and it has an available spot).
        /// </summary>
        /// <returns></returns>
        public bool CanDeploy { get { return Dock.CanDeploy(true); } }
        /// <summary>
        /// Check if the deployable can act (the dock can accept it, it has all the resources necessary
        /// and it has an available spot). 
        /// </summary>
        /// <returns></returns>
        public bool CanAct { get { return Dock.CanAct(); } }
        /// <summary>
        /// Check if the deployable can be undeployed (the dock accepted it, and the undeployment has not yet been paid).
        /// </summary>
        /// <returns></returns>
        public bool CanUndeploy { get { return Dock.CanUnDeploy(); } }
        /// <summary>
        /// Set both by the candidate display's hover callback and by OnHovered;
        /// UpdatePathVisibility reads it every frame to decide whether the path preview shows.
        /// </summary>
        public bool Hovered { get; set; }
        private bool Selected
        {
            get { return selected; }
            set
            {
                // Writes through to the deployable only when the value actually changes, so
                // assigning the same value again does nothing.
                if (selected != value)
                {
                    selected = value;
                    if (Deployable is ISelectable)
                        (Deployable as ISelectable).Selected = value;
                }
            }
        }
        /// <summary>
        /// A null deployable and a deployable without IWithPosition both yield Vector2.zero,
        /// because the is test fails on null.
        /// </summary>
        public Vector2 Position => Deployable is IWithPosition ? (Vector2)(Deployable as IWithPosition).Position : Vector2.zero;
        //
        // --- Public methods -------------------------------------------------------
        //
        /// <summary>
        /// Initialize the dock related to it
        /// </summary>
        /// <param name="_candidatesPanelUI"></param>
        public void Init(DeployableCandidatesPanelUI _candidatesPanelUI, Dock _dock)
        {
            // Reset first removes earlier candidate-display handlers and destroys an earlier path
            // preview, so calling Init twice does not double the click handlers.
            Reset();
            Assert.IsNotNull(_dock, "_dock must not be null when initializing a Dockui");
            Assert.IsNotNull(_candidatesPanelUI, "_candidatesPanelUI must not be null when initializing a Dockui");
            this.candidatesPanelUI = _candidatesPanelUI;

            name = "DockUI(" + _dock.Team + ") for " + _dock.deployableType;
            deployableUI.name = "CandidateUI for: " + _dock.deployableType + " (" + _dock.Team + ")";
            Dock = _dock;
            Dock.RegisterToStateMachineProvider(this); // Should Register before Initializing deployableUI so that the DockUI state machine is correctly initialized

            // The defeat and victory hooks are only attached in the fight scene; both close the
            // candidates panel.
            if (GameState.MainScene == SceneName.Fight)
            {
                Battlefield.Instance.OnPlayerDefeat += HideCandidatesPanel;
                Battlefield.Instance.OnPlayerVictory += OnPlayerVictoryCb;
            }

            deployableUI.OnCandidateLeftClick += OnLeftClickCb;
            deployableUI.OnCandidateRightClick += OnRightClickCb;
            deployableUI.OnHoveredChanged += OnHoveredChangedCb;
            deployableUI.Init(_dock.CurrentDeployable, this);

            if (Dock.deployableType == DeployableType.squadron)
            {
                // The preview is parented under the FightController when one exists, otherwise at
                // the scene root, and Reset destroys it.
                Transform holder = FightController.Instance ? FightController.Instance.transform : null;
                hexPathUI = Instantiate(hexPathUIPrefab, holder);
                hexPathUI.name = "DockHexPathUI";
            }

            // Aligns the FSM with a model that is already deployed or deploying when bound; any
            // other dock state leaves the FSM in its current state.
            switch (Dock.State)
            {
                case DockState.deployed:
                    FiniteStateMachine.Event("initializedAsDeployed");
                    break;
                case DockState.deploying:
                    FiniteStateMachine.Event("initializedAsDeploying");
                    break;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Reset();
        }

        private void Reset()
        {
            // Removing a handler that was never added is a no-op for C# events, which lets Init
            // call Reset on a freshly created component.
            deployableUI.OnCandidateLeftClick -= OnLeftClickCb;
            deployableUI.OnCandidateRightClick -= OnRightClickCb;
            deployableUI.OnHoveredChanged -= OnHoveredChangedCb;
            if (Dock != null)
                Dock.UnRegisterFromStateMachineProvider(this);

            if (Deployable is ISelectable)
                (Deployable as ISelectable).OnSelectionChanged -= OnDeployableSelectionChangedCb;
            CleanRotationSequence();
            if (hexPathUI != null)
                Destroy(hexPathUI.gameObject);
        }

        private void OnLeftClickCb(DeployableCandidateUI _deployableUI)
        {
            ClickLeft();
        }

        private void OnRightClickCb(DeployableCandidateUI _deployableUI)
        {
            ClickRight();
        }

        private void OnHoveredChangedCb(DeployableCandidateUI _candidate)
        {
            // Mirrors the candidate display's hover flag, then raises this dock's own event with
            // the dock, not the candidate, as sender.
            Hovered = _candidate.Hovered;
            if (OnHoveredChanged != null)
                OnHoveredChanged(this);
        }

        public void OnHovered(bool _hovered)
        {
            // Same as OnHoveredChangedCb, but the hover flag is passed in directly.
            Hovered = _hovered;
            if (OnHoveredChanged != null)
                OnHoveredChanged(this);
        }

        private void OnDeployableSelectionChangedCb(ISelectable _selectable)
        {
            Selected = _selectable.Selected;
        }


        /// <summary>
        /// Force the closure of the candidates panel commanded by this dock (FSM will manage the
        /// close of the panel.
        /// </summary>
        public void ForceCloseCandidatesPanelUI()
        {
            FiniteStateMachine.Event("cancelCandidatesChoice");
        }

        public void UpdatePathVisibility()
        {
            // The path preview only applies to a player squadron whose dock is still deploying; in
            // every other case the preview is hidden if it exists.
            if (Deployable != null && Deployable is DeployableSquadron && Deployable.LinkedDock.State == DockState.deploying && Deployable.Team == PlayerStatus.Team.player)
            {
                DeployableSquadron squad = Deployable as DeployableSquadron;
                // Shown while hovered or while the battle is paused, and only when a destination
                // exists and a Battlefield instance is alive.
                if (squad.DestinationCell != null && 
                    ((Hovered || Battlefield.IsPaused) && Battlefield.HasInstance))
                {
                    Vector2 cellPosition = squad.DestinationCell.Position;

                    ColorsConfiguration cc = GameConfig.Configuration.ColorsConfiguration;
                    // Full primary color needs both pause and hover; either one alone gives the
                    // half color, so hovering during live play draws PrimaryColorHalf.
                    if (Battlefield.IsPaused && Hovered)
                        hexPathUI.UpdateColor(cc.PrimaryColor);
                    else
                        hexPathUI.UpdateColor(cc.PrimaryColorHalf);

                    hexPathUI.RefreshUnitIcon(squad.GetDefinition().Icon);
                    hexPathUI.RefreshPathTime(squad);
                    hexPathUI.UpdatePath(cellPosition, squad.DestinationCell, squad.Team);
                }
                else
                    hexPathUI.Hide();
            }
            else
            {
                if (hexPathUI != null)
                    hexPathUI.Hide();
            }
        }

        private void UpdateLockedState()
        {
            if (Dock.LockedTime > 0)
            {
                lockedHolder.Show();
                // The countdown rounds up to the next whole second: LockedTime 2.3 floors to 2 and
                // shows 3, 0.4 shows 1, and an exact 2.0 also shows 3.
                int lockedTime = Mathf.FloorToInt(Dock.LockedTime) + 1;
                lockedText.text = lockedTime.ToString();
                // The gauge drains as LockedPercent grows; a LockedPercent of 0.25 gives a fill of
                // 0.75.
                lockedGauge.fillAmount = 1f-Dock.LockedPercent;
                UpdatePlusVisibility(false);
            }
            else
            {
                lockedHolder.Hide();
                // After unlocking, the plus icon reappears only if UpdatePlusVisibility finds the
                // dock can deploy and is not an enemy dock.
                UpdatePlusVisibility(true);
            }          
        }

        private void UpdateBreachedState()
        {
            if (Dock != null)
                breachedOverlay.SetVisibility(Dock.IsBreached && Dock.State != DockState.deployed);
        }

        private void UpdateLockForTutoState()
        {
            if (Dock != null)
                lockedForTutoOverlay.SetVisibility(Dock.IsLockForTutorial);
        }

        public void RefreshShowingCandidateVisibility(bool _visible)
        {
            // Both branches rebuild the tween from scratch with SetUpdate(true), so the 0.25
            // second animation runs on unscaled time and still plays while the game is paused or
            // slowed.
            if (_visible)
            {
                CleanRotationSequence();
                rotationSequence = DG.Tweening.DOTween.Sequence();
                rotationSequence.SetUpdate(true);

                rotationSequence.Append(plusIcon.DORotate(new Vector3(0f, 0f, 45f), 0.25f));
                hoveredCandidate.gameObject.SetActive(true);
                rotationSequence.Insert(0, hoveredCandidate.GetComponent<CanvasGroup>().DOFade(1f, 0.25f));

            }
            else
            {
                CleanRotationSequence();
                rotationSequence = DG.Tweening.DOTween.Sequence();
                rotationSequence.SetUpdate(true);

                rotationSequence.Append(plusIcon.DORotate(new Vector3(0f, 0f, 0f), 0.25f));
                // The overlay is kept active during the fade-out and only deactivated by the
                // callback once the sequence finishes.
                hoveredCandidate.gameObject.SetActive(true);
                rotationSequence.Insert(0, hoveredCandidate.GetComponent<CanvasGroup>().DOFade(0f, 0.25f));

                rotationSequence.AppendCallback(() =>
                {
                    hoveredCandidate.gameObject.SetActive(false);
                });
            }

        }

        private void Update()
        {
            // The model is polled each frame rather than observed, so the overlays follow lock
            // time, breach and tutorial flags without any subscription.
            if (Dock != null)
            {
                UpdatePathVisibility();
                UpdateLockedState();
                UpdateBreachedState();
                UpdateLockForTutoState();
                // Player squadron-list and weapon docks pin their candidate content to the top
                // edge: in the fight scene with an inset of 8 and a height of 50, elsewhere with
                // no inset and a height of 58.
                if ((Dock.dockType == DockType.squadListSinglePermanent || Dock.dockType == DockType.weapon) && Dock.Team == PlayerStatus.Team.player)
                {
                    if (GameState.MainScene == SceneName.Fight)
                        ((deployableUI.allContent.transform) as RectTransform).SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 8, 50);
                    else
                        ((deployableUI.allContent.transform) as RectTransform).SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 58);
                }
            }
        }

        public void OnPlayerVictoryCb(bool _perfectVictory)
        {
            // The perfect-victory flag is ignored; any victory closes the panel the same way a
            // defeat does.
            HideCandidatesPanel();
        }

        public void HideCandidatesPanel()
        {
            FiniteStateMachine.Event("cancelCandidatesChoice");
            deployableUI.HideToolTip();
        }

        public void ShowCandidates(bool _force = false)
        {
            if (_force)
                FiniteStateMachine.Event("forceShowCandidates");
            else
                FiniteStateMachine.Event("showCandidates");
        }

        public void ClickLeft()
        {
            // Dispatches on the FSM's active state name; any state not listed, such as CannotAct,
            // ignores a left click.
            switch (FiniteStateMachine.ActiveStateName)
            {
                case "UnDeployed":
                    // An empty dock clears the player's current selection and notifies listeners
                    // first, then opens candidates only if the dock can deploy right now.
                    PlayerController.Instance.DeselectSelectable();
                    // Invoke the Event that this Dockui is undeployed and left clicked successfully
                    if (OnUndeployedDockclicked != null)
                        OnUndeployedDockclicked();
                    if (Dock.CanDeploy(true))
                        ShowCandidates();
                    break;
                case "UnDeploying":
                case "Deploying":
                case "Deployed":
                    // Acting requires being in a fight and either a dock that can act or an
                    // officer dock; the sound cue plays only for squadron and weapon docks.
                    if (GameState.IsInFight  && (CanAct || Dock.deployableType == DeployableType.officer))
                    {
                        if (Dock.deployableType == DeployableType.squadron)
                            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightSelectSquadronPlayerAction, null);
                        else if(Dock.deployableType == DeployableType.weapon)
                            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightSelectWeaponPlayerAction, null);
                        PlayerController.Instance.ActivateDockAction(this);
                    }
                    break;
                case "LookingAtCandidates":
                    // Closing the candidate list sends an officer dock that still holds an officer
                    // back to deployed with its own event; every other case uses the plain cancel.
                    if (Dock.deployableType == DeployableType.officer && Dock.CurrentDeployable != null)
                        FiniteStateMachine.Event("cancelCandidatesChoiceToDeployed");
                    else
                        FiniteStateMachine.Event("cancelCandidatesChoice");
                    break;
            }
        }

        public void ClickRight()
        {
            // Breached docks ignore right clicks. While undeploying, a right click deploys the
            // same deployable again; while deployed, unable to act or deploying, it undeploys.
            if (!Dock.IsBreached)
            {
                switch (FiniteStateMachine.ActiveStateName)
                {
                    case "UnDeploying":
                        PlayerController.Instance.DeployOnDock(Dock, Dock.CurrentDeployable);
                        break;
                    case "Deployed":
                    case "CannotAct":
                    case "Deploying":
                        PlayerController.Instance.UndeployFromDock(Dock);
                        break;
                }
            }
        }

        /// <summary>
        /// Hooked to an officer's damage event on entering Deploying and unhooked on entering
        /// UnDeployed; the body has no effect.
        /// </summary>
        public void OnOfficerDamaged(PlayerStatus.OfficerState _officer)
        {
            // nothing to do
        }

        /*
         * Methods used by the hierarchical FSM
         */

        public void AddCriticalHoveredFeedback()
        {
            // nothing to do 
        }

        public void RemoveCriticalHoveredFeedback()
        {
            // nothing to do
        }

        private void AutoSelectSquadronIfDeploying()
        {
            // Activates a player squadron dock during a fight when it enters deploying without
            // auto-deploy and its squadron has not deployed yet; the cast expects a squadron dock
            // to hold a DeployableSquadron.
            if (Dock.Team == PlayerStatus.Team.player && Dock.deployableType == DeployableType.squadron
                && GameState.IsInFight && Dock.Team == PlayerStatus.Team.player
                && Dock.State == DockState.deploying && !Dock.IsAutoDeploying
                && !(Dock.CurrentDeployable as DeployableSquadron).HasSquadronDeployed)
                PlayerController.Instance.ActivateDockAction(this, false);
        }

        private void CleanRotationSequence()
        {
            // IsActive guards against killing a sequence that DOTween has already finished and
            // released.
            if (rotationSequence != null && rotationSequence.IsActive())
                rotationSequence.Kill();
            rotationSequence = null;
        }

        private void UpdatePlusVisibility(bool _visible)
        {
            // No plus when the dock cannot deploy, never on enemy docks, otherwise it follows
            // _visible.
            if (Dock != null && Dock.CanDeploy(true))
            {
                if (Dock.Team == PlayerStatus.Team.enemy)
                    plusIcon.gameObject.SetActive(false);
                else
                    plusIcon.gameObject.SetActive(_visible);
            }
            else
                plusIcon.gameObject.SetActive(false);
        }

        /*
         * FSM Method
         */

        //
        // --- Methods used for Changing the Model by event from the FSM -------------------------------------------------------
        //
        [FsmListenerMethod(nameof(DockUiState.Initialization), FsmListenerPhase.OnEntered)]
        public void OnInitializationEntered(FsmListenerPhase _phase, string _state, string _previousState)
        {
            // Performs the same sync as the end of Init when the FSM enters Initialization with a
            // Dock already bound; before Init it does nothing.
            if (Dock != null)
            {
                switch (Dock.State)
                {
                    case DockState.deployed:
                        FiniteStateMachine.Event("initializedAsDeployed");
                        break;
                    case DockState.deploying:
                        FiniteStateMachine.Event("initializedAsDeploying");
                        break;
                }
            }
        }

        [FsmListenerMethod(nameof(DockUiState.LookingAtCandidates), FsmListenerPhase.OnEntered)]
        public void DoShowDeployCandidates(FsmListenerPhase _phase, string _state, string _previousState)
        {
            // Starts the open animation, then claims the shared panel unless this dock already
            // owns it.
            RefreshShowingCandidateVisibility(true);
            if (candidatesPanelUI.DockUI != this)
            {
                if (candidatesPanelUI.ShownOrShowing)
                {
                    DockUI previousDockUI = candidatesPanelUI.DockUI;
                    // Ownership moves before the previous dock is clicked. If that dock is in
                    // LookingAtCandidates, its ClickLeft cancels its choice, and because the panel
                    // no longer names it as owner, its exit callback does not hide the panel this
                    // dock now uses.
                    candidatesPanelUI.SetAvailableDock(this);
                    candidatesPanelUI.ReplacePanel();
                    if (previousDockUI != null)
                    {
                        previousDockUI.ClickLeft();
                        previousDockUI.RefreshShowingCandidateVisibility(false);
                    }
                }
                else
                    candidatesPanelUI.Show(this);
            }
        }

        [FsmListenerMethod(nameof(DockUiState.LookingAtCandidates), FsmListenerPhase.OnExited)]
        public void LookingAtCandidatesExited(FsmListenerPhase _phase, string _state, string _previousState)
        {
            // Only the owning dock may hide the panel, so a dock that has lost ownership to
            // another leaves it open.
            if (candidatesPanelUI.DockUI == this)
                candidatesPanelUI.Hide();

            RefreshShowingCandidateVisibility(false);
        }

        [FsmListenerMethod(nameof(DockUiState.Deployed), FsmListenerPhase.OnEntered)]
        public void OnStateDeployedEntered(FsmListenerPhase _phase, string _state, string _previousState)
        {
            // Skips rebuilding the candidate display when the same deployable enters Deployed
            // again, for example after closing the candidate list.
            if (Dock.CurrentDeployable != currentDeployable)
            {
                currentDeployable = Dock.CurrentDeployable;
                deployableUI.Init(Dock.CurrentDeployable, this);
            }
            UpdatePlusVisibility(false);
        }

        [FsmListenerMethod(nameof(DockUiState.UnDeploying), FsmListenerPhase.OnEntered)]
        public void OnStateUnDeployingEntered(FsmListenerPhase _phase, string _state, string _previousState)
        {
            currentDeployable = Dock.CurrentDeployable;
            deployableUI.Init(Dock.CurrentDeployable, this);
            UpdatePlusVisibility(false);
        }

        [FsmListenerMethod(nameof(DockUiState.Deploying), FsmListenerPhase.OnEntered)]
        public void OnStateDeployingEntered(FsmListenerPhase _phase, string _state, string _previousState)
        {
            // Auto-selection reads the Dock directly, so it does not depend on currentDeployable
            // being refreshed yet.
            AutoSelectSquadronIfDeploying();

            currentDeployable = Dock.CurrentDeployable;
            // Officer damage is tracked from here until the dock enters UnDeployed, where the
            // stored deployable is used to remove the handler.
            if (Dock.deployableType == DeployableType.officer)
                (currentDeployable as DeployableOfficer).DeployableState.OnDamaged += OnOfficerDamaged;

            deployableUI.Init(currentDeployable, this);
            UpdatePlusVisibility(false);
        }
        
        [FsmListenerMethod(nameof(DockUiState.UnDeployed), FsmListenerPhase.OnEntered)]
        public void OnStateUndeployed(FsmListenerPhase _phase, string _state, string _previousState)
        {
            // Only officers were subscribed, so the cast filters out every other deployable type.
            DeployableOfficer officer = currentDeployable as DeployableOfficer;
            if (officer != null)
                officer.DeployableState.OnDamaged -= OnOfficerDamaged;

            currentDeployable = null;
            deployableUI.Init(null, this);
            // The candidate display is reset to empty, and the plus icon may show again.
            UpdatePlusVisibility(true);
        }
    }
}
