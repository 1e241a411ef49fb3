/*
 * Undeploys weapons using the undeploy logic of AbstractUndeployCombatAction, limited to the AI
 * battleship's weapon docks.
 */
using CryingSuns;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Assertions;
using CryingSuns.Fight.AI;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Fight.AI.Actions;

namespace CryingSuns.Fight.AI.Actions
{
    public class WeaponUndeployCombatAction : AbstractUndeployCombatAction
    {
        public override AICombatActionType ActionType
        {
            get { return AICombatActionType.WeaponUndeploy; }
        }

        protected override IEnumerable<Dock> Docks => AIController.Fleet.Battleship.WeaponDocks;

        public override ApplicabilityResult ComputeApplicability(IFleetMember _member)
        {
            ApplicabilityResult result = base.ComputeApplicability(_member);
            // A NoSuitableTarget result from the base test is reported as NoSuitableWeapon; every
            // other result passes through unchanged.
            if (result == ApplicabilityResult.NoSuitableTarget)
            {
                result = ApplicabilityResult.NoSuitableWeapon;
            }
            return result;
        }
    }

}
