/*
 * Drives a docked weapon's turret visuals. It maps the dock's state machine states (Deploying,
 * Deployed, Firing, Undeploying, Undeployed) onto Animator clips and ties the release of each
 * projectile to the firing animation. InitUponWeaponLoad binds the dock and its DeployableWeapon,
 * then TryRegisterThings subscribes once, while active, to the state machine, the weapon's
 * OnFireStarted, player state changes for player docks, and battleship defeat; OnDestroy undoes
 * this. OnFireStarted sends "fire" to the state machine, and during Firing the projectileTriggered
 * guard lets Weapon.FireProjectile run only once. While the player aims with this weapon selected,
 * Update turns the turret toward the hovered gabarit or mouse point.
 */
namespace CryingSuns.Fight
{
	using CryingSuns.Tools;

	using UnityEngine;
	using UnityEngine.Assertions;

	[RequireComponent(typeof(Animator))]
	public class WeaponViz : FsmListenerBehaviour, IDefinitionSubItem, IWithPosition
	{
		[SerializeField] private Transform projectileAnchor;
		[SerializeField] private Animator animator;

		public Weapon Weapon
		{
			get
			{
				// Null before InitUponWeaponLoad and after UnRegisterThings clears
				// deployableWeapon.
				if (deployableWeapon != null)
				{
					return deployableWeapon.Weapon;
				}
				else
				{
					return null;
				}
			}
		}

		public Transform ProjectileAnchor { get => projectileAnchor; }

		/// <summary>
		/// Transform position converted into fight space by FightController.
		/// </summary>
		public Vector3 Position { get => FightController.GetFightPosition(transform.position); }

		/// <summary>
		/// Retrying here lets a weapon loaded while inactive register once it is enabled.
		/// </summary>
		private void OnEnable()
		{
			TryRegisterThings();
		}

		private void TryRegisterThings()
		{
			// hasRegisteredThings prevents duplicate subscriptions across repeated enables or
			// loads.
			if (gameObject.activeInHierarchy && dock != null && !hasRegisteredThings)
			{
				dock.RegisterToStateMachineProvider(this);

				if (deployableWeapon != null)
				{
					deployableWeapon.Weapon.OnFireStarted += OnFireStartedCb;
				}

				if (dock.Team == PlayerStatus.Team.player)
				{
					var _playerController = PlayerController.Instance;
					_playerController.OnPlayerStateChanged += OnPlayerStateChangedCb;
				}

				hasRegisteredThings = true;

				if (Battlefield.HasInstance)
				{
					var _battlefield = Battlefield.Instance;
					// The battleship for the weapon's team; when it is defeated, this viz
					// deactivates itself.
					var _enemyBattleship = _battlefield.GetBattleship(deployableWeapon.Team);
					if (_enemyBattleship != null)
					{
						_enemyBattleship.OnDefeated += OnBattleshipDefeated;
					}
				}
			}
		}

		private void UnRegisterThings()
		{
			if (hasRegisteredThings)
			{
				dock.UnRegisterFromStateMachineProvider(this, false); // degister this anyway

				if (deployableWeapon != null)
				{
					deployableWeapon.Weapon.OnFireStarted -= OnFireStartedCb;
				}

				if (Battlefield.HasInstance)
				{
					var _battlefield = Battlefield.Instance;
					var _enemyBattleship = _battlefield.GetBattleship(deployableWeapon.Team);
					if (_enemyBattleship != null)
					{
						_enemyBattleship.OnDefeated -= OnBattleshipDefeated;
					}
				}

				// After this, the Weapon property returns null.
				deployableWeapon = null;
				// Unsubscribing from player state is skipped when no PlayerController instance
				// exists.
				if (PlayerController.Instance != null)
				{
					var _playerController = PlayerController.Instance;
					_playerController.OnPlayerStateChanged -= OnPlayerStateChangedCb;
				}
				hasRegisteredThings = false;
			}
		}

		/// <summary>
		/// Resetting both orientations makes the turret start unrotated with no pending rotation.
		/// </summary>
		public void InitUponWeaponLoad(Dock _dock)
		{
			dock = _dock;
			deployableWeapon = _dock.CurrentDeployable as DeployableWeapon;
			TryRegisterThings();
			Assert.IsTrue(_dock.CurrentDeployable is DeployableWeapon, "Current deployable should be a Deployable Weapon");
			targetOrientation = Quaternion.identity;
			currentOrientation = Quaternion.identity;
		}

		private void OnBattleshipDefeated(BattleshipStateForFight _battleship)
		{
			gameObject.SetActive(false);
		}

		private void OnFiringCanceledCb(Weapon _weapon)
		{
			JumpToDeployedState();
		}

		private void JumpToDeployedState()
		{
			// Normalized time 1 jumps to the last frame of the Deployed clip.
			animator.Play("Deployed", 0, 1);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			UnRegisterThings();
		}

		private void Update()
		{
			// followMouse is set only by OnPlayerStateChangedCb, for the selected weapon in the
			// WeaponTargetSelecting state.
			if (followMouse)
			{
				if (dock.Team == PlayerStatus.Team.player)
				{
					ComputeLookAtAngleFromCellUnderMouse();
				}

				// Rotate when having to
				float _remainderAngle = Quaternion.Angle(currentOrientation, targetOrientation);
				// At 90° remaining with a 0.02 s frame: max(70 × 0.02 = 1.4, 90 × 0.02 / 0.25 =
				// 7.2) gives 7.2°. Large angles close proportionally, and below 17.5° the 70°/s
				// floor takes over.
				float _speed = Mathf.Max(MINIMUM_DEGREE_PER_SEC * Time.deltaTime, _remainderAngle * Time.deltaTime / KIND_OF_ROTATION_DURATION);
				currentOrientation = Quaternion.RotateTowards(currentOrientation, targetOrientation, _speed);
				transform.localRotation = currentOrientation;
			}
		}

		public void ComputeLookAtAngleFromPoint(Vector3 _lookAtFightPosition)
		{
			// Forward is kept on Vector3.forward and the up axis points at the target, so the
			// turret turns in the XY plane with its local up toward the point.
			targetOrientation = Quaternion.LookRotation(Vector3.forward, _lookAtFightPosition - Position);
		}

		public void ComputeLookAtAngleFromCellUnderMouse()
		{
			var _ui = PlayerController.Instance.BattleshipWeaponGabarit;
			_ui.Show(); // Show to enable raycast (doesn't work otherwise)
			// If the gabarit stays hidden after Show, the mouse ray on the battlefield plane is
			// used instead.
			if (_ui.Hidden)
			{
				ComputeLookAtAngleFromMousePosition(); // First test by raycasting cells, then when they're hidden, raycast by mouse position
			}
			else
			{
				ComputeLookAtAngleFromPoint(_ui.GabaritCenterPosition); // Default check, try Raycast hit overs
			}
		}

		public void ComputeLookAtAngleFromMousePosition()
		{
			Plane _plane = FightController.GetBattlefieldPlane();
			Ray _ray = FightController.ReferenceCamera.ScreenPointToRay(Input.mousePosition);
			// Finds the distance at which the mouse ray meets the battlefield plane, which gives
			// the 3D aim point.
			_plane.Raycast(_ray, out float _distance);
			var _mouse3dPosition = _ray.GetPoint(_distance);
			Debug.DrawLine(this.transform.position, _mouse3dPosition, Color.red);
			ComputeLookAtAngleFromPoint(_mouse3dPosition);
		}

		public void OnPlayerStateChangedCb(PlayerControllerState _state)
		{
			bool _isAimPhase = _state == PlayerControllerState.WeaponTargetSelecting;
			// The turret follows the mouse only when the player is choosing a target and this
			// dock's deployable is the selected one.
			bool _isSelectedWeapon = PlayerController.Instance.SelectedSelectable == dock.CurrentDeployable;
			followMouse = _isAimPhase && _isSelectedWeapon;
		}

		public void OnFireStartedCb(Weapon _weapon)
		{
			FiniteStateMachine.Event("fire");
		}

		/// <summary>
		/// If the animation ends before its trigger fired, the shot is released here; then the
		/// state machine gets "fireAnimationComplete".
		/// </summary>
		public void OnFiringAnimationEndedCb(bool _isCancel)
		{
			if(_isCancel || (Weapon.source != null && Weapon.target != null))
			{
				TryFireProjectile();
				Assert.IsTrue(projectileTriggered, "Projectile was not triggered by animation for " + this);
			}
			FiniteStateMachine.Event("fireAnimationComplete");
		}

		public void OnAnimationTriggeredProjectileFireCb()
		{
			Assert.IsFalse(projectileTriggered, "WeaponViz tried to fire twice :" + this);

			// A shot is released only while a Battlefield instance exists.
			if (Battlefield.HasInstance)
			{
				TryFireProjectile();
			}
		}

		public void TryFireProjectile()
		{
			if (!projectileTriggered)
			{
				projectileTriggered = true;
				Weapon.FireProjectile();
			}
		}

		[FsmListenerMethod("Firing", FsmListenerPhase.OnEntered)]
		private void OnWeaponFiringEntered(FsmListenerPhase _phase, string _state, string _fromState)
		{
			// The guard is reset for each Firing entry; the cancellation handler stays subscribed
			// only while in Firing.
			projectileTriggered = false;
			animator.Play("Firing", 0, 0);
			Weapon.OnFiringCanceled += OnFiringCanceledCb;
		}

		[FsmListenerMethod("Firing", FsmListenerPhase.OnExited)]
		private void OnWeaponFiringExited(FsmListenerPhase _phase, string _state, string _fromState)
		{
			if(Weapon != null)
			{
				Weapon.OnFiringCanceled -= OnFiringCanceledCb;
			}
		}

		[FsmListenerMethod("Deployed", FsmListenerPhase.OnEntered)]
		private void OnWeaponDeployedEntered(FsmListenerPhase _phase, string _state, string _fromState)
		{
			if(Weapon != null)
			{
				animator.Play("Deployed", 0, 1);
				// Projectiles then start from the projectile anchor.
				Weapon.source = new PositionTransform(ProjectileAnchor);
			}
		}

		[FsmListenerMethod("Deploying", FsmListenerPhase.OnUpdate)]
		private void OnWeaponDeployingUpdate(FsmListenerPhase _phase, string _state, string _fromState)
		{
			// The deploying clip is scrubbed by the dock's timer; Undeploying uses 1 minus that
			// value, so it plays in reverse.
			animator.Play("Deploying", 0, dock.TimerPercent);
		}

		[FsmListenerMethod("Undeploying", FsmListenerPhase.OnEntered)]
		private void OnWeaponUndeployingEntered(FsmListenerPhase _phase, string _state, string _fromState)
		{
			// Leaving deployment cancels any shot in progress and snaps the turret back to no
			// rotation.
			deployableWeapon.Weapon.CancelFiring();
			transform.localRotation = Quaternion.Euler(0, 0, 0);
		}

		[FsmListenerMethod("Undeploying", FsmListenerPhase.OnUpdate)]
		private void OnWeaponUndeployingUpdated(FsmListenerPhase _phase, string _state, string _fromState)
		{
			animator.Play("Undeploying", 0, 1 - dock.TimerPercent);
		}

		[FsmListenerMethod("Undeployed", FsmListenerPhase.OnEntered)]
		private void OnWeaponUndeployedEntered(FsmListenerPhase _phase, string _state, string _fromState)
		{
			animator.Play("Undeployed", 0, 0);
		}

		#region VisualRotation

		/// <summary>
		/// Minimum and proportional rotation rates used by Update.
		/// </summary>
		public const float MINIMUM_DEGREE_PER_SEC = 70;
		public const float KIND_OF_ROTATION_DURATION = 0.25f;

		private Quaternion targetOrientation;
		private Quaternion currentOrientation;
		private bool followMouse;

		#endregion VisualRotation

		private Dock dock;
		private DeployableWeapon deployableWeapon;
		private bool projectileTriggered;
		private bool hasRegisteredThings;
	}
}
