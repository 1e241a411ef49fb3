using System;
using CryingSuns.Navigation;
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Space;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Tutorial;
using CryingSuns.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Exploration
{
    /// <summary>
    /// RootScene FSM listener monobehaviour.
    /// One of the main state machine that drives the exploration scene.
    /// </summary>
    public class SystemViewFsmListener : FsmListenerBehaviour
    {
        /// <summary>
        /// Fuel deducted for each move to a different POI. MoveToPOI applies it as a negative
        /// outcome, and TryMoveBetweenPOI compares current fuel against it to spot the last
        /// affordable move. For example, with Fuel 1 and the confirm flag set, the warning panel
        /// opens first; with Fuel 3 the move happens at once and leaves 2.
        /// </summary>
        private const int FUEL_COST_PER_POI_CHANGE = 1;
        
        /// <summary>
        /// UI controller that every state handler here drives. Init in the Start state passes this
        /// listener to it, and the handlers assume it was assigned in the inspector.
        /// </summary>
        [SerializeField]
        private SystemViewController explorationControllerUI = null;

        [Tooltip("Seed for confined mode generation, -1 value is default to keep non seeded random. 10 is great to test expedition")]
        [SerializeField]
        protected int confinedModeSystemSeed = -1;
        [SerializeField]
        protected bool debugArriveOnNewPoi = false;

        /// <summary>
        /// Holds the target chosen by TryMoveBetweenPOI while the last-fuel confirmation panel is
        /// open. OnMoveConfirmPanelClosed consumes it and resets it to null whether or not the move
        /// was confirmed.
        /// </summary>
        private POI waittingForMoveConfirmationPOI = null;

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Subscribed only while EventInProgress is active. The fight payload string is ignored;
        /// only FightAcknowledged is sent to the state machine.
        /// </summary>
        private void OnFightGeneratedCb(string _fightData) {
            FiniteStateMachine.Event("FightAcknowledged");
        }
        
        /// <summary>
        /// Init the exploration controller UI.
        /// </summary>
        [FsmListenerMethod("Start")]
        private void OnStartEntered(FsmListenerPhase _phase, string _state, string _fromState)
        {
            // Init runs before any FSM event is sent, so the UI is ready for the DisplaySystemView
            // transition. In confined mode the system view mode is set with null and the view is
            // shown at once. On return from the fight scene the view is shown too. Otherwise this
            // handler sends no event.
            explorationControllerUI.Init(this);
            if (RootScene.GameInConfinedMode)
            {
                CommandCenterController.Instance.SetSystemViewMode(null);
                FiniteStateMachine.Event("DisplaySystemView");
            }
            else if (GameState.PreviousMainScene == SceneName.Fight)
            {
                FiniteStateMachine.Event("DisplaySystemView");
            }
        }

        [FsmListenerMethod("TransitingBetweenPOI")]
        private void OnTransitingBetweenPOIEntered(FsmListenerPhase _phase, string _state, string _fromState)
        {
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Travel_In_System_Start, null);
            
            CommandCenterView.Instance.OnTransitingBetweenPOI();
            
            // The three branches cover these cases: an uninitialized POI means the player just
            // entered the system and is placed on a starting POI; a return from a fight goes
            // through TryMoveBetweenPOI; anything else only refreshes the position.
            if (!GameState.PlayerState.CurrentPOIInitialized)
            {
                // && binds tighter than ||, so this reads as three alternatives: confined mode
                // with debugArriveOnNewPoi, or the end of chapter 5 or 6. In those cases a Beacon
                // POI is built from a child of the system's randomizer, added to the system and
                // entered. Otherwise the player arrives on the system's Sun. GoToPOI charges no
                // fuel in either case.
                if (RootScene.GameInConfinedMode && debugArriveOnNewPoi
                    || GameState.CurrentChapterNumber == 6 && GameState.IsEndOfChapter
                    || GameState.CurrentChapterNumber == 5 && GameState.IsEndOfChapter)
                {
                    SeededRandomizer _randomizer = GameState.CurrentRunState.PlayerState.CurrentSystem.Randomizer;
                    NavigationSystem _currentSystem = GameState.CurrentRunState.PlayerState.CurrentSystem;
                    POI _initPoi = new POI(POICategory.Beacon, _currentSystem, _randomizer.CreateChild(), "non sun system entry poi", false);
                    _currentSystem.AddPointOfInterest(_initPoi);
                    GoToPOI(_initPoi);
                }
                else
                {
                    GoToPOI(GameState.PlayerState.CurrentSystem.Sun);
                }
            }
            else if (GameState.PlayerState.returnsFromFight)
            {
                TryMoveBetweenPOI(GameState.PlayerState.CurrentPOI, false);
            }
            else
            {
                StellarSystemController.Instance.RefreshPositionIfLocalArmy();
            }

            // While the stellar controller is still animating, the end callback is deferred
            // through OnTransitionEnded. Otherwise it is called directly and sends
            // POITransitionDone from within this entry handler.
            if (StellarSystemController.Instance.IsTransiting)
            {
                StellarSystemController.Instance.OnTransitionEnded += OnPOITransitionEndedCb;
            }
            else
            {
                OnPOITransitionEndedCb();
            }
        }
        
        private void OnPOITransitionEndedCb()
        {
            CommandCenterView.Instance.AnomalyIndicatorUIGroup.Show();
            FiniteStateMachine.Event("POITransitionDone");
        }

        [FsmListenerMethod("TransitingBetweenPOI", FsmListenerPhase.OnExited)]
        private void OnTransitingBetweenPOIExited(FsmListenerPhase _phase, string _state, string _fromState)
        {
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Travel_In_System_Stop, null);
            CommandCenterController.Instance.TryResetMusicAtMove();
            
            // Pairs with the subscription made on entry, so the callback cannot fire for a later
            // transition. Removing a handler that was never added is harmless for a C# event.
            StellarSystemController.Instance.OnTransitionEnded -= OnPOITransitionEndedCb;
        }

        [FsmListenerMethod("ArrivalOnPOI")]
        private void OnArrivalOnPOI(FsmListenerPhase _phase, string _state, string _fromState)
        {
            // The view is built from the new POI first. When the POI has an event, the anomaly
            // scan runs and its completion callback sends TriggerEvent; after a fight, the dialog
            // views also get startDialog. Without an event the machine goes straight to waiting
            // for POI selection.
            explorationControllerUI.SetupViewFromCurrentPoi();
            if(GameState.PlayerState.CurrentPOI.HasEvent) {
                // if come from fight we don't want to reTrigger event on poi initializeStateView
                if(GameState.PlayerState.returnsFromFight) {
                    explorationControllerUI.DialogController.TriggerEventOnViews("startDialog");
                }
                CommandCenterView.Instance.AnomalyIndicator.StartScan(GameState.PlayerState.CurrentPOI, () => FiniteStateMachine.Event("TriggerEvent"));
            } else {
                FiniteStateMachine.Event("WaitForPOISelection");
            }
            // Cleared only after both branches above have read it, so the next arrival is handled
            // as a normal one.
            GameState.PlayerState.returnsFromFight = false;
        }

        [FsmListenerMethod("EventInProgress")]
        private void OnEventInProgressEntered(FsmListenerPhase _phase, string _state, string _fromState)
        {
            // Marks the UI as busy with an event and disables hovering on the hero. It then
            // subscribes to fight generation, so a fight raised by the dialog advances the machine
            // through OnFightGeneratedCb.
            explorationControllerUI.EventInProgress = true;
            explorationControllerUI.StartOrResumeEventDialog();
            explorationControllerUI.AllowHoverOnHero = false;
            GameState.CurrentRunState.OnFightGenerated += OnFightGeneratedCb;
            CommandCenterController.Instance.RefreshPlayerBattleshipStateUIAndResources();
        }

        [FsmListenerMethod("EventInProgress", FsmListenerPhase.OnExited)]
        private void OnEventInProgressExited(FsmListenerPhase _phase, string _state, string _fromState)
        {
            explorationControllerUI.EventInProgress = false;
            // The handler is removed only when a run state still exists, since CurrentRunState is
            // read here.
            if (GameState.HasCurrentRunState)
                GameState.CurrentRunState.OnFightGenerated -= OnFightGeneratedCb;
        }

        /// <summary>
        /// Public entry point for callers outside the state machine. It only sends the trigger; the
        /// EndingEvent entry handler does the work.
        /// </summary>
        public void EndingEvent()
        {
            FiniteStateMachine.Event("EndingEvent");
        }

        [FsmListenerMethod("EndingEvent")]
        private void OnEndingEventEnter(FsmListenerPhase _phase, string _state, string _fromState)
        {
            // The scan and the dialog are closed only when a run state exists.
            if (GameState.CurrentRunState != null)
            {
                CommandCenterView.Instance.AnomalyIndicator.FinishScanning(GameState.PlayerState.CurrentPOI, null);
                explorationControllerUI.EndEventDialog();
            }
        }

        [FsmListenerMethod("AwaitingAction")]
        private void OnAwaitingActionEntered(FsmListenerPhase _phase, string _state, string _fromState)
        {
            // Schedule Save
            GameState.ScheduleSave();
            
            // Go to the end of chapter
            if (GameState.CurrentRunState == null)
            {
                // A null run state sends endOfChapter and returns before any code below that reads
                // the run state.
                FiniteStateMachine.Event("endOfChapter");
                return;
            }
            
            // Tutorials
            if (GameState.HasPlayerState
                && GameState.PlayerState.Battleship != null
                && GameState.PlayerState.Battleship.RefreshDockAvailablity())
            {
                // RefreshDockAvailablity is called only when a battleship exists, because the &&
                // chain short-circuits. Each tutorial condition below is checked on its own, so
                // several tutorials may be requested in one entry.
                TutorialController.TryStartTutorial(TutorialKey.seconddock);
            }
            // Refuel is requested during the story premises when standing on a Sun. The
            // first-expedition tutorial comes after the premises, on a POI with an expedition, if
            // the save has none done yet. The star map tutorial comes once one is done.
            if (GameState.CurrentSaveState.StoryProgression.IsInStoryPremises
                && GameState.CurrentRunState.PlayerState.CurrentPOI.Category == POICategory.Sun)
            {
                TutorialController.TryStartTutorial(TutorialKey.refuel);
            }
            if (!GameState.CurrentSaveState.StoryProgression.IsInStoryPremises
                && GameState.CurrentRunState.PlayerState.CurrentPOI.HasExpedition
                && !GameState.CurrentSaveState.hasDoneFirstExpedition)
            {
                TutorialController.TryStartTutorial(TutorialKey.first_expedition);
            }
            if (!GameState.CurrentSaveState.StoryProgression.IsInStoryPremises && GameState.CurrentSaveState.hasDoneFirstExpedition)
            {
                TutorialController.TryStartTutorial(TutorialKey.starmap);
            }

            // Go to next sector
            if (GameState.PlayerState.CurrentSystem.Type == SystemType.Exit)
            {
                // An Exit system leads out of the sector. At end of game the flow goes to the
                // disclaimer, after a fade in Demo play mode or after EndCurrentChapter(false)
                // otherwise. At end of chapter the ship dives into the sun. Otherwise the ship
                // crosses to the next sector.
                if (GameState.IsEndGame)
                {
                    if (GameConfig.Configuration.PlayMode == PlayMode.Demo)
                    {
                        FadeToBlackAndEnd();
                    }
                    else
                    {
                        RootScene.EndCurrentChapter(false); 
                        FiniteStateMachine.Event("displayDisclaimerEvent");
                    }
                }
                else
                {
                    if (GameState.IsEndOfChapter)
                    {
                        explorationControllerUI.HideSystemUI(true);
                        CommandCenterView.Instance.Hide();
                        // The UI is hidden before the sun animation starts. The chapter ends in
                        // the tween's appended callback, after the animation, while endOfChapter
                        // is sent right away.
                        StellarSystemController.Instance.MoveIntoSunFolder().AppendCallback(() => RootScene.EndCurrentChapter(true));
                        FiniteStateMachine.Event("endOfChapter"); 
                    }
                    else
                    {
                        // After 3 seconds the ship moves into the interstice and sector
                        // SectorNumber + 1 is shown. One ShowSector callback calls NextSector; the
                        // other moves the ship back out and sends ChangingPOI. The trailing true
                        // is DelayedCall's ignoreTimeScale argument.
                        DOVirtual.DelayedCall(3f, () => StellarSystemController.Instance.MoveIntoInterstice(() =>
                        RootScene.ShowSector(GameState.CurrentRunState.SectorNumber + 1, GameState.CurrentChapterNumber, () => {
                        GameState.CurrentRunState.NextSector();
                    }, () => {
                        StellarSystemController.Instance.MoveFromInterstice(() => FiniteStateMachine.Event("ChangingPOI"));
                    })), true);
                    }
                }
            }
            else
            {
                // In a normal system, refuelling, dock and input are enabled here.
                // OnAwaitingActionExited switches them off again when the state is left during an
                // active run.
                CommandCenterView.Instance.ShowRefuellingElements();
                CommandCenterView.Instance.PlayerBattleshipStateUI.SetDockVisibility(true);
                explorationControllerUI.UserCanAct = true;
                explorationControllerUI.RefreshSystemView();
                explorationControllerUI.AllowHoverOnHero = true;
                CommandCenterController.Instance.RefreshToggleStarMap();
                explorationControllerUI.CheckForOverflowingBattleshipProps();

                // The debug event selector follows the configuration flag and is hidden again on
                // exit.
                explorationControllerUI.DebugEventSelector.gameObject.SetActive(GameConfig.Configuration.DebugEventSelectionIsVisible);
                CommandCenterController.Instance.RefreshPlayerBattleshipStateUIAndResources();
            }
        }

        private void FadeToBlackAndEnd() {
            // The fade takes 2 seconds. The disclaimer event is sent only once the screen is
            // black.
            CommandCenterView.Instance.FadingImageEffect.FadeToBlack(2f, () => {
                FiniteStateMachine.Event("displayDisclaimerEvent");
                // Hack to keep last System Background visible while disclaimer is up
                CommandCenterView.Instance.FadingImageEffect.FadeFromBlack(0f, null);
            });
        }

        [FsmListenerMethod("AwaitingAction", FsmListenerPhase.OnUpdate)]
        private void OnAwaitingActionUpdated(FsmListenerPhase _phase, string _state, string _fromState)
        {
            // Checked on every update while awaiting action. A destroyed battleship sends defeat
            // to both this machine and the root scene, then returns so the alert check below is
            // skipped.
            if (!GameState.PlayerState.Battleship.BattleshipLife.IsAlive())
            {
                Assert.IsFalse(true, "Player got Killed by an event: this should never happen");
                FiniteStateMachine.Event("defeat");
                RootScene.TriggerEvent("defeat");
                return;
            }

            // If a change occured before quitting to main menu
            if (GameState.MainScene != SceneName.Credits && !RootScene.GameInConfinedMode &&
                    (GameState.CurrentRunState.alertChangesRegistered > 0 || !GameState.CurrentRunState.alertChangesSeen))
            {
                // Navigation mode is forced while run alerts are pending, either as a positive
                // count or as unseen changes. This does not apply in the credits scene or in
                // confined mode.
                CommandCenterController.Instance.SetNavigationMode();
            }
        }

        [FsmListenerMethod("AwaitingAction", FsmListenerPhase.OnExited)]
        private void OnAwaitingActionExited(FsmListenerPhase _phase, string _state, string _fromState)
        {
            // The singletons are null-checked before use here. The input and hover flags are reset
            // only while a run is active.
            explorationControllerUI.DebugEventSelector.gameObject.SetActive(false);
            if (CommandCenterController.Instance != null)
                CommandCenterController.Instance.RefreshToggleStarMap();
            if (RootScene.RunIsActive())
            {
                explorationControllerUI.UserCanAct = false;

                if (CommandCenterView.Instance != null)
                    CommandCenterView.Instance.HideRefuellingElements();
                explorationControllerUI.NavigationPoiButtonsDisplayed = false;
                explorationControllerUI.AllowHoverOnHero = false;
                if (!GameState.CurrentSaveState.StoryProgression.IsInStoryPremises && CommandCenterView.Instance != null)
                    CommandCenterView.Instance.StarMapToggle.StopGlowing();
                if (CommandCenterController.Instance != null)
                    CommandCenterController.Instance.RefreshPlayerBattleshipStateUIAndResources();
            }
        }

        [FsmListenerMethod("GoToFight")]
        private void OnGotoFight(FsmListenerPhase _phase, string _state, string _fromState)
        {
            // Set before the fight scene so that, on return, TransitingBetweenPOI and ArrivalOnPOI
            // take their after-fight branches. Confined mode only logs a warning and the state is
            // still entered.
            GameState.PlayerState.returnsFromFight = true;
            Assert.IsNotNull(GameState.PlayerState.CurrentFightDescriptor,
                "The fight Description should not be null before going to the fight Scene");

            if (RootScene.GameInConfinedMode)
                Debug.LogWarning("Cannot start a fight in confined mode.");
        }

        /// <summary>
        /// Public forwarder to the UI controller for callers that hold this listener.
        /// </summary>
        public void CheckForOverflowingBattleshipProps()
        {
            explorationControllerUI.CheckForOverflowingBattleshipProps();
        }
        
        public void TryMoveBetweenPOI(POI _newPOI, bool _lastFuelTriggerConfirm)
        {
            // A move counts as new when no POI is set yet or when the target is a different
            // object, compared by reference, not by equality. Nothing happens without fuel or when
            // the target is the current POI.
            bool _isNewPOI = !GameState.PlayerState.CurrentPOIInitialized || !ReferenceEquals(_newPOI, GameState.PlayerState.CurrentPOI);
            if (GameState.PlayerState.HasFuel && _isNewPOI)
            {
                // With the confirm flag set and exactly one fuel left, the target is parked and a
                // warning panel is shown. Its close handler finishes the move or drops it.
                if (_lastFuelTriggerConfirm && GameState.PlayerState.Fuel == FUEL_COST_PER_POI_CHANGE)
                {
                    waittingForMoveConfirmationPOI = _newPOI;
                    ConfirmPanel.OnPanelClosed += OnMoveConfirmPanelClosed;
                    ConfirmPanel.Display(i18n.t("cs.ui.warning"), i18n.t("cs.exploration.fuel.lastWarning"), i18n.t("global.labels.continue"), i18n.t("global.buttons.cancel.label"));
                }
                else
                {
                    MoveToPOI(_newPOI);
                }
            }
        }

        private void OnMoveConfirmPanelClosed(bool _confirmed)
        {
            // Unsubscribed first, so this handler reacts to a single panel close.
            ConfirmPanel.OnPanelClosed -= OnMoveConfirmPanelClosed;
            if (_confirmed)
            {
                MoveToPOI(waittingForMoveConfirmationPOI);
            }
            waittingForMoveConfirmationPOI = null;
        }

        private void MoveToPOI(POI _newPOI)
        {
            // Fuel is charged through an outcome before the POI changes. GoToPOI itself costs
            // nothing, which is why system-entry arrivals call it directly.
            GameState.CurrentRunState.CreateSimpleOutcomeAndApply(OutcomeContext.MoveBetweenPoi, OutcomeItemType.Fuel, -FUEL_COST_PER_POI_CHANGE);
            GoToPOI(_newPOI);
        }

        public void GoToPOI(POI _newPOI)
        {
            GameState.PlayerState.ChangeCurrentPOI(_newPOI);
            // Player state is updated before ChangingPOI is sent, so the next state reads the new
            // POI.
            FiniteStateMachine.Event("ChangingPOI");
        }

    }
}
