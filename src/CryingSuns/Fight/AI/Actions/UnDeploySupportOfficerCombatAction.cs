/*
 * Takes back one support officer whose dock serves an undamaged room and who either has nothing to
 * support there or is not judged useful. ComputeApplicability and Apply search for the dock with
 * the same predicate, so Apply acts on the dock the applicability test found, unless state changed
 * between the two calls.
 */
using CryingSuns;
using UnityEngine;
using UnityEngine.Assertions;
using CryingSuns.Fight.AI;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Fight.AI.Actions;

namespace CryingSuns.Fight.AI.Actions
{
    public class UnDeploySupportOfficerCombatAction : AbstractSupportDockCombatAction
    {
        public override AICombatActionType ActionType
        {
            get { return AICombatActionType.UnDeploySupportOfficer; }
        }

        private Dock GetFirstDockWithUselessOfficer()
        {
            return AIBattleshipState.GetFirstSupportDock((Dock _dock) =>
           {
               // A dock in the deploying state counts as holding an officer, just like a deployed
               // one.
               bool dockHasDeployedOfficer = _dock.State == DockState.deployed || _dock.State == DockState.deploying;
               bool roomIsDamaged = AIBattleshipForFight.HasCriticalEffect(null, _dock.dockType.GetSupportedRoom());
               bool supportDockHasEmployees = SupportDockHasSomethingToSupport(_dock);
               bool officerIsUseful = dockHasDeployedOfficer && IsOfficerUsefullFor(_dock.CurrentDeployable as DeployableOfficer, _dock.dockType.GetSupportedRoom());
               // Docks of rooms with a critical effect never match, so officers serving damaged
               // rooms stay in place.
               return dockHasDeployedOfficer
                                && !roomIsDamaged
                                && (!supportDockHasEmployees || !officerIsUseful);
           }, BattleshipRoom.None);
        }

        public override ApplicabilityResult ComputeApplicability(IFleetMember member)
        {
            ApplicabilityResult result = base.ComputeApplicability(member);
            if (result == ApplicabilityResult.Applicable && GetFirstDockWithUselessOfficer() == null)
            {
                result = ApplicabilityResult.ConditionNotMet;
            }
            return result;
        }

        protected override bool Apply(IFleetMember _member)
        {
            Dock dockToRemoveDeployableFrom = GetFirstDockWithUselessOfficer();
            AIController.TryUndeploy(dockToRemoveDeployableFrom);
            // Reports false whatever TryUndeploy did.
            return false;
        }

    }
}
