/*
 * Squadron combat actions for the AI: moving squadrons to attack, sending backup to a unit under
 * fire, and spreading idle squadrons along the battleship's enemy-free frontier. Attack subclasses
 * emit SquadronAction candidates. The base class drops those over the path-length limit, sorts the
 * rest by priority, picks one with some randomness, and turns it into a risk-weighted path for
 * AIController.TryMoveSquadron. Each class checks fitness in ComputeApplicability and acts in
 * Apply, and the attack base rebuilds its candidates in both. Every pooled list, dictionary or
 * cell group is freed in the method that reserved it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Fight.AI.Situations;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Fight.AI.Actions
{
    /// <summary>
    /// One candidate move, a squadron heading to a target or target cell, together with the data
    /// used to rank it.
    /// </summary>
    public struct SquadronAction : IComparable
    {
        const float ODDS_PRIORITY_WEIGHT = 5f;
        const float DISTANCE_PRIORITY_WEIGHT = 1f;
        
        public HcoSquadron squadron;
        public HcoSquadron target;
        public HexCell targetCell;
        public SquadronOdds oddsAgainst;
        /// <summary>
        /// If set, it is registered on the squadron with SetActionOnUnit after the move is
        /// attempted, whether or not the move succeeded.
        /// </summary>
        public EndConditionCheck endActionCheckCb;
        /// <summary>
        /// Compared with maxPathLength to filter candidates, and adds to priority with weight 1.
        /// </summary>
        public int distance;

        /// <summary>
        /// Five points per step of the odds enum plus one per unit of distance. For example, odds
        /// with integer value 2 at distance 3 scores 13.
        /// </summary>
        public float GetPriority()
        {
            float oddsPriority = ODDS_PRIORITY_WEIGHT * (int)oddsAgainst;
            float distancePriority = DISTANCE_PRIORITY_WEIGHT * distance;
            return oddsPriority + distancePriority;
        }

        /// <summary>
        /// Compares the other entry's priority against this one, so List.Sort puts the highest
        /// priority first.
        /// </summary>
        public int CompareTo(object obj)
        {
            return Math.Sign(((SquadronAction)obj).GetPriority() - GetPriority());
        }

        public override string ToString()
        {
            return squadron + "->" + target + "@" + targetCell + ":" + distance + "(" + oddsAgainst + ")";
        }
    }

    public abstract class AbstractSquadronAttackCombatAction : AbstractCombatAction
    {
        /// <summary>
        /// Time in seconds, compared against differences of Time.time in IsRangedFleeConstraintOk.
        /// </summary>
        public static float MIN_ATTACKED_TIME_BEFORE_RANGED_FLEE = 8f;

        /// <summary>
        /// Candidates are kept only when distance is strictly below this value. For example, with
        /// 4, distance 3 is kept and distance 4 is dropped.
        /// </summary>
        [SerializeField][Tooltip("Maximum Length allowed of the path to the attack cell, -1 for disabling max")]
        int maxPathLength = -1;
        /// <summary>
        /// Radius passed to IsIsolatedFromAlly; it only matters when onlyUndefended is set.
        /// </summary>
        [SerializeField] public int undefendedArea = 3;
        
        [SerializeField] public bool onlyUndefended = false;
        /// <summary>
        /// Sets how far down the sorted list PickSquadronAction may reach, and it can never go past
        /// the last entry.
        /// </summary>
        [SerializeField] int choiceFuzziness = 4;
        /// <summary>
        /// Shared buffer, rebuilt by every call to ComputeSquadronsActionsFromContext; its contents
        /// reflect only the last call.
        /// </summary>
        protected List<SquadronAction> squadronActions = new List<SquadronAction>();
        
        protected abstract void AddSquadronActionsFromSquadron(HcoSquadron _squadron, List<SquadronAction> _squadronActions);
        protected virtual bool AllowMovingSquadronToThink { get { return false; } }

        /// <summary>
        /// If the context is one of this AI's own squadrons, only that squadron is considered.
        /// Otherwise every squadron on the battlefield is tested.
        /// </summary>
        protected void FillWithSuitableSquadrons(IFleetMember _context, List<HcoSquadron> _suitableSquadrons, bool _simulation)
        {
            if (_context.Type == FleetMemberType.Squadron && _context.Team == AIController.Team)
            {
                HcoSquadron squadron = _context as HcoSquadron;
                if (SquadronIsSuitable(squadron, _simulation))
                {
                    _suitableSquadrons.Add(squadron);
                }
            }
            else
            {
                foreach (HcoSquadron squadron in AIController.Fleet.SquadronsInBattlefield)
                {
                    if (SquadronIsSuitable(squadron, _simulation))
                    {
                        _suitableSquadrons.Add(squadron);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the buffer, collects suitable squadrons, lets the subclass add candidates for
        /// each, removes those over the length limit, and sorts the rest best-first.
        /// </summary>
        protected void ComputeSquadronsActionsFromContext(IFleetMember _context, bool _simulation = false)
        {
            squadronActions.Clear();
            
            List<HcoSquadron> suitableSquadrons = PoolList<HcoSquadron>.Reserve();

            FillWithSuitableSquadrons(_context, suitableSquadrons, _simulation);
            
            foreach (HcoSquadron squadron in suitableSquadrons)
            {
                AddSquadronActionsFromSquadron(squadron, squadronActions);
            }

            // When an entry is removed, i is stepped back so that the element shifted into slot i
            // is still checked.
            for (int i = 0; i < squadronActions.Count; ++i)
            {
                if (maxPathLength == -1 || squadronActions[i].distance < maxPathLength)
                {
                    continue;
                }

                squadronActions.RemoveAt(i);
                --i;
            }
                
            PoolList<HcoSquadron>.Free(suitableSquadrons);

            squadronActions.Sort();
        }

        /// <summary>
        /// Returns null when no candidate exists. Otherwise it draws an index with
        /// Randomizer.Range(0, maxFuzzy), where maxFuzzy is choiceFuzziness capped at Count - 1.
        /// With a single candidate the range is (0, 0).
        /// </summary>
        protected SquadronAction? PickSquadronAction()
        {
            if (squadronActions.Count > 0)
            {
                int maxFuzzy = Math.Min(squadronActions.Count - 1, choiceFuzziness);
                return squadronActions[Randomizer.Range(0, maxFuzzy)];
            }

            return null;
        }

        /// <summary>
        /// Picks random coordinates inside the rectangle spanned by the two cells' x and y.
        /// GetCellAt can return null for such coordinates, and the caller checks for it.
        /// </summary>
        HexCell GetRandomIntermediateCellBetween(HexCell _cellOrigin, HexCell _cellDest)
        {
            Coords originCoords = _cellOrigin.Coords;
            Coords destCoords = _cellDest.Coords;

            int x = Randomizer.Range(Math.Min(originCoords.x, destCoords.x), Math.Max(originCoords.x, destCoords.x));
            int y = Randomizer.Range(Math.Min(originCoords.y, destCoords.y), Math.Max(originCoords.y, destCoords.y));
            Coords randomCoords = new Coords(x, y);

            return _cellOrigin.Grid.GetCellAt(randomCoords);
        }

        /// <summary>
        /// Turns a candidate into a real move. It uses the target's main cell when no target cell
        /// is given, and returns false if the squadron is already heading there. Otherwise it
        /// builds a path, using a detour when possible, and asks the controller to move.
        /// </summary>
        protected bool ApplySquadronAction(SquadronAction _squadronAction)
        {
            HexCell targetCell = _squadronAction.targetCell;
            if (_squadronAction.target != null && targetCell == null)
            {
                targetCell = _squadronAction.target.MainCell;
            }

            if (targetCell == _squadronAction.squadron.DestinationCell)
            {
                return false;
            }

            // Extra path weights, filled only when the squadron is under melee attack, so that
            // fleeing routes account for the added skirmish risk.
            Dictionary<HexCell, float> skirmishRisks = null;
            if (_squadronAction.squadron.IsTargetedByEnemiesFromMelee())
            {
                skirmishRisks = PoolDictionary<HexCell, float>.Reserve();
                _squadronAction.squadron.AddAdditionalSkirmishRisksIfFleeing(skirmishRisks);
            }

            // Starts true so that the direct path is used unless a full two-leg detour is accepted
            // below.
            bool longPathRiskTooHigh = true; // pas fan du nom...
            List<HexCell> pathFromCellToTarget = new List<HexCell>();

            // For targets more than 5 cells away, it tries a detour through a random zero-risk
            // intermediate cell to make the route less predictable.
            if (targetCell.Distance(_squadronAction.squadron.MainCell) > 5)
            {
                HexCell randomIntermediateCell = GetRandomIntermediateCellBetween(_squadronAction.squadron.MainCell, targetCell);
                if (randomIntermediateCell != null && randomIntermediateCell.GetRiskFor(_squadronAction.squadron.Team) == 0)
                {
                    float pathToIntermediateCellRisk = Battlefield.Instance.HexGrid.FillWithSafestPathBetween(
                        pathFromCellToTarget, _squadronAction.squadron.MainCell, randomIntermediateCell,
                        _squadronAction.squadron.Team, _cellRiskFactor: 1f, _additionalWeights: skirmishRisks);

                    // A leg counts as risk-free when its returned cost equals exactly 0.1 per cell
                    // in it. For example, a 6-cell leg must cost 0.6.
                    float baseline = pathFromCellToTarget.Count * 0.1f;
                    if (pathToIntermediateCellRisk == baseline)
                    {
                        List<HexCell> pathFromIntermediateCellToTarget = PoolList<HexCell>.Reserve();

                        float pathFromRadomIntermediateCellToTargetRisk = Battlefield.Instance.HexGrid.FillWithSafestPathBetween(
                            pathFromIntermediateCellToTarget, randomIntermediateCell, targetCell,
                            _squadronAction.squadron.Team, _cellRiskFactor: 1f, _additionalWeights: skirmishRisks);

                        baseline = pathFromIntermediateCellToTarget.Count * 0.1f;

                        // The detour is used only if the second leg is also risk-free; its cells
                        // are then appended after the first leg.
                        longPathRiskTooHigh = pathFromRadomIntermediateCellToTargetRisk > baseline;
                        if (!longPathRiskTooHigh)
                        {
                            pathFromCellToTarget.AddRange(pathFromIntermediateCellToTarget);
                        }
                        PoolList<HexCell>.Free(pathFromIntermediateCellToTarget);
                    }
                }
            }

            if (longPathRiskTooHigh)
            {
                Battlefield.Instance.HexGrid.FillWithSafestPathBetween(
                    pathFromCellToTarget, _squadronAction.squadron.MainCell, targetCell,
                    _squadronAction.squadron.Team, _cellRiskFactor: 1f, _additionalWeights: skirmishRisks);
            }

            // Drops the path's first entry before the move; this needs the path to hold at least
            // one cell.
            pathFromCellToTarget.RemoveAt(0);

            bool success = AIController.TryMoveSquadron(_squadronAction.squadron, pathFromCellToTarget);

            if (_squadronAction.endActionCheckCb != null)
            {
                AIController.SetActionOnUnit(_squadronAction.squadron, _squadronAction.endActionCheckCb);
            }

            // Freed only if it was reserved above.
            if (skirmishRisks != null)
            {
                PoolDictionary<HexCell, float>.Free(skirmishRisks);
            }

            return success;
        }
        
        /// <summary>
        /// Scans the target's neighbours between _minDist and _maxDist and returns the first cell
        /// that has room for the object and can be reached with a path cost under 99999. Returns
        /// null when no such cell exists.
        /// </summary>
        public HexCell GetPossibleTargetCell(HexCellObject _hco, HexCell _targetToAttack, int _minDist, int _maxDist)
        {
            List<HexCell> pooledCellPath = PoolList<HexCell>.Reserve();

            HexCell accessibleTarget = null;
            bool haveValidTarget = _targetToAttack.DoOnNeighbors(
                _cell => // find a valid neighbor cell and continue until one is found
                {
                    if (_cell.HasSpaceFor(_hco) &&
                        _hco.MainCell.FillWithSafestPathBetween(pooledCellPath, _cell, _hco.Team) < 99999f)
                    {
                        accessibleTarget = _cell;
                    }

                    // Returning false stops DoOnNeighbors once a cell has been found.
                    return accessibleTarget == null; // stop trying when the first valid cell is found
                }, _minDist, _maxDist);

            PoolList<HexCell>.Free(pooledCellPath);
            return accessibleTarget;
        }

        /// <summary>
        /// Among cells 2 to _range away from the target that have no enemy skirmish risk, it
        /// returns the one with the fewest path cells from the current position. On a tie the first
        /// one found wins. It returns null when nothing is left after filtering.
        /// </summary>
        protected virtual HexCell FindBestDestinationForRangedAttack(HexCell _actualPosition, HexCell _targetCellToAttack, int _range)
        {
            List<HexCell> neighbors = PoolList<HexCell>.Reserve();
            HexCell bestDestination = null;

            _actualPosition.Grid.FillWithNeighbors(_targetCellToAttack, neighbors, 2, _range); // min range set at 2 : higher than balistic missile
            RemoveCellsWithSkirmishRisk(neighbors);

            if (neighbors.Count > 0)
            {
                // filter candidates : the one with the shortest path from _member cell wins
                int minDist = int.MaxValue;

                List<HexCell> currentPath = PoolList<HexCell>.Reserve();
                foreach (HexCell candidate in neighbors)
                {
                    _actualPosition.Grid.FillWithSafestPathBetween(currentPath, _actualPosition, candidate, Team.enemy);
                    if (currentPath.Count < minDist)
                    {
                        minDist = currentPath.Count;
                        bestDestination = candidate;
                    }
                }

                PoolList<HexCell>.Free(currentPath);
            }

            PoolList<HexCell>.Free(neighbors);

            return bestDestination;
        }

        /// <summary>
        /// A squadron without a skirmish weapon that is under melee attack may only be used once
        /// some attacker has been attacking for more than MIN_ATTACKED_TIME_BEFORE_RANGED_FLEE, or
        /// every attacker is itself under melee attack. For example, attackers that started 3 s and
        /// 10 s ago give 10 &gt; 8, which passes.
        /// </summary>
        bool IsRangedFleeConstraintOk(HcoSquadron _squadron)
        {
            bool ok = true;
            if (!_squadron.HasSkirmishWeapon() && _squadron.IsTargetedByEnemiesFromMelee())
            {
                float elapsedTime = 0f;
                bool allEnemiesAreTooCloseToScare = true;
                foreach (HexCellObject attacker in _squadron.EnemiesTargetingMeFromMelee)
                {
                    allEnemiesAreTooCloseToScare = allEnemiesAreTooCloseToScare && attacker.IsTargetedByEnemiesFromMelee();
                    elapsedTime = Mathf.Max(elapsedTime, Time.time - attacker.MeleeAttackStartAt);
                }
                ok = elapsedTime > MIN_ATTACKED_TIME_BEFORE_RANGED_FLEE || allEnemiesAreTooCloseToScare;
            }

            return ok;
        }

        /// <summary>
        /// In simulation, a squadron that already has an AI action still counts. Every other
        /// condition, such as armed, not chasing, no target, no guerilla engaged and the flee
        /// constraint, always applies.
        /// </summary>
        protected virtual bool SquadronIsSuitable(HcoSquadron _squadron, bool _simulation = false)
        {
            bool canBeMoveWithAI = _simulation || !AIController.UnitHasAction(_squadron);
            bool hasWeapon = _squadron.HasSkirmishWeapon() || _squadron.HasRangedWeapon();
            bool canBeMovedIfAlreadyPath = AllowMovingSquadronToThink || !_squadron.HasAPathToFollow();

            return canBeMoveWithAI && !_squadron.IsChasing && canBeMovedIfAlreadyPath && !_squadron.HasTarget() && hasWeapon &&
                   IsRangedFleeConstraintOk(_squadron) && !_squadron.HasGuerillaEngaged();
        }

        protected bool TargetIsSuitable(HexCellObject _hco)
        {
            return TargetIsSuitable(_hco, this.onlyUndefended, this.undefendedArea);
        }
        
        /// <summary>
        /// Combines three checks: isolation from allies (only when _onlyUndefended), the
        /// DoOnNeighbors result over distance-1 neighbours with a callback testing for no space,
        /// and the target's canBeAttacked flag.
        /// </summary>
        public static bool TargetIsSuitable(HexCellObject _hco, bool _onlyUndefended = false, int _undefendedArea = 0)
        {
            bool stationaryOrUndefended = !_onlyUndefended || IsIsolated(_hco, _undefendedArea);
            bool isolated = _hco.MainCell.DoOnNeighbors(_cell => !_cell.HasSpace() ,1,1);
            bool isNotAnActionAlreadyDoneOnHCO = _hco.canBeAttacked;

            return stationaryOrUndefended && isolated && isNotAnActionAlreadyDoneOnHCO;
        }

        static bool IsIsolated(HexCellObject _hco, int _undefendedArea)
        {
            return _hco.IsIsolatedFromAlly(_undefendedArea);
        }

        /// <summary>
        /// After the base checks, an own squadron given as context must also pass
        /// SquadronIsSuitable. It then fills squadronActions, and an empty result reports
        /// NoSuitableTarget.
        /// </summary>
        public override ApplicabilityResult ComputeApplicability(IFleetMember _context)
        {
            ApplicabilityResult applicabilityResult = base.ComputeApplicability(_context);

            if (applicabilityResult == ApplicabilityResult.Applicable)
            {
                bool entityTypeIsOk = _context.Type == FleetMemberType.Squadron;
                bool isAllyUnit = _context.Team == AIController.Team;
                if (entityTypeIsOk && isAllyUnit)
                {
                    applicabilityResult = SquadronIsSuitable(_context as HcoSquadron) ? ApplicabilityResult.Applicable : ApplicabilityResult.ConditionNotMet;
                }
            }

            if (applicabilityResult == ApplicabilityResult.Applicable)
            {
                ComputeSquadronsActionsFromContext(_context);
                if (squadronActions.Count == 0)
                {
                    applicabilityResult = ApplicabilityResult.NoSuitableTarget;
                }
            }

            return applicabilityResult;
        }

        /// <summary>
        /// Rebuilds the candidates instead of reusing those from ComputeApplicability, so the
        /// choice reflects the battlefield at execution time.
        /// </summary>
        protected override bool Apply(IFleetMember _context)
        {
            ComputeSquadronsActionsFromContext(_context);
            SquadronAction? squadronAction = PickSquadronAction();

            return (squadronAction != null) && ApplySquadronAction((SquadronAction)squadronAction);
        }
        
        /// <summary>
        /// For example, with maxPathLength 6 and onlyUndefended set with area 3, the result is the
        /// action type followed by "(max 6) onlyUndefended(3)".
        /// </summary>
        public override string ToString()
        {
            string str = base.ToString();
            if (maxPathLength > 0)
            {
                str += $"(max {maxPathLength})";
            }
            if (onlyUndefended)
            {
                str += $" onlyUndefended({undefendedArea})";
            }
            return str;
        }
    }

    /// <summary>
    /// Sends one armed squadron toward the cells threatening a fleet member that is under attack.
    /// </summary>
    public class SendBackupCombatAction : AbstractCombatAction
    {
        public override AICombatActionType ActionType { get { return AICombatActionType.SendBackup; } }

        /// <summary>
        /// Ranged attackers take precedence over melee ones when building the threat cells. For
        /// each squadron able to help, it targets the ring around the threat cell nearest to that
        /// squadron: 2 to weapon range when the squadron has a ranged weapon, otherwise distance 1.
        /// The squadron and cell with the cheapest safe path overall win.
        /// </summary>
        protected override bool Apply(IFleetMember _memberToHelp)
        {
            bool success = false;
                        
            if (_memberToHelp.IsTargetedByEnemiesFromMelee() || _memberToHelp.IsTargetedByEnemiesFromRange())
            {
                Fleet fleet = AIController.Fleet;
                HcoSquadron bestCandidate = null;
                List<HexCell> candidateCells = PoolList<HexCell>.Reserve();
                List<HexCell> path = PoolList<HexCell>.Reserve();
                float bestPathCost = float.MaxValue;
                List<HexCell> bestPath = null;
                
                HexCellGroup threateningCells = PoolHexCellGroup.Reserve();
                if(_memberToHelp.IsTargetedByEnemiesFromRange())
                    _memberToHelp.AddCellsTargetingMeFromRanged(threateningCells);
                else
                    _memberToHelp.AddCellsTargetingMeFromMelee(threateningCells);
                Assert.IsTrue(threateningCells.Count > 0, "Should not be trying to apply a sendbackup action if the member to help has no ennemies");

                foreach (HcoSquadron squadron in fleet.SquadronsInBattlefield)
                {
                    if (SquadronCanHelp(_memberToHelp, squadron, threateningCells))
                    {
                        Assert.IsNotNull(squadron.MainCell, $"{squadron}:{squadron.State} should not be on a null cell");
                        int maxRange = squadron.HasRangedWeapon() ? squadron.RangedWeapon.Range : 1;
                        int minRange = squadron.HasRangedWeapon() ? 2 : 1;
                        threateningCells.GetNearestCell(squadron.MainCell).FillWithNeighbors(candidateCells, minRange, maxRange);

                        foreach(HexCell candidateCell in candidateCells)
                        {
                            if (candidateCell.HasSpaceFor(squadron))
                            {
                                float cost = squadron.MainCell.FillWithSafestPathBetween(path, candidateCell, squadron.Team);
                                if (cost < bestPathCost)
                                {
                                    if (bestPath == null)
                                    {
                                        // The path buffer is pooled and overwritten for each
                                        // candidate, so the best path is copied into its own list,
                                        // which stays valid after the pools are freed.
                                        bestPath = new List<HexCell>();
                                    }
                                    else
                                    {
                                        bestPath.Clear();
                                    }
                                    bestPath.AddRange(path);

                                    bestCandidate = squadron;
                                    bestPathCost = cost;
                                }
                            }
                        }
                    }
                }
                
                PoolList<HexCell>.Free(candidateCells);
                PoolList<HexCell>.Free(path);
                PoolHexCellGroup.Free(threateningCells);

                if (bestCandidate != null)
                {
                    success = AIController.TryMoveSquadron(bestCandidate, bestPath);
                }
                else
                {
                    success = false;
                }
            }
            
            return success;
        }

        /// <summary>
        /// Requires the base checks to pass, the member to be under attack, and at least one
        /// attacker to pass TargetIsSuitable without the undefended rule. If any of these fails the
        /// result becomes ConditionNotMet, replacing the base result. If they all pass, the result
        /// is Applicable only when another squadron can help, and NoSuitableSquadron otherwise.
        /// </summary>
        public override ApplicabilityResult ComputeApplicability(IFleetMember _memberToHelp)
        {
            ApplicabilityResult applicabilityResult = base.ComputeApplicability(_memberToHelp);

            bool isHCOunderAttack = _memberToHelp.IsTargetedByEnemiesFromMelee() || _memberToHelp.IsTargetedByEnemiesFromRange();

            // If the hco underAttack is not suitable, there is no need to help it
            bool isTargetASuitableOne = false;
            foreach(var hco in _memberToHelp.EnemiesTargetingMeFromMelee)
            {
                if(AbstractSquadronAttackCombatAction.TargetIsSuitable(hco, false, 0))
                {
                    isTargetASuitableOne = true;
                    break;
                }
            }
            foreach(var hco in _memberToHelp.EnemiesTargetingMeFromRange)
            {
                if(AbstractSquadronAttackCombatAction.TargetIsSuitable(hco, false, 0))
                {
                    isTargetASuitableOne = true;
                    break;
                }
            }

            if (applicabilityResult == ApplicabilityResult.Applicable && isHCOunderAttack && isTargetASuitableOne)
            {
                applicabilityResult = ApplicabilityResult.NoSuitableSquadron;
                Fleet fleet = AIController.Fleet;
                HexCellGroup attackers = PoolHexCellGroup.Reserve();

                if (_memberToHelp.IsTargetedByEnemiesFromRange())
                {
                    _memberToHelp.AddCellsTargetingMeFromRanged(attackers);
                }else{
                    _memberToHelp.AddCellsTargetingMeFromMelee(attackers);
                }

                foreach (HcoSquadron squadron in fleet.SquadronsInBattlefield)
                {
                    if (squadron != _memberToHelp && SquadronCanHelp(_memberToHelp, squadron, attackers))
                    {
                        applicabilityResult = ApplicabilityResult.Applicable;
                        break;
                    }
                }
                PoolHexCellGroup.Free(attackers);
            }
            else
            {
                applicabilityResult = ApplicabilityResult.ConditionNotMet;
            }

            return applicabilityResult;
        }

        // check that a squadron is not moving with the purpose of attacking something on the way but still too far too help
        bool IsMovingWithPurposeAndTooCloseToGoal(HcoSquadron _squadronHelping, IFleetMember _memberToHelp)
        {
            bool res = false;

            HexCellGroup threateningCells = PoolHexCellGroup.Reserve();
            if(_memberToHelp.IsTargetedByEnemiesFromRange())
                _memberToHelp.AddCellsTargetingMeFromRanged(threateningCells);
            else
                _memberToHelp.AddCellsTargetingMeFromMelee(threateningCells);

            HexCell closestAttacker = threateningCells.GetNearestCell(_squadronHelping.MainCell);
            PoolHexCellGroup.Free(threateningCells);
            if (closestAttacker == null)
            {
                res = true;
            }
            else if (_squadronHelping.HasAPathToFollow())
            {
                SquadronPositionInfo endPositionInfo = _squadronHelping.GetMovementEndInfo();
                bool endMoveIsCombatType = endPositionInfo.EndType == MovementEndType.EndsInSkirmish ||
                                                endPositionInfo.EndType == MovementEndType.EndsCanRangeShotAtEnemy ||
                                                endPositionInfo.EndType == MovementEndType.EndsNearEnemy;

                int distToDest = HexGrid.Distance(_squadronHelping.DestinationCell.Coords, _squadronHelping.MainCell.Coords);
                int distToAttacker = HexGrid.Distance(closestAttacker.Coords, _squadronHelping.MainCell.Coords);

                bool isClosingToAttacker = distToDest < distToAttacker;

                if (endMoveIsCombatType && isClosingToAttacker)
                {
                    res = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Rejects the member itself and unarmed squadrons. It also rejects any squadron already in
        /// reach of an attacker, meaning adjacent from its destination or current cell, or within
        /// ranged weapon range, as well as squadrons that are chasing, have a target or are already
        /// moving toward a fight.
        /// </summary>
        bool SquadronCanHelp(IFleetMember _memberToHelp, HcoSquadron _squadronHelping, HexCellGroup _cellsOfEnnemies)
        {
            bool sameSquadron = _squadronHelping == _memberToHelp;
            bool hasCombatWeapon = _squadronHelping.HasSkirmishWeapon() || _squadronHelping.HasRangedWeapon();
            if (sameSquadron || !hasCombatWeapon)
            {
                return false;
            }

            bool wellPlaced = false;
            List<HexCell> pooledCellPath = PoolList<HexCell>.Reserve();

            bool dontDealWithSurroundedSquadrons = true;
            foreach(HexCell cellOfEnnemy in _cellsOfEnnemies)
            {
                // Combined with && across the enemy cells checked so far, using the DoOnNeighbors
                // result for each; the callback treats a neighbour as blocked when the helper has
                // no space there or no path costing under 99999.
                dontDealWithSurroundedSquadrons = dontDealWithSurroundedSquadrons && cellOfEnnemy.DoOnNeighbors(
                _cell => // find a valid neighbor cell and continue until one is found
                {
                    return !_cell.HasSpaceFor(_squadronHelping) ||
                            _squadronHelping.MainCell.FillWithSafestPathBetween(pooledCellPath, _cell, _squadronHelping.Team) >= 99999f;
                }, 1, 1); // from 1 to 1 because is computed before the hco moved (we stay at dist 1 from them)

                bool canEngageAttacker = _squadronHelping.DestinationOrMainCell.Distance(cellOfEnnemy) == 1;
                bool canShootAttacker = _squadronHelping.HasRangedWeapon() &&
                    _squadronHelping.DestinationOrMainCell.Distance(cellOfEnnemy) <= _squadronHelping.RangedWeapon.Range;
                wellPlaced = canEngageAttacker || canShootAttacker;// If the squadron is engaging a threatening cell then everything is fine
                
                if (wellPlaced)
                {
                    break;
                }
            }

            PoolList<HexCell>.Free(pooledCellPath);
            return dontDealWithSurroundedSquadrons && !wellPlaced && !_squadronHelping.IsChasing && !_squadronHelping.HasTarget() && !IsMovingWithPurposeAndTooCloseToGoal(_squadronHelping, _memberToHelp);
        }
    }
    
    /// <summary>
    /// Spreads idle squadrons evenly over the battleship's frontier cells that have no enemy,
    /// moving one squadron per Apply.
    /// </summary>
    public class SetDefenseWallCombatAction : AbstractCombatAction
    {
        public override AICombatActionType ActionType { get { return AICombatActionType.SetDefenseWall; } }

        /// <summary>
        /// Set only in InitAfterClone, so this action needs to be created through Clone before any
        /// other member that reads it.
        /// </summary>
        HexCellGroup frontier = null;

        protected override void InitAfterClone()
        {
            // acquisition du front !
            frontier = AIController.Fleet.Battleship.GetFrontierWithoutEnemy();
        }

        // a squadron may be eligible only if it is not involved in combat
        bool SquadronIsEligible(HcoSquadron _squadron, bool _allowMovement)
        {
            if (!_squadron.IsChasing && !_squadron.HasTarget())
            {
                SquadronPositionInfo squadronMovementEndInfo = _squadron.GetMovementEndInfo();
                return _allowMovement ? squadronMovementEndInfo.EndType == MovementEndType.NotMoving
                                                || squadronMovementEndInfo.EndType == MovementEndType.WithoutConsequence
                                      : squadronMovementEndInfo.EndType == MovementEndType.NotMoving;
            }

            return false;
        }

        // count squadrons that may be deployed and static. We will dispatch 'em into frontier cells.
        int EligibleSquadronsCount
        {
            // Counts squadrons eligible with movement allowed, capped at the number of frontier
            // cells.
            get
            {
                int count = 0;
                foreach (HcoSquadron squadron in AIController.Fleet.SquadronsInBattlefield)
                {
                    if (SquadronIsEligible(squadron, true))
                    {
                        count++;
                    }
                }
                // we aim on frontier cells no matter the number of squadrons
                return Mathf.Min(count, frontier.Count);
            }
        }

        /// <summary>
        /// Marks evenly spaced frontier indices as wall positions. For example, with 10 frontier
        /// cells and 2 squadrons: allowedCells is 8, skipCells is 8 / 3 = 2 and current starts at
        /// 2. The loop then marks indices 2, 5 and 8, adding the 2 leftover cells one step at a
        /// time until allowedCells reaches 0.
        /// </summary>
        private bool IsTargetCell(HexCell _cell, int _squadronsCount)
        {
            if (_squadronsCount == 0) // no squadrons or none that may move. No reason to invoke this action then.
            {
                return false;
            }

            int target = frontier.IndexOf(_cell);
            if (target < 0) // cell not in frontier
            {
                return false;
            }

            int allowedCells = frontier.Count - _squadronsCount;
            int skipCells = allowedCells / (_squadronsCount + 1);
            int current = skipCells;
            
            // we substract before to only deal with even distribution
            // (could look weird if the remaining cells were used for only last squadron)
            allowedCells -= skipCells;
            skipCells = Mathf.Max(skipCells, 1);
            do
            {
                if (target == current)
                {
                    return true;
                }
                current++;
                if (allowedCells > 0) // add rest of division calculus
                {
                    current += Mathf.Min(allowedCells, skipCells);
                    allowedCells -= Mathf.Min(allowedCells, skipCells);
                }
            } while (current <= target && current < frontier.Count);

            return false;
        }

        bool IsCellOccupiedOrDestinationForASquadron(HexCell cell)
        {
            if (cell.IsOccupied())
            {
                return true;
            }

            foreach (HcoSquadron squadron in AIController.Fleet.SquadronsInBattlefield)
            {
                if (squadron.HasAPathToFollow() && squadron.DestinationCell == cell)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes the first wall cell that is neither occupied nor already some squadron's
        /// destination. It then moves the first squadron that is standing still and not already on
        /// a wall cell. The count uses the looser eligibility, which also admits moving squadrons,
        /// while the mover must be stationary.
        /// </summary>
        protected override bool Apply(IFleetMember member)
        {
            int squadronsCount = EligibleSquadronsCount;
            HexCell targetCell = null;
            for (int i = 0; i < frontier.Count && targetCell == null; ++i)
            {
                if (IsTargetCell(frontier[i], squadronsCount))
                {
                    if (targetCell == null && !IsCellOccupiedOrDestinationForASquadron(frontier[i]))
                    {
                        targetCell = frontier[i];
                    }
                }
            }

            bool success = false;
            if (targetCell != null)
            {
                HcoSquadron squadronForAction = null;
                foreach (HcoSquadron squadron in AIController.Fleet.SquadronsInBattlefield)
                {
                    if (SquadronIsEligible(squadron, false) && !IsTargetCell(squadron.MainCell, squadronsCount))
                    {
                        squadronForAction = squadron;
                        break;
                    }
                }
                if (squadronForAction != null)
                {
                    success = AIController.TryMoveSquadron(squadronForAction, targetCell);
                }
            }

            return success;
        }

        /// <summary>
        /// Applicable when some stationary eligible squadron is off the wall cells. It does not
        /// check whether a free wall cell exists, so Apply can still return false.
        /// </summary>
        public override ApplicabilityResult ComputeApplicability(IFleetMember member)
        {
            ApplicabilityResult res = base.ComputeApplicability(member);
            if (res == ApplicabilityResult.Applicable)
            {
                // find at least returns applicable if the square is not in the center/right frontier spot
                res = ApplicabilityResult.NoSuitableSquadron;
                int squadronsCount = EligibleSquadronsCount;
                
                foreach (HcoSquadron squadron in AIController.Fleet.SquadronsInBattlefield)
                {
                    if (SquadronIsEligible(squadron, false) && !IsTargetCell(squadron.MainCell, squadronsCount))
                    {
                        res = ApplicabilityResult.Applicable;
                        break;
                    }
                }
            }

            return res;
        }
    }
}
