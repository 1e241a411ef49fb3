/*
 * AI action that pairs each AI squadron with enemy squadrons it can engage and proposes one
 * SquadronAction per reachable target. Ranged and melee attackers choose approach cells and odds
 * differently, and the action reports NoSuitableTarget while no enemy squadron is on the
 * battlefield.
 */
using System.Collections.Generic;

namespace CryingSuns.Fight.AI.Actions
{
	public class SquadronAttackSquadronCombatAction : AbstractSquadronAttackCombatAction
	{
		public override AICombatActionType ActionType 
		{ 
			get { return AICombatActionType.SquadronAttackSquadron; } 
		}

		protected override void AddSquadronActionsFromSquadron(HcoSquadron squadron, List<SquadronAction> _squadronActions)
		{
			foreach (var targetSquad in AIController.OppositeFleet.SquadronsInBattlefield)
			{
				if (TargetIsSuitable(targetSquad))
				{
					var odds = SquadronOdds.neutral;
					var distance = 0;
					var targetCell = null as HexCell;
					var foundAction = false;

					if (squadron.HasRangedWeapon())
					{
						// A ranged squadron only aims at targets that have no path to follow, and
						// such actions get positive odds.
						if (!targetSquad.HasAPathToFollow())
						{
							targetCell = GetPossibleTargetCell(squadron, targetSquad.MainCell, 2, squadron.RangedWeapon.Range);
							if (targetCell != null)
							{
								odds = SquadronOdds.positive;
								distance = squadron.MainCell.Distance(targetCell);
								foundAction = true;
							}
						}
					}
					else
					{
						// Melee attackers need a cell with the bounds 1 and 1 around the target,
						// and their odds come from the squadron type matchup.
						targetCell = GetPossibleTargetCell(squadron, targetSquad.MainCell, 1, 1);
						if (targetCell != null)
						{
							odds = squadron.SquadronType.OddsAgainst(targetSquad.SquadronType);
							distance = squadron.MainCell.Distance(targetCell);
							foundAction = true;
						}
					}

					if (foundAction)
					{
						_squadronActions.Add(new SquadronAction { squadron = squadron, target = targetSquad, targetCell = targetCell, oddsAgainst = odds, distance = distance });
					}
				}
			}
		}

		public override ApplicabilityResult ComputeApplicability(IFleetMember member)
		{
			var baseApplicability = base.ComputeApplicability(member);

			if (baseApplicability == ApplicabilityResult.Applicable)
			{
				// Base applicability is only narrowed here: Applicable stays so while at least one
				// enemy squadron is deployed.
				if (AIController.OppositeFleet.SquadronsInBattlefield.Count > 0)
				{
					baseApplicability = ApplicabilityResult.Applicable;
				}
				else
				{
					baseApplicability = ApplicabilityResult.NoSuitableTarget;
				}
			}
			return baseApplicability;
		}
	}
}
