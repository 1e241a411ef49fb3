/*
 * Collects player-status enums, the auxiliary system and team interfaces, and a plain unlock
 * record. Most enums number from 0 in listed order. FightRelativeDifficulty is centered on 0, from
 * -2 to 2, and UpgradeType uses explicit values. ITeamed is the base that the prop interfaces
 * build on to expose a Team.
 */
using System;
using UnityEngine;

namespace CryingSuns.PlayerStatus
{
	public enum AuxiliarySystemType
	{
		PirateTransponder,
		BattleshipWeaponImmunity,
		StealthEngine,
		QuarksCoolingSystem,
		RepairDrones,
		ScrapperDeployer,
		ScrapRecovery,
		PreIgniter,
		RiskyWinner,
		QuickUndeployer,
		Boomer,
		CineticCharger,
		TacticalLogs
	}

	public enum BattleshipAttributeType
	{
		dockLockTimeFactor,
		wreckedLifeFactor
	}

	public enum BattleshipRoom
	{
		Hull,
		Squadrons,
		Weapons,
		None
	}

	public enum BufferedListType
	{
		Officers,
		Weapons,
		Squadrons,
		Systems
	}

	public enum FightRelativeDifficulty
	{
		easieast = -2,
		easier = -1,
		normal = 0,
		harder = 1,
		hardest = 2,
	}

	public interface IAuxiliarySystem : IBattleshipProp
	{
		string I18nName { get; }
		string I18nDescription { get; }
		AuxiliarySystemType Type { get; }
		AuxiliarySystemDefinition GetDefinition();
	}

	public interface ITeamed
	{
		Team Team { get; }
	}


	public enum LifeState
	{
		low,
		high
	}

	public enum OfficerAttributes
	{
		ActionSpeed
	}

	public enum ResourceType
	{
		Commando,
		Fuel,
		Scrap,
	}

	public enum RoomState
	{
		normal,
		up,
		down,
		critical
	}

	public enum StoryEventConditionType
	{
		POINext,
		POISun,
		POIBeacon,
		POIPlanet,
		POIStation,
		SystemFirst,
		SystemLast,
		POIAnyNonSun,
		AwakeningSummary,
		LockedOptionalStoryQuest
	}

	/// <summary>
	/// none is 0, so an unset Team reads none; all is a separate value from player and enemy.
	/// </summary>
	public enum Team
	{
		none,
		all,
		player,
		enemy
	}

	/// <summary>
	/// unlockedAt is a DateTime, so an unset record holds DateTime.MinValue.
	/// </summary>
	public struct UnlockItem
	{
		public string unlockKey;
		public DateTime unlockedAt;
		public bool isUnlocked;
		public bool isUnlockable;
	}

	public enum UnlockableType
	{
		battleship,
		officer,
		chapter,
		skin
	}

	/// <summary>
	/// No member is 0 and 3 is skipped, so a default-initialized UpgradeType matches no member.
	/// </summary>
	public enum UpgradeType
	{
		Hull						= 1,
		SquadronDock				= 2,
		WeaponDock					= 4,
		Refuel						= 5,
		LongRangeScanner			= 6,
		ExpeditionImprovedRetreat	= 7,
		HullBar						= 8,
		SquadronLockReduction       = 9,
		SquadronsSupportDock        = 10,
		WeaponsSupportDock          = 11,
		HullSupportDock             = 12,
		HeatCapacitor				= 13
	}
}
