/*
 * Wraps a BattleshipState for the length of a fight: it places the ship's hex-cell parts on the
 * battlefield grid, turns hits on those parts into room heat and hull damage, and manages fire,
 * breach and damages critical effects. It also starts dock deployments when the fight opens and
 * pushes squadron attribute modifiers onto the objects of its team. The constructor builds the
 * parts and subscribes to battleship and battlefield events, and CleanAfterFight undoes those
 * subscriptions. The expected order is construction, then InitForFight, then Update each frame,
 * then CleanUponRemoval or CleanAfterFight. Critical effect classes are looked up in a static map
 * and created through reflection.
 */
using UnityEngine;
using System.Collections.Generic;
using CryingSuns.Tools;
using UnityEngine.Events;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools.Audio;
using System;
using CryingSuns.UI;
using System.Collections.ObjectModel;
using CryingSuns.Tutorial;

namespace CryingSuns.Fight
{
	public class BattleshipStateForFight : IFleetMember, ITeamed, IRemovableUpdatable, IUpdatable
	{
		/// <summary>
		/// Compared in RefreshFightCriticitySound with the life percent of the last non-broken hull
		/// part; at 0.33 or below, 2 is added to the criticity level.
		/// </summary>
		private const double CRITICAL_LIFE_THRESOLD = 0.33;

		#region events
		public event UnityAction<BattleshipStateForFight> OnDefeated;
		public event UnityAction<BattleshipStateForFight, CriticalEffect> OnCriticalAdded;
		public event UnityAction<BattleshipStateForFight, CriticalEffect> OnCriticalRemoved;
		public event UnityAction<BattleshipStateForFight, float> OnDamageReceived;
		public event UnityAction<IRemovableUpdatable> OnRemove;
		#endregion

		#region fields and properties

		public BattleshipState BattleshipState { get; private set; }
		/// <summary>
		/// Active critical effects in the order they were added. GetFirstCriticalEffect and
		/// IsFirstOfItsType depend on this order. Each effect is also in updatableList so that it
		/// ticks.
		/// </summary>
		public readonly List<CriticalEffect> criticalEffects;
		//battle ships parts neighbours : not supposed to change during fight
		private List<HexCell> battleshipPartsNeighbors;

		/// <summary>
		/// When true at fight start, StartDeployments readies every weapon and squadron dock.
		/// Update clears it on the first unpaused frame, so OnDockDeployableChanged only honours it
		/// during the opening pause.
		/// </summary>
		public bool shouldSetDockReady;
		/// <summary>
		/// Reset to 0 by OnHullPartDestroyedCb and increased by Update.
		/// </summary>
		private float timeSinceLastHullPartLoss = 0f;
		private BossSuperPower bossSuperPower;
		public float TimeSinceLastHullPartLoss { get { return timeSinceLastHullPartLoss; } }
		public List<Dock> WeaponDocks { get { return BattleshipState.WeaponDocks; } }
		public DeployableWeapon[] DeployableWeapons { get { return BattleshipState.DeployableWeapons; } }
		public List<Dock> SquadronDocks { get { return BattleshipState.SquadronDocks; } }
		public DeployableSquadron[] DeployableSquadrons { get { return BattleshipState.DeployableSquadrons; } }
		public DeployableOfficer[] DeployableOfficers { get { return BattleshipState.DeployableOfficers; } }
		/// <summary>
		/// One modifier set shared with every same-team hex cell object. OnHcoCreatedCb attaches it
		/// to objects created later, and OnHcoRemovedCb detaches it.
		/// </summary>
		private ModifiableAttributes<HcoAttribute> SquadronsAttributesModifiers = new ModifiableAttributes<HcoAttribute>();
		public bool HasFire { get { return GetCriticalEffectCount(CriticalEffectType.fire) > 0; } }
		public bool HasBreach { get { return GetCriticalEffectCount(CriticalEffectType.breach) > 0; } }
		public bool ShouldBeRemoved { get { return !this.BattleshipState.BattleshipLife.IsAlive(); } }
		//since the battleship is composed of multiple cells
		public IList<HcoBattleshipPart> BattleshipParts { get; private set; }
		public HcoBattleshipPart HullBattleshipPart { get; private set; }
		/// <summary>
		/// Computed once from the main cells of BattleshipParts and then cached, because the parts
		/// do not move during a fight.
		/// </summary>
		public List<HexCell> BattleshipPartsNeighbors
		{
			get
			{
				if (this.battleshipPartsNeighbors == null)
				{
					List<HexCell> parts = new List<HexCell>();
					this.battleshipPartsNeighbors = new List<HexCell>();
					foreach (HcoBattleshipPart battleshipPart in this.BattleshipParts)
					{
						parts.Add(battleshipPart.MainCell);
					}
					Battlefield.Instance.HexGrid.FillWithNeighbors(parts, this.battleshipPartsNeighbors);
				}
				return this.battleshipPartsNeighbors;
			}
		}
		public BossSuperPower BossSuperPower { get { return bossSuperPower; } }

		/// <summary>
		/// Ticked by Update. It holds the boss super power, when there is one, and each added
		/// critical effect.
		/// </summary>
		public UpdatableList updatableList = new UpdatableList();

		/// <summary>
		/// Timers keyed by room. A room that was never set reads as 0 through
		/// GetRepairTimerForRoom.
		/// </summary>
		public Dictionary<BattleshipRoom, float> repairTimerByRoom = new Dictionary<BattleshipRoom, float>();

		/// <summary>
		/// Caches the music state so that the low-life audio in and out events fire only on
		/// transitions, never on every life change.
		/// </summary>
		private LifeState fightLifeState = LifeState.high;

		#endregion

		#region Constructors

		/// <summary>
		/// Builds the parts before subscribing to anything. It needs Battlefield.Instance to exist,
		/// both for the grid and for the OnHcoCreated event.
		/// </summary>
		public BattleshipStateForFight(BattleshipState _battleshipState)
		{
			this.criticalEffects = new List<CriticalEffect>();
			this.BattleshipState = _battleshipState;
			this.SetupBattleshipPart();
			this.BattleshipState.OnDefeated += OnDefeatCb;
			this.BattleshipState.BattleshipLife.OnHullPartDestroyed += OnHullPartDestroyedCb;
			this.BattleshipState.BattleshipLife.OnLifeChange += this.OnLifeChangedCb;
			this.BattleshipState.OnCriticalRecoveryStateChanged += OnCriticalRecoveryStateChangedCb;
			// Subscribed after SetupBattleshipPart has registered the ship's own parts, so those
			// parts do not pass through OnHcoCreatedCb.
			Battlefield.Instance.OnHcoCreated += this.OnHcoCreatedCb;

			if (_battleshipState.BattleshipDef.BossSuperPowerDefinition != null)
			{
				this.bossSuperPower = new BossSuperPower(_battleshipState.BattleshipDef.BossSuperPowerDefinition, this);
				this.updatableList.Add(this.bossSuperPower);
			}

			foreach (var deployableWeapon in this.DeployableWeapons)
			{
				deployableWeapon.SetOwner(this);
			}
		}
		#endregion

		/// <summary>
		/// While the squadrons room is recovering from a critical, Unmovable is set to 1 on team
		/// objects through a squadron modifier. The Has check keeps repeated events from stacking
		/// copies. When recovery ends, every modifier of that key from this source is removed.
		/// </summary>
		private void OnCriticalRecoveryStateChangedCb(BattleshipRoom _room)
		{
			if (_room == BattleshipRoom.Squadrons)
			{
				if (this.BattleshipState.IsRoomRecoveringFromCritical(BattleshipRoom.Squadrons))
				{
					if (!this.HasSquadronsModifiersFrom(HcoAttributeModifierName.SquadronCriticalRecovery, this))
					{
						this.AddSquadronsModifier(HcoAttributeModifierName.SquadronCriticalRecovery, this, HcoAttribute.Unmovable, AttributeModifierType.Set, 1f);
					}
				}
				else
				{
					this.RemoveSquadronsModifiersFrom(HcoAttributeModifierName.SquadronCriticalRecovery, this);
				}
			}
		}

		/// <summary>
		/// TryGetValue leaves timer at 0 when the room has no entry.
		/// </summary>
		public float GetRepairTimerForRoom(BattleshipRoom _room)
		{
			float timer;
			this.repairTimerByRoom.TryGetValue(_room, out timer);
			return timer;
		}

		public void SetRepairTimerForRoom(BattleshipRoom _room, float _value)
		{
			this.repairTimerByRoom[_room] = _value;
		}

		/// <summary>
		/// Dock listeners are registered before deployments start, so any deployable change from
		/// then on during the first pause reaches OnDockDeployableChanged.
		/// </summary>
		public void InitForFight()
		{
			this.BattleshipState.AuxiliarySystems.InitForFight(this);
			this.RegisterDockListener();
			this.StartDeployments();
		}


		/// <summary>
		/// Refuses heat and returns false while the room recovers from a critical. Otherwise it
		/// adds the heat and overheats the room once normalized heat reaches 1.
		/// OnTakeDamagesFromBattleshipPart reads the result to decide whether to show heat
		/// feedback.
		/// </summary>
		public bool TryAddHeat(BattleshipRoom _room, float _heat)
		{
			if (this.BattleshipState.IsRoomRecoveringFromCritical(_room) == false)
			{
				this.BattleshipState.AddRoomHeat(_room, _heat);
				if (this.BattleshipState.GetRoomHeatNormalizedPercent(_room) >= 1)
				{
					if (this.Team == Team.player)
					{
						TutorialController.TryStartTutorial (TutorialKey.heat);
					}
					OverHeat(_room);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// The first attempt offers only damages. If no choice can be added, the second attempt
		/// offers damages and fire, so a fire can still land in the room.
		/// </summary>
		public void OverHeat(BattleshipRoom _room)
		{
			bool criticalAdded = this.TryAddCriticalEffect(_room, new CriticalEffectType[] {CriticalEffectType.damages, CriticalEffectType.damages});
			if (!criticalAdded)
			{
				this.TryAddCriticalEffect(_room, new CriticalEffectType[] {CriticalEffectType.damages, CriticalEffectType.fire});
			}
		}

		public override string ToString()
		{
			return "BattleshipStateForFight_" + this.Team;
		}

		public bool IsImmuneToBattleshipWeapon (int _hullPart = -1)
		{
			return this.BattleshipState.BattleshipLife.IsImmuneToBattleshipWeapons(_hullPart);
		}

		#region deployments

		/// <summary>
		/// For each dock holding a deployable, resets the timer and starts deploying, with the
		/// impact effect only for officer docks. Next, the pre-igniter docks are readied. Last, if
		/// shouldSetDockReady is set, all weapon and squadron docks are readied.
		/// </summary>
		private void StartDeployments()
		{
			//start deployments for special dock - weapons & squadrons
			UnityAction<Dock> deployDock = (_dock) =>
			{
				if (_dock.CurrentDeployable != null)
				{
					_dock.ResetDeploymentTimer();
					//it's an officer
					bool doPlayImpactVFX = _dock.deployableType == DeployableType.officer;
					_dock.StartDeploying(_dock.CurrentDeployable, doPlayImpactVFX);
				}
			};
			UnityAction<IEnumerable<Dock>> deployDocks = (_docks) =>
			{
				foreach (Dock dock in _docks)
				{
					deployDock.Invoke(dock);
				}
			};
			deployDocks.Invoke(this.BattleshipState.SquadronDocks);
			deployDocks.Invoke(this.BattleshipState.WeaponDocks);

			// Called without a room filter, so support docks of every room start deploying.
			this.BattleshipState.ForEachSupportDock(deployDock);

			//prepare index weapons
			if (BattleshipState.HasAuxiliarySystemType(AuxiliarySystemType.PreIgniter))
			{
				foreach (Dock dock in this.WeaponDocks)
				{
					if (ShouldPreIgniteDock(dock))
					{
						this.SetDockReady(dock);
					}
				}
			}


			if (this.shouldSetDockReady)
			{
				SetDocksReady(this.WeaponDocks);
				SetDocksReady(this.SquadronDocks);
			}
		}

		/// <summary>
		/// Must cover exactly the same docks as UnRegisterDockListener, since the two are called as
		/// a pair from InitForFight and CleanAfterFight. Calling it twice adds the handler twice.
		/// </summary>
		public void RegisterDockListener()
		{
			foreach (Dock dock in this.BattleshipState.WeaponDocks)
			{
				dock.OnDeployableChanged += OnDockDeployableChanged;
			}
			foreach (Dock dock in this.BattleshipState.SquadronDocks)
			{
				dock.OnDeployableChanged += OnDockDeployableChanged;
			}
			foreach (Dock dock in this.BattleshipState.GetSupportDocksOfRoom(BattleshipRoom.Hull))
			{
				dock.OnDeployableChanged += OnDockDeployableChanged;
			}
			foreach (Dock dock in this.BattleshipState.GetSupportDocksOfRoom(BattleshipRoom.Squadrons))
			{
				dock.OnDeployableChanged += OnDockDeployableChanged;
			}
			foreach (Dock dock in this.BattleshipState.GetSupportDocksOfRoom(BattleshipRoom.Weapons))
			{
				dock.OnDeployableChanged += OnDockDeployableChanged;
			}
		}

		public void UnRegisterDockListener()
		{
			foreach (Dock dock in this.BattleshipState.WeaponDocks)
			{
				dock.OnDeployableChanged -= OnDockDeployableChanged;
			}
			foreach (Dock dock in this.BattleshipState.SquadronDocks)
			{
				dock.OnDeployableChanged -= OnDockDeployableChanged;
			}
			foreach (Dock dock in this.BattleshipState.GetSupportDocksOfRoom(BattleshipRoom.Hull))
			{
				dock.OnDeployableChanged -= OnDockDeployableChanged;
			}
			foreach (Dock dock in this.BattleshipState.GetSupportDocksOfRoom(BattleshipRoom.Squadrons))
			{
				dock.OnDeployableChanged -= OnDockDeployableChanged;
			}
			foreach (Dock dock in this.BattleshipState.GetSupportDocksOfRoom(BattleshipRoom.Weapons))
			{
				dock.OnDeployableChanged -= OnDockDeployableChanged;
			}
		}

		/// <summary>
		/// The first N weapon docks are pre-ignited, where N is the number of pre-igniter systems.
		/// With two pre-igniters and weapon docks [A, B, C], A (index 0) and B (index 1) qualify
		/// and C (index 2) does not. A dock missing from WeaponDocks gets -1 and fails.
		/// </summary>
		public bool ShouldPreIgniteDock(Dock _dock)
		{
			int preIgniterCount = BattleshipState.AuxiliarySystemTypeCount(AuxiliarySystemType.PreIgniter);
			int dockIndex = BattleshipState.WeaponDocks.IndexOf(_dock);
			return 
				_dock.dockType == DockType.weapon && 
				dockIndex != - 1 && 
				preIgniterCount > 0 && 
				dockIndex < preIgniterCount;
		}

		/// <summary>
		/// Acts only during the battlefield's first pause. Because &amp;&amp; binds tighter than
		/// ||, shouldSetDockReady gates only weapon and hull docks, while pre-ignited weapon docks
		/// and every support dock are readied whatever the flag.
		/// </summary>
		public void OnDockDeployableChanged(Dock _dock, AbstractDeployable _previousDdeployable, AbstractDeployable _currentDeployable)
		{
			if (Battlefield.Instance.isDuringFirstPause)
			{
				bool isSupportDock = _dock.dockType == DockType.supportHull || _dock.dockType == DockType.supportSquadron || _dock.dockType == DockType.supportWeapon;
				if (this.shouldSetDockReady && (_dock.dockType == DockType.weapon || _dock.dockType == DockType.hull) || ShouldPreIgniteDock(_dock) || isSupportDock)
				{
					this.SetDockReady(_dock);
				}
			}
		}
		#endregion

		public float GetTotalLife()
		{
			return this.BattleshipState.BattleshipLife.GetTotalHullLife();
		}

		public bool IsBoss()
		{
			return this.BattleshipState.IsBoss();
		}

		/// <summary>
		/// Runs the fight cleanup first and only then raises OnRemove, so holders that drop the
		/// ship see it already unsubscribed.
		/// </summary>
		public void CleanUponRemoval()
		{
			this.CleanAfterFight();
			if (this.OnRemove != null)
			{
				this.OnRemove.Invoke(this);
			}
		}

		/// <summary>
		/// Counts officers with the given ability in the room's support docks, but only those that
		/// are deployed and whose dock is not recovering from a critical.
		/// </summary>
		public int GetEnabledOfficerAbilityCount(OfficerAbilityType _abilityType, BattleshipRoom _room)
		{
			int count = 0;
			foreach (Dock dock in this.BattleshipState.GetSupportDocksOfRoom(_room))
			{
				var officer = dock.CurrentDeployable as DeployableOfficer;
				if (officer != null && officer.OfficerAbilityType == _abilityType && dock.State == DockState.deployed && dock.IsRecoveringFromCritical == false)
				{
					count++;
				}
			}
			return count;
		}

		public bool HasEnabledOfficerAbility(OfficerAbilityType _abilityType, BattleshipRoom _room)
		{
			return GetEnabledOfficerAbilityCount(_abilityType, _room) > 0;
		}

		#region callbacks on battleship

		/// <summary>
		/// Player ship only. Compares the cached state with IsLowLife and triggers the audio event
		/// just when they differ. The persistent RootScene flag is left untouched in confined mode.
		/// </summary>
		public void OnLifeChangedCb(BattleshipLife _bsLife, float _amount)
		{
			if (Team == Team.player)
			{
				bool isLowLife = fightLifeState == LifeState.low;
				bool needsLowLife = _bsLife.IsLowLife();

				if (isLowLife && !needsLowLife)
				{
					fightLifeState = LifeState.high;
					if (!RootScene.GameInConfinedMode) // filter to prevent side-effect from tutorial
						RootScene.Instance.fightMusicStuckInLowMode = false;
					//we don't need low HP music right now, exit low HP mode
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Fight_LowLife_State_Out);

				}
				else if (!isLowLife && needsLowLife)
				{
					fightLifeState = LifeState.low;
					//we enter in low HP mode
					if (!RootScene.GameInConfinedMode) // filter to prevent side-effect from tutorial
						RootScene.Instance.fightMusicStuckInLowMode = true;
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Fight_LowLife_State_In);
				}
			}
		}

		/// <summary>
		/// Every hull part loss resets the timer. The rest runs only if the ship survives: an audio
		/// event, removal of all fires, repelling nearby squadrons, and the hull tutorial for the
		/// player.
		/// </summary>
		public void OnHullPartDestroyedCb(BattleshipLife _battleshipLife, int _hullPartIndex)
		{
			this.timeSinceLastHullPartLoss = 0f;
			if (_battleshipLife.IsAlive())
			{
				if (this.Team == Team.player)
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightBattleshipHullPartDestroyedPlayer);
				}
				else
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightBattleshipHullPartDestroyedEnemy);
				}
				//remove fire
				while (this.HasCriticalEffect(CriticalEffectType.fire))
				{
					this.RemoveCriticalEffect(CriticalEffectType.fire);
				}
				//repel squadron
				this.RepelSquadrons();

				//Start hull part destroyed tutorial
				if (GameState.IsInFight && Team == Team.player)
				{
					TutorialController.TryStartTutorial(TutorialKey.hull, 0.5f);
				}
			}
		}
		#endregion

		#region crtitical effects

		/// <summary>
		/// Matches by reference against the active list.
		/// </summary>
		public bool HasCriticalEffect(CriticalEffect _criticalEffect)
		{
			foreach (CriticalEffect ce in this.criticalEffects)
			{
				if (ce == _criticalEffect)
				{
					return true;
				}
			}
			return false;
		}

		//wildcard
		public bool HasCriticalEffect(CriticalEffectType? _type = null, BattleshipRoom? _room = null)
		{
			// A null argument matches any type or any room, so HasCriticalEffect() is true
			// whenever any effect is active.
			return GetCriticalEffectCount(_type, _room) > 0;
		}

		/// <summary>
		/// Counts distinct effect types in one room. For example, two fires and a breach in the
		/// same room give 2. The pooled list is freed before returning.
		/// </summary>
		public int GetDifferentCriticalEffectCount(BattleshipRoom _room)
		{
			List<CriticalEffectType> countedTypes = PoolList<CriticalEffectType>.Reserve();
			for (int i = 0; i < this.criticalEffects.Count; i++)
			{
				//filter on a type per room
				if (this.criticalEffects[i].battleshipRoom == _room)
				{
					CriticalEffect criticalEffect = this.criticalEffects[i];
					//count the effect of this type only once
					countedTypes.EAddUnique(criticalEffect.type);
				}
			}
			int count = countedTypes.Count;
			PoolList<CriticalEffectType>.Free(countedTypes);
			return count;
		}

		/// <summary>
		/// Null filters act as wildcards. For example, GetCriticalEffectCount(fire) counts fires in
		/// all rooms, and passing no arguments counts every effect.
		/// </summary>
		public int GetCriticalEffectCount(CriticalEffectType? _type = null, BattleshipRoom? _room = null)
		{
			int count = 0;
			foreach (CriticalEffect criticalEffect in this.criticalEffects)
			{
				bool isType = !_type.HasValue || criticalEffect.type == _type;
				bool isInRoom = !_room.HasValue || criticalEffect.battleshipRoom == _room;

				if (isType && isInRoom )
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// True only when _critical is the earliest entry of its type in its room. If no entry
		/// shares its type and room, it asserts and returns false.
		/// </summary>
		public bool IsFirstOfItsType(CriticalEffect _critical)
		{
			foreach (CriticalEffect criticalEffect in this.criticalEffects)
			{
				if (criticalEffect.type == _critical.type && _critical.battleshipRoom == criticalEffect.battleshipRoom)
				{
					return criticalEffect == _critical;
				}
			}
			UnityEngine.Assertions.Assert.IsTrue (false, "Calling IsFirstOfItsType with a critical not in battleship for fight "); 
			return false;
		}

		/// <summary>
		/// Returns the earliest match in list order, or null when nothing matches.
		/// </summary>
		public CriticalEffect GetFirstCriticalEffect(CriticalEffectType? _type = null, BattleshipRoom? _room = null)
		{
			foreach (CriticalEffect criticalEffect in this.criticalEffects)
			{
				bool isType = !_type.HasValue || criticalEffect.type == _type;
				bool isInRoom = !_room.HasValue || criticalEffect.battleshipRoom == _room;

				if (isType && isInRoom)
				{
					return criticalEffect;
				}
			}
			return null;
		}

		public bool TryAddRandomCriticalEffect()
		{
			// Offers every CriticalEffectType value; each one still has to pass its class's
			// CanBeAddedTo check.
			CriticalEffectType[] allPossiblities = (CriticalEffectType[])Enum.GetValues(typeof(CriticalEffectType));
			return this.TryAddCriticalEffect(allPossiblities);
		}

		/// <summary>
		/// Picks a random room other than None in which at least one of the types can be added,
		/// using the battlefield's shared SeededRandomizer. The room predicate writes
		/// availableCriticalEffectType while testing, and the add relies on that variable holding
		/// the type picked for the chosen room.
		/// </summary>
		public bool TryAddCriticalEffect(params CriticalEffectType[] _possibleTypes)
		{
			CriticalEffectType availableCriticalEffectType = CriticalEffectType.damages; //default value, biased with damages
			BattleshipRoom[] allRooms = (BattleshipRoom[])Enum.GetValues(typeof(BattleshipRoom));

			SeededRandomizer randomizer = Battlefield.Instance.randomizer;
			BattleshipRoom room;
			if (allRooms.ETryPickOneWithCondition(randomizer, out room, (BattleshipRoom _room) =>
			{
				Predicate<CriticalEffectType> canApply = (CriticalEffectType _effectType) =>
				{
					return this.CriticalEffectCanBeAdded(_effectType, _room);
				};
				return _room != BattleshipRoom.None && _possibleTypes.ETryPickOneWithCondition(randomizer, out availableCriticalEffectType, canApply);
			}))
			{
				this.AddCriticalEffect(room, availableCriticalEffectType);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same selection as the overload above, but in a fixed room. Returns false when no offered
		/// type passes CanBeAddedTo there.
		/// </summary>
		public bool TryAddCriticalEffect(BattleshipRoom _room, params CriticalEffectType[] _possibleTypes)
		{
			CriticalEffectType availableCriticalEffectType = CriticalEffectType.damages; //default value, biased with damages
			SeededRandomizer randomizer = Battlefield.Instance.randomizer;

			Predicate<CriticalEffectType> canApply = (CriticalEffectType _effectType) =>
			{
				return this.CriticalEffectCanBeAdded(_effectType, _room);
			};
			if (_possibleTypes.ETryPickOneWithCondition(randomizer, out availableCriticalEffectType, canApply))
			{
				this.AddCriticalEffect(_room, availableCriticalEffectType);
				return true;
			}
			return false;
		}
			
		/// <summary>
		/// Builds the effect through reflection from the type map, then registers it.
		/// </summary>
		public void AddCriticalEffect(BattleshipRoom _room, CriticalEffectType _type)
		{
			CriticalEffect effect = this.CreateCritical(_room, _type);
			this.AddCriticalEffect(effect);
		}

		/// <summary>
		/// Order of steps: tick list, active list, Activate, audio, officer reactions, tutorial,
		/// dock lock, event, room notification. OnCriticalAdded listeners therefore see the effect
		/// already listed and active.
		/// </summary>
		private void AddCriticalEffect(CriticalEffect _effect)
		{
			this.updatableList.Add(_effect);
			this.criticalEffects.Add(_effect);
			_effect.Activate();
			if (this.Team == Team.player)
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightBattleshipCriticalAddedPlayer);
				// only trigger it for the local player
				this.RefreshFightCriticitySound();
			}
			else
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightBattleshipCriticalAddedEnemy);
			}

			// Filtered by the effect's room, so only officers docked in the affected room react.
			this.BattleshipState.ForEachSupportDock(_dock =>
			{
				if (_dock.CurrentDeployable != null)
				{
					(_dock.CurrentDeployable as DeployableOfficer).ReactToCritical(_effect);
				}
			}, _effect.battleshipRoom);

			if (this.Team == Team.player)
			{
				//Start critical hits tutorial
				TutorialController.TryStartTutorial(TutorialKey.critical, 1f);
			}
			// Locks the room's docks for critical recovery. The state's recovery events then drive
			// OnCriticalRecoveryStateChangedCb.
			this.BattleshipState.LockDockForCriticalRecovery(_effect.battleshipRoom);

			if (this.OnCriticalAdded != null)
			{
				this.OnCriticalAdded.Invoke(this, _effect);
			}

			BattleshipState.NotifyRoomStateChange(_effect.battleshipRoom);

		}

		/// <summary>
		/// Level = number of active criticals, plus 2 when the last intact hull part is at 33% or
		/// below, or when the ship is dead, since lifeState then stays 0. For example, one critical
		/// with a hull part at 30% gives 3, which is High. A sound is triggered only when the level
		/// changes, and level 0 triggers none.
		/// </summary>
		private void RefreshFightCriticitySound()
		{
			float lifeState = 0f;
			int criticalCount = this.criticalEffects.Count;
			if (this.BattleshipState.BattleshipLife.IsAlive())
			{
				int lastActiveHullPartIndex = this.BattleshipState.BattleshipLife.GetLastNonBrokenHullPartIndex();
				lifeState = this.BattleshipState.BattleshipLife.GetHullPartLifePercent(lastActiveHullPartIndex);
			}
			if (lifeState <= CRITICAL_LIFE_THRESOLD)
			{
				criticalCount += 2;
			}
			if (criticalCount != this.currentFightCriticityLevel)
			{
				this.currentFightCriticityLevel = criticalCount;
				if (criticalCount == 1)
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightCriticityLow);
				}
				else if (criticalCount == 2)
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightCriticityMedium);
				}
				else if (criticalCount >= 3)
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightCriticityHigh);
				}
			}
		}

		/// <summary>
		/// Last level computed by RefreshFightCriticitySound; starts at 0.
		/// </summary>
		private int currentFightCriticityLevel;

		/// <summary>
		/// Calls the public static CanBeAddedTo method of the mapped class, with (this, room)
		/// written into the shared static argument array just before the call.
		/// </summary>
		private bool CriticalEffectCanBeAdded(CriticalEffectType _type, BattleshipRoom _room)
		{
			criticalEffectAdditionMethodCallParms[0] = this;
			criticalEffectAdditionMethodCallParms[1] = _room;
			return (bool)criticalEffectTypeMap[_type].GetMethod("CanBeAddedTo", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Invoke(null, criticalEffectAdditionMethodCallParms);
		}

		/// <summary>
		/// Invokes the mapped class's constructor taking (BattleshipStateForFight, BattleshipRoom),
		/// with the same argument array refilled with (this, room).
		/// </summary>
		private CriticalEffect CreateCritical(BattleshipRoom _room, CriticalEffectType _type)
		{
			criticalEffectAdditionMethodCallParms[0] = this;
			criticalEffectAdditionMethodCallParms[1] = _room;
			return (CriticalEffect)criticalEffectTypeMap[_type].GetConstructor(criticalEffectConstructorParms).Invoke(criticalEffectAdditionMethodCallParms);
		}

		public void RemoveAllCriticalEffects()
		{
			// Walks backward so that removing entries does not shift the ones still to visit.
			for (int i = this.criticalEffects.Count - 1; i >= 0; i--)
			{
				CriticalEffect criticalEffect = this.criticalEffects[i];
				RemoveCriticalEffect(criticalEffect);
			}
		}

		/// <summary>
		/// Removes only the first effect matching the filters, as found by GetFirstCriticalEffect.
		/// </summary>
		public void RemoveCriticalEffect(CriticalEffectType? _criticalEffect = null, BattleshipRoom? _room = null)
		{
			CriticalEffect effect = this.GetFirstCriticalEffect(_criticalEffect, _room);
			this.RemoveCriticalEffect(effect);
		}

		/// <summary>
		/// The effect leaves the list before Deactivate runs, so during Deactivate,
		/// HasCriticalEffect on it is already false.
		/// </summary>
		public void RemoveCriticalEffect(CriticalEffect _criticalEffect)
		{
			this.criticalEffects.Remove(_criticalEffect);
			_criticalEffect.Deactivate();
			if (this.Team == Team.player)
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightBattleshipCriticalRemovedPlayer);

				this.RefreshFightCriticitySound();
			}
			else
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightBattleshipCriticalRemovedEnemy);
			}

			if (this.OnCriticalRemoved != null)
			{
				this.OnCriticalRemoved.Invoke(this, _criticalEffect);
			}
			this.BattleshipState.NotifyRoomStateChange(_criticalEffect.battleshipRoom);
		}

		/// <summary>
		/// Every type that can be created or checked must appear here; a missing key makes the
		/// Dictionary indexer throw KeyNotFoundException.
		/// </summary>
		private static Dictionary <CriticalEffectType, Type> criticalEffectTypeMap = new Dictionary<CriticalEffectType, Type>
		{
			{CriticalEffectType.damages, typeof(CriticalEffectDamages) },
			{CriticalEffectType.breach, typeof(CriticalEffectBreach) },
			{CriticalEffectType.fire, typeof(CriticalEffectFire) }
		};

		/// <summary>
		/// Scratch argument array reused by every reflection call to avoid allocating; each call
		/// overwrites both slots before use.
		/// </summary>
		private static object[] criticalEffectAdditionMethodCallParms = new object[2];
		private static Type[] criticalEffectConstructorParms = new Type[] { typeof(BattleshipStateForFight), typeof(BattleshipRoom) };
		#endregion


		/// <summary>
		/// Undoes every subscription made in the constructor and InitForFight. The battlefield
		/// check covers teardown after it is gone.
		/// </summary>
		public void CleanAfterFight()
		{
			if (Battlefield.HasInstance)
			{
				Battlefield.Instance.OnHcoCreated -= this.OnHcoCreatedCb;
			}
			this.BattleshipState.OnDefeated -= OnDefeatCb;
			this.BattleshipState.BattleshipLife.OnHullPartDestroyed -= OnHullPartDestroyedCb;
			this.BattleshipState.BattleshipLife.OnLifeChange -= this.OnLifeChangedCb;
			this.BattleshipState.OnCriticalRecoveryStateChanged -= this.OnCriticalRecoveryStateChangedCb;
			this.BattleshipState.AuxiliarySystems.CleanAfterFight();
			this.UnRegisterDockListener();
			//remove critical effects
			int previousCriticalCount = this.criticalEffects.Count;
			// Removes effects from the front. The guard asserts and stops if a removal leaves the
			// count at the value it had before the loop began.
			while (this.criticalEffects.Count > 0)
			{
				this.RemoveCriticalEffect(this.criticalEffects[0]);
				//check if something went wrong, avoid an infinite loop
				if (previousCriticalCount == this.criticalEffects.Count)
				{
					UnityEngine.Assertions.Assert.IsFalse(true, "Unable to remove a critical effect, avoiding infinite loop.");
					break;
				}
			}
			//make some clean between different fights
			if (this.BattleshipState.BattleshipLife.IsAlive())
			{
				this.BattleshipState.CleanAfterFight();
			}
		}

		/// <summary>
		/// Uses the same placement as SetupBattleshipPart: enemies use the inverted gabarit
		/// anchored at the grid's top-right, and the player uses the normal gabarit anchored at the
		/// bottom-left.
		/// </summary>
		public void FillWithPossibleBattleshipPartsCoords(List<Coords> _cellsToFill)
		{
			HexGabarit gabarit;
			Coords baseCoords;

			if(this.BattleshipState.Team == Team.enemy)
			{
				gabarit = this.BattleshipState.BattleshipDef.GridPositions.Inverted;
				baseCoords = Battlefield.Instance.HexGrid.TopRightCoords;
			}
			else
			{
				gabarit = this.BattleshipState.BattleshipDef.GridPositions;
				baseCoords = Battlefield.Instance.HexGrid.BottomLeftCoords;
			}
			gabarit.FillWithCoordsFrom(baseCoords, _cellsToFill);
		}

		#region private
		/// <summary>
		/// For every squadron of all teams, finds the closest part cell within
		/// HullDestructionRepelReach and repels the squadron from it. For example, with reach 2, a
		/// squadron at distance 1 from one part and 3 from another is pushed from the first; a
		/// squadron at 3 from every part is left alone.
		/// </summary>
		private void RepelSquadrons()
		{
			ReadOnlyCollection<IUpdatable> squadrons = Battlefield.Instance.GetReadOnlyList<HcoSquadron>(Team.all);
			if (squadrons != null)
			{
				FightConfiguration fightConfiguration = GameConfig.Configuration.FightConfiguration;
				foreach (HcoSquadron squadron in squadrons)
				{
					int minDistance = int.MaxValue;
					HexCell cellRepelFrom = null;
					//only nearest enemies
					foreach (HcoBattleshipPart battleshipPart in this.BattleshipParts)
					{
						HexCell neighbour = battleshipPart.MainCell;
						int distance = neighbour.Distance(squadron.MainCell);
						// Strict < keeps the first part found when two are at the same distance.
						if (distance < minDistance && distance <= fightConfiguration.HullDestructionRepelReach)
						{
							cellRepelFrom = neighbour;
							minDistance = distance;
						}
					}
					//repel squadron if one battleship part is close
					if (cellRepelFrom != null)
					{
						Execute();
						void Execute()
						{
							float delay;
							// The repel duration depends on the team of the ship that lost the
							// hull part, not on the squadron's team.
							if (this.Team == Team.player)
							{
								delay = fightConfiguration.HullDestructionRepelDurationPlayer;
							}
							else
							{
								delay = fightConfiguration.HullDestructionRepelDurationEnemy;
							}

							squadron.TryRepelFrom(cellRepelFrom, fightConfiguration.HullDestructionRepelStrength, delay);
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates one part per gabarit cell. A part gets the room equal to its index when the
		/// config flag is on and the index is a defined BattleshipRoom, and gets None otherwise.
		/// With the flag off, no part gets Hull, so HullBattleshipPart stays null.
		/// </summary>
		private void SetupBattleshipPart()
		{
			HexGabarit gabarit;
			Coords baseCoords;

			if (this.BattleshipState.Team == Team.enemy)
			{
				gabarit = this.BattleshipState.BattleshipDef.GridPositions.Inverted;
				baseCoords = Battlefield.Instance.HexGrid.TopRightCoords;
			}
			else
			{
				gabarit = this.BattleshipState.BattleshipDef.GridPositions;
				baseCoords = Battlefield.Instance.HexGrid.BottomLeftCoords;
			}
			this.BattleshipParts = new HcoBattleshipPart[gabarit.CellCount];
			for (int i = 0; i < gabarit.CellCount; i++)
			{
				Coords coords = gabarit.Positions[i].ToGlobalCoords(baseCoords);
				HexCell currentCell = Battlefield.Instance.HexGrid.EnsureCellAt(coords);
				BattleshipRoom battleshipRoom = BattleshipRoom.None; //Should not be used by player, only used for enemy feedback display
				if (GameConfig.Configuration.FightConfiguration.SetRoomOnBattleshipPart && Enum.IsDefined(typeof(BattleshipRoom), i)) battleshipRoom = (BattleshipRoom)i; //we make the assumption that the tilemap coordinates match the enum values (e.g. hull = 0...)
				HcoBattleshipPart battleshipPart = new HcoBattleshipPart(this.BattleshipState.Team, battleshipRoom);

				if (battleshipRoom == BattleshipRoom.Hull)
				{
					this.HullBattleshipPart = battleshipPart;
				}
				battleshipPart.SetPosition(currentCell);
				// Registered with the battlefield before the constructor subscribes to
				// OnHcoCreated.
				Battlefield.Instance.HcoCreated(battleshipPart);
				// Every part reports hits to OnTakeDamagesFromBattleshipPart, which is how damage
				// on any cell reaches the shared life and heat.
				battleshipPart.OnTakingDamages += this.OnTakeDamagesFromBattleshipPart;
				this.BattleshipParts[i] = battleshipPart;
			}
		}

		private void OnDefeatCb(BattleshipState _battleshipState)
		{
			if (this.OnDefeated != null)
			{
				this.OnDefeated.Invoke(this);
			}
		}

		//damages notification
		private void OnTakeDamagesFromBattleshipPart(HexCellObject _hco, float _damages, IDamageSource _source)
		{
			Weapon w = _source is Projectile
				? (_source as Projectile).WeaponOrigin
				: null;
			bool droppedByPlayer = w != null && w.Owner is HexCellObject;
			if (BattleshipState.BattleshipLife.IsAlive() && !(droppedByPlayer && BattleshipState.BattleshipLife.HasLostHullAfter((_source as Projectile).CreatedAt)))
			{
				HcoBattleshipPart hcoBattle = _hco as HcoBattleshipPart;
				float heat = _source != null ? _source.HeatFactor : 1;
				float heatToAdd = (_damages * heat);
				bool canReceiveDamages = this.TryAddHeat(hcoBattle.BattleshipRoom, heatToAdd);
				if (canReceiveDamages)
				{
					//just display heat
					ShowHeatFeedback(heatToAdd, _hco.Position);
				}
				this.TakeDamages(_damages, _source);

				if (this.Team == Team.player)
				{
					this.RefreshFightCriticitySound();
				}

				if (OnDamageReceived != null)
				{
					OnDamageReceived.Invoke(this, _damages);
				}
			}
		}

		/// <summary>
		/// Zero heat shows nothing. Positive heat shows with a "+" sign and the Negative color, and
		/// other values are Neutral. The icon sprite is fetched from the prefab on every call.
		/// </summary>
		private void ShowHeatFeedback(float heat, Vector3 _position)
		{
			if (heat != 0f)
			{
				string text = heat > 0 ? "+" + heat.ToString() : heat.ToString();
				FeedbackColorType feedbackType = heat > 0 ? FeedbackColorType.Negative : FeedbackColorType.Neutral;
				Sprite heatSprite = GameConfig.ProdDefinitions.Prefabs.GetGameObject("Heat-icon").GetComponent<UnityEngine.UI.Image>().sprite;
				if (Battlefield.HasInstance)
				{
					Battlefield.Instance.RequireDisapearingTextAndIcon(_position, text, heatSprite, feedbackType);
				}
			}
		}
		#endregion

		#region battleship life management

		public bool CanHeal()
		{
			return this.BattleshipState.BattleshipLife.CanBeIncreased();
		}

		/**
         * \brief decrease life
         * returns false if no parts remain
         */
		public bool TakeDamages(float _amount, IDamageSource _source = null)
		{
			// Negates the amount, so callers pass positive damage.
			return this.BattleshipState.BattleshipLife.ChangeBy(-_amount, _source);
		}

		public void Heal(float _amount)
		{
			this.BattleshipState.BattleshipLife.ChangeBy(_amount);
		}
		#endregion

		/// <summary>
		/// Ticks the criticals and the boss power. The ready flag is dropped on the first unpaused
		/// frame, which ends the opening-pause readying.
		/// </summary>
		public void Update(float _deltaTime)
		{
			this.updatableList.Update(_deltaTime);
			this.timeSinceLastHullPartLoss += _deltaTime;
			
			if (!Battlefield.IsPaused && shouldSetDockReady)
			{
				shouldSetDockReady = false;
			}
		}


		/// <summary>
		/// Empty docks are skipped. Hull docks have their timer set to 0.999 instead of deploying.
		/// Other docks start deploying with the impact effect and are instantly charged.
		/// </summary>
		public void SetDockReady(Dock _readyDock)
		{
			if (_readyDock.CurrentDeployable != null)
			{
				if (_readyDock.dockType == DockType.hull)
				{
					_readyDock.SetTimerPercent(0.999f);
				}
				else
				{
					_readyDock.StartDeploying(_readyDock.CurrentDeployable, true);
					_readyDock.CurrentDeployable.InstantCharge();
				}
			}
		}

		/// <summary>
		/// Null means the weapon and squadron docks; support docks are never included here.
		/// </summary>
		public void SetDocksReady(List<Dock> _readyDocks = null)
		{
			if (_readyDocks != null)
			{
				foreach (Dock dock in _readyDocks)
				{
					this.SetDockReady(dock);
				}
			}
			else
			{
				this.SetDocksReady(this.WeaponDocks);
				this.SetDocksReady(this.SquadronDocks);
			}

		}

		/// <summary>
		/// Collects the cells FillWithNeighbors returns around each part that hold neither a
		/// battleship part of any team nor an enemy squadron. Each cell is added once. The result
		/// is ordered by Y descending, then X ascending.
		/// </summary>
		public HexCellGroup GetFrontierWithoutEnemy()
		{
			HexCellGroup frontier = new HexCellGroup();
			List<HexCell> neighbors = PoolList<HexCell>.Reserve();
			foreach (HcoBattleshipPart battleshipPart in this.BattleshipParts)
			{
				battleshipPart.MainCell.FillWithNeighbors(neighbors, 1, 1);
				foreach (HexCell neighbor in neighbors)
				{
					if (!frontier.Contains(neighbor))
					{
						bool isFrontiere = true;
						if (neighbor.IsOccupied())
						{
							foreach(HexCellObject occupant in neighbor.GetOccupants())
							{
								if (occupant is HcoBattleshipPart)
								{
									isFrontiere = false;
									break;
								}
								else if (occupant is HcoSquadron && this.Team.IsEnemyOf(occupant.Team))
								{
									isFrontiere = false;
									break;
								} 
							}
						}
						if (isFrontiere)
						{
							frontier.Add(neighbor);
						}
					}
				}
			}
			frontier.Sort((_cell1, _cell2) =>
			{
				// For example, cells (2,5), (1,5) and (0,4) sort as (1,5), (2,5), (0,4).
				if (_cell1.Y == _cell2.Y) return _cell1.X - _cell2.X;
				else return _cell2.Y - _cell1.Y;
			});
			PoolList<HexCell>.Free(neighbors);
			return frontier;
		}

		#region IFleetMember

		public Team Team { get { return this.BattleshipState.Team; } }
		public string Name { get { return string.Format("Battleship {0}", Team); } }

		/// <summary>
		/// These fleet-member answers describe the ship as a stationary member with no target, no
		/// path and no main cell.
		/// </summary>
		public bool IsIdle()
		{
			return true;
		}

		public bool HasTarget()
		{
			return false;
		}

		public bool IsTargetedByEnemiesFromRange()
		{
			return this.EnemiesTargetingMeFromRange.Count > 0;
		}

		public bool IsTargetedByEnemiesFromMelee()
		{
			return this.EnemiesTargetingMeFromMelee.Count > 0;
		}

		public bool HasAPathToFollow()
		{
			return false;
		}

		public HexCell GetMainCell()
		{
			return null;
		}

		public HexCell GetNextMovementCell()
		{
			return null;
		}

		/// <summary>
		/// Example: MaxTeleportDistance 3, with two enabled advanced-deployment officers and an
		/// extra zone size of 1, gives 3 + 1 × 2 = 5.
		/// </summary>
		public int GetDeploymentGabaritSize()
		{
			int size = GameConfig.Configuration.FightConfiguration.MaxTeleportDistance;
			int officerCount = GetEnabledOfficerAbilityCount(OfficerAbilityType.advancedDeployment, BattleshipRoom.Squadrons);
			if (officerCount > 0)
			{
				var officerConfig = GameConfig.Configuration.OfficerConfiguration;
				size += officerConfig.SpecialistOfficerAdditionalDeployZoneSize * officerCount;
			}
			return size;
		}

		/// <summary>
		/// Fills and returns the caller's group, so calls over several fleet members can chain on
		/// one group.
		/// </summary>
		public HexCellGroup AddCellsTargetingMeFromMelee(HexCellGroup _groupToFill)
		{
			foreach (HcoBattleshipPart battleshipPart in this.BattleshipParts)
			{
				battleshipPart.AddCellsTargetingMeFromMelee(_groupToFill);
			}
			return _groupToFill;
		}

		public HexCellGroup AddCellsTargetingMeFromRanged(HexCellGroup _groupToFill)
		{
			foreach (HcoBattleshipPart battleshipPart in this.BattleshipParts)
			{
				battleshipPart.AddCellsTargetingMeFromRanged(_groupToFill);
			}
			return _groupToFill;
		}
		#endregion

		#region enemy management
		public FleetMemberType Type { get { return FleetMemberType.Battleship; } }

		/// <summary>
		/// Shared backing list. Each read of EnemyNeighbours clears and refills it, and AsReadOnly
		/// wraps rather than copies, so earlier returned views change too. An enemy next to several
		/// parts appears once per part.
		/// </summary>
		List<HexCellObject> engagedEnemies = new List<HexCellObject>();
		public ReadOnlyCollection<HexCellObject> EnemyNeighbours
		{
			get
			{
				engagedEnemies.Clear();
				//fill with each battleship part enemies
				foreach (HcoBattleshipPart battleshipPart in this.BattleshipParts)
				{
					engagedEnemies.AddRange(battleshipPart.EnemyNeighbours);
				}
				return engagedEnemies.AsReadOnly();
			}
		}

		/// <summary>
		/// Same reuse rule as engagedEnemies, for range targeting.
		/// </summary>
		List<HexCellObject> hcosTargetingMe = new List<HexCellObject>();
		public ReadOnlyCollection<HexCellObject> EnemiesTargetingMeFromRange
		{
			get
			{
				hcosTargetingMe.Clear();
				//fill with each battleship part enemies
				foreach (HcoBattleshipPart battleshipPart in this.BattleshipParts)
				{
					hcosTargetingMe.AddRange(battleshipPart.EnemiesTargetingMeFromRange);
				}
				return hcosTargetingMe.AsReadOnly();
			}
		}

		/// <summary>
		/// Same reuse rule as engagedEnemies, for melee targeting.
		/// </summary>
		List<HexCellObject> enemiesEngagingMe = new List<HexCellObject>();
		public ReadOnlyCollection<HexCellObject> EnemiesTargetingMeFromMelee
		{
			get
			{
				enemiesEngagingMe.Clear();
				//fill with each battleship part enemies
				foreach (HcoBattleshipPart battleshipPart in this.BattleshipParts)
				{
					enemiesEngagingMe.AddRange(battleshipPart.EnemiesTargetingMeFromMelee);
				}
				return enemiesEngagingMe.AsReadOnly();
			}
		}
		#endregion

		#region attributes 

		/// <summary>
		/// Only objects of the same team get the shared modifier set, together with a removal hook
		/// that detaches it again.
		/// </summary>
		private void OnHcoCreatedCb(HexCellObject _hco)
		{
			if (_hco.Team == this.Team)
			{
				_hco.AddModifiers(SquadronsAttributesModifiers);
				_hco.OnRemove += OnHcoRemovedCb;
			}
		}

		private void OnHcoRemovedCb(IRemovableUpdatable _hco)
		{
			if (_hco is HexCellObject)
			{
				// Unsubscribes itself first, so each object is detached once.
				_hco.OnRemove -= OnHcoRemovedCb;
				(_hco as HexCellObject).RemoveModifiers(SquadronsAttributesModifiers);
			}
		}

		public void AddSquadronsModifier(HcoAttributeModifierName _key, object _source, HcoAttribute _attributeName, AttributeModifierType _type, float _value, float _duration = -1f, string _subKey = null)
		{
			// The enum key is stored as its string name, so enum and string overloads address the
			// same modifiers.
			this.AddSquadronsModifier(_key.ToString(), _source, _attributeName, _type, _value, _duration, _subKey);
		}

		//if the battleship is destroyed, we lost all the modifiers
		public void AddSquadronsModifier(string _key, object _source, HcoAttribute _attributeName, AttributeModifierType _type, float _value, float _duration = -1f, string _subKey = null)
		{
			// Ensures the attribute exists with a base of 0 before the modifier is added to the
			// shared set. The same modifier is then added to each existing team object.
			this.SquadronsAttributesModifiers.EnsureAttributeInitialization(_attributeName, 0);
			this.SquadronsAttributesModifiers.AddModifier(_key, _source, _attributeName, _type, _value, _duration, _subKey);

			foreach(HexCellObject hexCellObject in Battlefield.Instance.GetReadOnlyList<HexCellObject>(Team))
			{
				hexCellObject.AddModifier(_key, _source, _attributeName, _type, _value, _duration, _subKey);
			}
		}

		public bool HasSquadronsModifiersFrom(HcoAttributeModifierName _key, object _source, HcoAttribute _attributeName )
		{
			return this.HasSquadronsModifiersFrom(_key.ToString(), _source, _attributeName);
		}

		public bool HasSquadronsModifiersFrom(string _key, object _source, HcoAttribute _attributeName)
		{
			return this.SquadronsAttributesModifiers.HasModifier(_key, _source, _attributeName);
		}

		public bool HasSquadronsModifiersFrom(HcoAttributeModifierName _key, object _source)
		{
			return HasSquadronsModifiersFrom(_key.ToString(), _source);
		}

		public bool HasSquadronsModifiersFrom(string _key, object _source)
		{
			return this.SquadronsAttributesModifiers.HasModifierFrom(_key, _source);
		}

		public void RemoveSquadronsModifiersFrom(HcoAttributeModifierName _key, object _source, HcoAttribute _attributeName)
		{
			this.RemoveSquadronsModifiersFrom(_key.ToString(), _source, _attributeName);
		}

		public void RemoveSquadronsModifiersFrom(string _key, object _source, HcoAttribute _attributeName)
		{
			this.SquadronsAttributesModifiers.RemoveModifierFrom(_key, _attributeName, _source);

			// The battlefield check lets this run during teardown, after the battlefield is gone;
			// the shared set is cleared even then.
			if (Battlefield.HasInstance)
			{
				foreach (HexCellObject hexCellObject in Battlefield.Instance.GetReadOnlyList<HexCellObject>(Team))
				{
					hexCellObject.RemoveModifierFrom(_key, _attributeName, _source);
				}
			}
		}

		public void RemoveSquadronsModifiersFrom(HcoAttributeModifierName _key, object _source)
		{
			this.RemoveSquadronsModifiersFrom(_key.ToString(), _source);
		}

		public void RemoveSquadronsModifiersFrom(string _key, object _source)
		{
			this.SquadronsAttributesModifiers.RemoveModifierFrom(_key, _source);

			if (Battlefield.HasInstance)
			{
				foreach (HexCellObject hexCellObject in Battlefield.Instance.GetReadOnlyList<HexCellObject>(Team))
				{
					hexCellObject.RemoveModifierFrom(_key, _source);
				}
			}
		}
		#endregion

		#region breach management
	
		/// <summary>
		/// Sets the breach flag on every dock in the list; the public callers cover only weapon and
		/// squadron docks, not support docks.
		/// </summary>
		private void BreachDocks(List<Dock> _docks)
		{
			foreach (Dock dock in _docks)
			{
				dock.IsBreached = true;
			}
		}

		public void BreachSquadronDocks()
		{
			this.BreachDocks(SquadronDocks);
		}

		public void BreachWeaponDocks()
		{
			this.BreachDocks(WeaponDocks);
		}

		private void UnBreachDocks(List<Dock> _docks)
		{
			foreach (Dock dock in _docks)
			{
				dock.IsBreached = false;
			}
		}

		public void UnBreachSquadronDocks()
		{
			this.UnBreachDocks(SquadronDocks);
		}

		public void UnBreachWeaponDocks()
		{
			this.UnBreachDocks(WeaponDocks);
		}

		#endregion
	}
}
