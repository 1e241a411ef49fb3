/*
 * Concrete situations that differ only in the extra condition HasRequiredConditions adds after the
 * shared applicability check. The conditions are: always true, the member being targeted, the own
 * battleship having critical effects, the member idling, the member stepping closer to an enemy,
 * or the member's side having no squadrons out (optionally with none left to deploy).
 * AICombatBehaviour maps CombatSituationType values to these classes and builds them through their
 * two-argument constructors.
 */
using CryingSuns.Fight.AI.Actions;

namespace CryingSuns.Fight.AI.Situations
{
    public class AnyCombatSituation : AbstractCombatSituation
	{
		public AnyCombatSituation(AIController _aiController, AICombatBehaviour _situationParams) : base(_aiController, _situationParams)
        {
        }

        protected override bool HasRequiredConditions(IFleetMember _member)
        {
			return true;
        }
    }

	public class AttackedCombatSituation : AbstractCombatSituation
	{
		/// <summary>
		/// Distance in hex cells, used as the threat radius around an attacker's current cell and
		/// as the range for engagement checks.
		/// </summary>
		private const int THREAT_EVAL_DIST = 1;

		public AttackedCombatSituation(AIController _aiController, AICombatBehaviour _situation) : base(_aiController, _situation)
		{
		}

		protected override bool HasRequiredConditions(IFleetMember _member)
		{
			return (_member.IsTargetedByEnemiesFromRange() || _member.IsTargetedByEnemiesFromMelee());
		}

		private bool WillBeEngagedWithEnemies(IFleetMember _member)
		{
			foreach (HcoSquadron enemy in AIController.OppositeFleet.SquadronsInBattlefield)
			{
				// Only enemies still following a path are considered, because the prediction uses
				// their destination cell.
				if (!enemy.HasAPathToFollow())
					continue;
				if (SquadronWillBeAtShootingRange(_member, enemy, THREAT_EVAL_DIST))
				{
					return true;
				}
			}
			return false;
		}

		private bool WillBeRangedTargetedByEnemies(IFleetMember _member)
		{
			foreach (HcoSquadron enemy in AIController.OppositeFleet.SquadronsInBattlefield)
			{
				if (!enemy.HasAPathToFollow() || !enemy.HasRangedWeapon())
					continue;
				// Uses each enemy's own ranged weapon range instead of THREAT_EVAL_DIST.
				if (SquadronWillBeAtShootingRange(_member, enemy, enemy.RangedWeapon.Range))
				{
					return true;
				}
			}
			return false;
		}

		private bool SquadronWillBeAtShootingRange(IFleetMember _attackedMember, HcoSquadron _evaluatedSquadron, int _range)
		{
			// For a battleship, any part of the controller's own battleship counts; other members
			// are tested at their main cell.
			if (_attackedMember.GetType() == typeof(BattleshipStateForFight))
			{
				foreach (HcoBattleshipPart battleshipPart in AIController.Fleet.Battleship.BattleshipParts)
				{
					if (IsWithinThreatAndRange(battleshipPart.MainCell, _evaluatedSquadron.MainCell, _evaluatedSquadron.DestinationCell, _range, THREAT_EVAL_DIST))
					{
						return true;
					}
				}
			}
			else
			{
				if (IsWithinThreatAndRange(_attackedMember.GetMainCell(), _evaluatedSquadron.MainCell, _evaluatedSquadron.DestinationCell, _range, THREAT_EVAL_DIST))
				{
					return true;
				}
			}
			return false;
		}

		private bool IsWithinThreatAndRange(HexCell _attackedCell, HexCell _attackerCurrentCell, HexCell _attackerDestCell, int _attackRange, int _threatRange = 1)
		{
			// Both conditions must hold: the attacker's destination within attack range and its
			// current cell within the threat range. For example, range 3 with the destination 2
			// cells away and the current cell 1 away gives true, but a current cell 2 away gives
			// false.
			bool willBeAtShootingRange = HexGrid.Distance(_attackedCell, _attackerDestCell) <= _attackRange;
			bool isInThreatRange = HexGrid.Distance(_attackedCell, _attackerCurrentCell) <= _threatRange;
			if (willBeAtShootingRange && isInThreatRange)
			{
				return true;
			}
			return false;
		}
	}

	public class CriticalCombatSituation : AbstractCombatSituation
	{
		public CriticalCombatSituation(AIController _aiController, AICombatBehaviour _situationParams) : base(_aiController, _situationParams)
		{
		}

		protected override bool HasRequiredConditions(IFleetMember _member)
		{
			// Depends only on the controller's own battleship and not on the member, so it holds
			// for every applicable member at once.
			return AIController.Fleet.Battleship.criticalEffects.Count > 0;
		}
	}

	public class IdleCombatSituation : AbstractCombatSituation
	{
		public IdleCombatSituation(AIController _aiController, AICombatBehaviour _situationParams) : base(_aiController, _situationParams)
		{
		}

		protected override bool HasRequiredConditions(IFleetMember _member)
		{
			return _member.IsIdle();
		}
	}

	public class MovingTowardsEnemyCombatSituation : AbstractCombatSituation
	{
		public MovingTowardsEnemyCombatSituation(AIController _aiController, AICombatBehaviour _situationParams) : base(_aiController, _situationParams)
		{
		}

		protected override bool HasRequiredConditions(IFleetMember _member)
		{
			// Compares the next step against every enemy battleship part and listed squadron; e.g.
			// 4 cells from a target now and 3 after the next step counts as moving closer.
			if (_member.HasAPathToFollow())
			{
				HexCell mainCell = _member.GetMainCell();
				HexCell nextCell = _member.GetNextMovementCell();
				// For an AI member this is OppositeFleet, whose squadrons are listed only after
				// being visible for MIN_TIME_BEFORE_NOTICING.
				Fleet enemyFleet = AIController.GetEnemyFleet(_member);
				foreach (HcoBattleshipPart battleshipPart in enemyFleet.Battleship.BattleshipParts)
				{
					if (IsMovingCloser(mainCell, nextCell, battleshipPart.MainCell))
					{
						return true;
					}
				}
				foreach (HcoSquadron squadron in enemyFleet.SquadronsInBattlefield)
				{
					if (IsMovingCloser(mainCell, nextCell, squadron.GetMainCell()))
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool IsMovingCloser(HexCell _mainCell, HexCell _nextCell, HexCell _enemyCell)
		{
			// Missing cells, or a next cell equal to the current one, mean no movement, so the
			// member is not moving closer.
			if (_mainCell == null || _nextCell == null || _mainCell == _nextCell)
			{
				return false;
			}

			int distanceBetweenMainCellAndEnemyCell = HexGrid.Distance(_mainCell, _enemyCell);
			bool movingCloser = HexGrid.Distance(_nextCell, _enemyCell) < distanceBetweenMainCellAndEnemyCell;
			
			return movingCloser;
		}
	}

	public class NoMoreSquadronsCombatSituation : NoSquadronsOutCombatSituation
	{
		public NoMoreSquadronsCombatSituation(AIController _aiController, AICombatBehaviour _situationParams) : base(_aiController, _situationParams)
		{
		}

		protected override bool HasRequiredConditions(IFleetMember _member)
		{
			// Adds to the no-squadrons-out test the requirement that the member's side has zero
			// deployable squadrons without a linked dock.
			return base.HasRequiredConditions(_member) && AIController.GetFleet(_member).DockedSquadronsCount == 0;
		}
	}

	public class NoSquadronsOutCombatSituation : AbstractCombatSituation
	{
		public NoSquadronsOutCombatSituation(AIController _aiController, AICombatBehaviour _situationParams) : base(_aiController, _situationParams)
		{
		}

		protected override bool HasRequiredConditions(IFleetMember _member)
		{
			// Checks the member's own side through GetFleet, so the test works for either fleet.
			return AIController.GetFleet(_member).SquadronsInBattlefield.Count == 0;
		}
	}
}
