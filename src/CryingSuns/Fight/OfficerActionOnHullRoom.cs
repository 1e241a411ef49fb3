/*
 * Runs the hull-room abilities of a deployed officer during a fight: hull repair, proximity
 * defense, battleship shielding and squadron healing. The base officer action logic asks whether
 * an automatic action exists (HasAutoAction), how long to wait between actions
 * (GetRoomActionDelay), whether an action is possible right now (CanDoRoomAction), and then
 * performs one tick of it (DoRoomAutoAction). Each method switches on the officer's ability type,
 * so adding an ability means handling it in all four. Each tick applies one unit of its effect, so
 * the delay sets the rate.
 */
using CryingSuns.PlayerStatus;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Fight
{
    public class OfficerActionOnHullRoom : OfficerAction
    {
        public override BattleshipRoom BattleshipRoom { get => BattleshipRoom.Hull; }

        public OfficerActionOnHullRoom(DeployableOfficer _officer) : base(_officer) { }
        /// <summary>
        /// True for the four hull abilities that act on a timer. Any other ability still counts as
        /// having an auto action while the battleship has a critical effect on the hull room.
        /// Returns false when no officer is assigned.
        /// </summary>
        public override bool HasAutoAction
        {
            get
            {
                if (officer != null)
                {
                    switch (officer.OfficerAbilityType)
                    {
                        case OfficerAbilityType.repairHull:
                        case OfficerAbilityType.proximityDefense:
                        case OfficerAbilityType.battleshipShielder:
                        case OfficerAbilityType.squadronHealer:
                            return true;
                    }

                    // The null argument and the hull room are passed to HasCriticalEffect, so a
                    // critical on this room makes the officer act even without a matching ability.
                    if (officer.BattleshipStateForFight != null)
                        if (officer.BattleshipStateForFight.HasCriticalEffect(null, BattleshipRoom) == true)
                            return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Tells whether one tick of the officer's ability would have something to act on. Unlisted
        /// abilities return false, so they never get a timed action from this class.
        /// </summary>
        public override bool CanDoRoomAction()
        {
            switch (officer.OfficerAbilityType)
            {
                case OfficerAbilityType.repairHull:
                    return officer.BattleshipStateForFight.CanHeal();
                case OfficerAbilityType.proximityDefense:
                    // Proximity defense can act when at least one occupant of a neighboring
                    // battleship part is not being removed and belongs to an enemy team.
                    // Visibility is not checked here, but DoRoomAutoAction only damages visible
                    // occupants.
                    foreach (var neighbor in officer.BattleshipStateForFight.BattleshipPartsNeighbors)
                        foreach (var occupant in neighbor.GetOccupants())
                            if (occupant != null)
                                if (occupant.State != HcoState.beingRemoved)
                                    if (officer.Team.IsEnemyOf(occupant.Team))
                                        return true ;
                    return false;
                case OfficerAbilityType.battleshipShielder:
                    // Shielding can act only while some battleship part has a current shield of
                    // exactly 0.
                    foreach (HcoBattleshipPart battleshipPart in officer.BattleshipStateForFight.BattleshipParts)
                        if (battleshipPart.CurrentShield == 0)
                            return true;
                    return false;
                case OfficerAbilityType.squadronHealer:
                    // EveryHcoNeighbors is called with the inverted predicate on the hull's main
                    // cell with arguments 1, 1, and its result is negated, so this is true when
                    // that call does not hold for every neighbor, which is when some neighbor
                    // passes HcoIsSquadronHealerValidTarget.
                    return !officer.BattleshipStateForFight.HullBattleshipPart.MainCell.EveryHcoNeighbors(
                        (_hco) => !HcoIsSquadronHealerValidTarget(_hco),
                        1, 1);
                default:
                    return false;
            }
        }

        /// <summary>
        /// A valid heal target exists, is not being removed, is on the battleship's team, is below
        /// its RealLifeMax and is a squadron. Being on the team alone is not enough.
        /// </summary>
        public bool HcoIsSquadronHealerValidTarget(HexCellObject _hco)
        {
            return _hco != null
                && _hco.State != HcoState.beingRemoved
                && _hco.Team == officer.BattleshipStateForFight.Team
                && _hco.Life < _hco.RealLifeMax
                && _hco is HcoSquadron;
        }

        /// <summary>
        /// Converts each per-second rate from the officer configuration into seconds per tick. A
        /// tick applies one unit, so a SupportHullLifePerSeconds of 4 gives 1 / 4 = 0.25 s between
        /// one-point heals. A rate of 0 makes the float division give infinity. The shielder uses
        /// its configured delay directly.
        /// </summary>
        public override float GetRoomActionDelay()
        {
            var officerConfiguration = GameConfig.Configuration.OfficerConfiguration;
            float ret = float.PositiveInfinity;
            switch (officer.OfficerAbilityType)
            {
                case OfficerAbilityType.repairHull:
                    ret = 1 / officerConfiguration.SupportHullLifePerSeconds;
                    break;
                case OfficerAbilityType.proximityDefense:
                    ret = 1 / officerConfiguration.ProximityDefenseDPS;
                    break;
                case OfficerAbilityType.battleshipShielder:
                    ret = officerConfiguration.SpecialistOfficerBattleshipShielderDelay;
                    break;
                case OfficerAbilityType.squadronHealer:
                    ret = 1 / officerConfiguration.SquadronHealPerSeconds;
                    break;
                case OfficerAbilityType.speedUpCriticalRepair:
                case OfficerAbilityType.weaponCritical:
                case OfficerAbilityType.advancedDeployment:
                case OfficerAbilityType.speedUpWeaponCharge:
                case OfficerAbilityType.boostSquadronFire:
                case OfficerAbilityType.boostSquadronSpeed:
                case OfficerAbilityType.goldenBoy:
                case OfficerAbilityType.laserFocus:
                case OfficerAbilityType.weaponLongLaster:
                case OfficerAbilityType.mintKiller:
                    ret = 0; // Instant effect
                    break;
                default:
                    // Any ability not listed reports the assertion and keeps ret at
                    // PositiveInfinity, which is the longest possible delay.
                    Assert.IsTrue(false, "Not implemented: GetRoomActionDelay for OfficerAbilityType " + officer.OfficerAbilityType);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Applies one tick of the ability. It returns at once when the officer has no battleship
        /// state for the fight.
        /// </summary>
        public override void DoRoomAutoAction()
        {
            if (officer.BattleshipStateForFight == null)
                return;

            switch (officer.OfficerAbilityType)
            {
                case OfficerAbilityType.repairHull:
                    // One point of hull per tick. The repair rate therefore comes only from the
                    // delay.
                    officer.BattleshipStateForFight.Heal(1);
                    break;
                case OfficerAbilityType.proximityDefense:
                    foreach (var neighbor in officer.BattleshipStateForFight.BattleshipPartsNeighbors)
                        foreach (var occupant in neighbor.GetOccupants())
                            if (occupant != null)
                                if (occupant.State != HcoState.beingRemoved)
                                    if (officer.Team.IsEnemyOf(occupant.Team))
                                        if (occupant.IsVisible)
                                        {
                                            // Each visible enemy occupant of every neighboring
                                            // part takes 1 damage per tick. Hidden enemies are
                                            // skipped, although they still make CanDoRoomAction
                                            // return true.
                                            occupant.TryReceiveDamages(1f, null);

                                            Vector3 pos = occupant.Position;
                                            // Offsets the impact effect by up to 0.25 on x and y
                                            // so that repeated hits on the same target do not
                                            // stack on one spot.
                                            pos += new Vector3(Random.Range(-.25f, .25f), Random.Range(-.25f, .25f), 0f);
                                            // The damage is already dealt at this point. Without a
                                            // battlefield the whole method returns here, so later
                                            // occupants get no damage on this tick.
                                            if (!Battlefield.HasInstance)
                                                return;
                                            Battlefield.Instance
                                                .RequireEffect(GameConfig.Configuration.OfficerConfiguration.ProximityDefenseImpactPrefab, pos);
                                        }
                    break;
                case OfficerAbilityType.battleshipShielder:
                    // Gives a shield of 1 to the first part in the BattleshipParts enumeration
                    // order whose shield is 0. Only one part is shielded per tick.
                    HcoBattleshipPart shieldToDistribute = null;
                    foreach (HcoBattleshipPart battleshipPart in officer.BattleshipStateForFight.BattleshipParts)
                        if (battleshipPart.CurrentShield == 0)
                        {
                            shieldToDistribute = battleshipPart;
                            break;
                        }

                    // CanDoRoomAction checks for the same zero-shield part. If none is found, only
                    // the assertion runs.
                    if (shieldToDistribute != null)
                        shieldToDistribute.CurrentShield = 1;
                    else
                        Assert.IsTrue(false, "SHould never append, CanDoRoomAction should have prevent Action");
                    break;
                case OfficerAbilityType.squadronHealer:
                    // Guards against a missing hull part or main cell before the neighbor search,
                    // which CanDoRoomAction does not do.
                    if (officer.BattleshipStateForFight.HullBattleshipPart != null && officer.BattleshipStateForFight.HullBattleshipPart.MainCell != null)
                    {
                        // The callback returns true for every hco and is used only for its side
                        // effects: each valid target gets the heal effect at its position and 1
                        // point of life. The bool returned by EveryHcoNeighbors is ignored.
                        officer.BattleshipStateForFight.HullBattleshipPart.MainCell.EveryHcoNeighbors(
                                        (_hco) =>
                                        {
                                            if (HcoIsSquadronHealerValidTarget(_hco))
                                            {
                                                Vector3 pos = _hco.Position;
                                                Battlefield.Instance
                                                    .RequireEffect(GameConfig.Configuration.OfficerConfiguration.SquadronHealImpactPrefabKey, pos);
                                                _hco.Heal(1f);
                                            }
                                            return true;
                                        },
                                        1, 1);
                    }
                    break;
                // These abilities act through other hooks and have no tick here. They are listed
                // so that they skip the not-implemented assertion.
                case OfficerAbilityType.speedUpCriticalRepair:
                case OfficerAbilityType.weaponCritical:
                case OfficerAbilityType.advancedDeployment:
                case OfficerAbilityType.speedUpWeaponCharge:
                case OfficerAbilityType.boostSquadronFire:
                case OfficerAbilityType.boostSquadronSpeed:
                case OfficerAbilityType.goldenBoy:
                case OfficerAbilityType.laserFocus:
                case OfficerAbilityType.weaponLongLaster:
                case OfficerAbilityType.mintKiller:
                    break;
                default:
                    Assert.IsTrue(false, "Not implemented: DoRoomAutoAction for OfficerAbilityType " + officer.OfficerAbilityType);
                    break;
            }
        }
    }
}
