/*
 * AI action for ranged squadrons that proposes holding position to wait for an enemy squadron
 * about to come adjacent. Each proposed SquadronAction carries InterceptionActionEnded as its end
 * check, which reruns the action search in simulation and ends the wait once the best action no
 * longer points at the squadron's own cell or destination.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using UnityEngine;
using System.Collections.Generic;

namespace CryingSuns.Fight.AI.Actions
{
	public class SquadronSmartRanged : AbstractSquadronAttackCombatAction
	{
		protected override bool AllowMovingSquadronToThink {
			get => true;
		}

		public override AICombatActionType ActionType 
		{ 
			get { return AICombatActionType.SquadronSmartRanged; } 
		}

		/// <summary>
		/// Example: a prey that started moving at 10 seconds cannot be intercepted at 11.5 with the
		/// default of 2, but can be once more than 2 seconds have passed.
		/// </summary>
		[SerializeField, Tooltip("Minimum time after move start to allow interception. Simulation thinking time")]
		private float simulatedReactionTime = 2f;

		/// <summary>
		/// Candidate cells come from neighbourhoods of radius 0 to the hunter's weapon range around
		/// each cell of the prey's path, with the hunter's risk checked through GetRiskFor.
		/// </summary>
		private void FillWithCandidateCells(HexCellGroup _candidateCells, HcoSquadron _hunter, HcoSquadron _prey)
		{
			var preyMaxRange = _hunter.RangedWeapon.Range;

			var cellsInRange = PoolList<HexCell>.Reserve();
			foreach(var preyPathCell in _prey.CellsPath)
			{
				preyPathCell.FillWithNeighbors(cellsInRange, 0, preyMaxRange);
				foreach(var cell in cellsInRange)
				{
					if(cell.GetRiskFor(_hunter.Team) <= 0)
						_candidateCells.AddUnique(cellsInRange);
				}
			}
			PoolList<HexCell>.Free(cellsInRange);
		}

		private bool CanIntercept(HcoSquadron _prey)
		{
			var simulatedTime = Battlefield.Instance.Time - _prey.MoveStartAt;
			var isSimulationDone = simulatedTime > simulatedReactionTime;
			return _prey.HasAPathToFollow() && isSimulationDone;
		}

		private bool AddInterceptionActions(HcoSquadron _hunter, HcoSquadron _prey, List<SquadronAction> _squadronActions)
		{
			var hunterMaxRange = _hunter.RangedWeapon.Range;

			var toRetun = false;
			if(CanIntercept(_prey))
			{
				var candidateInterceptionCells = Pool<HexCellGroup>.Instance.Allocate();
				candidateInterceptionCells.Clear();

				FillWithCandidateCells(candidateInterceptionCells, _hunter, _prey);
				// Candidates are tried nearest first; the loop stops after the first cell whose
				// path has Count - 1 steps equal to the hex distance, a straight route, so farther
				// cells are not added.
				candidateInterceptionCells.SortByDistanceFrom(_hunter.MainCell);
				foreach(var wantedTargetCell in candidateInterceptionCells)
				{
					var distanceAsTheCrowFy = _hunter.MainCell.Distance(wantedTargetCell);
					var pathToCell = _hunter.MainCell.GetShortestPathTo(wantedTargetCell, _hunter.Team);

					_squadronActions.Add(new SquadronAction {
						squadron = _hunter,
						target = _prey,
						targetCell = wantedTargetCell,
						oddsAgainst = _hunter.SquadronType.OddsAgainst(_prey.SquadronType),
						distance = pathToCell.Count,
						endActionCheckCb = InterceptionActionEnded
					});

					if((pathToCell.Count - 1) == distanceAsTheCrowFy)
						break;
				}
				candidateInterceptionCells.Clear();
				Pool<HexCellGroup>.Instance.Deallocate(candidateInterceptionCells);
			}
			return toRetun;
		}

		private bool AddWaitForEnemyActions(HcoSquadron _hunter, HcoSquadron _prey, List<SquadronAction> _squadronActions)
		{
			var hunterMaxRange = _hunter.RangedWeapon.Range;

			var preyDistanceFromHunter = _prey.MainCell.Distance(_hunter.MainCell);

			// Uses the prey's destination when it is moving, otherwise its current cell; true only
			// when that cell is exactly one cell from the hunter.
			var preyActionProbabilityToReachCell = (_prey.HasAPathToFollow() ? _prey.DestinationCell.Distance(_hunter.MainCell) : preyDistanceFromHunter) == 1;

			// Example: with weapon range 3 this holds while the prey is at most 4 cells away.
			var outOfPreyMaxRange = preyDistanceFromHunter <= (hunterMaxRange + 1);
			// The wait also needs the hunter free of melee attackers and room for it in its own
			// cell; distance 0 marks that no move is needed.
			if(outOfPreyMaxRange && preyActionProbabilityToReachCell && !_hunter.IsTargetedByEnemiesFromMelee() && _hunter.MainCell.HasSpaceFor(_hunter))
			{
				_squadronActions.Add(new SquadronAction {
					squadron = _hunter,
					target = _prey,
					targetCell = _hunter.MainCell,
					oddsAgainst = _hunter.SquadronType.OddsAgainst(_prey.SquadronType),
					distance = 0,
					endActionCheckCb = InterceptionActionEnded
				});
				return true;
			}

			return false;
		}

		private bool InterceptionActionEnded(IFleetMember _member)
		{
			// Compute all actions for this squadron and check for interception
			// If one of the action is a postion attack, interception is over, squadron should not move but be ready to fire
			ComputeSquadronsActionsFromContext(_member, true);
			var foundAction = PickSquadronAction();

			var interceptionHasEnded = true;
			if(foundAction.HasValue)
			{
				// A moving squadron keeps intercepting only while the best action still targets
				// its destination, an idle one only while it targets its current cell; finding no
				// action ends the interception.
				if((_member as HcoSquadron).HasAPathToFollow())
				{
					interceptionHasEnded = foundAction.Value.targetCell != foundAction.Value.squadron.DestinationCell;
				}
				else
				{
					interceptionHasEnded = foundAction.Value.targetCell != foundAction.Value.squadron.MainCell;
				}
			}
			return interceptionHasEnded;
		}

		protected override void AddSquadronActionsFromSquadron(HcoSquadron squadron, List<SquadronAction> _squadronActions)
		{
			if(!squadron.HasRangedWeapon())
				return;

			foreach (var targetSquad in AIController.OppositeFleet.SquadronsInBattlefield)
			{
				if (TargetIsSuitable(targetSquad))
				{
					AddWaitForEnemyActions(squadron, targetSquad, _squadronActions);
				}
			}
		}
	}
}
