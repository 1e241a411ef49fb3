/*
 * Fires a random fireable weapon at a random part of the opposing battleship. A weapon qualifies
 * when it passes the base check and its projectile can pierce armour, and only while the enemy
 * battleship is not immune. ComputeApplicability also blocks the action while the AI's action
 * history holds a weapon fire at a battleship part inside the cooldown window. Apply relies on
 * ComputeApplicability having filled the weapon list and confirmed that parts exist.
 */
using CryingSuns;
using UnityEngine;
using UnityEngine.Assertions;
using CryingSuns.Fight.AI;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using System;
using CryingSuns.Fight.AI.Actions;

namespace CryingSuns.Fight.AI.Actions
{
    public class WeaponFireAtBattleshipCombatAction : AbstractWeaponFireCombatAction
    {
        /// <summary>
        /// Cooldown window in seconds, compared against Time.time; serialized by Unity, with a
        /// default of 15.
        /// </summary>
        [SerializeField]
        float minTimeBetweenFire = 15;

        public override AICombatActionType ActionType
        {
            get { return AICombatActionType.WeaponFireAtBattleship; }
        }

        private bool HasAlreadyFiredWithinTimeFrame(float _timeframeInSeconds = -1)
        {
            // -1 means "use minTimeBetweenFire"; any other value, including 0, is used as given.
            if (_timeframeInSeconds == -1)
            {
                _timeframeInSeconds = minTimeBetweenFire;
            }
            bool hasAlreadyFired = false;
            // Example: with Time.time at 100 and a 15-second window the limit is 85, so a fire
            // recorded at 90 counts and one at exactly 85 does not, because the comparison is
            // strict.
            float timeLimit = Time.time - _timeframeInSeconds;
            foreach (ActionDescriptor ad in AIController.ActionHistory)
            {
                bool isAWeaponFire = ad.ActionType == CombatActionType.FireWeapon;
                bool isRecent = ad.ExecutedAt > timeLimit;
                if (isAWeaponFire && isRecent)
                {
                    foreach (HexCellObject hco in ad.TargetedCell.GetOccupants())
                    {
                        // Exact type comparison: occupants whose type derives from
                        // HcoBattleshipPart do not match.
                        if (hco.GetType() == typeof(HcoBattleshipPart))
                        {
                            hasAlreadyFired = true;
                            break;
                        }
                    }
                }
                if (hasAlreadyFired)
                {
                    break;
                }
            }
            return hasAlreadyFired;
        }

        public override ApplicabilityResult ComputeApplicability(IFleetMember _member)
        {
            ApplicabilityResult result = base.ComputeApplicability(_member);
            if (result == ApplicabilityResult.Applicable && HasAlreadyFiredWithinTimeFrame())
            {
                result = ApplicabilityResult.FrequencyCriteriaNotMatched;
            }
            return result;
        }

        protected override int PotentialTargetCount => AIController.OppositeFleet.Battleship.BattleshipParts.Count;

        protected override bool IsWeaponAbleToFire(DeployableWeapon _deployableWeapon)
        {
            bool weaponIsGenericallyAbleToFire = base.IsWeaponAbleToFire(_deployableWeapon);
            bool weaponCanUseFiredOnOtherWeapon = _deployableWeapon.Weapon.projectileData.isAbleToPierceArmour;
            bool targetBattleshipIsImmuneToShots = AIController.OppositeFleet.Battleship.BattleshipState.BattleshipLife.IsImmuneToBattleshipWeapons(-1);
            // The immunity test does not depend on the weapon, so while the enemy is immune every
            // weapon is rejected and applicability fails.
            return weaponIsGenericallyAbleToFire && weaponCanUseFiredOnOtherWeapon && !targetBattleshipIsImmuneToShots;
        }

        protected override bool Apply(IFleetMember _contextMember)
        {
            bool fired = false;
            int targetedPartCount = AIController.OppositeFleet.Battleship.BattleshipParts.Count;

            DeployableWeapon weaponToFireWith = GetRandomWeaponAbleToFire();
            // The part index comes from the AI randomizer; the PotentialTargetCount check in
            // ComputeApplicability keeps the parts list non-empty when the calls happen in that
            // order.
            HcoBattleshipPart partTargeted = AIController.OppositeFleet.Battleship.BattleshipParts[Battlefield.Instance.randomizerForAi.Range(0, targetedPartCount)];

            if (weaponToFireWith != null && partTargeted != null)
            {
                fired = AIController.TryFireWeaponAt(weaponToFireWith, partTargeted.MainCell);
            }
            // A Unity assertion, which only runs in builds where assertions are enabled; the
            // result is returned either way.
            Assert.IsTrue(fired, "AI is trying to apply an action but couldn't do it, it should not happen as applicability has been tested before");
            return fired;
        }
    }
}
