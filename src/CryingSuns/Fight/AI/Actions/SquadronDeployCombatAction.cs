/*
 * AI action that deploys a squadron from a squadron dock and then teleports it near the team's
 * deploy cell. Applicability needs a deployable squadron, a ready dock, room under the on-field
 * limit and no squadron deploy in the recent action history; Apply repeats the squadron and dock
 * lookup before deploying.
 */
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns.Fight.AI.Actions
{
	public class SquadronDeployCombatAction : AbstractCombatAction
	{
		public override AICombatActionType ActionType 
		{ 
			get { return AICombatActionType.SquadronDeploy; } 
		}

		/// <summary>
		/// With a value of 2, no further squadron deploys while two are on the battlefield; -1
		/// skips the count.
		/// </summary>
		[SerializeField, Tooltip("-1 for no limit")]
		private int maxSquadronOnBattlefield = -1;

		/// <summary>
		/// A value of -1 disables the cooldown: the window start becomes Time.time + 1, which no
		/// past ExecutedAt can exceed.
		/// </summary>
		[SerializeField, Tooltip("-1 for no limit")]
		private float minTimeBetweenDeploy = -1;

		// TOOLS ///////////////////////////////////////////////////////////////

		private DeployableSquadron GetSquadronToDeploy()
		{
			var squadronToDeploy = null as DeployableSquadron;
			foreach(var ds in AIController.Fleet.Battleship.DeployableSquadrons)
			{
				if (ds.CanDeploy())
				{
					squadronToDeploy = ds;
					break;
				}
			}
			return squadronToDeploy;
		}

		private Dock GetSquadronDockForDeploy()
		{
			var squadDock = null as Dock;
			// Only docks in the deployed state that can deploy qualify; the loop does not stop
			// early, so the last qualifying dock is returned.
			foreach (var squadronDock in AIController.Fleet.Battleship.SquadronDocks)
			{
				if (squadronDock.State == DockState.deployed && squadronDock.CanDeploy(true))
				{
					squadDock = squadronDock;
				}
			}
			return squadDock;
		}

		protected override bool Apply(IFleetMember _member)
		{
			var config = GameConfig.Configuration.FightConfiguration;
			var squadronToDeploy = GetSquadronToDeploy();
			var squadDock = GetSquadronDockForDeploy();

			if(squadronToDeploy != null && squadDock != null)
			{
				if(AIController.TryDeployFromDock(squadronToDeploy, squadDock, true))
				{
					var spawnCell = Battlefield.Instance.GetDeployCell(_member.Team);
					var availableCells = CryingSuns.Tools.PoolList<HexCell>.Reserve();
					// Candidate cells lie from 1 to MaxTeleportDistance cells away from the deploy
					// cell.
					spawnCell.FillWithNeighbors(availableCells, 1, config.MaxTeleportDistance);

					// A random candidate is kept only if it holds no part of the own battleship,
					// has space and has zero ranged risk for the squadron's team; if none
					// qualifies, no teleport happens.
					availableCells.ETryPickOneWithCondition(
						Battlefield.Instance.randomizerForAi,
						out var _toTeleport,
						(_cell) => _cell != null &&
								!_cell.HasBattleshipPart(_member.Team) &&
								_cell.HasSpace() &&
								_cell.GetRiskFor(squadronToDeploy.Team, CellRiskType.Ranged) == 0
					);

					if (_toTeleport != null)
						squadronToDeploy.MoveTo(_toTeleport, true);

					// The pooled list is returned here; Apply reports true only when
					// TryDeployFromDock succeeded.
					CryingSuns.Tools.PoolList<HexCell>.Free(availableCells);
					return true;
				}
				return false;
			}
			return false;
		}

		public bool MaxSquadronConstraintIsOk()
		{
			return maxSquadronOnBattlefield == -1 ||
					AIController.Fleet.SquadronsInBattlefield.Count < maxSquadronOnBattlefield;
		}

		private bool HasAlreadydeployedWithinTimeFrame(float _timeframeInSeconds = -1)
		{
			if(_timeframeInSeconds == -1)_timeframeInSeconds = minTimeBetweenDeploy; 

			var result = false;
			// Example: Time.time 30 and a 5 second window give timeAgo 25, so a squadron deploy
			// executed at 27 blocks this action.
			var timeAgo = Time.time - _timeframeInSeconds;
			foreach(var actionDescriptor in AIController.ActionHistory)
			{
				var sameActionType = actionDescriptor.ActionType == CombatActionType.Deploy && actionDescriptor.SourceDock.deployableType == DeployableType.squadron;
				var inTimeframe = actionDescriptor.ExecutedAt > timeAgo;
				result = sameActionType && inTimeframe;
				if (result)
				{
					break;
				}
			}
			return result;
		}

		public override ApplicabilityResult ComputeApplicability(IFleetMember _member)
		{
			var applicabilityResult = base.ComputeApplicability(_member);
			if (applicabilityResult == ApplicabilityResult.Applicable)
			{
				// A missing squadron or dock gives NoSuitableSquadron, while a failing limit or
				// cooldown gives ConditionNotMet.
				applicabilityResult = ApplicabilityResult.NoSuitableSquadron;
				var squadronToDeploy = GetSquadronToDeploy();
				var squadronDock = GetSquadronDockForDeploy();
				if (squadronToDeploy != null && squadronDock != null)
				{
					if (MaxSquadronConstraintIsOk() && !HasAlreadydeployedWithinTimeFrame())
					{
						applicabilityResult = ApplicabilityResult.Applicable;
					}
					else
					{
						applicabilityResult = ApplicabilityResult.ConditionNotMet;
					}
				}
			}
			return applicabilityResult;
		}

	}
}
