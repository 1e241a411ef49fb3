/*
 * AI action that undeploys squadrons, handing the battleship's squadron docks to the base undeploy
 * logic and reporting NoSuitableTarget from the base check as NoSuitableSquadron; other results
 * pass through unchanged.
 */
using System.Collections.Generic;

namespace CryingSuns.Fight.AI.Actions
{
	public class SquadronUndeployCombatAction : AbstractUndeployCombatAction
	{
		public override AICombatActionType ActionType 
		{ 
			get { return AICombatActionType.SquadronUndeploy; } 
		}

		protected override IEnumerable<Dock> Docks
		{
			get => AIController.Fleet.Battleship.SquadronDocks;
		}

		public override ApplicabilityResult ComputeApplicability(IFleetMember _member)
		{
			var applcibilityResult = base.ComputeApplicability(_member);
			if (applcibilityResult == ApplicabilityResult.NoSuitableTarget)
			{
				applcibilityResult = ApplicabilityResult.NoSuitableSquadron;
			}
			return applcibilityResult;
		}
	}
}
