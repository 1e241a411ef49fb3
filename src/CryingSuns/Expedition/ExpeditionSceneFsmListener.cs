/*
 * Drives the expedition scene's state machine by passing signals both ways between it and an
 * ExpeditionSceneController. When the machine enters Init, the listener subscribes a callback to
 * each controller event, and each callback only forwards a named event to the machine so it can
 * change state. Entering each later state calls one controller method that starts that step, such
 * as officer choice, the brief, animations, the map, moves, situations, outcomes, orders, the
 * return or the final result. The controller reports that the step is done through an event wired
 * at Init, which closes the loop. Events and states are matched by string only, so these constants
 * must match the names the machine uses.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using CryingSuns.UITools;
using CryingSuns.Tools;

namespace CryingSuns.Expedition {
    public class ExpeditionSceneFsmListener : FsmListenerBehaviour {
        //Constants
        private const string EVENT_NAME_START_CHOOSE_OFFICER = "startChooseOfficer";
        /// <summary>
        /// Event names sent to the state machine. Callbacks can share one: the officer-return and
        /// transport-arrival callbacks both send transportArrived.
        /// </summary>
        private const string EVENT_NAME_OFFICER_SELECTED = "officerSelected";
        private const string EVENT_NAME_BRIEF_ENDED = "startingBriefEnded";
        private const string EVENT_NAME_OFFICER_GONE = "officerGone";
        private const string EVENT_NAME_TRANSPORT_ARRIVED = "transportArrived";
        private const string EVENT_NAME_EXPEDITION_MAP_SHOWN = "expeditionMapShown";
        private const string EVENT_NAME_TEAM_MOVED = "teamMoved";
        private const string EVENT_NAME_SITUATION_OCCURED = "situationOccured";
        private const string EVENT_NAME_OUTCOME_ENDED = "outcomeEnded";
        private const string EVENT_NAME_CONTINUE_EXPEDITION = "continueExpedition";
        private const string EVENT_NAME_RETREAT_FROM_EXPEDITION = "retreatFromExpedition";
        private const string EVENT_NAME_END_REACHED = "endReached";
        private const string EVENT_NAME_FAILED = "expeditionFailed";
        private const string EVENT_NAME_END_ACKNOWLEDGED = "expeditionEndAcknowledged";

        /// <summary>
        /// State names that the listener attributes use to choose which method runs when each state
        /// is entered; the exit state further down is named by a literal instead.
        /// </summary>
        private const string STATE_NAME_INIT = "Init";
        private const string STATE_NAME_OFFICER_SELECTION = "OfficerSelection";
        private const string STATE_NAME_STARTING_BRIEF = "StartingBrief";
        private const string STATE_NAME_OFFICER_LEAVING_COMMAND_CENTER = "OfficerLeavingCommandCenter";
        private const string STATE_NAME_TROOPERS_GOING_TO_EXPEDITION = "TroopersGoingToExpedition";
        private const string STATE_NAME_SHOWING_EXPEDITION_MAP = "ShowingExpeditionMap";
        private const string STATE_NAME_UPDATING_SEARCH_AREA = "UpdatingSearchArea";
        private const string STATE_NAME_MOVING_TEAM = "MovingTeam";
        private const string STATE_NAME_SITUATION_IN_PROGRESS = "SituationInProgress";
        private const string STATE_NAME_SITUATION_OUTCOME = "SituationOutcome";
        private const string STATE_NAME_TROOPERS_RETURNING_TO_COMMAND_CENTER = "TroopersReturningToCommandCenter";
        private const string STATE_NAME_EXPEDITION_END = "ExpeditionEnd";
        private const string STATE_NAME_LISTENING_TO_ORDERS = "ListeningToOrders";

        //Data
        [SerializeField] private ExpeditionSceneController expeditionSceneController;

        //---- CALLBACKS ----

        public void OnTeamMovedCb() {
            // Wired at Init to the controller's OnSituationStarting event, so the machine receives
            // teamMoved when a situation is about to start rather than from a separate move event.
            FiniteStateMachine.Event(EVENT_NAME_TEAM_MOVED);
        }

        public void OnSituationOccurredCb() {
            FiniteStateMachine.Event(EVENT_NAME_SITUATION_OCCURED);
        }

        public void OnOfficerChosenCb() {
            FiniteStateMachine.Event(EVENT_NAME_OFFICER_SELECTED);
        }

        public void OnBriefEndedCb() {
            FiniteStateMachine.Event(EVENT_NAME_BRIEF_ENDED);
        }

        public void OnOfficerGoneCb() {
            FiniteStateMachine.Event(EVENT_NAME_OFFICER_GONE);
        }

        public void OnOfficerReturnedCb() {
            // Sends the same event as OnTransportArrivedCb, so the machine gets an identical
            // signal for the officer's return and for the transport's arrival; the state it is in
            // decides what follows.
            FiniteStateMachine.Event(EVENT_NAME_TRANSPORT_ARRIVED);
        }

        public void OnTransportArrivedCb() {
            FiniteStateMachine.Event(EVENT_NAME_TRANSPORT_ARRIVED);
        }

        public void OnMapShownCb() {
            FiniteStateMachine.Event(EVENT_NAME_EXPEDITION_MAP_SHOWN);
        }

        public void OnOutcomeUpdatedCb() {
            FiniteStateMachine.Event(EVENT_NAME_OUTCOME_ENDED);
        }

        public void OnContinueExpeditionCb() {
            FiniteStateMachine.Event(EVENT_NAME_CONTINUE_EXPEDITION);
        }

        public void OnRetreatFromExpedtionCb() {
            FiniteStateMachine.Event(EVENT_NAME_RETREAT_FROM_EXPEDITION);
        }

        public void OnEndedCb() {
            FiniteStateMachine.Event(EVENT_NAME_END_REACHED);
        }

        public void OnFailedCb()
        {
            FiniteStateMachine.Event(EVENT_NAME_FAILED);
        }

        public void OnFinalResultAcknowledgedCb() {
            // The save flag is set before the event is sent, so anything run on the resulting
            // transition already sees the first expedition as done.
            GameState.CurrentSaveState.hasDoneFirstExpedition = true;
            FiniteStateMachine.Event(EVENT_NAME_END_ACKNOWLEDGED);
        }

        //----Methods----

        [FsmListenerMethod(STATE_NAME_INIT, FsmListenerPhase.OnEntered)]
        private void OnExpeditionInitEntered(FsmListenerPhase _phase, string _state, string _fromState) {
            // The model is built first, so the controller methods called from later states have it
            // to work on.
            expeditionSceneController.InitializeExpeditionModel(false);
            // These subscriptions must exist before the first event is sent below, because the
            // next state's entry starts controller work that reports back through these events.
            expeditionSceneController.OnOfficerChosen += OnOfficerChosenCb;
            expeditionSceneController.OnBriefEnded += OnBriefEndedCb;
            expeditionSceneController.OnOfficerGone += OnOfficerGoneCb;
            expeditionSceneController.OnOfficerReturned += OnOfficerReturnedCb;
            expeditionSceneController.OnTransportArrived += OnTransportArrivedCb;
            expeditionSceneController.OnMapShown += OnMapShownCb;
            expeditionSceneController.OnSituationStarting += OnTeamMovedCb;
            expeditionSceneController.OnSituationOccurred += OnSituationOccurredCb;
            expeditionSceneController.OnOutcomeUpdated += OnOutcomeUpdatedCb;
            expeditionSceneController.OnContinueExpedition += OnContinueExpeditionCb;
            expeditionSceneController.OnRetreatFromExpedtion += OnRetreatFromExpedtionCb;
            expeditionSceneController.OnEnded += OnEndedCb;
            expeditionSceneController.OnFailed += OnFailedCb;
            expeditionSceneController.OnFinalResultAcknowledged += OnFinalResultAcknowledgedCb;

            // Starts the flow only after every handler is attached; the confined-mode check below
            // runs once this call returns.
            FiniteStateMachine.Event(EVENT_NAME_START_CHOOSE_OFFICER);

            if (RootScene.GameInConfinedMode) {
                // Only in confined mode does this entry switch the command center to expedition
                // mode.
                CommandCenterController.Instance.SetExpeditionMode(null);
            }
        }

        [FsmListenerMethod(STATE_NAME_OFFICER_SELECTION, FsmListenerPhase.OnEntered)]
        private void OnOfficerSelectionEntered(FsmListenerPhase _phase, string _state, string _fromState) {
            // Entry actions only start a step. The step ends when the controller raises the
            // matching event wired at Init, for example OnOfficerChosen leading to
            // officerSelected.
            expeditionSceneController.StartChoosingOfficer();
        }

        [FsmListenerMethod(STATE_NAME_STARTING_BRIEF, FsmListenerPhase.OnEntered)]
        private void OnStartingBriefEntered(FsmListenerPhase _phase, string _state, string _fromState) {
            expeditionSceneController.StartExpeditionBrief();
        }

        [FsmListenerMethod(STATE_NAME_OFFICER_LEAVING_COMMAND_CENTER, FsmListenerPhase.OnEntered)]
        private void OnOfficerLeavingCommandCenterEntered(FsmListenerPhase _phase, string _state, string _fromState) {
            expeditionSceneController.StartOfficerLeaveAnimation();
        }

        [FsmListenerMethod(STATE_NAME_TROOPERS_GOING_TO_EXPEDITION, FsmListenerPhase.OnEntered)]
        private void OnTroopersGoingToExpedition(FsmListenerPhase _phase, string _state, string _fromState) {
            expeditionSceneController.StartTransportLeavingAnimation();
        }

        [FsmListenerMethod(STATE_NAME_SHOWING_EXPEDITION_MAP, FsmListenerPhase.OnEntered)]
        private void OnShowingExpeditionMapEntered(FsmListenerPhase _phase, string _state, string _fromState) {
            expeditionSceneController.StartShowingExpeditionMap();
        }

        [FsmListenerMethod(STATE_NAME_MOVING_TEAM, FsmListenerPhase.OnEntered)]
        private void OnMovingTeamEntered(FsmListenerPhase _phase, string _state, string _fromState) {
            expeditionSceneController.StartMoving();
        }

        [FsmListenerMethod(STATE_NAME_SITUATION_IN_PROGRESS, FsmListenerPhase.OnEntered)]
        private void OnSituationInProgressEntered(FsmListenerPhase _phase, string _state, string _fromState) {
            // The controller's OnSituationOccurred event, wired at Init, is what sends
            // situationOccured back; the machine's event name must use the same spelling as the
            // constant.
            expeditionSceneController.StartApplyingNextSituation();
        }

        [FsmListenerMethod(STATE_NAME_SITUATION_OUTCOME, FsmListenerPhase.OnEntered)]
        private void OnSituationOutcomeEntered(FsmListenerPhase _phase, string _state, string _fromState) {
            expeditionSceneController.StartUpdatingSituationOutcome();
        }

        [FsmListenerMethod(STATE_NAME_LISTENING_TO_ORDERS, FsmListenerPhase.OnEntered)]
        private void OnListeningToOrders(FsmListenerPhase _phase, string _state, string _fromState) {
            // Waits for orders. The controller's OnContinueExpedition or OnRetreatFromExpedtion
            // event then sends continue or retreat, which lets the machine branch.
            expeditionSceneController.ListenToOrders();
        }

        [FsmListenerMethod(STATE_NAME_TROOPERS_RETURNING_TO_COMMAND_CENTER, FsmListenerPhase.OnEntered)]
        private void OnTroopersReturningToCommandCenterEntered(FsmListenerPhase _phase, string _state, string _fromState) {
            // In the same entry, the return animation is started first and the transmission module
            // is then hidden.
            expeditionSceneController.StartOfficerReturnAnimation();
            expeditionSceneController.HideTransmissionModule();
        }

        [FsmListenerMethod(STATE_NAME_EXPEDITION_END, FsmListenerPhase.OnEntered)]
        private void OnExpeditionEndEntered(FsmListenerPhase _phase, string _state, string _fromState) {
            // The final result stays up until the controller raises OnFinalResultAcknowledged,
            // which marks the save and sends expeditionEndAcknowledged.
            expeditionSceneController.ShowFinalResult();
        }

        /// <summary>
        /// The exit state is matched by this literal rather than by a constant, so it has to be
        /// kept in step with the machine by hand.
        /// </summary>
        [FsmListenerMethod("ExitingExpedition", FsmListenerPhase.OnEntered)]
        private void OnExpeditionExitEntered(FsmListenerPhase _phase, string _state, string _fromState) {
            // Leaving the expedition disables officer selection in the command center and returns
            // it to system view mode.
            CommandCenterController.Instance.DisableOfficerSelection();
            CommandCenterController.Instance.SetSystemViewMode(null);
        }
    }
}
