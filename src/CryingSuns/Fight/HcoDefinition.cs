/*
 * Defines the asset data for fleet units and the runtime base for anything that can be deployed
 * from a dock. HcoDefinition holds stats and weapons read from Unity assets. It can also clone
 * itself into a random squadron variant that keeps a single ability, picked with a seeded
 * randomizer. SquadronDefinition adds squadron prefabs and fixed ISquadron answers, so a
 * definition can stand where a squadron is expected. WeaponShotCosmetics derives jittered fire
 * timing. AbstractDeployable and Deployable<StateClass> track a unit's link to a Dock, raise
 * events on dock, deployability and hover changes, and run a timed auto-action only while a fight
 * is in progress.
 */
using System;
using System.Collections.Generic;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns.Fight
{
	#region (Generic) HCO definition

	//  HCO definition
	public abstract class HcoDefinition : GenericDefinitionWithIcon
	{
		[Header("Hco")]
		[SerializeField] private float life;

		[Tooltip("In engine unit per seconds")]
		[SerializeField] private float speed;


		[SerializeField] private float armour;
		[SerializeField] private ShieldParameters shield;
		[SerializeField] private WeaponData skirmishWeapon;
		[SerializeField] private WeaponData rangedWeapon;
		[SerializeField] private Sprite specialIcon;
		[SerializeField] private int specialRange;

		[SerializeField] private List<HcoAbilityName> abilities;

		/// <summary>
		/// Life and LifeMax both read the same serialized field, so on a definition current and
		/// maximum life are always equal.
		/// </summary>
		public float Life => life;
		public float LifeMax => life;
		public float Speed => speed;
		public float BaseSpeed => Speed;
		/// <summary>
		/// Base and current DPS return the same GetDps result from the assigned weapon, with no
		/// modifiers applied here.
		/// </summary>
		public float SkirmishDps => SkirmishWeapon.GetDps();
		public float BaseSkirmishDps => SkirmishWeapon.GetDps();
		public float RangedDps => RangedWeapon.GetDps();
		public float BaseRangedDps => RangedWeapon.GetDps();

		public float RangedDamage
		{
			get
			{
				// Yields 0 when no ranged weapon is assigned, otherwise the damage of a single
				// projectile from its ProjectileData.
				return RangedWeapon == null ? 0 : RangedWeapon.ProjectileData.damages;
			}
		}

		public float SkirmishDamage
		{
			get
			{
				return SkirmishWeapon == null ? 0 : SkirmishWeapon.ProjectileData.damages;
			}
		}
				
		public int Tier
		{
			get
			{
				// The "tier" tag is stored as text and parsed here; a tag value "3" gives 3. On a
				// failed parse the assertion reports it, and TryParse leaves tier at 0, which is
				// what is returned if execution continues.
				var tierVal = GetTagValue((Tag)"tier");
				var tier = 0;
				var parsed = int.TryParse(tierVal, out tier);
				Assert.IsTrue(parsed, "Unable to parse tier value " + tierVal + " for " + this);
				return tier;
			}
		}

		public float Armour => armour;
		public ShieldParameters Shield => shield;
		public WeaponData SkirmishWeapon => skirmishWeapon;
		public WeaponData RangedWeapon => rangedWeapon;
		public Sprite SpecialIcon => specialIcon;
		public int SpecialRange => specialRange;
		/// <summary>
		/// Set only by CreateRandomSquadronDefinition, which records the seed on the copy it
		/// produces.
		/// </summary>
		public int GenericSeed { get; private set; }

		public System.Collections.ObjectModel.ReadOnlyCollection<HcoAbilityName> Abilities
		{
			get
			{
				// A new read-only wrapper is built on every access; callers cannot add or remove
				// entries through it.
				return new System.Collections.ObjectModel.
					ReadOnlyCollection<HcoAbilityName>(abilities);
			}
		}

		/// <summary>
		/// Clones this asset with Instantiate, gives the clone a fixed candidate pool, removes
		/// candidates by squadron type, then keeps one picked with the seeded randomizer. The
		/// source asset's own abilities are never changed.
		/// </summary>
		public SquadronDefinition CreateRandomSquadronDefinition(int _seed)
		{
			var rand = new SeededRandomizer(_seed);
	
			var copy = Instantiate(this) as SquadronDefinition;
			// The copy's list is replaced by a new list of seven candidates, so whatever the
			// source asset listed is discarded and never edited.
			copy.abilities = new List<HcoAbilityName> { 
				HcoAbilityName.Regen, HcoAbilityName.Guerilla, HcoAbilityName.Mago,
				HcoAbilityName.Bull, HcoAbilityName.BasicTechnology, HcoAbilityName.ScrapStealer,
				HcoAbilityName.AutoShield};

			if(this is SquadronDefinition)
			{
				// Cruisers lose three candidates, leaving four. Fighters lose Bull, leaving six.
				// Any other type keeps all seven.
				switch ((this as SquadronDefinition).Type)
				{
					case SquadronType.cruiser:
						copy.abilities.Remove(HcoAbilityName.Mago);
						copy.abilities.Remove(HcoAbilityName.Bull);
						copy.abilities.Remove(HcoAbilityName.Guerilla);
						break;
					case SquadronType.fighter:
						copy.abilities.Remove(HcoAbilityName.Bull);
						break;
				}
			}

			// The pick uses the randomizer built from _seed, and the list is then cut down to
			// exactly that one entry.
			var pickedAbility = copy.abilities.EPickOne(rand);
			copy.abilities.Clear();
			copy.abilities.Add(pickedAbility);
			copy.GenericSeed = _seed; 


			return copy;
		}

		public bool IsProcedural()
		{
			return HasTag((Tag)"procedural");
		}

		public bool HasRangedWeapon()
		{
			// A ranged weapon counts only if it fires at least one projectile.
			return RangedWeapon.ProjectileCount > 0;
		}
	}

	#endregion

	//  HCO database
	[CreateAssetMenu(fileName = "SquadronDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Squadron Database")]
	public class SquadronDatabase : GenericDatabase<SquadronDefinition>
	{
	}

	//  squadron definition
	[CreateAssetMenu(fileName = "defaultSquadronDefinition", menuName = "Crying Suns/Definitions/Squadron")]
	public class SquadronDefinition : HcoDefinition, IDefinitionI18n, ISquadron, IBattleshipProp, ITeamed, IWwiseEventHolder, ISerializationCallbackReceiver
	{
		#region HCO definition

		

		/// <summary>
		/// These three context names are what WwiseContexts exposes for audio events.
		/// </summary>
		public const string SKIRMISH_WEAPON_CONTEXT = "skirmishWeapon";
		public const string RANGED_WEAPON_CONTEXT = "rangedWeapon";
		public const string DESTRUCTION_CONTEXT = "destruction";

		[Header("Squadron")]
		[SerializeField] private SquadronType type;
		[SerializeField] private HcoUI squadronUIPrefab;
		[SerializeField] private HcoUI squadronUIHudPrefab;
		[SerializeField] private HcoSquadronShipViz squadronShipVizPrefab;
		[SerializeField] private int shipCount;
		[SerializeField] private int minAliveShipCount;
		[SerializeField] private SquadronFormationType formation;
		[SerializeField] private WeaponShotCosmetics skirmishFireCosmetics;
		[SerializeField] private bool assetPathOverride;
		[SerializeField] private string assetPath;

		public event UnityAction<ISquadron, float> OnLifeChanged;

		

		public SquadronType Type
		{
			get { return type; }
		}
		public HcoUI SquadronUIPrefab
		{
			get { return squadronUIPrefab; }
		}

		public HcoUI SquadronUIHudPrefab
		{
			get { return squadronUIHudPrefab; }
		}
		
		public HcoSquadronShipViz SquadronShipVizPrefab
		{
			get { return squadronShipVizPrefab; }
		}
		
		public int ShipCount
		{
			get { return shipCount; }
		}

		public int MinAliveShipCount
		{
			get { return minAliveShipCount; }
		}

		public SquadronFormationType Formation
		{
			get {
				return formation;
			}
		}

		public WeaponShotCosmetics SkirmishFireCosmetics
		{
			get { return skirmishFireCosmetics; }
		}

		#endregion


		#region ISquadron 
		
		/// <summary>
		/// A definition reports fixed ISquadron state: it is never wrecked, healing, boosted, down
		/// or deactivated.
		/// </summary>
		public bool Wrecked => false;

		public bool Healing => false;

		public bool IsBoosted => false;

		public bool IsDown => false;

		public bool IsDeactivated => false;

		/// <summary>
		/// Half of the definition's life; for example, life 200 gives 100.
		/// </summary>
		public float WreckedLife => Life/2;

		#endregion

		public string I18nNameKey => "cs.definition.squadron." + Id;
		public string I18nName => i18n.t(I18nNameKey);

		public SquadronDefinition GetDefinition()
		{
			return this;
		}

		public HcoSquadron GetHcoSquadron()
		{
			// A definition has no live HcoSquadron behind it, so this returns null.
			return null;
		}

		public GenericDefinition GetGenericDefinition()
		{
			return GetDefinition();
		}

		public string AssetPath => assetPath;
		public bool AssetOverride => assetPathOverride;

		public Team Team => Team.none;


		public void OnBeforeSerialize() {}

		public void OnAfterDeserialize() {}

		/// <summary>
		/// One static array shared by every squadron definition.
		/// </summary>
		static string[] contexts = new string[] { SKIRMISH_WEAPON_CONTEXT, RANGED_WEAPON_CONTEXT, DESTRUCTION_CONTEXT };
		public string[] WwiseContexts => contexts;
	}
	#region WeaponShotCosmetics

	[System.Serializable]
	public struct WeaponShotCosmetics
	{
		public float fireDelay;
		public float fireDelayAvgRange;

		public int shotByFire;
		public float delayBetweenShot;

		public float projectileSpeed;

		public float RealFireDelay
		{
			get
			{
				// Drawn uniformly within fireDelay plus or minus fireDelayAvgRange, with a fresh
				// random value on every read; fireDelay 2 and range 0.5 give a value between 1.5
				// and 2.5.
				return fireDelay - fireDelayAvgRange + UnityEngine.Random.Range(0f, fireDelayAvgRange * 2);
			}
		}
		public float FireBySeconds
		{
			get
			{
				// Divides shots per fire by one freshly drawn delay, so repeated reads vary; 3
				// shots with a drawn delay of 1.5 gives 2 per second.
				return shotByFire / RealFireDelay;
			}
		}

	}

	#endregion

	#region Deployable


	/// <summary>
	/// Non-generic base; Team and Id are forwarded from DeployableGenericState, which subclasses
	/// supply.
	/// </summary>
	public abstract class AbstractDeployable : CryingSuns.Tools.IHoverable, ITeamed, IBattleshipProp
	{
		public abstract FleetUnitState DeployableGenericState { get; }
		public event UnityAction<AbstractDeployable> OnDeployabilityChanged;
		public event UnityAction<AbstractDeployable> OnDeployableShouldBeRemoved;
		public event UnityAction<DockState, DockState> OnDockStateChanged;
		public event UnityAction<IHoverable> OnHoveredChanged;
		bool hovered = false;
		public virtual bool Hovered
		{
			get
			{
				return hovered;
			}
			set
			{
				// The event fires only on an actual change, so assigning the same value twice
				// raises it once.
				if (hovered != value)
				{
					hovered = value;
					TriggerOnHoveredChanged();
				}
			}
		}
		public virtual float PercentAsyncUnDeploying
		{
			get
			{
				return 0;
			}
		}
		public Dock LinkedDock
		{
			get; protected set;
		}
		public Team Team
		{
			get
			{
				return DeployableGenericState.Team;
			}
		}
		public string Id
		{
			get
			{
				return DeployableGenericState.Id;
			}
		}

		public abstract float ActionDelay { get; }

		public abstract float ActionPercent
		{
			get;
		}

		public abstract bool HasAutoAction { get; }
		public abstract string Name { get; }

		public System.Nullable<DockType> dockType = null;

		public virtual void OnRecoveringFromCriticalChanged()
		{
		}

		public abstract void ResetTimer();
		public abstract void StartDeployingFrom(Dock _dock);
		public abstract void DeployUnit();
		public abstract bool StartUnDeployingUnit();
		public abstract bool CanDeploy();
		public abstract void UnDeployUnit();
		public abstract DockState GetDockState();
		public abstract bool HasAction();
		public abstract void CleanAfterFight();
		public abstract void RegisterOnUnitUnDeployCompleted(UnityAction _dockCompleted);
		public abstract void UnregisterOnUnitUnDeployCompleted(UnityAction _dockCompleted);
		public abstract void Update(float _time);
		public abstract void CleanDeployable();
		public abstract Sprite GetIcon();
		

		public abstract void InstantCharge();

		/// <summary>
		/// Each of these helpers raises its event only when a subscriber exists.
		/// </summary>
		protected void DockStateChanged(DockState _old, DockState _new)
		{
			if (OnDockStateChanged != null)
				OnDockStateChanged(_old, _new);
		}

		protected void DeployableShouldBeRemoved()
		{
			if (OnDeployableShouldBeRemoved != null)
				OnDeployableShouldBeRemoved(this);
		}

		protected void DeployabilityChanged()
		{
			if (OnDeployabilityChanged != null)
				OnDeployabilityChanged(this);
		}

		protected void TriggerOnHoveredChanged()
		{
			if (OnHoveredChanged != null)
				OnHoveredChanged(this);
		}
		public GenericDefinition GetGenericDefinition()
		{
			return null;
		}

		
	}


	/// <summary>
	/// Binds a deployable to a FleetUnitState. The constructor subscribes to the state's
	/// out-of-combat and back-to-combat events, and CleanDeployable removes those subscriptions
	/// again.
	/// </summary>
	public abstract class Deployable<StateClass> : AbstractDeployable where StateClass : FleetUnitState
	{
		public event UnityAction OnAsyncUnDeployCompleted;
		public event UnityAction OnAsyncUnDeployUpdated;
		public event UnityAction OnAsyncUnDeployCanceled;


		public virtual float ActionTimer { get; protected set; }

		public StateClass DeployableState { get; private set; }

		/// <summary>
		/// By default there is no delay and no auto-action; subclasses that act on a timer override
		/// both.
		/// </summary>
		public override float ActionDelay
		{
			get { return 0; }
		}

		public override bool HasAutoAction
		{
			get { return false; }
		}

		public override FleetUnitState DeployableGenericState
		{
			get { return DeployableState as FleetUnitState; }
		}

		public BattleshipStateForFight BattleshipStateForFight
		{
			get
			{
				// Null when no Battlefield exists; otherwise this is the fight battleship of the
				// unit's team.
				if (!Battlefield.HasInstance)
					return null;
				return Battlefield.Instance.GetBattleship(Team);
			}
		}

		public BattleshipState BattleshipState
		{
			get
			{
				return DeployableState.Battleship;
			}
		}

		public override float ActionPercent
		{
			get
			{
				// Returns 0 unless the unit has an action or an auto-action; a timer at 3 with a
				// delay of 6 gives 0.5.
				if (!HasAutoAction && !HasAction())
					return 0f;
				return ActionTimer / ActionDelay;
			}
		}

		public override string Name
		{
			get
			{
				return DeployableState.Id;
			}
		}

		public override DockState GetDockState()
		{
			// A unit without a linked dock is reported as undeployed.
			if (LinkedDock != null)
				return LinkedDock.State;
			return DockState.undeployed;
		}


		public Deployable(StateClass _state)
		{
			DeployableState = _state;
			DeployableState.OnOutOfCombat += OnDeployableDiedCb;
			DeployableState.OnBackToCombat += OnDeployableBackCb;
		}

		public override void CleanDeployable()
		{
			DeployableState.OnOutOfCombat -= OnDeployableDiedCb;
			DeployableState.OnBackToCombat -= OnDeployableBackCb;
		}

		public virtual void OnDeployableDiedCb(FleetUnitState _instance)
		{
			DeployabilityChanged();
		}

		public virtual void OnDeployableBackCb(FleetUnitState _instance)
		{
			DeployabilityChanged();
		}

		public override UnityEngine.Sprite GetIcon()
		{
			return null;
		}

		/// <summary>
		/// Links the dock and forwards each of its state changes as OnDockStateChanged until the
		/// dock reaches deployed, when the handler unsubscribes itself. myDelegate is declared
		/// before it is assigned so the lambda can refer to itself.
		/// </summary>
		public override void StartDeployingFrom(Dock _dock)
		{
			LinkedDock = _dock;
			UnityAction<ModelState<DockState>, DockState, DockState> myDelegate = null;
			myDelegate = (ModelState<DockState> _model, DockState _old, DockState _new) =>
					{
						DockStateChanged(_old, _new);
						if (_new == DockState.deployed)
							_dock.OnStateChanged -= myDelegate;
					};
			LinkedDock.OnStateChanged += myDelegate;

			DeployabilityChanged();
		}

		public override bool StartUnDeployingUnit()
		{
			return true;
		}

		public override bool CanDeploy()
		{
			// A unit can deploy only while in combat and not already linked to a dock.
			// StartDeployingFrom therefore makes this false until UnDeployUnit clears the link.
			return !DeployableState.IsOutOfCombat && LinkedDock == null;
		}

		public override void DeployUnit()
		{
			// Fight setup runs only during a fight whose state is Init or InProgress; otherwise
			// deploying does nothing here.
			if (GameState.IsInFight && Battlefield.HasInstance &&
					(Battlefield.Instance.CurrentFightState == Battlefield.FightState.InProgress ||
					 Battlefield.Instance.CurrentFightState == Battlefield.FightState.Init))
				DeployForFight();
		}

		public override void UnDeployUnit()
		{
			// The link is cleared before DeployabilityChanged fires, so listeners already see the
			// new CanDeploy result.
			LinkedDock = null;
			if (GameState.IsInFight)
				UnDeployFightSpecifics();
			DeployabilityChanged();
		}

		public override void CleanAfterFight()
		{
			ResetTimer();


			// A dock caught mid-transition, deploying or undeploying, gets StartDeploying(this,
			// true) before fight specifics are torn down.
			if (LinkedDock != null && (LinkedDock.State == DockState.undeploying || LinkedDock.State == DockState.deploying))
				LinkedDock.StartDeploying(this, true);
				
			UnDeployFightSpecifics();
			// A unit that left combat is restored so it starts the next fight available.
			if (DeployableState.IsOutOfCombat)
				DeployableState.Restore();

		}

		public override void RegisterOnUnitUnDeployCompleted(UnityAction _unDeployCompleted)
		{
			OnAsyncUnDeployCompleted += _unDeployCompleted;
		}

		public override void UnregisterOnUnitUnDeployCompleted(UnityAction _unDeployCompleted)
		{
			OnAsyncUnDeployCompleted -= _unDeployCompleted;
		}

		public void CompleteAsyncUndeploy()
		{
			// The assertion flags a completion with no listener, and the null check below still
			// avoids invoking an empty delegate.
			Assert.IsNotNull(OnAsyncUnDeployCompleted, "The undeployment was complete but no event callback is registered! : \n" + this);
			if (OnAsyncUnDeployCompleted != null)
				OnAsyncUnDeployCompleted();
		}

		public void CancelAsyncUndeploy()
		{
			Assert.IsNotNull(OnAsyncUnDeployCanceled, "The undeployment was canceled but no event callback is registered! : \n" + this);
			if (OnAsyncUnDeployCanceled != null)
				OnAsyncUnDeployCanceled();
		}



		public void AsyncUndeployUpdated()
		{
			if (OnAsyncUnDeployUpdated != null)
				OnAsyncUnDeployUpdated();
		}

		public override void ResetTimer()
		{
			ActionTimer = 0;
		}

		public override void Update(float _time)
		{
			// The timer advances only when ShouldUpdate and HasAutoAction both hold; otherwise it
			// resets to 0, so a paused fight or a damaged dock discards progress.
			if (ShouldUpdate() && HasAutoAction)
			{
				if (ActionTimer < ActionDelay)
				{
					// With a delay of 4, a speed factor of 0.5 and a step of 2, each call adds 1.
					// The cap keeps the timer from passing the delay.
					ActionTimer += _time * ActionSpeedFactor;
					ActionTimer = Mathf.Min(ActionTimer, ActionDelay);
				}
				// When the timer is full but CanDoTimedAction is false, it waits at full. Once the
				// action is allowed, the delay is subtracted before DoTimedAction runs, so the
				// timer restarts from 0.
				if (ActionTimer >= ActionDelay && CanDoTimedAction())
				{
					ActionTimer -= ActionDelay;
					DoTimedAction();
				}
			}
			else
				ResetTimer();
		}

		protected virtual void UnDeployFightSpecifics()
		{

		}


		protected virtual void DeployForFight()
		{
		}

		public virtual bool CanDoTimedAction()
		{
			return false;
		}

		public virtual void DoTimedAction()
		{
		}

		protected virtual bool ShouldUpdate()
		{
			// True only when a battlefield exists with its fight InProgress and no damaged linked
			// dock; a unit without a dock is never counted as damaged.
			var obj = Battlefield.HasInstance;
			if (obj)
				obj = Battlefield.Instance.CurrentFightState == Battlefield.FightState.InProgress;
			var damaged = LinkedDock != null && LinkedDock.Damaged;
			return obj && !damaged;
		}

		public virtual float ActionSpeedFactor
		{
			get
			{
				// Action speed is halved while the hull carries a critical damages effect.
				if (!HasHullDamages)
					return 1;
				return 0.5f;
			}
		}

		public bool HasHullDamages
		{
			get
			{
				// Queries the current fight battleship for a damages critical effect on the Hull
				// room.
				return BattleshipStateForFight.HasCriticalEffect(CriticalEffectType.damages, BattleshipRoom.Hull);
			}
		}

		public override void InstantCharge()
		{
			// Fills the timer, so the next Update fires the timed action at once if ShouldUpdate
			// and CanDoTimedAction allow.
			ActionTimer = ActionDelay;
		}
	}

	#endregion
}
