/*
 * AI action that sends an idle squadron sitting in its home area to a free cell near the top-left
 * or bottom-right corner of the grid. A corner zone counts as free only if nothing occupies it and
 * no squadron of the own fleet is heading into it, and the path there must stay under a risk cap.
 * ComputeApplicability and Apply each pick a corner in random order, so Apply may choose a
 * different cell than the check did.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CryingSuns.Fight.AI.Actions
{
	public class SquadronMoveToCorner : AbstractCombatAction
	{
		[SerializeField]
		private int cornerZoneRadius = 2;

		public override AICombatActionType ActionType 
		{ 
			get { return AICombatActionType.SquadronMoveToCorner; } 
		}

		public override FleetMemberType? EnforcedType
		{
			get { return FleetMemberType.Squadron; }
		}

		private HexCell GetFreeCellAround(HexCell _originCornerCell)
		{
			var freeCell = null as HexCell;

			// First step : Get all cells around this position
			List<HexCell> allCellsAround = CryingSuns.Tools.PoolList<HexCell>.Reserve();
			// The zone spans radius 0 to cornerZoneRadius, so it includes the corner cell itself.
			_originCornerCell.FillWithNeighbors(allCellsAround, 0, cornerZoneRadius);
	
			// Second step : Check if this zone is free of occupants
			bool freeFromOccupants = true;
			foreach(var cell in allCellsAround)
			{
				if(cell.GetOccupants().Count > 0)
				{
					freeFromOccupants = false;
				}
			}

			// Third step : Check if this zone is already targeted by squadrons
			if(freeFromOccupants)
			{
				foreach(var squad in AIController.Fleet.SquadronsInBattlefield)
				{
					if(squad.DestinationCell != null && allCellsAround.Contains(squad.DestinationCell))
					{
						freeFromOccupants = false;
						break;
					}
				}

				if(freeFromOccupants)
				{
					// Any cell of the zone may be drawn, the corner cell included.
					freeCell = allCellsAround[Randomizer.Range(0, allCellsAround.Count)];
				}
			}
			// We donc not check risky cells since AI has no interest to be in corners for survivability

			CryingSuns.Tools.PoolList<HexCell>.Free(allCellsAround);
			return freeCell;
		}

		private bool PositionAllowMoveToCorner(HcoSquadron squadron)
		{
			return squadron.MainCell.IsHomeOf(squadron.Team);
		}

		private HexCell GetFreeAndAccessibleCornerCellFor(HcoSquadron squadron, List<HexCell> _pathToFill = null)
		{
			var result = null as HexCell;

			// A random draw decides which corner is tried first; the other one is the fallback.
			if(Randomizer.Value > 0.5)
			{
				result = GetFreeCellAround(Battlefield.Instance.HexGrid.TopLeft);
				if(result == null)
				{
					result = GetFreeCellAround(Battlefield.Instance.HexGrid.BottomRight);
				}
			}
			else
			{
				result = GetFreeCellAround(Battlefield.Instance.HexGrid.BottomRight);
				if(result == null)
				{
					result = GetFreeCellAround(Battlefield.Instance.HexGrid.TopLeft);
				}			
			}

			if(result != null)
			{
				bool providedFillData = _pathToFill != null;
				var pathToFill = _pathToFill != null ? _pathToFill : CryingSuns.Tools.PoolList<HexCell>.Reserve();

				var riskAddition = squadron.MainCell.FillWithSafestPathBetween(pathToFill, result, squadron.Team);

				// Example: a 10 cell path allows a total risk of 1.0; a higher risk rejects the
				// corner.
				var maxRiskLevel = pathToFill.Count * 0.1f;

				if(riskAddition > maxRiskLevel)
					result = null;
				// Only a list reserved here goes back to the pool; a caller's list is left holding
				// the path.
				if(!providedFillData)
					CryingSuns.Tools.PoolList<HexCell>.Free(pathToFill);
			}

			return result;
		}

		public override ApplicabilityResult ComputeApplicability(IFleetMember _member)
		{
			var applicabilityResult = base.ComputeApplicability(_member);
			if (applicabilityResult == ApplicabilityResult.Applicable)
			{
				var squadron = _member as HcoSquadron;
				if(!squadron.IsIdle() || !PositionAllowMoveToCorner(squadron))
				{
					applicabilityResult = ApplicabilityResult.ConditionNotMet;
				}
				else if (GetFreeAndAccessibleCornerCellFor(squadron) == null)
				{
					applicabilityResult = ApplicabilityResult.ConditionNotMet;
				}
			}
			return applicabilityResult;
		}

		protected override bool Apply(IFleetMember _member)
		{
			HcoSquadron squadron = _member as HcoSquadron;
			var path = new List<HexCell>();
			// Apply takes the path through the out list and does not use the returned cell.
			GetFreeAndAccessibleCornerCellFor(squadron, path);
			squadron.SetDestinations(path);
			return true;
		}
	}
}
