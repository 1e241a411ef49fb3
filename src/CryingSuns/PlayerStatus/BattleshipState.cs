/*
 * Holds the runtime model of one battleship: its definition, team, life, upgrade levels, docks
 * grouped by kind and room, and the officers, squadrons, weapons and auxiliary systems it carries.
 * Upgrade level changes come back through the upgrade model's event and add docks and hull bars or
 * reset hull life and squadron lock times. Life changes drive the defeat event. Each list of unit
 * states has a parallel array of deployable wrappers that is resynced whenever its property is
 * read, and that resync also refreshes dock candidates and releases dropped wrappers from their
 * docks. During a fight Update ticks docks, systems, modifiers, room heat and critical recovery,
 * and CleanAfterFight and CleanUponRemoval clear that fight-only state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;
using CryingSuns.Fight;
using CryingSuns.Tools;

namespace CryingSuns.PlayerStatus
{
	/// <summary>
	/// The model of a battleship, the player's or an enemy's: its definition, life, upgrades, docks, rooms and what it carries.
	/// </summary>
	public class BattleshipState : ITeamed
	{
		#region events
		/// <summary>
		/// Raised once when life falls to zero, and again only after life has come back above zero
		/// and fallen once more.
		/// </summary>
		public event UnityAction<BattleshipState> OnDefeated;
		public event UnityAction<Dock> OnDockAdded;
		/// <summary>
		/// Raised when a room starts or ends its critical recovery.
		/// </summary>
		public event UnityAction<BattleshipRoom> OnCriticalRecoveryStateChanged;
		public event UnityAction<BattleshipRoom> OnRoomStateChange;
		public event UnityAction<BattleshipRoom, bool> OnRoomHoverChange;
		/// <summary>
		/// Raised on every officer removal, but on an addition only when AddOfficerState is called
		/// with isInFight set.
		/// </summary>
		public event UnityAction<BattleshipState> OnOfficerListChanged;
		public event UnityAction<BattleshipState> OnAuxilliarySystemListChanged;
		#endregion

		#region fields and properties
		/// <summary>
		/// The same list as WeaponDocks; docks are only added to it, through upgrade levels.
		/// </summary>
		public readonly List<Dock> weaponDocks = new List<Dock>();
		private readonly List<Dock> squadronDocks = new List<Dock>();
		/// <summary>
		/// One list per room except None, all made in the constructor; its keys are also the rooms
		/// that heat and recovery are tracked for.
		/// </summary>
		private readonly Dictionary<BattleshipRoom, List<Dock>> supportDocks = new Dictionary<BattleshipRoom, List<Dock>>();

		private readonly List<OfficerState> officers = new List<OfficerState>();
		private readonly List<SquadronState> squadrons = new List<SquadronState>();
		private readonly List<BattleshipWeaponState> weapons = new List<BattleshipWeaponState>();
		private readonly AuxiliarySystemsList auxiliarySystems = new AuxiliarySystemsList();

		/// <summary>
		/// Wrapper caches, kept by SyncDeployables in the same order as the matching state lists.
		/// </summary>
		private DeployableOfficer[] deployableOfficers = new DeployableOfficer[0];
		private DeployableSquadron[] deployableSquadrons = new DeployableSquadron[0];
		private DeployableWeapon[] deployableWeapons = new DeployableWeapon[0];

		private readonly ModifiableAttributes<BattleshipAttributeType> attributes = new ModifiableAttributes<BattleshipAttributeType>();
		/// <summary>
		/// Battleship-wide weapon modifiers; each new weapon wrapper copies them, and changes here
		/// are mirrored onto existing wrappers.
		/// </summary>
		private readonly ModifiableAttributes<WeaponAttributes> weaponsModifiers = new ModifiableAttributes<WeaponAttributes>();

		/// <summary>
		/// Heat per room, kept between zero and the room's max heat.
		/// </summary>
		private readonly Dictionary<BattleshipRoom, float> roomHeat = new Dictionary<BattleshipRoom, float>();
		/// <summary>
		/// Seconds of critical recovery left per room; any value above zero means the room's docks
		/// are stopped.
		/// </summary>
		private readonly Dictionary<BattleshipRoom, float> roomCriticalRecoveryTimeLeft = new Dictionary<BattleshipRoom, float>();

		/// <summary>
		/// Keeps OnDefeated from being raised again while the battleship stays at zero life.
		/// </summary>
		private bool isDefeated = false;

		public string initialSpecialOfficerId;
		public bool hasUpgradedFuel;
		/// <summary>
		/// Once true, InitialDeployments does nothing.
		/// </summary>
		public bool docksInitialized;

		public BattleshipDefinition BattleshipDef { get; private set; }
		public string BattleShipId => BattleshipDef.Id;
		public Team Team { get; private set; }
		public BattleshipLife BattleshipLife { get; private set; }
		public UpgradeModel UpgradeModel { get; private set; }

		public List<Dock> WeaponDocks => weaponDocks;
		public List<Dock> SquadronDocks => squadronDocks;

		public List<OfficerState> Officers => officers;
		public List<SquadronState> Squadrons => squadrons;
		public List<BattleshipWeaponState> Weapons => weapons;
		public AuxiliarySystemsList AuxiliarySystems => auxiliarySystems;

		/// <summary>
		/// Reading these properties can rebuild the wrapper array and refresh dock candidates, so
		/// they cost more than a field read when the state lists have changed.
		/// </summary>
		public DeployableOfficer[] DeployableOfficers => SyncDeployables(officers, ref deployableOfficers, _state => new DeployableOfficer(_state), DeployableType.officer);
		public DeployableSquadron[] DeployableSquadrons => SyncDeployables(squadrons, ref deployableSquadrons, _state => new DeployableSquadron(_state), DeployableType.squadron);
		public DeployableWeapon[] DeployableWeapons => SyncDeployables(weapons, ref deployableWeapons, CreateDeployableWeapon, DeployableType.weapon);

		/// <summary>
		/// The definition's life plus a fixed amount per hull upgrade level; for example 100 base,
		/// 20 per level and level 2 give 140.
		/// </summary>
		public float StructuresLife => BattleshipDef.StructuresLife + GameConfig.Configuration.UpgradeConfiguration.GetLifeAdded() * UpgradeModel.GetUpgradeCurrentLevel(UpgradeType.Hull);
		public float WreckedLifeFactor => attributes.GetValue(BattleshipAttributeType.wreckedLifeFactor);

		public int MaxSquadronsHangarCapacity => BattleshipDef.MaxSquadronHangarCapacity;
		public int MaxWeaponsHangarCapacity => BattleshipDef.MaxWeaponsHangarCapacity;

		/// <summary>
		/// The refuel bounds all follow the current refuel upgrade level.
		/// </summary>
		public int MinPossibleRefuel => GameConfig.Configuration.UpgradeConfiguration.GetMinPossibleTotalRefuel(UpgradeModel.GetUpgradeCurrentLevel(UpgradeType.Refuel));
		public int MaxPossibleBaseRefuel => GameConfig.Configuration.UpgradeConfiguration.GetMaxPossibleBaseRefuel(UpgradeModel.GetUpgradeCurrentLevel(UpgradeType.Refuel));
		public int MaxPossibleAdditionalRefuel => GameConfig.Configuration.UpgradeConfiguration.GetMaxPossibleAdditionalRefuel(UpgradeModel.GetUpgradeCurrentLevel(UpgradeType.Refuel));

		public bool HasDamagedOfficers => officers.Exists(_officer => _officer.Damaged);
		public bool HasDamagedSquadrons => squadrons.Exists(_squadron => _squadron.Wrecked);
		public bool HasDamagedHull => BattleshipLife.GetBrokenHullPartCount() > 0;
		#endregion

		#region factories
		private BattleshipState(BattleshipDefinition _battleshipDef, Team _team)
		{
			BattleshipDef = _battleshipDef;
			Team = _team;

			// Both factors start at 1 so they leave values unchanged until modifiers are added.
			attributes.SetBaseValue(BattleshipAttributeType.dockLockTimeFactor, 1f);
			attributes.SetBaseValue(BattleshipAttributeType.wreckedLifeFactor, 1f);
			foreach (WeaponAttributes attribute in Enum.GetValues(typeof(WeaponAttributes)))
			{
				weaponsModifiers.SetBaseValue(attribute, 1f);
			}
			foreach (BattleshipRoom room in Enum.GetValues(typeof(BattleshipRoom)))
			{
				// None is not a real room and gets no docks, heat or recovery timer.
				if (room != BattleshipRoom.None)
				{
					supportDocks.Add(room, new List<Dock>());
					roomHeat.Add(room, 0f);
					roomCriticalRecoveryTimeLeft.Add(room, 0f);
				}
			}

			// The upgrade model must exist before StructuresLife is read below, since that reads
			// the hull level; the handler is hooked here so that later level loads create docks
			// and bars.
			UpgradeModel = new UpgradeModel(_battleshipDef);
			UpgradeModel.OnLevelUpgraded += OnLevelUpgradedCb;

			BattleshipLife = new BattleshipLife();
			// Every bar starts at the life for the hull level the new model begins with.
			BattleshipLife.Init(StructuresLife);
			BattleshipLife.OnLifeChange += OnLifeChangeCb;
		}

		/// <summary>
		/// The player's battleship at the start of a run: the definition's upgrades, docks and initial content.
		/// </summary>
		public static BattleshipState CreateInitialPlayerBattleship(BattleshipDefinition _battleshipDef, SeededRandomizer _randomizer)
		{
			BattleshipState battleship = new BattleshipState(_battleshipDef, Team.player);
			// Definition upgrades are loaded first so their docks exist before the initial units
			// are added.
			battleship.LoadDefinitionUpgrades();
			battleship.AddInitialContent(_randomizer, null);
			return battleship;
		}

		/// <summary>
		/// A bare player battleship, to be filled from a save (upgrades, squadrons, weapons, officers, hull, systems).
		/// </summary>
		public static BattleshipState CreateSavedPlayerBattleship(BattleshipDefinition _battleshipDef)
		{
			return new BattleshipState(_battleshipDef, Team.player);
		}

		/// <summary>
		/// A battleship built from its definition alone, for an enemy.
		/// </summary>
		public static BattleshipState CreateFromDefinition(BattleshipDefinition _battleshipDef, Team _team, SeededRandomizer _randomizer)
		{
			BattleshipState battleship = new BattleshipState(_battleshipDef, _team);
			battleship.LoadDefinitionUpgrades();
			// Player battleships roll procedural officers without a faction, and other teams use
			// the definition's faction.
			battleship.AddInitialContent(_randomizer, _team == Team.player ? (FactionName?)null : _battleshipDef.Faction);
			return battleship;
		}

		/// <summary>
		/// The upgrade levels the definition starts with, which also make its docks and hull bars.
		/// </summary>
		private void LoadDefinitionUpgrades()
		{
			// Without items the definition adds no levels, so no docks or extra hull bars are
			// created.
			if (BattleshipDef.Upgrades.items != null)
			{
				UpgradeModel.LoadFromData(BattleshipDef.Upgrades);
			}
		}

		private void AddInitialContent(SeededRandomizer _randomizer, FactionName? _faction)
		{
			if (BattleshipDef.InitialSquadronsConfig != null)
			{
				foreach (SquadronConfiguration squadronConfig in BattleshipDef.InitialSquadronsConfig)
				{
					// Each configuration rolls one squadron; a roll whose definition resolves to
					// null adds nothing.
					SquadronConfigurationData squadronData = squadronConfig.RollSquadron(_randomizer);
					SquadronDefinition squadronDef = squadronData.GetDefinition(BattleshipDef);
					if (squadronDef != null)
					{
						if (squadronDef.IsProcedural())
						{
							// A procedural definition is replaced by a generated one seeded from
							// the randomizer, so the same seed gives the same squadron.
							squadronDef = squadronDef.CreateRandomSquadronDefinition(_randomizer.IntValue);
						}
						AddSquadronState(squadronDef, squadronData.isWrecked);
					}
				}
			}
			if (BattleshipDef.InitialWeaponsKey != null)
			{
				foreach (string weaponKey in BattleshipDef.InitialWeaponsKey)
				{
					AddBattleshipWeaponState(weaponKey);
				}
			}
			if (BattleshipDef.InitialOfficersKey != null)
			{
				foreach (string officerKey in BattleshipDef.InitialOfficersKey)
				{
					OfficerDefinition officerDef = GameConfig.GetDefinition<OfficerDefinition>(DatabaseType.Officers, officerKey);
					if (officerDef.IsProcedural())
					{
						// Procedural officers are generated the same way, with the faction chosen
						// by the factory and this battleship passed along.
						officerDef = officerDef.CreateRandomOfficerDefinition(_randomizer.IntValue, _faction, this);
					}
					AddOfficerState(officerDef);
				}
			}
			AddAuxiliarySystems(BattleshipDef.InitialAuxiliarySystems);
		}
		#endregion

		#region docks
		public List<Dock> GetSupportDocksOfRoom(BattleshipRoom _room)
		{
			List<Dock> docks;
			if (supportDocks.TryGetValue(_room, out docks))
			{
				return docks;
			}
			// With assertions enabled this reports the bad room; the returned new list is not
			// stored, so adding to it changes nothing.
			Assert.IsTrue(false, "No support docks for room " + _room);
			return new List<Dock>();
		}

		public int GetSupportDocksCountOfRoom(BattleshipRoom _room)
		{
			return GetSupportDocksOfRoom(_room).Count;
		}

		/// <summary>
		/// First support dock matching _predicate, in _room, or in any room for BattleshipRoom.None.
		/// </summary>
		public Dock GetFirstSupportDock(Predicate<Dock> _predicate, BattleshipRoom _room = BattleshipRoom.None)
		{
			foreach (KeyValuePair<BattleshipRoom, List<Dock>> roomDocks in supportDocks)
			{
				// Rooms are visited in dictionary order, which decides which match comes first
				// when searching all rooms.
				if (_room == BattleshipRoom.None || roomDocks.Key == _room)
				{
					foreach (Dock dock in roomDocks.Value)
					{
						if (_predicate(dock))
						{
							return dock;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Calls _action on each support dock of _room, or of every room for BattleshipRoom.None.
		/// </summary>
		public void ForEachSupportDock(UnityAction<Dock> _action, BattleshipRoom _room = BattleshipRoom.None)
		{
			foreach (KeyValuePair<BattleshipRoom, List<Dock>> roomDocks in supportDocks)
			{
				if (_room == BattleshipRoom.None || roomDocks.Key == _room)
				{
					foreach (Dock dock in roomDocks.Value)
					{
						_action(dock);
					}
				}
			}
		}

		/// <summary>
		/// Recomputes whether each dock can be used (critical recovery of its room) and tells whether a dock is free
		/// while something waits to be deployed in it.
		/// </summary>
		public bool RefreshDockAvailablity()
		{
			// A dock whose kind maps to no room is never put in recovery.
			bool hasAvailableDockAndCandidate = false;
			foreach (Dock dock in GetAllDocks())
			{
				BattleshipRoom room = GetRoomOfDock(dock);
				bool recovering = room != BattleshipRoom.None && IsRoomRecoveringFromCritical(room);
				// The flag is only set when it changes, so deployables are not told of a change
				// that did not happen.
				if (dock.IsRecoveringFromCritical != recovering)
				{
					SetDockRecovering(dock, recovering);
				}
				if (dock.CanDeploy() && HasDeployableCandidate(dock))
				{
					hasAvailableDockAndCandidate = true;
				}
			}
			return hasAvailableDockAndCandidate;
		}

		/// <summary>
		/// Fills the empty weapon and squadron docks once per run, with what can be deployed.
		/// </summary>
		public void InitialDeployments()
		{
			// Weapon docks take weapons in list order; squadrons that are not wrecked are queued
			// before wrecked ones, so with squadrons [A wrecked, B, C] and two free docks B and C
			// get docked.
			if (docksInitialized)
			{
				return;
			}
			FillDocks(weaponDocks, DeployableWeapons);
			List<AbstractDeployable> orderedSquadrons = new List<AbstractDeployable>();
			foreach (DeployableSquadron deployableSquadron in DeployableSquadrons)
			{
				if (!deployableSquadron.DeployableState.Wrecked)
				{
					orderedSquadrons.Add(deployableSquadron);
				}
			}
			foreach (DeployableSquadron deployableSquadron in DeployableSquadrons)
			{
				if (deployableSquadron.DeployableState.Wrecked)
				{
					orderedSquadrons.Add(deployableSquadron);
				}
			}
			FillDocks(squadronDocks, orderedSquadrons);
			docksInitialized = true;
		}

		public void RefreshSquadronDocksLockTime()
		{
			// Every squadron dock gets the base lock time of the current upgrade level together
			// with the battleship's lock time factor.
			float baseLockTime = GameConfig.Configuration.UpgradeConfiguration.GetSquadronLockTime(UpgradeModel.GetUpgradeCurrentLevel(UpgradeType.SquadronLockReduction));
			float factor = attributes.GetValue(BattleshipAttributeType.dockLockTimeFactor);
			foreach (Dock dock in squadronDocks)
			{
				dock.SetSquadronLockTime(baseLockTime, factor);
			}
		}

		public void RefreshDockedSquadronsWreckedLife()
		{
			foreach (DeployableSquadron deployableSquadron in DeployableSquadrons)
			{
				deployableSquadron.RefreshWreckedLife();
			}
		}

		private void FillDocks(List<Dock> _docks, IEnumerable<AbstractDeployable> _candidates)
		{
			// One enumerator serves all docks, so each candidate is tried only once; with docks
			// [empty, full, empty] and candidates [x that cannot deploy, y, z], y and z are docked
			// and x is skipped for good.
			IEnumerator<AbstractDeployable> candidate = _candidates.GetEnumerator();
			foreach (Dock dock in _docks)
			{
				if (dock.CurrentDeployable == null && dock.CanDeploy())
				{
					while (candidate.MoveNext())
					{
						if (candidate.Current.CanDeploy())
						{
							dock.StartDeploying(candidate.Current, false, false);
							break;
						}
					}
				}
			}
		}

		private bool HasDeployableCandidate(Dock _dock)
		{
			if (_dock.deployableCandidates != null)
			{
				foreach (AbstractDeployable deployable in _dock.deployableCandidates)
				{
					if (deployable.CanDeploy())
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Yields weapon docks, then squadron docks, then support docks room by room; the lists
		/// must not change while an enumeration is running.
		/// </summary>
		private IEnumerable<Dock> GetAllDocks()
		{
			foreach (Dock dock in weaponDocks)
			{
				yield return dock;
			}
			foreach (Dock dock in squadronDocks)
			{
				yield return dock;
			}
			foreach (List<Dock> docks in supportDocks.Values)
			{
				foreach (Dock dock in docks)
				{
					yield return dock;
				}
			}
		}

		private BattleshipRoom GetRoomOfDock(Dock _dock)
		{
			// A room's main docks and its support docks map to the same room, so a critical on
			// that room stops both kinds; the hull room holds support docks only.
			switch (_dock.dockType)
			{
				case DockType.weapon: return BattleshipRoom.Weapons;
				case DockType.squadron: return BattleshipRoom.Squadrons;
				case DockType.supportHull: return BattleshipRoom.Hull;
				case DockType.supportSquadron: return BattleshipRoom.Squadrons;
				case DockType.supportWeapon: return BattleshipRoom.Weapons;
			}
			return BattleshipRoom.None;
		}

		private void OnLevelUpgradedCb(UpgradeItem _upgradeItem)
		{
			switch (_upgradeItem.Type)
			{
				case UpgradeType.Hull:
					// A hull level change resets the max life of every bar to the new
					// StructuresLife.
					BattleshipLife.SetMaxLifeToAllHullPart(StructuresLife);
					break;
				case UpgradeType.HullBar:
					// Bars are kept at level plus one, so level 2 gives three bars; bars are only
					// added here, never removed.
					while (BattleshipLife.GetHullPartCount() < _upgradeItem.CurrentLevel + 1)
					{
						BattleshipLife.AddLifeBar(StructuresLife);
					}
					break;
				case UpgradeType.SquadronDock:
					// A new squadron dock needs its lock time, so lock times are refreshed after
					// docks are added.
					AddDocksUpTo(squadronDocks, DockType.squadron, _upgradeItem.CurrentLevel);
					RefreshSquadronDocksLockTime();
					break;
				case UpgradeType.WeaponDock:
					AddDocksUpTo(weaponDocks, DockType.weapon, _upgradeItem.CurrentLevel);
					break;
				case UpgradeType.HullSupportDock:
					AddDocksUpTo(supportDocks[BattleshipRoom.Hull], DockType.supportHull, _upgradeItem.CurrentLevel);
					break;
				case UpgradeType.SquadronsSupportDock:
					AddDocksUpTo(supportDocks[BattleshipRoom.Squadrons], DockType.supportSquadron, _upgradeItem.CurrentLevel);
					break;
				case UpgradeType.WeaponsSupportDock:
					AddDocksUpTo(supportDocks[BattleshipRoom.Weapons], DockType.supportWeapon, _upgradeItem.CurrentLevel);
					break;
				case UpgradeType.SquadronLockReduction:
					RefreshSquadronDocksLockTime();
					break;
			}
		}

		private void AddDocksUpTo(List<Dock> _docks, DockType _dockType, int _count)
		{
			// The level is the total dock count; docks are only added, so a lower level removes
			// nothing.
			while (_docks.Count < _count)
			{
				// Reading the candidates can resync the wrapper array first, so a new dock always
				// sees the current units.
				Dock dock = new Dock(GetCandidatesFor(_dockType), _dockType, Team);
				_docks.Add(dock);
				BattleshipRoom room = GetRoomOfDock(dock);
				// A dock added during its room's critical recovery starts stopped like the others
				// in that room.
				if (IsRoomRecoveringFromCritical(room))
				{
					SetDockRecovering(dock, true);
				}
				OnDockAdded?.Invoke(dock);
			}
		}

		private IList<AbstractDeployable> GetCandidatesFor(DockType _dockType)
		{
			switch (_dockType.GetDeployableType())
			{
				case DeployableType.squadron: return DeployableSquadrons;
				case DeployableType.weapon: return DeployableWeapons;
				// Every deployable type other than squadron and weapon gets the officers.
				default: return DeployableOfficers;
			}
		}

		private void RefreshDocksCandidates(DeployableType _deployableType)
		{
			foreach (Dock dock in GetAllDocks())
			{
				if (dock.deployableType == _deployableType)
				{
					// Candidates are looked up by the dock's kind, which is what picks the
					// matching wrapper array.
					dock.SetDeployableCandidates(GetCandidatesFor(dock.dockType));
				}
			}
		}

		private Dock GetDockAt(List<Dock> _docks, int _dockIndex)
		{
			// A negative or too large index, as the default -1, gives null so DockAtLoading does
			// nothing.
			return _dockIndex >= 0 && _dockIndex < _docks.Count ? _docks[_dockIndex] : null;
		}

		private void DockAtLoading(Dock _dock, AbstractDeployable _deployable)
		{
			// Docking only happens into an empty dock with a deployable that can deploy; otherwise
			// the unit just stays in the list.
			if (_dock != null && _deployable != null && _dock.CurrentDeployable == null && _deployable.CanDeploy())
			{
				_dock.StartDeploying(_deployable, true, false);
			}
		}
		#endregion

		#region deployables
		/// <summary>
		/// Keeps the deployables in step with the list of states, which callers may change directly.
		/// </summary>
		private T[] SyncDeployables<TState, T>(List<TState> _states, ref T[] _deployables, Func<TState, T> _create, DeployableType _deployableType) where TState : FleetUnitState where T : Deployable<TState>
		{
			// Fast path: same length and the same state at each index means nothing changed.
			bool upToDate = _deployables.Length == _states.Count;
			for (int i = 0; upToDate && i < _states.Count; i++)
			{
				upToDate = _deployables[i].DeployableState == _states[i];
			}
			if (upToDate)
			{
				return _deployables;
			}

			T[] previous = _deployables;
			T[] synced = new T[_states.Count];
			for (int i = 0; i < _states.Count; i++)
			{
				// Existing wrappers are kept for states still present, so docking and timers on
				// them survive; with states [a, b, c] and wrappers [A, B] the result is [A, B, new
				// C].
				T existing = Array.Find(previous, _deployable => _deployable.DeployableState == _states[i]);
				synced[i] = existing != null ? existing : _create(_states[i]);
			}
			// The cache is updated before release and candidate refresh, because the refresh reads
			// the matching Deployable property, which then takes the fast path instead of
			// rebuilding again.
			_deployables = synced;

			foreach (T deployable in previous)
			{
				// Wrappers whose state left the list are undocked and cleaned; removing b from [a,
				// b, c] releases B.
				if (Array.IndexOf(synced, deployable) < 0)
				{
					ReleaseDeployable(deployable);
				}
			}
			RefreshDocksCandidates(_deployableType);
			return _deployables;
		}

		private DeployableWeapon CreateDeployableWeapon(BattleshipWeaponState _state)
		{
			DeployableWeapon deployableWeapon = new DeployableWeapon(_state);
			// A new weapon starts with all battleship-wide weapon modifiers present at that
			// moment.
			deployableWeapon.Weapon.Attributes.AddModifiersFrom(weaponsModifiers);
			return deployableWeapon;
		}

		private void ReleaseDeployable(AbstractDeployable _deployable)
		{
			// Any dock holding the wrapper finishes undeploying before the wrapper is cleaned.
			foreach (Dock dock in GetAllDocks())
			{
				if (dock.CurrentDeployable == _deployable)
				{
					dock.FinalizeUndeploying();
				}
			}
			_deployable.CleanDeployable();
		}

		private AbstractDeployable FindDeployable(FleetUnitState _state)
		{
			// Reading each Deployable property resyncs first, so a state just added to its list
			// gets its wrapper created here.
			foreach (DeployableOfficer deployable in DeployableOfficers)
			{
				if (deployable.DeployableState == _state) return deployable;
			}
			foreach (DeployableSquadron deployable in DeployableSquadrons)
			{
				if (deployable.DeployableState == _state) return deployable;
			}
			foreach (DeployableWeapon deployable in DeployableWeapons)
			{
				if (deployable.DeployableState == _state) return deployable;
			}
			return null;
		}

		public int GetSquadronsThatCanDeployCount()
		{
			int count = 0;
			foreach (DeployableSquadron deployableSquadron in DeployableSquadrons)
			{
				if (deployableSquadron.CanDeploy())
				{
					count++;
				}
			}
			return count;
		}
		#endregion

		#region content
		public void AddSquadronState(SquadronDefinition _squadronDef, bool _isWrecked = false, int _dockIndex = -1)
		{
			// The state is added before FindDeployable, which creates the wrapper through the
			// resync and only then can dock it.
			SquadronState squadronState = new SquadronState(_squadronDef, this, _isWrecked);
			squadrons.Add(squadronState);
			DockAtLoading(GetDockAt(squadronDocks, _dockIndex), FindDeployable(squadronState));
		}

		public void RemoveSquadron(SquadronState _squadronState)
		{
			// Resyncing at once releases the squadron's wrapper from its dock; no event is raised
			// for squadrons.
			if (squadrons.Remove(_squadronState))
			{
				SyncDeployables(squadrons, ref deployableSquadrons, _state => new DeployableSquadron(_state), DeployableType.squadron);
			}
		}

		public void AddBattleshipWeaponState(string _weaponKey, int _dockIndex = -1)
		{
			BattleshipWeaponState weaponState = new BattleshipWeaponState(_weaponKey, this);
			weapons.Add(weaponState);
			DockAtLoading(GetDockAt(weaponDocks, _dockIndex), FindDeployable(weaponState));
		}

		public void RemoveWeapon(BattleshipWeaponState _weaponState)
		{
			if (weapons.Remove(_weaponState))
			{
				SyncDeployables(weapons, ref deployableWeapons, CreateDeployableWeapon, DeployableType.weapon);
			}
		}

		/// <summary>
		/// Adds an officer, hurt or not as _isInjured says (as its definition says when not given),
		/// docked in the _dockIndex-th support dock of _dockType's room when given.
		/// isInFight tells that the fight and command centre views follow the crew, and are to be told of the change.
		/// </summary>
		public OfficerState AddOfficerState(OfficerDefinition _officerDef, bool? _isInjured = null, int _dockIndex = -1, DockType _dockType = DockType.supportHull, bool isInFight = true)
		{
			OfficerState officerState = new OfficerState(_officerDef, this);
			// A given injury flag overrides the definition's; null keeps the officer as the
			// definition made it.
			if (_isInjured == true && !officerState.Damaged)
			{
				officerState.Hurt();
			}
			else if (_isInjured == false && officerState.Damaged)
			{
				officerState.Heal();
			}
			officers.Add(officerState);
			// The dock list is the support docks of the room that _dockType supports.
			DockAtLoading(GetDockAt(GetSupportDocksOfRoom(_dockType.GetSupportedRoom()), _dockIndex), FindDeployable(officerState));
			if (isInFight)
			{
				OnOfficerListChanged?.Invoke(this);
			}
			return officerState;
		}

		public void AddOfficers(IEnumerable<OfficerDefinition> _officerDefs)
		{
			if (_officerDefs != null)
			{
				foreach (OfficerDefinition officerDef in _officerDefs)
				{
					AddOfficerState(officerDef);
				}
			}
		}

		public void RemoveOfficerState(OfficerState _officerState)
		{
			if (officers.Remove(_officerState))
			{
				SyncDeployables(officers, ref deployableOfficers, _state => new DeployableOfficer(_state), DeployableType.officer);
				OnOfficerListChanged?.Invoke(this);
			}
		}

		/// <summary>
		/// The officer of this definition id; a procedural officer is told apart by its generation seed.
		/// </summary>
		public OfficerState GetOfficer(string _officerId, int _seed)
		{
			// A non-procedural officer matches on id alone and the seed is ignored; the first
			// match in the list is returned.
			return officers.Find(_officer => _officer.Id == _officerId && (!_officer.GetDefinition().IsProcedural() || _officer.GetDefinition().GenericSeed == _seed));
		}

		public int CountOfficerWithAbility(OfficerAbilityType _abilityType)
		{
			int count = 0;
			foreach (OfficerState officer in officers)
			{
				if (officer.GetDefinition().OfficerAbillity == _abilityType)
				{
					count++;
				}
			}
			return count;
		}

		public AuxiliarySystem AddAuxiliarySystem(AuxiliarySystemType _type)
		{
			// The event is raised for every addition, including each one made by
			// AddAuxiliarySystems.
			AuxiliarySystem auxiliarySystem = auxiliarySystems.AddAuxiliarySystem(this, _type);
			OnAuxilliarySystemListChanged?.Invoke(this);
			return auxiliarySystem;
		}

		public void AddAuxiliarySystems(IEnumerable<string> _auxiliarySystemIds)
		{
			if (_auxiliarySystemIds != null)
			{
				foreach (string auxiliarySystemId in _auxiliarySystemIds)
				{
					// Each id is resolved to its definition, and only the definition's type is
					// used to add the system.
					AuxiliarySystemDefinition auxiliarySystemDef = GameConfig.GetDefinition<AuxiliarySystemDefinition>(DatabaseType.AuxiliarySystems, auxiliarySystemId);
					AddAuxiliarySystem(auxiliarySystemDef.Type);
				}
			}
		}

		/// <summary>
		/// Removes a prop of the battleship, whatever its kind: officer, squadron, weapon or auxiliary system.
		/// </summary>
		public void RemoveItem(IBattleshipProp _prop)
		{
			// Officers, squadrons and weapons go through their own removal methods, which resync
			// wrappers; an auxiliary system is deactivated and announced only when it was actually
			// in the list.
			if (_prop is OfficerState)
			{
				RemoveOfficerState(_prop as OfficerState);
			}
			else if (_prop is SquadronState)
			{
				RemoveSquadron(_prop as SquadronState);
			}
			else if (_prop is BattleshipWeaponState)
			{
				RemoveWeapon(_prop as BattleshipWeaponState);
			}
			else if (_prop is AuxiliarySystem && auxiliarySystems.Remove(_prop as AuxiliarySystem))
			{
				(_prop as AuxiliarySystem).Deactivate();
				OnAuxilliarySystemListChanged?.Invoke(this);
			}
		}

		public bool HasAuxiliarySystemType(AuxiliarySystemType _type)
		{
			return auxiliarySystems.Has(_type);
		}

		public int AuxiliarySystemTypeCount(AuxiliarySystemType _type)
		{
			int count = 0;
			foreach (AuxiliarySystem auxiliarySystem in auxiliarySystems)
			{
				if (auxiliarySystem.Type == _type)
				{
					count++;
				}
			}
			return count;
		}

		public bool IsBoss()
		{
			return BattleshipDef.IsBoss();
		}
		#endregion

		#region props overflow
		public BufferedListType? GetFirstOverflowingPropType()
		{
			// Types are checked in enum order and a type overflows only above capacity; with
			// capacity 4, five weapons overflow but four do not.
			foreach (BufferedListType type in Enum.GetValues(typeof(BufferedListType)))
			{
				if (GetPropCount(type) > GetPropCapacity(type))
				{
					return type;
				}
			}
			return null;
		}

		public bool HasOverflowingProp()
		{
			return GetFirstOverflowingPropType() != null;
		}

		/// <summary>
		/// True if one more prop of this type would not fit.
		/// </summary>
		public bool PropWillOverFLow(BufferedListType _type)
		{
			// Unlike the overflow check this uses >=, so four of four already counts as full.
			return GetPropCount(_type) >= GetPropCapacity(_type);
		}

		private int GetPropCount(BufferedListType _type)
		{
			switch (_type)
			{
				case BufferedListType.Officers: return officers.Count;
				case BufferedListType.Weapons: return weapons.Count;
				case BufferedListType.Squadrons: return squadrons.Count;
				// Every type other than officers, weapons and squadrons counts auxiliary systems,
				// and its capacity is the definition's max count.
				default: return auxiliarySystems.Count;
			}
		}

		private int GetPropCapacity(BufferedListType _type)
		{
			switch (_type)
			{
				case BufferedListType.Officers: return GameConfig.Configuration.OfficerConfiguration.OfficerRosterCount;
				case BufferedListType.Weapons: return MaxWeaponsHangarCapacity;
				case BufferedListType.Squadrons: return MaxSquadronsHangarCapacity;
				default: return BattleshipDef.MaxAuxiliarySystemCount;
			}
		}
		#endregion

		#region attributes and modifiers
		public void AddAttributeModifier(string _key, object _source, BattleshipAttributeType _attribute, AttributeModifierType _type, float _value)
		{
			// Modifiers are kept by key and source, which is how HasAttributeModifierFrom and
			// RemoveAttributeModifierFrom find them.
			attributes.AddModifier(_key, _source, _attribute, _type, _value);
		}

		public bool HasAttributeModifierFrom(string _key, object _source)
		{
			return attributes.HasModifierFrom(_key, _source);
		}

		public void RemoveAttributeModifierFrom(string _key, object _source)
		{
			attributes.RemoveModifierFrom(_key, _source);
		}

		/// <summary>
		/// Adds a modifier to every weapon of the battleship, present and to come.
		/// </summary>
		public void AddWeaponsModifier(string _key, object _source, WeaponAttributes _attribute, AttributeModifierType _type, float _value)
		{
			// The template keeps the modifier for wrappers made later, and the loop applies it to
			// each existing one.
			weaponsModifiers.AddModifier(_key, _source, _attribute, _type, _value);
			foreach (DeployableWeapon deployableWeapon in DeployableWeapons)
			{
				deployableWeapon.Weapon.Attributes.AddModifier(_key, _source, _attribute, _type, _value);
			}
		}

		public void RemoveWeaponsModifiersFrom(string _key, object _source)
		{
			weaponsModifiers.RemoveModifierFrom(_key, _source);
			foreach (DeployableWeapon deployableWeapon in DeployableWeapons)
			{
				deployableWeapon.Weapon.Attributes.RemoveModifierFrom(_key, _source);
			}
		}

		public void RemoveWeaponsModifiersFrom(string _key, WeaponAttributes _attribute, object _source)
		{
			// This overload removes only the modifier on the given attribute for that key and
			// source.
			weaponsModifiers.RemoveModifierFrom(_key, _attribute, _source);
			foreach (DeployableWeapon deployableWeapon in DeployableWeapons)
			{
				deployableWeapon.Weapon.Attributes.RemoveModifierFrom(_key, _attribute, _source);
			}
		}

		public bool HasWeaponsModifiersFrom(string _key, object _source)
		{
			return weaponsModifiers.HasModifierFrom(_key, _source);
		}

		public bool HasWeaponsModifiersFrom(string _key, object _source, WeaponAttributes _attribute)
		{
			return weaponsModifiers.HasModifier(_key, _source, _attribute);
		}
		#endregion

		#region rooms
		public float GetRoomHeat(BattleshipRoom _room)
		{
			float heat;
			// An unknown room gives zero heat.
			roomHeat.TryGetValue(_room, out heat);
			return heat;
		}

		/// <summary>
		/// The player's rooms hold the heat of their heat capacitor level, the others the fight's default.
		/// </summary>
		public float GetRoomMaxHeat(BattleshipRoom _room)
		{
			// The max heat does not vary by room.
			if (Team == Team.player)
			{
				return GameConfig.Configuration.UpgradeConfiguration.GetMaxHeat(UpgradeModel.GetUpgradeCurrentLevel(UpgradeType.HeatCapacitor));
			}
			return GameConfig.Configuration.FightConfiguration.MaxRoomHeat;
		}

		public float GetRoomHeatNormalizedPercent(BattleshipRoom _room)
		{
			float maxHeat = GetRoomMaxHeat(_room);
			// A max of zero gives zero instead of dividing by it; heat 30 of max 120 gives 0.25.
			return maxHeat > 0f ? GetRoomHeat(_room) / maxHeat : 0f;
		}

		public void AddRoomHeat(BattleshipRoom _room, float _heat)
		{
			if (roomHeat.ContainsKey(_room))
			{
				// Rooms without a heat entry, as None, are ignored.
				roomHeat[_room] = Mathf.Clamp(roomHeat[_room] + _heat, 0f, GetRoomMaxHeat(_room));
			}
		}

		public bool IsRoomRecoveringFromCritical(BattleshipRoom _room)
		{
			return GetRoomCriticalRecoveryTimeLeft(_room) > 0f;
		}

		public float GetRoomCriticalRecoveryTimeLeft(BattleshipRoom _room)
		{
			float timeLeft;
			roomCriticalRecoveryTimeLeft.TryGetValue(_room, out timeLeft);
			return timeLeft;
		}

		/// <summary>
		/// A critical hit the room: its docks stop for the room's recovery duration, and its heat is vented.
		/// </summary>
		public void LockDockForCriticalRecovery(BattleshipRoom _room)
		{
			// Rooms without a timer, as None, cannot be locked.
			if (!roomCriticalRecoveryTimeLeft.ContainsKey(_room))
			{
				return;
			}
			bool wasRecovering = IsRoomRecoveringFromCritical(_room);
			// A critical during recovery restarts the full timer and vents heat again, but docks
			// and listeners are told only when recovery starts.
			roomCriticalRecoveryTimeLeft[_room] = _room.GetCriticalRecoveryDuration();
			roomHeat[_room] = 0f;
			if (!wasRecovering && IsRoomRecoveringFromCritical(_room))
			{
				SetRoomDocksRecovering(_room, true);
				OnCriticalRecoveryStateChanged?.Invoke(_room);
			}
		}

		public void NotifyRoomStateChange(BattleshipRoom _room)
		{
			OnRoomStateChange?.Invoke(_room);
		}

		public void RoomHovered(BattleshipRoom _room, bool _hovered)
		{
			OnRoomHoverChange?.Invoke(_room, _hovered);
		}

		private void SetRoomDocksRecovering(BattleshipRoom _room, bool _recovering)
		{
			foreach (Dock dock in GetAllDocks())
			{
				if (GetRoomOfDock(dock) == _room)
				{
					SetDockRecovering(dock, _recovering);
				}
			}
		}

		private void SetDockRecovering(Dock _dock, bool _recovering)
		{
			// The deployable in the dock, if any, is told so it can react to being stopped or
			// freed.
			_dock.IsRecoveringFromCritical = _recovering;
			if (_dock.CurrentDeployable != null)
			{
				_dock.CurrentDeployable.OnRecoveringFromCriticalChanged();
			}
		}

		private void EndCriticalRecovery(BattleshipRoom _room)
		{
			// Setting zero rather than leaving a negative value keeps IsRoomRecoveringFromCritical
			// and the Update check consistent.
			roomCriticalRecoveryTimeLeft[_room] = 0f;
			SetRoomDocksRecovering(_room, false);
			OnCriticalRecoveryStateChanged?.Invoke(_room);
		}
		#endregion

		#region life
		private void OnLifeChangeCb(BattleshipLife _battleshipLife, float _amount)
		{
			// The flag is cleared whenever life is above zero, so a revived battleship can be
			// defeated again.
			bool isAlive = _battleshipLife.IsAlive();
			if (!isAlive && !isDefeated)
			{
				isDefeated = true;
				OnDefeated?.Invoke(this);
			}
			else if (isAlive)
			{
				isDefeated = false;
			}
		}
		#endregion

		#region update and cleaning
		public void Update(float _deltaTime)
		{
			// Docks, systems and both modifier sets are ticked before the rooms, so this frame's
			// effects use the room state from before cooling and recovery.
			foreach (Dock dock in GetAllDocks())
			{
				dock.Update(_deltaTime);
			}
			auxiliarySystems.Update(_deltaTime);
			attributes.Update(_deltaTime);
			weaponsModifiers.Update(_deltaTime);

			// Cooling is per second times the frame time: 10 per second over 0.1 seconds removes 1
			// heat, never below zero.
			float cooling = GameConfig.Configuration.FightConfiguration.RoomCoolingBySec * _deltaTime;
			foreach (BattleshipRoom room in supportDocks.Keys)
			{
				if (roomHeat[room] > 0f)
				{
					roomHeat[room] = Mathf.Max(0f, roomHeat[room] - cooling);
				}
				if (roomCriticalRecoveryTimeLeft[room] > 0f)
				{
					roomCriticalRecoveryTimeLeft[room] -= _deltaTime;
					// Recovery ends in the frame its timer reaches zero or less, which frees the
					// room's docks and raises the event.
					if (roomCriticalRecoveryTimeLeft[room] <= 0f)
					{
						EndCriticalRecovery(room);
					}
				}
			}
		}

		/// <summary>
		/// Brings the battleship back to its state between fights: units back in their docks, rooms cooled and recovered.
		/// </summary>
		public void CleanAfterFight()
		{
			// Each dock loses its lock timer, its lock count and its breach before the units are
			// cleaned.
			foreach (Dock dock in GetAllDocks())
			{
				dock.RemoveLockTimer();
				dock.ResetLockCount();
				dock.IsBreached = false;
			}
			foreach (DeployableOfficer deployable in DeployableOfficers)
			{
				deployable.CleanAfterFight();
			}
			foreach (DeployableSquadron deployable in DeployableSquadrons)
			{
				deployable.CleanAfterFight();
			}
			foreach (DeployableWeapon deployable in DeployableWeapons)
			{
				deployable.CleanAfterFight();
			}
			// Room heat and recovery are cleared last, through the same path as when the
			// battleship is removed.
			CleanUponRemoval();
		}

		/// <summary>
		/// Drops what only lives during a fight: the rooms' heat and critical recoveries.
		/// </summary>
		public void CleanUponRemoval()
		{
			// Rooms that are recovering end it through EndCriticalRecovery, so their docks are
			// freed and listeners told.
			List<BattleshipRoom> rooms = new List<BattleshipRoom>(supportDocks.Keys);
			foreach (BattleshipRoom room in rooms)
			{
				roomHeat[room] = 0f;
				if (IsRoomRecoveringFromCritical(room))
				{
					EndCriticalRecovery(room);
				}
			}
		}
		#endregion

		public override string ToString()
		{
			// An empty id is written when there is no definition.
			return "BattleshipState_" + (BattleshipDef != null ? BattleshipDef.Id : "") + "_" + Team;
		}
	}
}
