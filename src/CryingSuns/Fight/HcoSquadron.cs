/*
 * Battlefield squadron unit built on HexCellObject. Both constructors run InitializeSquadron,
 * which loads stats from a SquadronDefinition, sets the placement flags, picks the starting life
 * and relays base life changes through this class's own event. Jam sets the weapon damage factors
 * to 0.5 and halves speed until UnJam restores them. After a Move that uses up the path, or after
 * a teleport, it checks for its team's deploy cell; if it is there, it stops, raises OnDockReached
 * and marks itself for removal.
 */
using CryingSuns.PlayerStatus;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Fight {

[System.Serializable]
public class HcoSquadron : HexCellObject,IFleetMember, ITeamed, ISquadron, IBattleshipProp
{
	public event UnityAction OnDockReached;
	
	public event UnityAction OnBeingJammed;

	public event UnityAction OnBeingUnjammed;

	public event UnityAction<ISquadron, float> OnLifeChanged;

	public bool Wrecked
	{
		get;set;
	}

	public bool Healing
	{
		get;set;
	}

	public bool IsJammed
	{
		get; private set;
	}

	public override float RealLifeMax
	{
		get
		{
			// A wrecked squadron uses the lower WreckedLife as its maximum instead of the
			// definition's LifeMax.
			if (!Wrecked)
			{
				return base.LifeMax;
			}
			return WreckedLife;
		}
	}
	public bool IsBoosted => BaseSpeed < Speed || BaseRangedDps < RangedDps || BaseSkirmishDps < SkirmishDps;

	/// <summary>
	/// Unlike IsBoosted, this is also true when a guerilla engagement is active, even if no stat is
	/// below its base value.
	/// </summary>
	public bool IsDown => BaseSpeed > Speed || BaseRangedDps > RangedDps || BaseSkirmishDps > SkirmishDps || HasGuerillaEngaged();

	public override float Speed
	{
		get
		{
			if (!IsJammed)
			{
				return base.Speed;
			}
			return base.Speed * JAM_SPEED_FACTOR;
		}
	}

	private SquadronDefinition definition;

	private const float JAM_DAMAGE_FACTOR = 0.5f;

	private const float JAM_SPEED_FACTOR = 0.5f;

	public HcoSquadron GetHcoSquadron()
	{
		return this;
	}

	public SquadronType SquadronType { get; private set; }

	public SquadronDefinition Definition
	{
		get
		{
			if (definition == null)
			{
				// The lookup is lazy because the string-key constructor reads Definition before
				// the field has been assigned; it uses the HcoTypeKey set by the base constructor.
				definition = GameConfig.Definitions.Squadrons[base.HcoTypeKey];
			}
			return definition;
		}
	}

	public HcoSquadron(string _name, Team _team, SquadronDefinition _def, bool _isWrecked = false, float _life = -1f)
		: base(_team, _def.Id)
	{
		InitializeSquadron(_def, _name, _isWrecked, _life);
	}

	public HcoSquadron(string _name, Team _team, string _hcoTypeKey, bool _isWrecked = false, float _life = -1f)
		: base(_team, _hcoTypeKey)
	{
		InitializeSquadron(Definition, _name, _isWrecked, _life);
	}

	private void InitializeSquadron(SquadronDefinition _def, string _name, bool _isWrecked = false, float _life = -1f)
	{
		definition = _def;
		// An empty name keeps whatever name the base object already has.
		if (_name != "")
		{
			Name = _name;
		}
		canBeAttacked = true;
		isTakingSpace = true;
		canMove = true;
		isBlocking = true;
		FromDef(Definition);
		// A positive _life always wins. With the default -1, a wrecked squadron starts at
		// WreckedLife, and any other squadron keeps the life that FromDef set.
		if (_life > 0f)
		{
			Life = _life;
		}
		else if (_isWrecked)
		{
			Life = WreckedLife;
		}
		IsJammed = false;
		Wrecked = _isWrecked;
		SetWeaponOwner(this);
		// The base event passes a HexCellObject; OnHcoLifeChangedCb re-raises it typed as
		// ISquadron for listeners.
		base.OnLifeChanged += OnHcoLifeChangedCb;
	}

	private void OnHcoLifeChangedCb(HexCellObject _hco, float _deltaLife)
	{
		if (OnLifeChanged != null)
		{
			OnLifeChanged(this, _deltaLife);
		}
	}

	public void Jam()
	{
		if (HasSkirmishWeapon())
		{
			// The factor is set, not multiplied, so UnJam's reset to 1 replaces whatever value the
			// weapon had before.
			SkirmishWeapon.DamageFactor = JAM_DAMAGE_FACTOR;
		}
		if (HasRangedWeapon())
		{
			RangedWeapon.DamageFactor = JAM_DAMAGE_FACTOR;
		}
		IsJammed = true;
		if (OnBeingJammed != null)
		{
			OnBeingJammed();
		}
	}

	public void UnJam()
	{
		IsJammed = false;
		if (HasSkirmishWeapon())
		{
			SkirmishWeapon.DamageFactor = 1f;
		}
		if (HasRangedWeapon())
		{
			RangedWeapon.DamageFactor = 1f;
		}
		if (OnBeingUnjammed != null)
		{
			OnBeingUnjammed();
		}
	}

	protected override void FromDef(HcoDefinition _definition)
	{
		base.FromDef(_definition);
		if (HasSkirmishWeapon())
		{
			// Skirmish weapons on squadrons fire on their own whenever they can.
			base.SkirmishWeapon.FireWhenPossible = true;
		}
		SquadronType = (_definition as SquadronDefinition).Type;
	}

	private void DockReached()
	{
		StopMovement();
		if (OnDockReached != null)
		{
			OnDockReached();
		}
		ChangeState(HcoState.beingRemoved);
	}

	public bool ShouldEffectivelyUndeploy()
	{
		HexCell cell = (Battlefield.HasInstance ? Battlefield.Instance.GetDeployCell(Team) : null);
		bool isOnDeployCell = MainCell == cell;
		// Skipping objects already marked for removal keeps DockReached from firing twice.
		bool isNotBeingRemoved = !ShouldBeRemoved;
		return isOnDeployCell && isNotBeingRemoved;
	}

	private void CheckDockReached()
	{
		if (ShouldEffectivelyUndeploy())
		{
			DockReached();
		}
	}

	public override void Move(float _time)
	{
		// The dock check runs only on the move that uses up the path, not on every movement tick.
		bool hadAPathToFollow = HasAPathToFollow();
		base.Move(_time);
		if (hadAPathToFollow && !HasAPathToFollow())
		{
			CheckDockReached();
		}
	}

	public override void TeleportTo(HexCell _destinationCell)
	{
		base.TeleportTo(_destinationCell);
		CheckDockReached();
	}

	public FleetMemberType Type => FleetMemberType.Squadron;

	SquadronType ISquadron.Type => ((ISquadron)Definition).Type;

	public float WreckedLife
	{
		get
		{
			float wreckedLife = ((ISquadron)Definition).WreckedLife;
			if (Battlefield.HasInstance)
			{
				// For example, a definition WreckedLife of 40 with a battleship factor of 0.5
				// gives 20.
				wreckedLife *= Battlefield.Instance.GetBattleship(base.Team).BattleshipState.WreckedLifeFactor;
			}
			return wreckedLife;
		}
	}

	string IBattleshipProp.Id => ((IBattleshipProp)Definition).Id;

	public HexCell GetMainCell()
	{
		return MainCell;
	}

	public HexCell GetNextMovementCell()
	{
		// This assumes the path holds at least one cell.
		return CellsPath[0];
	}

	public void PlanRemoval()
	{
		ChangeState(HcoState.beingRemoved);
	}

	public SquadronDefinition GetDefinition()
	{
		return ((ISquadron)Definition).GetDefinition();
	}

	public GenericDefinition GetGenericDefinition()
	{
		return GetDefinition();
	}
}
}
