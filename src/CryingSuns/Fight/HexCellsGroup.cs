/*
 * Declares the fight-grid contracts: a cell filter delegate, fleet member and movement-end enums,
 * and interfaces layered from position to selection to movement. It also declares the fleet member
 * interface that callers query for threats, cells and paths.
 */
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using UnityEngine;
using CryingSuns.PlayerStatus;

namespace CryingSuns.Fight
{
	public delegate bool CellFilter(Coords _coordsToFilter);

	public enum FleetMemberType
	{
		Battleship,
		Squadron
	}

	public enum MovementEndType
	{
		NotMoving,
		EndsInSkirmish,
		EndsNearEnemy,
		EndsCanRangeShotAtEnemy,
		WithoutConsequence
	}

	public interface IWithPosition
	{
		Vector3 Position { get; }
	}

	public interface ISelectable
	{
		event UnityEngine.Events.UnityAction<ISelectable> OnHasActionPendingChanged;
		event UnityEngine.Events.UnityAction<ISelectable> OnSelectionChanged;
		bool Selected { get; set; }
		bool IsSelectable { get; }
		bool HasPendingAction { get; set; }
	}

	/// <summary>
	/// Inherits both IWithPosition and ISelectable, so any movable must also expose a position and
	/// selection events.
	/// </summary>
	public interface IMovable : IWithPosition, ISelectable
	{
		HexCellObject TargetToChase { get; }
		List<HexCell> CellsPath { get; }
		bool CanMove();
		/// <summary>
		/// Both move methods default _fromUser to false when the caller omits it.
		/// </summary>
		void MoveTo(HexCell _destination, bool _fromUser = false);
		void MovePath(IList<HexCell> _destination, bool _fromUser = false);
		void Chase(HexCellObject _hcoToChase);
	}

	public interface IFleetMember : ITeamed
	{
		string Name { get; }
		FleetMemberType Type { get; }
		bool IsIdle();
		/// <summary>
		/// Enemies are exposed as ReadOnlyCollection, so callers cannot add or remove entries
		/// through this interface.
		/// </summary>
		ReadOnlyCollection<HexCellObject> EnemiesTargetingMeFromRange { get; }
		ReadOnlyCollection<HexCellObject> EnemiesTargetingMeFromMelee { get; }
		bool IsTargetedByEnemiesFromMelee();
		bool IsTargetedByEnemiesFromRange();
		/// <summary>
		/// Both Add methods take a group to fill and return a group, so a caller can pass one group
		/// through both calls.
		/// </summary>
		HexCellGroup AddCellsTargetingMeFromMelee(HexCellGroup _groupToFill);
		HexCellGroup AddCellsTargetingMeFromRanged(HexCellGroup _groupToFill);
		bool HasAPathToFollow();
		HexCell GetMainCell();
		HexCell GetNextMovementCell();
	}
}
