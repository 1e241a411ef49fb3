/*
 * Runs one deployable slot for a team through the undeployed, deploying, deployed and undeploying
 * states. Update advances the timers, and during undeploying the deployable may instead report its
 * own progress and completion through a callback. CanDeploy, CanUnDeploy and CanAct combine
 * damage, the squadron lock timer, breach, tutorial lock and critical recovery. The Check methods
 * store each result and raise an event only when it flips. The CurrentDeployable setter moves
 * subscriptions to the out-of-combat and weapon-readiness events, so these drive undeploying and
 * actability rechecks. DockTypeExtension maps dock types to deployable types and ship rooms.
 */
using System.Collections.Generic;

using UnityAssert = UnityEngine.Assertions.Assert;
using UnityEngine;

namespace CryingSuns
{
	using PlayerStatus;
	namespace Fight
	{

		public class Dock : ModelState<DockState>, IRemovableUpdatable, ITeamed
		{
			/// <summary>
			/// StartDeploying and StartUndeploying copy one of these into timerDuration: the long
			/// value in a fight, the short one otherwise. Update moves timerPercent by elapsed time
			/// over that duration, so 0.5 s in a fight moves it by 0.5 / 3 ≈ 0.167.
			/// </summary>
			public const float DURATION_DEPLOY					= 3f;
			public const float DURATION_DEPLOY_PREPAREONLY		= 0.3f;
			public const float DURATION_UNDEPLOY				= 3f;
			public const float DURATION_UNDEPLOY_PREPAREONLY 	= 0.3f;

			private AbstractDeployable		currentDeployable		= null;
			private float					timerDuration			= 0;
			/// <summary>
			/// Runs from 0 to 1 while deploying and from 1 back to 0 during a timed undeploy.
			/// </summary>
			private float					timerPercent			= 0;
			/// <summary>
			/// When false, the deployable runs its own undeploy and calls
			/// OnUnDeployingCompletedFromDeployable once done.
			/// </summary>
			private bool					useTimerForUnDeploying	= false;

			public readonly DeployableType	deployableType;
			public readonly DockType		dockType;
			/// <summary>
			/// Last results of CanUnDeploy and CanAct, compared on each check so that events fire
			/// only on a change.
			/// </summary>
			private bool					couldUnDeployPreviously	= false;
			private bool					couldActPreviously		= false;

			public IList<AbstractDeployable>	deployableCandidates;
			private Team						team;

			/// <summary>
			/// Counts locks started by this dock itself (StartLockTimer with _fromOtherDock false);
			/// ResetLockCount sets it back to zero.
			/// </summary>
			private float	lockCount = 0;

			private bool isBreached = false;
			private bool isRecoveringFromCritical = false;

			#region Events
			public event UnityEngine.Events.UnityAction<Dock>							OnDeployabilityChange;
			public event UnityEngine.Events.UnityAction<Dock>							OnActabilityChanged;
			public event UnityEngine.Events.UnityAction<Dock>							OnUnDeployabilityChange;
			public event UnityEngine.Events.UnityAction<Dock, AbstractDeployable>		OnDeployableDied;
			public event UnityEngine.Events.UnityAction<Dock, AbstractDeployable, AbstractDeployable>	OnDeployableChanged;
			#endregion

			#region Properties
			public AbstractDeployable	CurrentDeployable
			{
				get
				{
					return currentDeployable;
				}
				// Assigning the same instance does nothing. Otherwise the old deployable's
				// subscriptions are removed and the new one's added before OnDeployableChanged
				// reports both.
				private set
				{
					if (currentDeployable != value)
					{
						if (currentDeployable != null)
						{
							if (currentDeployable is DeployableWeapon)
								(currentDeployable as DeployableWeapon).Weapon.OnReadynessChanged -= OnWeaponReadynessChangedCb;

							currentDeployable.DeployableGenericState.OnOutOfCombat -= OnDeployableOutOfCombatCb;
						}

						var previousDeployable	= currentDeployable;
						currentDeployable		= value;

						if (currentDeployable != null)
						{
							currentDeployable.DeployableGenericState.OnOutOfCombat += OnDeployableOutOfCombatCb;

							if (currentDeployable is DeployableWeapon)
								(currentDeployable as DeployableWeapon).Weapon.OnReadynessChanged += OnWeaponReadynessChangedCb;
						}

						if (OnDeployableChanged != null)
							OnDeployableChanged(this, previousDeployable, currentDeployable);
					}
				}
			}
			/// <summary>
			/// An asynchronous undeploy reports progress from the deployable rather than from
			/// timerPercent.
			/// </summary>
			public float	TimerPercent { get { return (State == DockState.undeploying && !useTimerForUnDeploying) ? CurrentDeployable.PercentAsyncUnDeploying : timerPercent;														} }
			public bool		HasActionDelay { get { return CurrentDeployable != null ? CurrentDeployable.ActionDelay > 0 : false;															}	}
			public bool		HasAutoAction { get { return CurrentDeployable != null ? CurrentDeployable.HasAutoAction : false;																}	}
			public bool		Damaged { get; private set;																																		}
			public bool		IsAutoDeploying { get; private set;																																}
			public bool		IsDeployingOrDeployed	{ get { return State == DockState.deployed || State == DockState.deploying;			}	}
			public bool		IsUndeployingOrUndeployed	{ get { return State == DockState.undeployed || State == DockState.undeploying;	}	}

			public Team		Team { get { return team; } }

			public float		LockedTime { get; private set; }
			public float		BaseSquadronLockDuration { get; private set; }
			public float		SquadronLockFactor { get; private set; }
			/// <summary>
			/// Enemy docks add the configured extra time for each lock after the first. For example
			/// base 10, lockCount 3, extra 2 and factor 1.5 give (10 + 2 × 2) × 1.5 = 21.
			/// </summary>
			public float		SquadronLockDuration
			{
				get 
				{
					float additionalLockDuration = 0;

					if (Team == Team.enemy)
					{
						additionalLockDuration = (lockCount - 1) * GameConfig.Configuration.FightConfiguration.AdditionalEnemySquadronLockDuration;
					}

					return (BaseSquadronLockDuration + additionalLockDuration) * SquadronLockFactor;
				}
			}
			/// <summary>
			/// Goes from 0 when a lock starts toward 1 as LockedTime counts down to zero.
			/// </summary>
			public float		LockedPercent		{ get { return 1 - (LockedTime / SquadronLockDuration); }												}
			public bool		IsLocked			{ get { return LockedTime > 0; }													}

			public bool	IsBreached
			{
				get
				{
					return isBreached;
				}
				// Setting a breach restarts the current phase through ResetTimers. Clearing it
				// leaves the timers as they are.
				set
				{
					isBreached = value;
					if (isBreached)
						ResetTimers();
				}
			}

			public bool IsLockForTutorial { get; set; }
			public bool IsRecoveringFromCritical 
			{
				get
				{
					return isRecoveringFromCritical;
				}
				// Either change re-evaluates all three abilities, so listeners learn at once what
				// recovery blocks or frees.
				set
				{
					isRecoveringFromCritical = value;
					CheckDeployabilityChange();
					CheckUnDeployabilityChange();
					CheckActabilityChange();
				}
			}
			#endregion

			/// <summary>
			/// Starts true, so the first deployability event fires when CanDeploy first returns
			/// false.
			/// </summary>
			private bool		couldDeployPreviously	= true;

			/// <summary>
			/// The self-subscription to OnStateChanged is removed by Reset, which CleanUponRemoval
			/// calls.
			/// </summary>
			public Dock(IList<AbstractDeployable> _deployableCandidates, DockType _dockType, Team _team)
			{
				team = _team;
				SetDeployableCandidates(_deployableCandidates);
				dockType		= _dockType;
				deployableType	= _dockType.GetDeployableType();
				OnStateChanged += OnStateChangedCb;
			}

			public void Reset()
			{
				OnStateChanged -= OnStateChangedCb;
			}

			public void SetTimerPercent(float _percent)
			{
				timerPercent	= _percent;
			}

			/// <summary>
			/// The assert requires SetSquadronLockTime to have set a positive base first. The
			/// duration is read after lockCount is incremented, so the new lock counts toward the
			/// enemy surcharge.
			/// </summary>
			public void StartLockTimer(bool _fromOtherDock)
			{
				UnityAssert.IsTrue(BaseSquadronLockDuration > 0, "Squadron Lock time should always be greater than zero");

				if (!_fromOtherDock)
					lockCount++;
				LockedTime = SquadronLockDuration;
			}

			public void RemoveLockTimer()
			{
				LockedTime = 0;
			}

			/// <summary>
			/// dock will be locked when battle starts, this methods set lock time for this dock
			/// </summary>
			public void SetSquadronLockTime(float _baseLockTime, float _factor)
			{
				BaseSquadronLockDuration	= _baseLockTime;
				SquadronLockFactor	= _factor;
			}

			public void ResetLockCount()
			{
				lockCount = 0;
			}

			/// <summary>
			/// Captures the deployable before FinalizeUndeploying clears the slot, so
			/// OnDeployableDied receives it. In a fight the slot is emptied; outside one only the
			/// event fires.
			/// </summary>
			private void OnDeployableOutOfCombatCb(FleetUnitState _state)
			{
				AbstractDeployable	destroyed_deployable	= currentDeployable;

				if (CurrentDeployable != null && GameState.IsInFight)
					FinalizeUndeploying();

				if (OnDeployableDied != null)
					OnDeployableDied(this, destroyed_deployable);
			}

			private void OnWeaponReadynessChangedCb(Weapon _weapon)
			{
				CheckActabilityChange();
			}

			/// <summary>
			/// Every state transition can change CanAct. In exploration, while the user can act, it
			/// also schedules a save.
			/// </summary>
			private void	OnStateChangedCb(ModelState<DockState> _dock, DockState _previous, DockState _current)
			{
				CheckActabilityChange();
				if (GameState.MainScene == SceneName.Exploration && CommandCenterView.Instance.SystemViewController.UserCanAct)
				{
					GameState.ScheduleSave();
				}
			}

			/// <summary>
			/// Same pattern as the other Check methods: compute the result, compare it with the
			/// stored one, store it and raise the event only on a difference.
			/// </summary>
			private void	CheckActabilityChange()
			{
				bool actability		= CanAct();
				
				if (actability != couldActPreviously)
				{
					couldActPreviously = actability;
					if (OnActabilityChanged != null)
						OnActabilityChanged(this);
				}
			}

			public void		SetDeployableCandidates(IList<AbstractDeployable> _deployableCandidates)
				{ deployableCandidates = _deployableCandidates; }
			
			private void	CheckDeployabilityChange()
			{
				bool deployability		= CanDeploy();
				
				if (deployability != couldDeployPreviously)
				{
					couldDeployPreviously = deployability;
					if (OnDeployabilityChange != null)
						OnDeployabilityChange(this);
				}
			}

			private void	CheckUnDeployabilityChange()
			{
				bool undeployability	= CanUnDeploy();
				
				if (undeployability != couldUnDeployPreviously)
				{
					couldUnDeployPreviously = undeployability;
					if (OnUnDeployabilityChange != null)
						OnUnDeployabilityChange(this);
				}
			}

			public void	ResetDeploymentTimer()	{ timerPercent	= 0;	}

			/// <summary>
			/// Restarts the current phase: deploying returns to 0, undeploying to 1 (the full time
			/// remaining), and deployed resets the deployable's own timer.
			/// </summary>
			public void	ResetTimers()	
			{ 
				if (State == DockState.deploying)
					timerPercent	= 0;
				else if (State == DockState.undeploying)
					timerPercent	= 1;
				else if (State == DockState.deployed)
					currentDeployable.ResetTimer();

				CheckUnDeployabilityChange();
			}
			
			/// <summary>
			/// Deploying during an asynchronous undeploy cancels it. The callback is dropped and
			/// the dock jumps to deployed with the current deployable, so _deployable only receives
			/// the dockType. Otherwise _deployable takes the slot and starts deploying, and
			/// _instantaneously completes it at once.
			/// </summary>
			public void	StartDeploying(AbstractDeployable _deployable, bool _instantaneously = false, bool _isDeployingByUser = true)
			{
				_deployable.dockType = dockType;

				timerDuration = GameState.IsInFight ? DURATION_DEPLOY : DURATION_DEPLOY_PREPAREONLY;

				if (State == DockState.undeploying && !useTimerForUnDeploying)
				{
					CurrentDeployable.UnregisterOnUnitUnDeployCompleted(OnUnDeployingCompletedFromDeployable);

					ChangeState(DockState.deploying);
					ChangeState(DockState.deployed);
					timerPercent	= 1;
				}
				else
				{
					CurrentDeployable	= _deployable;
					CurrentDeployable.StartDeployingFrom(this);
					IsAutoDeploying = !_isDeployingByUser;

					ChangeState(DockState.deploying);

					if (_instantaneously)
						FinalizeDeployment();
				}
			}

			/// <summary>
			/// Returns the dock's own readiness; it can be true even when _deployable.CanDeploy()
			/// refuses and nothing starts.
			/// </summary>
			public bool TryDeploying(AbstractDeployable _deployable, bool _instantaneously = false, bool _isDeployingByUser = true)
			{
				bool couldDeploy	= CanDeploy();

				if (couldDeploy && _deployable.CanDeploy())
					StartDeploying(_deployable, _instantaneously, _isDeployingByUser);

				return couldDeploy;
			}

			/// <summary>
			/// Passing false drops only the requirement that the slot be empty; all other gates
			/// still apply.
			/// </summary>
			public bool	CanDeploy(bool _newDeployable = true)
			{
				bool canDeploy	= _newDeployable ? CurrentDeployable == null : true;

				return !Damaged && LockedTime <= 0 && !IsBreached && !IsLockForTutorial && IsUndeployingOrUndeployed && canDeploy && !IsRecoveringFromCritical;
			}

			/// <summary>
			/// The dock must be undamaged and not recovering. It then needs one of three things: a
			/// deployed action whose delay has elapsed (no delay, or ActionPercent ≥ 1), a squadron
			/// whose dock state allows a free action, or a selectable deployable with a pending
			/// action.
			/// </summary>
			public bool	CanAct()
			{
				bool			noDmg				= !Damaged;
				bool			hasDeployable		= CurrentDeployable != null;
				
				bool			hasAction			= hasDeployable && CurrentDeployable.HasAction();
				bool			dockCanActNow		= hasAction && (!HasActionDelay ? true : CurrentDeployable.ActionPercent >= 1);
				
				bool			isReady				= State == DockState.deployed;
				bool			squadronFreeAction	= hasDeployable && CurrentDeployable is DeployableSquadron && (CurrentDeployable as DeployableSquadron).DockStateAllowsFreeAction();
				bool			deployableCouldAct	= hasAction && CurrentDeployable is ISelectable && (CurrentDeployable as ISelectable).HasPendingAction;

				return noDmg && (dockCanActNow && isReady || squadronFreeAction || deployableCouldAct) && !IsRecoveringFromCritical;
			}

			public bool	CanUnDeploy()
				{ return CurrentDeployable != null && !Damaged && State != DockState.undeployed && State != DockState.undeploying && !IsRecoveringFromCritical; }

			/// <summary>
			/// Undeploying from the deploying state always uses the timer. Otherwise
			/// StartUnDeployingUnit decides: true uses the timer, false hands completion to the
			/// deployable. The timer continues from the current timerPercent, so leaving a deploy
			/// at 0.4 takes 0.4 of the duration.
			/// </summary>
			public void	StartUndeploying()
			{
				useTimerForUnDeploying		= true;
				useTimerForUnDeploying		= State == DockState.deploying || CurrentDeployable.StartUnDeployingUnit();

				if (useTimerForUnDeploying)
				{
					if (GameState.IsInFight)
						timerDuration	= DURATION_UNDEPLOY;
					else
						timerDuration	= DURATION_UNDEPLOY_PREPAREONLY;
				}
				else
					CurrentDeployable.RegisterOnUnitUnDeployCompleted(OnUnDeployingCompletedFromDeployable);

				ChangeState(DockState.undeploying);
				CheckActabilityChange();
			}

			private void OnUnDeployingCompletedFromDeployable()
			{
				if (CurrentDeployable == null)
					UnityAssert.IsTrue(false, "OnUnDeployingCompletedFromDeployable called with a null deployable for dock " + this);

				FinalizeUndeploying();
			}

			/// <summary>
			/// Forces the timer to full and deploys the unit before the state change, so state
			/// listeners see a deployed unit.
			/// </summary>
			public void	FinalizeDeployment()
			{
				timerPercent	= 1;
				CurrentDeployable.DeployUnit();
				ChangeState(DockState.deployed);
				CheckActabilityChange();
			}

			/// <summary>
			/// Requires a current deployable. The slot is cleared, which drops the subscriptions
			/// and raises OnDeployableChanged, before UnDeployUnit runs on the saved reference. The
			/// undeployed state comes last.
			/// </summary>
			public void	FinalizeUndeploying()
			{
				CurrentDeployable.UnregisterOnUnitUnDeployCompleted(OnUnDeployingCompletedFromDeployable);
				timerPercent			= 0;
				AbstractDeployable	temp	= CurrentDeployable;
				CurrentDeployable.dockType = null;
				CurrentDeployable		= null;
				temp.UnDeployUnit();
				ChangeState(DockState.undeployed);
			}

			public override string ToString()
			{
				return "[" + dockType + " dock(" + Team + ") - " + (currentDeployable != null ? currentDeployable.ToString() : "") + "]";
			}

			#region IRemovableUpdatable implementation
			public bool ShouldBeRemoved {
				get {
					return false;
				}
			}

			public event UnityEngine.Events.UnityAction<IRemovableUpdatable>	OnRemove;
			#endregion

			#region IUpdatable implementation
			/// <summary>
			/// Critical recovery freezes everything, including the lock countdown. While LockedTime
			/// stays positive no phase advances. Breach and tutorial lock pause deploy and undeploy
			/// progress only.
			/// </summary>
			public void Update (float _time)
			{
				if (isRecoveringFromCritical)
					return;

				LockedTime	-= _time;

				if (LockedTime > 0)
					return;

				switch (State)
				{
					case DockState.deploying :

						if (!IsBreached && !IsLockForTutorial)
						{
							timerPercent	+= _time / timerDuration;
							if (timerPercent >= 1)
							{
								timerPercent	= 1;
								FinalizeDeployment();
							}
						}
					break;

					case DockState.undeploying :
						if (!IsBreached && !IsLockForTutorial)
						{
							if (useTimerForUnDeploying)
							{
								timerPercent	-= _time / timerDuration;
								if (timerPercent <= 0)
								{
									timerPercent	= 0;
									FinalizeUndeploying();
								}
							}
							else
							{
								// Mirrors the deployable's asynchronous progress; completion
								// arrives through the registered callback.
								timerPercent	= CurrentDeployable.PercentAsyncUnDeploying;
							}
						}
					break;

					// A deployed unit is updated only during fights.
					case DockState.deployed :
						if (GameState.IsInFight)
							CurrentDeployable.Update(_time);
					break;
				}
			}
			#endregion

			#region IRemovableUpdatable implementation
			void IRemovableUpdatable.CleanUponRemoval ()
			{
				Reset();
			}
			#endregion
		}

		/// <summary>
		/// Support dock types map to officer deployables. An unlisted type fails the assert and
		/// falls back to officer.
		/// </summary>
		public static class DockTypeExtension
		{
			public static DeployableType	GetDeployableType(this DockType _dockType)
			{
				switch (_dockType)
				{
					case DockType.officer			: return DeployableType.officer;
					case DockType.squadron			: return DeployableType.squadron;
					case DockType.weapon			: return DeployableType.weapon;

					case DockType.supportSquadron	: return DeployableType.officer;
					case DockType.supportWeapon		: return DeployableType.officer;
					case DockType.supportHull		: return DeployableType.officer;
				}

				UnityAssert.IsTrue(false, "Unimplemented DockType " + _dockType);
				return DeployableType.officer;
			}

			/// <summary>
			/// Officer and supportSquadron docks both serve the Squadrons room. Squadron and weapon
			/// docks, like unknown types, fail the assert and fall back to Hull.
			/// </summary>
			public static BattleshipRoom GetSupportedRoom(this DockType _dockType)
			{
				switch (_dockType)
				{
					case DockType.officer			:
					case DockType.supportSquadron	: return BattleshipRoom.Squadrons;

					case DockType.supportWeapon		: return BattleshipRoom.Weapons;
					case DockType.supportHull		: return BattleshipRoom.Hull;
				}

				UnityAssert.IsTrue(false, "GetSupportedRoom: Unimplemented DockType " + _dockType);
				return BattleshipRoom.Hull;
			}
		}
	}
}
