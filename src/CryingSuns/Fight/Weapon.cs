/*
 * Runtime weapon model that times each shot as a cooldown followed by an aiming phase. Both timers
 * count "base" seconds and advance at the rate of the ReloadSpeedFactor attribute. Update runs
 * cooldown first, then aiming only while a target is set, and raises OnReadynessChanged on every
 * update while ready. StartFiring sets the target and fires at once unless async; FireProjectile
 * creates a Projectile, restarts both timers, clears the target and relays the projectile's first
 * damage report through OnDamageDealt. Flak weapons hit through a computed gabarit, a seeded
 * random subset of the projectile's cells that is re-rolled after each shot.
 */
namespace CryingSuns.Fight
{
	using CryingSuns.PlayerStatus;
	using CryingSuns.Tools;

	using System;

	using UnityEngine;
	using UnityEngine.Assertions;
	using UnityEngine.Events;

	public class Weapon : IRemovableUpdatable // Weapons are updatable to update their inherited behaviour
	{
		public readonly float baseAimingDuration;
		public readonly float baseFireBySeconds;
		public float ReadyAtTime = 0;

		public float DamageFactor { get; set; }
		public float EffectLastingFactor { get => attributes.GetValue(WeaponAttributes.EffectLastingFactor); }
		public float ReloadSpeedFactor { get => attributes.GetValue(WeaponAttributes.ReloadSpeedFactor); }
		public float BaseAimingDuration { get => baseAimingDuration; }
		public float BaseFireBySeconds { get => baseFireBySeconds; }
		/// <summary>
		/// Example: 0.5 shots per second with ReloadSpeedFactor 2 gives 1 shot per second.
		/// </summary>
		public float FireBySecond { get => ReloadSpeedFactor * baseFireBySeconds; }
		/// <summary>
		/// Cooldown is the cycle length minus the aiming time, so cooldown plus aiming equals one
		/// cycle: 0.25 shots per second with 1 s of aiming gives a 3 s cooldown.
		/// </summary>
		public float BaseCooldownDuration { get => 1f / baseFireBySeconds - baseAimingDuration; }
		public float HeatFactor { get => attributes.GetValue(WeaponAttributes.HeatFactor) * projectileData.HeatFactor; }
		public float DPS { get => FireBySecond * projectileData.damages; }
		public float BaseDPS { get => baseFireBySeconds * projectileData.damages; }
		public float BaseTimeLeftBeforeWeaponCooled { get; private set; }
		public float BaseTimeLeftBeforeAimOk { get; private set; }
		public float BaseTimeLeftBeforeFireOk { get => BaseTimeLeftBeforeWeaponCooled + BaseTimeLeftBeforeAimOk; }
		/// <summary>
		/// Converts base seconds to real seconds: 3 base seconds left at factor 1.5 leaves 2 s.
		/// </summary>
		public float TimeLeft { get => BaseTimeLeftBeforeFireOk / ReloadSpeedFactor; }
		/// <summary>
		/// Right after a normal shot both timers are full, so this equals 1; it reaches 0 when
		/// ready. CoolDownPercent clamps the value for cases above 1.
		/// </summary>
		public float TimerPercent { get => TimeLeft / FullReadynessDuration; }
		public float FullReadynessDuration { get => 1f / FireBySecond; }
		public float BaseFullReadynessDuration { get => 1f / BaseFireBySeconds; }
		public bool FireWhenPossible { get; set; }
		/// <summary>
		/// Always reports false.
		/// </summary>
		public bool ShouldBeRemoved { get => false; }
		public float CoolDownPercent { get => Mathf.Clamp01(TimerPercent); }
		/// <summary>
		/// Runs from 0 at the start of aiming to 1 when aiming is done.
		/// </summary>
		public float AimingPercent { get => 1 - Mathf.Clamp01(BaseTimeLeftBeforeAimOk / baseAimingDuration); }
		public int Range { get; private set; }
		public bool IsBoosted { get => BaseFireBySeconds < FireBySecond; }
		public bool IsDown { get => BaseFireBySeconds > FireBySecond; }
		public IWithPosition Source { get => source; }
		public DeployableWeapon DeployableWeapon { get => deployableWeapon; }
		public IFleetMember Owner { get; private set; }
		public ModifiableAttributes<WeaponAttributes> Attributes { get => attributes; }
		/// <summary>
		/// Flak weapons report the random subset held in computedGabarit; all other weapons report
		/// the projectile's full gabarit.
		/// </summary>
		public HexGabarit Gabarit
		{
			get
			{
				var _flakData = projectileData.weaponFlakBehaviour;
				if (_flakData.HasFlakImpact)
				{
					return computedGabarit;
				}
				else
				{
					return projectileData.gabarit;
				}
			}
		}

		public event UnityAction<Weapon> OnFiringCanceled;
		public event UnityAction<Weapon> OnReadynessChanged;
		public event UnityAction<Weapon> OnFireStarted;
		public event UnityAction<Weapon, Projectile> OnProjectileCreated;
		public event UnityAction<Projectile, HexCellObject> OnDamageDealt;
		public event UnityAction<IRemovableUpdatable> OnRemove;

		public IWithPosition source;
		private DeployableWeapon deployableWeapon;
		public readonly ProjectileData projectileData;
		public IWithPosition target;

		private ModifiableAttributes<WeaponAttributes> attributes = new ModifiableAttributes<WeaponAttributes>();

		public Weapon(WeaponData _definition, IFleetMember _owner, IWithPosition _source = null, DeployableWeapon _deployableWeapon = null)
		{
			baseFireBySeconds = _definition.FireBySecond;
			baseAimingDuration = _definition.AimingDuration;
			// All three factors start at a neutral 1 until modifiers change them.
			attributes.SetBaseValue(WeaponAttributes.ReloadSpeedFactor, 1);
			attributes.SetBaseValue(WeaponAttributes.HeatFactor, 1);
			attributes.SetBaseValue(WeaponAttributes.EffectLastingFactor, 1);

			projectileData = _definition.ProjectileData;

			// A new weapon starts with a full cycle to wait through, so it is not ready at
			// creation.
			BaseTimeLeftBeforeWeaponCooled = BaseCooldownDuration;
			BaseTimeLeftBeforeAimOk = baseAimingDuration;
			Range = _definition.Range;
			DamageFactor = 1;
			source = _source;
			SetOwner(_owner);
			deployableWeapon = _deployableWeapon;

			// Seeds the edge detection in Update, so ReadyAtTime records only transitions into
			// readiness.
			wasReadyToFire = IsReadyToFire();
		}

		private HexGabarit computedGabarit;
		private SeededRandomizer fightRandomizer;

		public void SetOwner(IFleetMember _owner)
		{
			Owner = _owner;
		}

		private bool wasReadyToFire;

		/// <summary>Checks if the projectile is ready (globally) to start firing</summary>
		public bool IsReadyToFire()
			=> BaseTimeLeftBeforeWeaponCooled <= Mathf.Epsilon 
			&& BaseTimeLeftBeforeAimOk <= Mathf.Epsilon
			&& ReloadSpeedFactor > 0;

		public bool HasAreaOfEffect() => projectileData.gabarit.CellCount > 1;

		/// <summary>
		/// For flak weapons, Gabarit returns computedGabarit, so this has to run before Gabarit is
		/// read; later calls reuse the same object and keep a non-empty subset.
		/// </summary>
		public void InitComputedGabarit(SeededRandomizer _randomizer)
		{
			var _flakData = projectileData.weaponFlakBehaviour;
			if (_flakData.HasFlakImpact)
			{
				if(computedGabarit == null)
				{
					computedGabarit = new HexGabarit(Array.Empty<HexGabarit.HexGabaritItem>());
				}
				this.fightRandomizer = _randomizer;
				RecomputeComputedGabaritIfNeeded();
			}
		}

		private void RecomputeComputedGabaritIfNeeded(bool _hasJustFired = false)
		{
			// A current subset is kept unless a shot was just fired or the subset is empty.
			bool _shouldKeepCurrentGabarit = !_hasJustFired && computedGabarit.CellCount > 0;
			var _flakData = projectileData.weaponFlakBehaviour;
			if (_flakData.HasFlakImpact && !_shouldKeepCurrentGabarit)
			{
				// Resets to the full pattern, then keeps NumberOfImpactedCells positions chosen
				// with the seeded fight randomizer.
				computedGabarit.SetGabaritPosition(projectileData.gabarit.Positions);
				computedGabarit.FilterRandomPositions(projectileData.weaponFlakBehaviour.NumberOfImpactedCells, fightRandomizer);
			}
		}

		public void FireProjectile()
		{
			if (target != null)
			{
				var _projectileData = projectileData;
				// A fresh HexGabarit is built, so re-rolling computedGabarit after the shot does
				// not change this projectile's area.
				_projectileData.gabarit = new HexGabarit(Gabarit.Positions);
				_projectileData.HeatFactor = HeatFactor;

				// With a null source the method asserts and returns without restarting timers or
				// clearing the target.
				if (source == null || target == null)
				{
					Assert.IsNotNull(source, "Projectile source should not be null to prevent problems");
					Assert.IsNotNull(target, "Projectile target should not be null to prevent problems");
					return; // Don't fire
				}
				else
				{
					if (source is HexCellObject && Range == 0)
					{
						_projectileData.projectileSpeed = 999f;
					}

					var _projectile = new Projectile(source, target, _projectileData, DamageFactor, this);
					_projectile.effectDurationFactor = EffectLastingFactor;

					if (FireWhenPossible)
					{
						BaseTimeLeftBeforeWeaponCooled += BaseCooldownDuration; // Ensure that cooldown is starting from the point it become available
					}
					else
					{
						BaseTimeLeftBeforeWeaponCooled = BaseCooldownDuration;
					}
					BaseTimeLeftBeforeAimOk = baseAimingDuration;

					NotifyProjectileCreation(_projectile);
					NotifyReadynessChange();
					// With the target cleared, aiming cannot advance and FireProjectile asserts
					// until StartFiring or SetTarget supplies a new one.
					target = null;
					RecomputeComputedGabaritIfNeeded(true);
				}
			}
			else { Assert.IsNotNull(target, "Weapon target must not be null owner:" + Owner + " " + source); }
		}

		private void NotifyReadynessChange()
		{
			OnReadynessChanged?.Invoke(this);
		}

		public void NotifyProjectileCreation(Projectile _projectile)
		{
			OnProjectileCreated?.Invoke(this, _projectile);
			// The handler removes itself, so only the first damage report of each projectile is
			// relayed.
			_projectile.OnDamageDealt += OnDamageDealtByProjectileCb;
		}

		private void OnDamageDealtByProjectileCb(Projectile _projectile, HexCellObject _damagedHco)
		{
			_projectile.OnDamageDealt -= OnDamageDealtByProjectileCb;
			if(OnDamageDealt != null)
			{
				OnDamageDealt(_projectile, _damagedHco);
			}
		}

		public void CancelFiring()
		{
			target = null;
			OnFiringCanceled?.Invoke(this);
			NotifyReadynessChange();
		}

		/// <summary>
		/// With _isAsync true, firing is left to the caller, as WeaponViz does from its firing
		/// animation.
		/// </summary>
		public void StartFiring(IWithPosition _target, bool _isAsync = false)
		{
			Assert.IsNotNull(_target, "Weapon target must not be null");
			target = _target;
			OnFireStarted?.Invoke(this);
			if (!_isAsync)
			{
				FireProjectile();
			}
		}

		public void Update(float _time)
		{
			if (BaseTimeLeftBeforeWeaponCooled > 0)
			{
				// Cooldown advances at ReloadSpeedFactor times real time and stops at 0.
				BaseTimeLeftBeforeWeaponCooled = Mathf.Max(0, BaseTimeLeftBeforeWeaponCooled - _time * ReloadSpeedFactor);
			}

			if (BaseTimeLeftBeforeWeaponCooled <= 0 && BaseTimeLeftBeforeAimOk > 0 && target != null)
			// Aiming timer cannot be decremented if weapon is not ready
			{
				// The aiming timer may drop below 0; IsReadyToFire accepts anything at or below
				// Epsilon. A ReloadSpeedFactor of 0 stops both timers and also fails readiness.
				BaseTimeLeftBeforeAimOk -= _time * ReloadSpeedFactor;
			}

			// OnReadynessChanged is raised on every update while ready, not only on the
			// transition.
			if (IsReadyToFire())
			{
				if (!wasReadyToFire)
				{
					wasReadyToFire = true;
					ReadyAtTime = Time.time;
				}
				NotifyReadynessChange();
			}
			else
			{
				wasReadyToFire = false;
			}

			attributes.Update(_time);
		}

		private float lastIncrementedAt;
		public void TickTimerIncrement() { lastIncrementedAt = Time.time; }
		/// <summary>
		/// True when TickTimerIncrement was called less than _delay seconds ago, measured with
		/// Time.time.
		/// </summary>
		public bool WasIncrementedRecently(float _delay) { return lastIncrementedAt > Time.time - _delay; }

		public void SetTarget(IWithPosition _target)
		{
			// Clearing the target restarts aiming, but switching straight to another target keeps
			// the aiming progress.
			if (target != _target)
			{
				target = _target;
				if (target == null)
				{
					ResetAimingTimer();
				}
			}
		}

		public void ResetTimer()
		{
			BaseTimeLeftBeforeWeaponCooled = BaseCooldownDuration;
			BaseTimeLeftBeforeAimOk = baseAimingDuration;
			NotifyReadynessChange();
		}

		public void ResetAimingTimer()
		{
			BaseTimeLeftBeforeAimOk = baseAimingDuration;
			NotifyReadynessChange();
		}

		/// <summary>
		/// Only the cooldown is skipped; the aiming phase must still run with a target set.
		/// </summary>
		public void InstantCharge()
		{
			BaseTimeLeftBeforeWeaponCooled = 0;
		}

		/// <summary> Handles cleaning up in case a weapon gets irremediable damage</summary>
		public void CleanUponRemoval()
		{
		}
	}
}
