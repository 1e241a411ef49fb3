/*
 * Base for one team's fight controller (player or enemy): it checks whether weapon fire, deploy
 * and undeploy can happen, wraps each request in an ActionDescriptor and applies it at once
 * through PlanifyAction, and keeps the last 15 applied actions as history. A separate
 * planned-action list is drained head-first from Update each frame, dropping entries that became
 * invalid. Listeners learn of state changes through OnPlayerStateChanged, raised on entry into
 * every FSM state, and of planned-list changes through OnActionPlannedChanged. The battleship
 * accessors resolve lazily by Team from the game state or the Battlefield singleton.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;
using System;

namespace CryingSuns.Fight
{
    public abstract class AbstractAdmiralController : FsmListenerBehaviour, ITeamed
    {
        abstract public Team Team { get; }
        private const float MINIMAL_TIME_BEFORE_SHOT = 2f;

        public UnityAction<AbstractAdmiralController> OnActionPlannedChanged;
        /// <summary>
        /// Maps the FSM's active state name to the enum, ignoring case; on a failed parse it
        /// asserts and then returns the enum's default value, because TryParse leaves the out value
        /// at default.
        /// </summary>
        public PlayerControllerState State
        {
            get
            {
                PlayerControllerState state;
                if (!Enum.TryParse(FiniteStateMachine.ActiveStateName, true, out state))
                {
                    Assert.IsTrue(false, "ActiveSateName shouldn't be null state: '" + FiniteStateMachine.ActiveStateName + "'" +
                        " FiniteStateMachineState switching state : " + FiniteStateMachine.IsSwitchingState.ToString() +
                        " FiniteStateMachineState active state : " + FiniteStateMachine.Active.ToString() +
                        " FiniteStateMachineState previous state : '" + FiniteStateMachine.PreviousActiveState + "'");
                }
                return state;
            }
        }
        /// <summary>
        /// Capacity of actionHistory; AddActionDescriptorLogs drops the oldest entries to stay
        /// within it.
        /// </summary>
        private const int ACTION_HISTORY_MAX_SIZE = 15;


        public IEnumerable<ActionDescriptor> ActionHistory => actionHistory;
        Queue<ActionDescriptor> actionHistory = new Queue<ActionDescriptor>(ACTION_HISTORY_MAX_SIZE);
        public IEnumerable<ActionDescriptor> PlannedActions => plannedActions;
        List<ActionDescriptor> plannedActions = new List<ActionDescriptor>(10);

        public UnityAction<PlayerControllerState> OnPlayerStateChanged;
        BattleshipState battleshipState;

        /// <summary>
        /// Resolved once and cached: the player's battleship comes from the persistent game state,
        /// the enemy's from the battlefield's enemy battleship.
        /// </summary>
        protected BattleshipState BattleshipState
        {
            get
            {
                if (battleshipState == null)
                {
                    if (Team == Team.player)
                    {
                        battleshipState = GameState.PlayerState.Battleship;
                    }
                    else
                    {
                        battleshipState = Battlefield.Instance.EnemyBattleship.BattleshipState;
                    }
                }
                return battleshipState;
            }
        }
        protected BattleshipStateForFight battleshipStateForFight;
        /// <summary>
        /// Cached only while a fight is running; outside a fight the cache is cleared to null, so
        /// the next fight resolves the battlefield's battleship again instead of keeping the old
        /// one.
        /// </summary>
        protected BattleshipStateForFight BattleshipStateForFight
        {
            get
            {
                if (GameState.IsInFight)
                {
                    if (battleshipStateForFight == null)
                    {
                        if (Team == Team.player)
                        {
                            battleshipStateForFight = Battlefield.Instance.PlayerBattleship;
                        }
                        else
                        {
                            battleshipStateForFight = Battlefield.Instance.EnemyBattleship;
                        }
                    }
                }
                else
                {
                    battleshipStateForFight = null;
                }
                return battleshipStateForFight;
            }
        }

        /// <summary>
        /// The ".*" regex matches every state name, so listeners are told of every state entry,
        /// with the new state parsed through State.
        /// </summary>
        [FsmListenerMethod(".*", FsmListenerPhase.OnEntered, usesRegex = true)]
        protected void OnEnteredAllStates(FsmListenerPhase _phase, string _state, string _fromState)
        {
            OnPlayerStateChanged?.Invoke(State);
        }

        public virtual void Init()
        {
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Keeps history as a FIFO of at most 15: with 15 entries stored, adding one dequeues the
        /// oldest first, so the newest 15 remain.
        /// </summary>
        private void AddActionDescriptorLogs(ActionDescriptor _actionDescriptor)
        {
            while (actionHistory.Count >= ACTION_HISTORY_MAX_SIZE)
            {
                actionHistory.Dequeue();
            }
            actionHistory.Enqueue(_actionDescriptor);
        }

        /// <summary>
        /// Checks in a fixed priority: undeployed beats damaged, which beats not ready, so only the
        /// first failing reason is reported.
        /// </summary>
        public ApplicabilityResult CanFireWeapon(DeployableWeapon _weapon)
        {
            bool hasDeployedWeapon = _weapon.GetDockState() == DockState.deployed;
            // LinkedDock is only read when the weapon is deployed, because && short-circuits.
            bool weaponDamaged = hasDeployedWeapon && _weapon.LinkedDock.Damaged;
            ApplicabilityResult result = ApplicabilityResult.Applicable;
            if (!hasDeployedWeapon)
            {
                result = ApplicabilityResult.WeaponUndeployed;
            }
            else if (weaponDamaged)
            {
                result = ApplicabilityResult.WeaponDamaged;
            }
            else if (!_weapon.Weapon.IsReadyToFire() || !HasWaitEnoughTimeToFire(_weapon))
            {
                result = ApplicabilityResult.ActionNotReadyYet;
            }
            return result;
        }

        public bool HasWaitEnoughTimeToFire(DeployableWeapon _weapon)
        {
            // Requires at least 2 s since the weapon became ready: with ReadyAtTime 10, firing at
            // Time.time 11.5 gives 1.5 and is refused, at 12 it is allowed.
            return Time.time - _weapon.Weapon.ReadyAtTime >= MINIMAL_TIME_BEFORE_SHOT;
        }

        public ApplicabilityResult CanFireWeaponAt(DeployableWeapon _weapon, HexCell _targetCell)
        {
            ApplicabilityResult result = CanFireWeapon(_weapon);
            // A null target is only reported when the weapon could otherwise fire, so weapon
            // problems take precedence.
            if (result == ApplicabilityResult.Applicable && _targetCell == null)
            {
                result = ApplicabilityResult.NoSuitableTarget;
            }
            return result;
        }


        public ApplicabilityResult CanUnDeploy(Dock _dock)
        {
            if (_dock.CanUnDeploy())
            {
                return ApplicabilityResult.Applicable;
            }
            else
            {
                return ApplicabilityResult.DockDamaged;
            }
        }

        public ApplicabilityResult CanDeploy(Dock _dock)
        {
            ApplicabilityResult result = ApplicabilityResult.Applicable;
            // Any refusal from the dock is reported as DockDamaged, whatever the dock's actual
            // reason.
            if (!_dock.CanDeploy(true))
            {
                result = ApplicabilityResult.DockDamaged;
            }
            return result;
        }

        public bool TryFireWeaponAt(DeployableWeapon _weapon, HexCell _targetCell)
        {
            ActionDescriptor actionDescriptor = ActionDescriptor.BuildFireWeaponType(_weapon, _targetCell);
            return PlanifyAction(actionDescriptor);
        }

        public bool TryChaseHco(IMovable _chasingSquadron, HexCellObject _hcoToChase)
        {
            ActionDescriptor actionDesc;
            return TryChaseHco(_chasingSquadron, _hcoToChase, out actionDesc);
        }

        public bool TryChaseHco(IMovable _chasingSquadron, HexCellObject _hcoToChase, out ActionDescriptor _actionDescriptor)
        {
            HcoSquadron squadron = null;
            // Pulls the squadron out of the two movable kinds it knows; any other IMovable leaves
            // it null, which never equals a real target here.
            if (_chasingSquadron is DeployableSquadron)
            {
                squadron = (_chasingSquadron as DeployableSquadron).Squadron;
            }
            else if (_chasingSquadron is HcoSquadronViz)
            {
                squadron = (_chasingSquadron as HcoSquadronViz).Squadron;
            }
            // A squadron told to chase itself plans nothing and returns false with an empty
            // descriptor.
            bool squadronChased = squadron == _hcoToChase;
            bool chaseSuccess = false;
            if (!squadronChased)
            {
                _actionDescriptor = ActionDescriptor.BuildChaseType(_chasingSquadron, _hcoToChase);
                chaseSuccess = PlanifyAction(_actionDescriptor);
            }
            else
            {
                _actionDescriptor = new ActionDescriptor();
            }
            return chaseSuccess;
        }

        public bool TryMoveSquadron(IMovable _movingSquadron, HexCell _targetCell, out ActionDescriptor _actionDescriptor)
        {
            _actionDescriptor = ActionDescriptor.BuildMoveType(_movingSquadron, _targetCell);
            return PlanifyAction(_actionDescriptor);
        }

        public bool TryMoveSquadron(IMovable _movingSquadron, HexCell _targetCell)
        {
            ActionDescriptor actionDesc;
            return TryMoveSquadron(_movingSquadron, _targetCell, out actionDesc);
        }

        public bool TryMoveSquadron(IMovable _movingSquadron, IList<HexCell> _path, out ActionDescriptor _actionDescriptor)
        {
            _actionDescriptor = ActionDescriptor.BuildMoveType(_movingSquadron, _path, false);
            return PlanifyAction(_actionDescriptor);
        }

        public bool TryMoveSquadron(IMovable _movingSquadron, IList<HexCell> _path)
        {
            ActionDescriptor actionDesc;
            return TryMoveSquadron(_movingSquadron, _path, out actionDesc);
        }

        public bool TryDeployFromDock(AbstractDeployable _deployable, Dock _dock, bool _fromUser = true)
        {
            ActionDescriptor actionDescriptor = ActionDescriptor.BuildDeployType(_deployable, _dock, _fromUser);
            // CanApply is checked here before PlanifyAction checks it again, so a failed deploy
            // never touches the planned list.
            return actionDescriptor.CanApply() && PlanifyAction(actionDescriptor);
        }

        public bool TryUndeploy(Dock _dock)
        {
            bool success = false;
            // Undeploy skips PlanifyAction and the planned list entirely: it starts at once and is
            // only logged to history.
            if (CanUnDeploy(_dock) == ApplicabilityResult.Applicable)
            {
                success = true;
                _dock.StartUndeploying();
                AddActionDescriptorLogs(ActionDescriptor.BuildUnDeployType(_dock));
            }
            return success;
        }

        ///<summary>
        /// Applies the action if possible.
        /// If the action is already planned, it is removed from the planned actions.
        ///</summary>
        private bool PlanifyAction(ActionDescriptor _action)
        {
            // A matching entry found by IndexOf is removed silently, and one change event is sent
            // at the end, so listeners see a single notification even when the action is also
            // applied; if the action cannot apply, the removal still stands and false is returned.
            bool success = false;
            bool hasRemoveAction = false;
            int actionIndex = plannedActions.IndexOf(_action);
            if (actionIndex >= 0)
            {
                // The action is already planned. Remove it
                // It can correspond to either a cancel toggle or a priofity change.
                RemovePlannedAction(actionIndex, false);
                hasRemoveAction = true;
            }
            if (_action.CanApply())
            {
                _action.Apply();
                AddActionDescriptorLogs(_action);
                success = true;
            }
            if (hasRemoveAction)
            {
                SendActionPlannedChangedEvent();
            }
            return success;
        }


        /// <summary>
        /// Only the head of the list is tried: if it cannot apply yet it stays first and blocks the
        /// later entries, which keeps their order. Nothing runs while the battlefield is paused.
        /// </summary>
        private bool TryToApplyNextPlannedAction()
        {
            // Invalid entries are removed first so a stale head cannot block the list forever.
            CleanInvalidPlannedActions();
            bool success = false;
            if (!Battlefield.IsPaused && plannedActions.Count > 0)
            {
                ActionDescriptor action = plannedActions[0];
                if (action.CanApply())
                {
                    action.Apply();
                    RemovePlannedAction(0);
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Always raises the change event, even when the list was already empty.
        /// </summary>
        public void CleanAllPlannedAction()
        {
            plannedActions.Clear();
            SendActionPlannedChangedEvent();
        }

        /// <summary>
        /// Passing false lets a caller remove an entry and raise one event later for several
        /// changes.
        /// </summary>
        public void RemovePlannedAction(int _plannedActionIndex, bool _sendEvent = true)
        {
            plannedActions.RemoveAt(_plannedActionIndex);
            if (_sendEvent)
            {
                SendActionPlannedChangedEvent();
            }
        }

        private void SendActionPlannedChangedEvent()
        {
            OnActionPlannedChanged?.Invoke(this);
        }

        private void CleanInvalidPlannedActions()
        {
            bool hasRemovedAction = false;
            // Walks backwards so RemoveAt does not shift entries that have not been checked yet;
            // one event is sent after the loop, however many were removed.
            for (int plannedActionIndex = plannedActions.Count - 1; plannedActionIndex >= 0; plannedActionIndex--)
            {
                if (!plannedActions[plannedActionIndex].IsValid())
                {
                    plannedActions.RemoveAt(plannedActionIndex);
                    hasRemovedAction = true;
                }
            }
            if (hasRemovedAction)
            {
                SendActionPlannedChangedEvent();
            }
        }

        /// <summary>
        /// Each frame applies at most one planned action.
        /// </summary>
        protected virtual void Update()
        {
            TryToApplyNextPlannedAction();
        }
    }
}
