/*
 * AI action that sends a squadron against the opposing battleship. Squadrons already engaged with
 * a battleship part are filtered out, then one SquadronAction is proposed for each suitable
 * battleship part around which GetPossibleTargetCell finds a cell.
 */
using System.Collections.Generic;
using CryingSuns.Tools;

namespace CryingSuns.Fight.AI.Actions
{
	public class SquadronAttackBattleshipCombatAction : AbstractSquadronAttackCombatAction
	{
		public override AICombatActionType ActionType 
		{ 
			get { return AICombatActionType.SquadronAttackBattleship; } 
		}

		private bool SquadronAlreadyFightingBattleship(HcoSquadron _squadron)
		{
			bool result = false;
			
			// Only squadrons with a target are checked; a single enemy neighbour that is a
			// battleship part is enough to exclude the squadron.
			if (_squadron.HasTarget())
			{
				foreach(var target in _squadron.EnemyNeighbours)
				{
					if (target is HcoBattleshipPart)
					{
						result = true;
						break;
					}
				}
			}

			return result;
		}

		protected override bool SquadronIsSuitable(HcoSquadron _squadron, bool _simulation)
		{
			bool result = base.SquadronIsSuitable(_squadron, _simulation);

			if(result)
				result = !SquadronAlreadyFightingBattleship(_squadron);

			return result;
		}

		protected override void AddSquadronActionsFromSquadron(HcoSquadron _attackingSquadron, List<SquadronAction> _squadronActions)
		{
			foreach (HcoBattleshipPart battleshipPart in AIController.OppositeFleet.Battleship.BattleshipParts)
			{
				var targetCell = null as HexCell;

				if (TargetIsSuitable(battleshipPart))
				{
					// Ranged squadrons ask for a cell with the bounds 2 and their weapon range
					// around the part's main cell; melee squadrons use the bounds 1 and 1.
					if (_attackingSquadron.HasRangedWeapon())
					{
						targetCell = GetPossibleTargetCell(_attackingSquadron, battleshipPart.MainCell, 2, _attackingSquadron.RangedWeapon.Range);
					}
					else
					{
						targetCell = GetPossibleTargetCell(_attackingSquadron, battleshipPart.MainCell, 1, 1);
					}


					if (targetCell != null)
					{
						var distance = HexGrid.Distance(_attackingSquadron.MainCell, targetCell);
						// Actions against the battleship carry no target squadron and always
						// positive odds, with distance measured from the attacker's main cell.
						_squadronActions.Add(new SquadronAction
						{
							squadron = _attackingSquadron,
							target = null,
							targetCell = targetCell,
							oddsAgainst = SquadronOdds.positive,
							distance = distance
						});
					}
				}
			}
		}
	}
}
