/*
 * AI action that moves an idle squadron along a path through fixed waypoints set in the inspector.
 * InitAfterClone turns the waypoint coordinates into grid cells, which Apply then links with
 * shortest paths, so it has to run before Apply.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CryingSuns.Fight.AI.Actions
{
	public class SquadronMoveAlongStaticPathCombatAction : AbstractCombatAction
	{
		private HexCell[] waypointCells;

		[Header("Specific Action Parameters")]
		[SerializeField]
		Vector2Int[] waypoints;

		public override AICombatActionType ActionType 
		{ 
			get { return AICombatActionType.SquadronMoveAlongStaticPath; } 
		}

		protected override void InitAfterClone()
		{
			waypointCells = new HexCell[waypoints.Length];
			for(int i = 0; i < waypoints.Length; ++i)
			{
				Vector2 rawPos = waypoints[i];
				waypointCells[i] = Battlefield.Instance.HexGrid.GetCellAt((int)rawPos.x, (int)rawPos.y);
			}
		}

		private bool SquadronIsEligible(HcoSquadron _squadron)
		{
			bool result = false;

			// Eligible squadrons are not chasing, have no target, and their last movement ended
			// either not moving or without consequence.
			if(!_squadron.IsChasing && !_squadron.HasTarget())
			{
				var lastInfo = _squadron.GetMovementEndInfo();
				result = lastInfo.EndType == MovementEndType.NotMoving ||
						lastInfo.EndType == MovementEndType.WithoutConsequence;
			}

			return result;
		}

		protected override bool Apply(IFleetMember _member)
		{
			var result = false;
			foreach(var squadron in AIController.Fleet.SquadronsInBattlefield)
			{
				if (SquadronIsEligible(squadron))
				{
					var previousPoint = squadron.GetMainCell();

					var path = new List<HexCell>();
					// Each segment runs from the previous point to the next waypoint, starting at
					// the squadron's cell, and all segments are appended into one path.
					foreach(var waypoint in waypointCells)
					{
						path.AddRange(Battlefield.Instance.HexGrid.GetShortestPathBetween(previousPoint, waypoint, _member.Team));
						previousPoint = waypoint;
					}

					// If TryMoveSquadron refuses, the next eligible squadron is tried; at most one
					// squadron is moved per call.
					if (AIController.TryMoveSquadron(squadron, path))
					{
						result = true;
						break;
					}
				}
			}
			return result;
		}

		public override ApplicabilityResult ComputeApplicability(IFleetMember member)
		{
			var baseApplicability = base.ComputeApplicability(member);

			if (baseApplicability == ApplicabilityResult.Applicable)
			{
				baseApplicability = ApplicabilityResult.NoSuitableSquadron;
				foreach(var squadron in AIController.Fleet.SquadronsInBattlefield)
				{
					if (SquadronIsEligible(squadron))
					{
						baseApplicability = ApplicabilityResult.Applicable;
						break;
					}
				}
			}
			return baseApplicability;
		}
	}
}
