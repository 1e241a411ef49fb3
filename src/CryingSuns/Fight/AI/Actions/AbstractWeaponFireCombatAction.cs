/*
 * Decides whether any weapon of the AI battleship can fire at the kind of target a subclass names,
 * and picks one of those weapons at random. ComputeApplicability refills the shared
 * weaponsThatCanFire list through FilterWeaponsAbleToFire, which calls the overridable
 * IsWeaponAbleToFire for each weapon. GetRandomWeaponAbleToFire reads that same list, so it
 * reflects the last applicability test.
 */
using CryingSuns;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Assertions;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using System;
using CryingSuns.Fight.AI.Actions;

namespace CryingSuns.Fight.AI.Actions
{
    public abstract class AbstractWeaponFireCombatAction : AbstractCombatAction
    {
        /// <summary>
        /// Reused between calls: FilterWeaponsAbleToFire clears and refills it instead of
        /// allocating a new list.
        /// </summary>
        protected List<DeployableWeapon> weaponsThatCanFire = new List<DeployableWeapon>();

        /// <summary>
        /// Number of candidate targets for the subclass; applicability needs it above zero.
        /// </summary>
        protected abstract int PotentialTargetCount
        {
            get;
        }

        protected virtual bool IsWeaponAbleToFire(DeployableWeapon _deployableWeapon)
        {
            return AIController.CanFireWeapon(_deployableWeapon) == ApplicabilityResult.Applicable;
        }

        protected virtual List<DeployableWeapon> FilterWeaponsAbleToFire()
        {
            weaponsThatCanFire.Clear();
            foreach (DeployableWeapon dw in AIController.Fleet.Battleship.DeployableWeapons)
            {
                if (IsWeaponAbleToFire(dw))
                {
                    weaponsThatCanFire.Add(dw);
                }
            }
            return weaponsThatCanFire;
        }

        protected virtual DeployableWeapon GetRandomWeaponAbleToFire()
        {
            int fireableWeaponCount = weaponsThatCanFire.Count;
            DeployableWeapon weaponToFireWith = null;
            // Returns null when the filtered list is empty.
            if (fireableWeaponCount > 0)
            {
                weaponToFireWith = weaponsThatCanFire[Battlefield.Instance.randomizerForAi.Range(0, fireableWeaponCount)];
            }
            return weaponToFireWith;
        }

        public override ApplicabilityResult ComputeApplicability(IFleetMember _member)
        {
            ApplicabilityResult result = base.ComputeApplicability(_member);
            if (result == ApplicabilityResult.Applicable)
            {
                FilterWeaponsAbleToFire();
                // Starts as NoSuitableTarget and turns Applicable only when there are targets and
                // at least one weapon passed the filter; two targets with no fireable weapon still
                // give NoSuitableTarget.
                result = ApplicabilityResult.NoSuitableTarget;
                if (PotentialTargetCount > 0 && weaponsThatCanFire.Count >= 1)
                {
                    result = ApplicabilityResult.Applicable;
                }
            }
            return result;
        }
    }
}
