/*
 * Staffs the support docks of rooms hit by critical effects. ComputeApplicability accepts the
 * action in two cases: an officer is available and a damaged room has an undeployed support dock,
 * or no officer is available or about to be and another officer can be taken back. Apply makes
 * only one move per call. It either undeploys an officer from an undamaged room or deploys an
 * available officer into the empty dock, so a deploy after an undeploy needs a later run.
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
    public class MoveSupportOfficerForCriticRepairCombatAction : AbstractSupportDockCombatAction
    {
        /// <summary>
        /// True only when all four checks hold: an empty dock serves a damaged room, no officer is
        /// about to become available, none is available now, and an undamaged room's dock holds an
        /// officer that can be taken back.
        /// </summary>
        public bool ShouldUndeployAnOfficer()
        {
            return HasEmptyDockFromRoomWithCritic() && !AnOfficerWillBeAvailable() && !HasAvailableOfficer() && CanSafelyUndeployOfficer();
        }

        public Dock GetSupportDockAvailableForRoom(BattleshipRoom _room)
        {
            // Only a dock whose state is undeployed matches, so a dock with a deploying officer is
            // not treated as free.
            return AIBattleshipState.GetFirstSupportDock((Dock _dock) => { return _dock.State == DockState.undeployed; }, _room);
        }

        public bool HasEmptyDockFromRoomWithCritic()
        {
            return GetEmptyDockFromRoomWithCritic() != null;
        }

        public Dock GetEmptyDockFromRoomWithCritic()
        {
            // Walks the critical effects in list order and returns the free support dock of the
            // first room that has one; rooms without a free dock are passed over, and null means
            // none was found.
            foreach (CriticalEffect criticalEffect in AIBattleshipForFight.criticalEffects)
            {
                Dock tmpSupportDock = GetSupportDockAvailableForRoom(criticalEffect.battleshipRoom);
                if (tmpSupportDock != null)
                {
                    return tmpSupportDock;
                }
            }

            return null;
        }

        public bool CanSafelyUndeployOfficer()
        {
            return GetDockWithMostUselessOfficer() != null;
        }

        public Dock GetDockWithMostUselessOfficer()
        {
            DeployableOfficer uselessOfficer = null;
            DeployableOfficer boostingOfficer = null;
            // Only docks that have a current deployable and whose supported room has no critical
            // effect take part. Each match overwrites its variable, so the two variables end up
            // holding the last useless officer and the last boosting officer in visiting order.
            AIBattleshipState.ForEachSupportDock((Dock _dock) =>
            {
                BattleshipRoom room = _dock.dockType.GetSupportedRoom();
                bool isRoomUndamaged = !AIBattleshipForFight.HasCriticalEffect(null, room);
                bool isDeployingOfficer = _dock.CurrentDeployable != null;
                if (isRoomUndamaged && isDeployingOfficer)
                {
                    if (IsOfficerUsefullFor(_dock.CurrentDeployable as DeployableOfficer, room))
                    {
                        boostingOfficer = _dock.CurrentDeployable as DeployableOfficer;
                    }
                    else
                    {
                        uselessOfficer = _dock.CurrentDeployable as DeployableOfficer;
                    }
                }
            }, BattleshipRoom.None);

            Dock dockToUndeploy = null;
            // A useless officer is preferred, and a boosting one is taken only if no useless one
            // was found; null when neither exists.
            if (uselessOfficer != null)
            {
                dockToUndeploy = uselessOfficer.LinkedDock;
            }
            else if (boostingOfficer != null)
            {
                dockToUndeploy = boostingOfficer.LinkedDock;
            }
            return dockToUndeploy;
        }

        public override ApplicabilityResult ComputeApplicability(IFleetMember member)
        {
            ApplicabilityResult result = base.ComputeApplicability(member);
            if (result == ApplicabilityResult.Applicable)
            {
                // The action stays applicable if either branch of Apply has work: undeploying an
                // officer, or deploying an available one into a damaged room's free dock.
                bool deployingOfficerIsNecessary = HasAvailableOfficer() && HasEmptyDockFromRoomWithCritic();
                if (!ShouldUndeployAnOfficer() && !deployingOfficerIsNecessary)
                {
                    result = ApplicabilityResult.ConditionNotMet;
                }
            }
            return result;
        }

        public override AICombatActionType ActionType
        {
            get { return AICombatActionType.MoveSupportOfficerForCriticRepair; }
        }

        protected override bool Apply(IFleetMember _member)
        {
            // Rechecked here so that undeploying takes priority over deploying, in the same order
            // ComputeApplicability uses.
            if (ShouldUndeployAnOfficer())
            {
                Dock dockToUndeploy = GetDockWithMostUselessOfficer();
                AIController.TryUndeploy(dockToUndeploy);
            }
            else
            {
                AIController.TryDeployFromDock(GetAvailableOfficer(), GetEmptyDockFromRoomWithCritic(), true);
            }

            // Returns false whichever branch ran, without looking at the outcome of TryUndeploy or
            // TryDeployFromDock.
            return false;
        }
    }
}
