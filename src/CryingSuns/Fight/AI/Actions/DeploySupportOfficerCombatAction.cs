/*
 * AI action that deploys a support officer from a support dock when a useful officer and dock pair
 * exists and the AI battleship has no critical effect. The applicability check and Apply each run
 * FindUsefullOfficerAndDock on their own, so the pair is searched again at apply time.
 */
namespace CryingSuns.Fight.AI.Actions
{
	public class DeploySupportOfficerCombatAction : AbstractSupportDockCombatAction
	{
		public override AICombatActionType ActionType 
		{ 
			get { return AICombatActionType.DeploySupportOfficer; } 
		}

		public override ApplicabilityResult ComputeApplicability(IFleetMember member)
		{
			var applicability = base.ComputeApplicability(member);
			if (applicability == ApplicabilityResult.Applicable)
			{
				var hasCriticalEffect  = AIBattleshipForFight.HasCriticalEffect();
				Dock _toPerformDepoyment;
				DeployableOfficer _officerToDeploy;
				var foundOfficerAndDock = FindUsefullOfficerAndDock(out _toPerformDepoyment, out _officerToDeploy);
				if (hasCriticalEffect || !foundOfficerAndDock)
					applicability = ApplicabilityResult.ConditionNotMet;
			}
			return applicability;
		}

		protected override bool Apply(IFleetMember _member)
		{
			Dock _toPerformDepoyment;
			DeployableOfficer _officerToDeploy;
			var foundOfficerAndDock = FindUsefullOfficerAndDock(out _toPerformDepoyment, out _officerToDeploy);
			// The result of TryDeployFromDock is not used; the method returns false in every case.
			AIController.TryDeployFromDock(_officerToDeploy, _toPerformDepoyment, true);

			return false;
		}
	}
}
