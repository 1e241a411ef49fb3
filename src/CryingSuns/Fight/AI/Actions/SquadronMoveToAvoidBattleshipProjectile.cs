/*
 * AI action that lets an idle squadron step out of the impact zone of a projectile fired by a
 * battleship weapon. ComputeApplicability scans the battlefield's projectiles and, for the first
 * one whose target area covers the squadron, searches rings of nearby cells for a safe cell
 * reachable before impact. The found path is kept in the PathToSafeCell field, which Apply hands
 * to the squadron and clears, so the check must run on the same instance before Apply.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns.Fight.AI.Actions
{
	public class SquadronMoveToAvoidBattleshipProjectile : AbstractCombatAction
	{
		/// <summary>
		/// Filled by FindPathToSafeDestinationCell and emptied by Apply.
		/// </summary>
		private List<HexCell> PathToSafeCell = new List<HexCell>();	

		public override AICombatActionType ActionType 
		{ 
			get { return AICombatActionType.SquadronMoveToAvoidBattleshipProjectile; } 
		}

		/// <summary>
		/// Search rings go from radius 1 up to 4, since the loop stops before this value.
		/// </summary>
		private const int MAX_RANGE_IN_LOOKOUT_RADIUS = 5;

		public override ApplicabilityResult ComputeApplicability(IFleetMember _member)
		{
			var applicabilityResult = base.ComputeApplicability(_member);
			var squadron = _member as HcoSquadron;

			// Squadrons fighting in melee, holding a ranged target or already following a path are
			// never asked to flee and get ConditionNotMet.
			if(applicabilityResult == ApplicabilityResult.Applicable && SquadronIsCandidateForFleeing(squadron))
			{
				applicabilityResult = ApplicabilityResult.ConditionNotMet;
				ReadOnlyCollection<IUpdatable> projectiles = Battlefield.Instance.GetReadOnlyList<Projectile>(PlayerStatus.Team.all);
				List<HexCell> impactedCells = PoolList<HexCell>.Reserve();
				List<HexCell> pathToSafeCell = PoolList<HexCell>.Reserve();
				if (projectiles != null)
				{
					foreach(var updatable in projectiles)
					{
						Projectile projectile = updatable as Projectile;
						impactedCells.Clear();
						pathToSafeCell.Clear();
						// Only the first projectile that threatens the squadron decides the
						// result, whether or not a safe path exists.
						if (ShouldDodgeProjectile(impactedCells, squadron, projectile))
						{
							if (FindPathToSafeDestinationCell(impactedCells, squadron, projectile))
							{
								// The path itself was already stored in PathToSafeCell by
								// FindPathToSafeDestinationCell.
								PathToSafeCell.AddRange(pathToSafeCell);
								applicabilityResult = ApplicabilityResult.Applicable;
								break;
							}
							else
							{
								applicabilityResult = ApplicabilityResult.ConditionNotMet;
								break;
							}
						}
					}
				}
				PoolList<HexCell>.Free(impactedCells);
				PoolList<HexCell>.Free(pathToSafeCell);
			}
			else if (applicabilityResult == ApplicabilityResult.Applicable)
			{
				applicabilityResult = ApplicabilityResult.ConditionNotMet;
			}
			return applicabilityResult;
		}

		private bool ShouldDodgeProjectile(List<HexCell> _impactedCell, HcoSquadron _squadron, Projectile _projectile)
		{
			bool result = false;
			// Projectiles from squadron weapons are ignored; the impact area is the projectile
			// gabarit laid on the cell under its target position.
			if(_projectile.WeaponOrigin.Owner.Type == FleetMemberType.Battleship)
			{
				HexCell targetCell = Battlefield.Instance.HexGrid.GetCellAt((Vector2) _projectile.Target.Position);
				Battlefield.Instance.HexGrid.FillWithCellsUnderGabarit(_projectile.Data.gabarit, targetCell.Coords, _impactedCell);

				if (SquadronIsUnderProjectileEffectArea(_squadron, _impactedCell))
				{
					result = true;
				}
			}
			return result;
		}

		private bool FindPathToSafeDestinationCell(List<HexCell> _impactedCell, HcoSquadron _squadron, Projectile _projectile)
		{
			List<HexCell> neighbors = PoolList<HexCell>.Reserve();
			List<HexCell> pathToSearchedNeighbor = PoolList<HexCell>.Reserve();
			for (int circleStep = 1; circleStep < MAX_RANGE_IN_LOOKOUT_RADIUS; ++circleStep)
			{
				neighbors.Clear();
				// Only the ring at exactly circleStep cells is gathered, minus cells with skirmish
				// risk, so nearer cells are tested first.
				_squadron.MainCell.FillWithNeighbors(neighbors, circleStep, circleStep);
				neighbors = RemoveCellsWithSkirmishRisk(neighbors);
				foreach(var neighbor in neighbors)
				{
					bool notCollidingWithImpactCell = !_impactedCell.Contains(neighbor);
					pathToSearchedNeighbor.Clear();
					pathToSearchedNeighbor.AddRange(Battlefield.Instance.HexGrid.GetShortestPathBetween(_squadron.MainCell, neighbor, _squadron.Team));
					bool hasTimeToAvoidIt = CanReachSafeCellInTime(pathToSearchedNeighbor, _squadron, _projectile);
					// The first neighbour outside the impact area that the squadron reaches in
					// time wins, and both pooled lists are freed before returning.
					if (notCollidingWithImpactCell && hasTimeToAvoidIt)
					{
						PathToSafeCell.Clear();
						PathToSafeCell.AddRange(pathToSearchedNeighbor);
						PoolList<HexCell>.Free(neighbors);
						PoolList<HexCell>.Free(pathToSearchedNeighbor);
						return true;
					}
				}
			}
			PoolList<HexCell>.Free(neighbors);
			PoolList<HexCell>.Free(pathToSearchedNeighbor);
			return false;
		}

		private bool CanReachSafeCellInTime(List<HexCell> _pathToSafeCell, HcoSquadron _squadron, Projectile _projectile)
		{
			// Example: a 3 cell path, HalfCellSize 0.5 and speed 2 give 3 * 1 / 2 = 1.5 seconds; a
			// projectile 6 units from its target at speed 3 lands in 2 seconds, so the cell is
			// reachable in time.
			float squadronTimeToRetreat = _pathToSafeCell.Count * Battlefield.Instance.HexGrid.HalfCellSize * 2 / _squadron.Speed;
			float projectileImpactDelay = Vector2.Distance(_projectile.Position, _projectile.Target.Position) / _projectile.Data.projectileSpeed;
			return squadronTimeToRetreat < projectileImpactDelay;
		}

		private bool SquadronIsCandidateForFleeing(HcoSquadron _squadron)
		{
			return !_squadron.IsTargetedByEnemiesFromMelee() &&
					_squadron.CurrentRangedTarget == null &&
					!_squadron.HasAPathToFollow();
		}

		private bool SquadronIsUnderProjectileEffectArea(HcoSquadron _squadron, List<HexCell> _projectileEffectArea)
		{
			foreach(var cellInImpactArea in _projectileEffectArea)
			{
				if(_squadron.MainCell == cellInImpactArea)
				{
					return true;
				}
			}

			return false;
		}

		protected override bool Apply(IFleetMember _member)
		{
			if (PathToSafeCell.Count > 0)
			{
				var squadron = _member as HcoSquadron;
				squadron.SetDestinations(PathToSafeCell);
				PathToSafeCell.Clear();
			}
			else
			{
				PathToSafeCell.Clear();
			}
			// Apply reports true in both branches, including when there was no path to follow.
			return true;
		}


	}
}
