/*
 * Declares the read-only contracts for props mounted on a battleship. A base interface gives an
 * id, a generic definition and, through ITeamed, a team; officers, squadrons and battleship
 * weapons extend it with their own stats and typed definition. No member here changes state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using CryingSuns.Fight;
using CryingSuns.PlayerStatus;

namespace CryingSuns
{
	public interface IBattleshipProp : ITeamed
	{
		string Id { get; }
		GenericDefinition GetGenericDefinition();
	}

	public interface IOfficer : IBattleshipProp
	{
		/// <summary>
		/// The event passes the officer itself with the float, so one handler can serve several
		/// officers.
		/// </summary>
		event UnityAction<IOfficer, float> OnLifeChanged;

		float ActionSpeedFactor { get; }
		float Life { get; }
		bool Damaged { get; }
		Expedition.OfficerJob Job { get; }
		List<Expedition.OfficerSkill> Skills { get; }

		OfficerDefinition GetDefinition();
	}

	public interface ISquadron : IBattleshipProp
	{
		event UnityAction<ISquadron, float> OnLifeChanged;

		SquadronType Type { get; }
		float WreckedLife { get; }
		float Life { get; }
		float LifeMax { get; }
		float Speed { get; }
		float SkirmishDamage { get; }
		float BaseSpeed { get; }
		/// <summary>
		/// Stats come paired with a Base counterpart, so callers can compare the current value with
		/// the unmodified one.
		/// </summary>
		float SkirmishDps { get; }
		float BaseSkirmishDps { get; }
		float RangedDps { get; }
		float BaseRangedDps { get; }
		float RangedDamage { get; }
		bool Wrecked { get; }
		bool Healing { get; }
		bool IsBoosted { get; }
		bool IsDown { get; }
		bool IsDeactivated { get; }
		int Tier { get; }

		SquadronDefinition GetDefinition();
		HcoSquadron GetHcoSquadron();
	}

	public interface IBattleshipWeapon : IBattleshipProp
	{
		float FireBySecond { get; }
		float BaseFireBySecond { get; }

		BattleshipWeaponDefinition GetDefinition();
	}
}
