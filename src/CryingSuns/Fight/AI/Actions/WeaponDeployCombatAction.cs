/*
 * Deploys one weapon of the AI battleship into a free weapon dock. ComputeApplicability only
 * checks that some weapon is in the undeployed state and that some weapon dock is undeployed.
 * Apply then takes the first undeployed dock and the first weapon whose CanDeploy returns true,
 * each in collection order.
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
    public class WeaponDeployCombatAction : AbstractCombatAction
    {
        public override AICombatActionType ActionType
        {
            get { return AICombatActionType.WeaponDeploy; }
        }

        protected override bool Apply(IFleetMember _member)
        {
            Dock freeWeaponDock = null;
            DeployableWeapon availableWeapon = null;

            // Takes the first free dock in WeaponDocks order and ignores any later ones.
            foreach (Dock weaponDock in AIController.Fleet.Battleship.WeaponDocks)
            {
                if (weaponDock.State == DockState.undeployed)
                {
                    freeWeaponDock = weaponDock;
                    break;
                }
            }
            // Takes the first weapon in DeployableWeapons order for which CanDeploy returns true.
            foreach (DeployableWeapon weapon in AIController.Fleet.Battleship.DeployableWeapons)
            {
                if (weapon.CanDeploy())
                {
                    availableWeapon = weapon;
                    break;
                }
            }

            // Returns true as soon as TryDeployFromDock is called, whatever that call does;
            // returns false if either the dock or the weapon is missing.
            if (freeWeaponDock != null && availableWeapon != null)
            {
                AIController.TryDeployFromDock(availableWeapon, freeWeaponDock, true);
                return true;
            }
            return false;
        }

        public override ApplicabilityResult ComputeApplicability(IFleetMember member)
        {
            ApplicabilityResult result = base.ComputeApplicability(member);
            if (result == ApplicabilityResult.Applicable)
            {
                bool hasAFreeDock = false;
                // The search ends at the first undeployed weapon for which a free dock exists.
                // With two undeployed weapons and no free dock, every dock is scanned once for
                // each weapon and the result is NoSuitableWeapon.
                foreach (DeployableWeapon weaponToDeploy in AIController.Fleet.Battleship.DeployableWeapons)
                {
                    if (weaponToDeploy.GetDockState() == DockState.undeployed)
                    {
                        foreach (Dock freeDock in AIController.Fleet.Battleship.WeaponDocks)
                        {
                            if (freeDock.State == DockState.undeployed)
                            {
                                hasAFreeDock = true;
                                break;
                            }
                        }
                        if (hasAFreeDock)
                        {
                            break;
                        }
                    }
                }
                // A missing free dock and a missing undeployed weapon both produce
                // NoSuitableWeapon.
                if (!hasAFreeDock)
                {
                    result = ApplicabilityResult.NoSuitableWeapon;
                }
                else
                {
                    result = ApplicabilityResult.Applicable;
                }
            }
            return result;
        }
    }
}
