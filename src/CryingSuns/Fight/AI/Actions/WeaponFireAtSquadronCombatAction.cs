/*
 * Fires at opposing squadrons, and chooses both the weapon and the target cell while the weapons
 * are being filtered. FilterWeaponsAbleToFire resets bestWeaponTarget, and IsWeaponAbleToFire
 * updates it for each weapon. An area weapon gets a full-grid scan for the cell with the most
 * expected damage and no AI-team occupant, while a single-target weapon gets a random squadron
 * cell scored by its raw damage. Apply fires with the stored choice and then clears it, so
 * ComputeApplicability must run before each Apply.
 */
using CryingSuns;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Assertions;
using CryingSuns.Fight.AI;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using System;
using CryingSuns.Fight.AI.Actions;

namespace CryingSuns.Fight.AI.Actions
{
    public class WeaponFireAtSquadronCombatAction : AbstractWeaponFireCombatAction
    {
        public override AICombatActionType ActionType
        {
            get { return AICombatActionType.WeaponFireAtSquadron; }
        }

        protected override int PotentialTargetCount => AIController.OppositeFleet.SquadronsInBattlefield.Count;

        /// <summary>
        /// Returns the main cell of a squadron drawn with the AI randomizer, or null when no
        /// squadron is on the battlefield.
        /// </summary>
        private HexCell getRandomTarget()
        {
            IList<HcoSquadron> squadronsInBattlefield = AIController.OppositeFleet.SquadronsInBattlefield;
            int numberOfSquadron = squadronsInBattlefield.Count;

            if (numberOfSquadron > 0)
            {
                int chosenSquadronId = Battlefield.Instance.randomizerForAi.Range(0, numberOfSquadron);
                return squadronsInBattlefield[chosenSquadronId].MainCell;
            }
            return null;
        }
        /// <summary>
        /// Best weapon and target found during the last filtering pass; ComputeApplicability writes
        /// it and Apply reads it.
        /// </summary>
        private WeaponTargetInfo bestWeaponTarget = WeaponTargetInfo.DefaultValue();

        struct WeaponTargetInfo
        {
            public HexCell target;
            public int unitsUnderArea;
            public float totalDamages;
            public DeployableWeapon weapon;

            public WeaponTargetInfo(HexCell _target, int _unitsUnderArea, DeployableWeapon _weapon, float _totalDamages)
            {
                target = _target;
                weapon = _weapon;
                unitsUnderArea = _unitsUnderArea;
                totalDamages = _totalDamages;
            }

            /// <summary>
            /// Null target and weapon, zero units and zero damage, so any option with positive
            /// damage beats it.
            /// </summary>
            static public WeaponTargetInfo DefaultValue() => new WeaponTargetInfo() { totalDamages = 0 };
        }

        protected override List<DeployableWeapon> FilterWeaponsAbleToFire()
        {
            bestWeaponTarget = WeaponTargetInfo.DefaultValue();
            return base.FilterWeaponsAbleToFire();
        }

        protected override bool IsWeaponAbleToFire(DeployableWeapon _deployableWeapon)
        {
            // Weapons whose projectile is flagged noFieldDamage are dropped before any scoring.
            bool isAbleToFire = base.IsWeaponAbleToFire(_deployableWeapon) && !_deployableWeapon.WeaponData.ProjectileData.noFieldDamage;
            if (isAbleToFire && _deployableWeapon.HasAreaOfEffect())
            {
                WeaponTargetInfo target = GetBestTargetForWeapon(_deployableWeapon);
                // An area weapon is kept only if its scan found a cell with at least one counted
                // player unit and non-negative damage.
                isAbleToFire = target.target != null && target.totalDamages >= 0 && target.unitsUnderArea > 0;
                // More damage wins, and on equal damage more units under the area win. For
                // example, 10 damage over 2 units beats 10 over 1 unit, while 8 damage over 5
                // units loses to 10 over 1.
                bool isTheBestTargetSoFar = (target.totalDamages > bestWeaponTarget.totalDamages || (target.totalDamages == bestWeaponTarget.totalDamages && target.unitsUnderArea > bestWeaponTarget.unitsUnderArea)) && isAbleToFire;
                if (isTheBestTargetSoFar)
                {
                    bestWeaponTarget = target;
                }
            }
            else if (isAbleToFire)
            {
                float damages = _deployableWeapon.WeaponData.ProjectileData.damages;
                // Because the test is >=, a later weapon with equal damage replaces an earlier one
                // and draws a new random target. A single-target weapon dealing 12 also replaces
                // an area option that scored 10 damage.
                if (damages >= bestWeaponTarget.totalDamages)
                {
                    bestWeaponTarget = new WeaponTargetInfo(
                            getRandomTarget(),
                            1,
                            _deployableWeapon,
                            damages
                        );
                }
            }
            return isAbleToFire;
        }

        private WeaponTargetInfo GetBestTargetForWeapon(DeployableWeapon _deployableWeapon)
        {
            return BestGabaritPositionForTargetWithoutFriendlyFire(_deployableWeapon);
        }

        private WeaponTargetInfo BestGabaritPositionForTargetWithoutFriendlyFire(DeployableWeapon _deployableWeapon)
        {
            HexGabarit weaponGabarit = _deployableWeapon.Weapon.Gabarit;
            HexCell bestTarget = null;
            int armouredPlayerCellCountMax = 0;
            float maxDamageExpected = -1;

            // Both pooled lists go back to PoolList.Free at the end. Shuffling the grid with the
            // AI randomizer makes the choice among equally scored cells random, because a later
            // cell only wins on a strict improvement.
            List<HexCell> cellsShuffled = PoolList<HexCell>.Reserve();
            cellsShuffled.AddRange(Battlefield.Instance.HexGrid.Cells);
            cellsShuffled.EShuffle(Battlefield.Instance.randomizerForAi);

            List<HexCell> cellsUnderGabarit = PoolList<HexCell>.Reserve();
            foreach (HexCell candidateCell in cellsShuffled)
            {
                if (candidateCell != null)
                {
                    cellsUnderGabarit.Clear();
                    // Fills the list with the cells the weapon's gabarit covers when it is placed
                    // at the candidate cell's coordinates.
                    Battlefield.Instance.HexGrid.FillWithCellsUnderGabarit(weaponGabarit, candidateCell.Coords, cellsUnderGabarit);
                    cellsUnderGabarit.EShuffle(Battlefield.Instance.randomizerForAi);

                    int playerArmouredHexCellUnderGabarit = 0;
                    float expectedDamages = 0;
                    // Stays true unless an occupant of the AI's own team lies under the area, and
                    // the candidate cell is kept only while it is true.
                    bool hasFriendlyFire = true;
                    foreach (HexCell possibleTarget in cellsUnderGabarit)
                    {
                        // A cell is examined only if the projectile spawns no object or the cell
                        // holds no persisting object; other cells add nothing to the score.
                        if (!_deployableWeapon.WeaponData.ProjectileData.HasSpawnedHco() || !possibleTarget.HasPersistingHco())
                        {
                            foreach (HexCellObject occupant in possibleTarget.GetOccupants())
                            {
                                if (occupant.Team == AIController.Team)
                                {
                                    hasFriendlyFire = false;
                                    break;
                                }
                                // Counts player occupants that are unarmoured, visible and pass
                                // IsVisibleSince(3). Each one adds the projectile's full damage,
                                // so two such units with damage 4 give expectedDamages 8 and a
                                // count of 2.
                                if (occupant.Team == Team.player && !occupant.isArmoured && occupant.IsVisible && occupant.IsVisibleSince(3))
                                {
                                    expectedDamages += _deployableWeapon.WeaponData.ProjectileData.damages;
                                    playerArmouredHexCellUnderGabarit++;
                                }
                            }
                            if (!hasFriendlyFire)
                            {
                                break;
                            }
                        }
                    }
                    // maxDamageExpected starts at -1, so the first candidate with no AI-team
                    // occupant is taken even at zero damage. Later candidates need strictly more
                    // damage or more counted units to replace it.
                    if (hasFriendlyFire && (expectedDamages > maxDamageExpected || playerArmouredHexCellUnderGabarit > armouredPlayerCellCountMax))
                    {
                        armouredPlayerCellCountMax = playerArmouredHexCellUnderGabarit;
                        bestTarget = candidateCell;
                        maxDamageExpected = expectedDamages;
                    }
                }
            }

            PoolList<HexCell>.Free(cellsUnderGabarit);
            PoolList<HexCell>.Free(cellsShuffled);
            // If every cell had an AI-team occupant, the target stays null and totalDamages stays
            // -1, which the caller rejects.
            return new WeaponTargetInfo(
                    bestTarget,
                    armouredPlayerCellCountMax,
                    _deployableWeapon,
                    maxDamageExpected
                );
        }

        protected override bool Apply(IFleetMember _contextMember)
        {
            bool fire = false;
            if (bestWeaponTarget.target != null)
            {
                fire = AIController.TryFireWeaponAt(bestWeaponTarget.weapon, bestWeaponTarget.target);
                // Cleared after firing, so the next Apply needs a fresh applicability pass to find
                // a target.
                bestWeaponTarget = WeaponTargetInfo.DefaultValue();
            }
            else
            {
                // Reached only when Apply runs without a stored selection; in that case the method
                // returns false.
                Assert.IsNotNull(bestWeaponTarget.target, "Best target should have been precomputed in the isApplicable step");
            }
            return fire;
        }
    }
}
