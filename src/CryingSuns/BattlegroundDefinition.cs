/*
 * Places obstacles such as asteroids, turrets and EMP towers on the battlefield's hex grid, first
 * from a fixed pattern and then from randomly rolled counts around the grid centre. Both paths
 * build an object with CreateHco and pass it to TrySetBattlegroundItem. That method picks a cell
 * through the gabarit's dispersion search, filtered by eligibility predicates, and occupies it
 * tentatively. The object is kept only if a low-risk path still joins the two deploy cells and a
 * blocking object leaves its free neighbours reachable from the player's deploy cell. Only kept
 * objects reach HcoCreated. All checks read battleships, grid and deploy cells from
 * Battlefield.Instance.
 */
using CryingSuns.Fight;
using CryingSuns.Tools;
using CryingSuns.PlayerStatus;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns
{
    /// <summary>
    /// Definition of a battleground
    /// </summary>
    [CreateAssetMenu(fileName = "new Battleground Definition", menuName = "Crying Suns/Definitions/Battleground")]
    public class BattlegroundDefinition : GenericDefinition
    {
        /// <summary>
        /// Extra margin added to a placement range: with range 4, a cell must lie at distance 6 or
        /// more from every possible battleship part coordinate.
        /// </summary>
        private const int MINIMAL_DISTANCE_TO_BATTLESHIP_CELL = 2;
        /// <summary>
        /// Both risk factors are scaled by 0.1 in HasSafePathBetweenBattleships. The whole path may
        /// carry at most 0.2 risk per walked cell (e.g. 4 for 20 cells), and a single cell at most
        /// 1.
        /// </summary>
        public const float MAX_FULL_SAFEST_PATH_RISK_FACTOR = 2;
        public const float MAX_ONE_CELL_SAFEST_PATH_RISK_FACTOR = 10;

        [SerializeField]
        private List<BattlegroundPatternItem> pattern = null;
        [SerializeField]
        private List<BattlegroundRandomItem> additionalRandomItems = null;

        /// <summary>
        /// Maps an item type to a new cell object. Nothing yields null without asserting, which
        /// callers treat as nothing to place; a type with no case reaches the assertion with null.
        /// </summary>
        public static HexCellObject CreateHco(BattlegroundItemType _type)
        {
            HexCellObject hco = null;
            switch(_type)
            {
                case BattlegroundItemType.AsteroidBig:
                    hco = new HcoAsteroidBig();
                    break;
                case BattlegroundItemType.AsteroidField:
                    hco = new HcoAsteroidField();
                    break;
                case BattlegroundItemType.Turret:
                    hco = new HcoTurret("");
                    break;
                case BattlegroundItemType.EmpTower:
                    hco = new HcoEmpTower();
                    break;
                case BattlegroundItemType.Nothing:
                    return hco;
                default:
                    break;
            }
            Assert.IsNotNull(hco, "Unable to create hco for type " + _type);
            return hco;
        }

        /// <summary>
        /// Each pattern entry makes additionalItemCount + 1 attempts around its own coords, spread
        /// by its own dispersion gabarit, so a count of 2 gives 3 attempts. Failed attempts are
        /// dropped rather than retried, so fewer objects than requested can appear.
        /// </summary>
        public void SetupPatternItems(Battlefield _battlefield)
        {
            foreach (BattlegroundPatternItem patternItem in pattern)
            {
                for(int i = 0; i < patternItem.additionalItemCount + 1; i++)
                {
                    HexCellObject hco = BattlegroundDefinition.CreateHco(patternItem.itemType);
                    if (hco != null && TrySetBattlegroundItem(patternItem.itemType, hco, patternItem.coords, patternItem.dispersionGabarit, _battlefield.HexGrid))
                    {
                        _battlefield.HcoCreated(hco);
                    }
                }
            }
        }

        public void SetupRandomItems(Battlefield _battlefield)
        {
            HexGabarit neighborGabarit = HexGabarit.BuildNeighborGabarit(10);
            // Integer division picks the centre cell, e.g. a 15 by 11 grid gives (7, 5). Every
            // random item is dispersed with the neighbour gabarit built from 10 around that
            // centre.
            Coords centerCoords = new Coords(_battlefield.HexGrid.NbCellX / 2, _battlefield.HexGrid.NbCellY / 2);
            foreach (BattlegroundRandomItem randomItem in additionalRandomItems)
            {
                // The count comes from the battlefield's randomizer, so it follows that
                // randomizer's state and call order.
                int itemToAdd = randomItem.Roll(_battlefield.randomizer);
                for (int i = 0; i < itemToAdd; i++)
                {
                    HexCellObject hco = BattlegroundDefinition.CreateHco(randomItem.itemType);
                    if (hco != null && TrySetBattlegroundItem(randomItem.itemType, hco, centerCoords, neighborGabarit, _battlefield.HexGrid))
                    {
                        _battlefield.HcoCreated(hco);
                    }
                }
            }
        }

        /// <summary>
        /// A cell can take a blocking object only if it exists and is unoccupied. It must also not
        /// be the last free neighbour of either battleship's parts, and it must pass
        /// EveryHcoNeighbors with a test that rejects battleship parts at distance 1.
        /// </summary>
        private bool CellIsElligibleForBloking(HexCell _cell)
        {
            bool valid = (_cell != null) && !_cell.IsOccupied();
            bool cellWouldBlockPlayerBsPart = valid && CellWouldBlockAllBattleshipParts(_cell, Battlefield.Instance.PlayerBattleship.BattleshipParts);
            bool cellWouldBlockEnemyBsPart = valid && CellWouldBlockAllBattleshipParts(_cell, Battlefield.Instance.EnemyBattleship.BattleshipParts);
            bool cellIsNearSomething = valid && _cell.EveryHcoNeighbors((hco) => !(hco is HcoBattleshipPart), 1, 1);
            return valid && !cellWouldBlockPlayerBsPart && !cellWouldBlockEnemyBsPart && cellIsNearSomething;
        }

        /// <summary>
        /// Gathers, across all given parts, distinct neighbours of each part's main cell that hold
        /// no battleship part and do not block that part; the callback returns false once two are
        /// collected. The candidate would block only if exactly one such cell exists and it is the
        /// candidate. One free neighbour equal to the candidate gives true; two free neighbours
        /// give false.
        /// </summary>
        private bool CellWouldBlockAllBattleshipParts(HexCell _candidateCell, IList<HcoBattleshipPart> _battleshipParts)
        {
            bool cellWouldBlock = false;
            List<HexCell> pooledNonBlockingBSPartsNeighbors = PoolList<HexCell>.Reserve();
            foreach (HcoBattleshipPart bsPart in _battleshipParts)
            {
                HexCell bsCell = bsPart.MainCell;
                bsCell.DoOnNeighbors(delegate (HexCell _neighbor)
                {
                    if (!_neighbor.HasBattleshipPart() && !_neighbor.IsBlockingFor(bsPart) && !pooledNonBlockingBSPartsNeighbors.Contains(_neighbor))
                    {
                        pooledNonBlockingBSPartsNeighbors.Add(_neighbor);
                    }
                    // Only two not blocking neighbors: one might be the candidate cell (the block is seemingly elligible if the candidate cell is the last available one)
                    return pooledNonBlockingBSPartsNeighbors.Count <= 1;
                });
            }
            cellWouldBlock = (pooledNonBlockingBSPartsNeighbors.Count == 1) && (pooledNonBlockingBSPartsNeighbors[0] == _candidateCell);
            PoolList<HexCell>.Free(pooledNonBlockingBSPartsNeighbors);

            return cellWouldBlock;
        }

        /// <summary>
        /// Candidate is : navigable cell unoccupied or occupied by "atreversable" hco
        /// </summary>
        /// <param name="_cell"></param>
        /// <returns></returns>
        private bool CellIsElligible(HexCell _cell)
        {
            // Squadrons are the only occupants tolerated: an empty cell passes, while any other
            // object or a null cell fails.
            bool otherOccupant = false;
            if (_cell != null)
            {
                foreach (HexCellObject hco in _cell)
                {
                    if (!(hco is HcoSquadron))
                    {
                        otherOccupant = true;
                        break;
                    }
                }
            }
            return (_cell != null && !otherOccupant);
        }

        /// <summary>
        /// Fills the list with every coordinate the battleship's parts may occupy. The check fails
        /// on the first one closer than range plus the minimal distance; e.g. range 3 needs
        /// distance 5 or more from each.
        /// </summary>
        private bool CellIsAtMinimumRangeFromBattleship(HexCell _cell, int _range, BattleshipStateForFight _battleshipStateForFight)
        {
            bool valid = true;
            List<Coords> pooledBsCoords = PoolList<Coords>.Reserve();
            _battleshipStateForFight.FillWithPossibleBattleshipPartsCoords(pooledBsCoords);
            foreach (Coords bsCoord in pooledBsCoords)
            {
                if (HexGrid.Distance(bsCoord, _cell.Coords) < (_range + BattlegroundDefinition.MINIMAL_DISTANCE_TO_BATTLESHIP_CELL))
                {
                    valid = false;
                    break;
                }
            }
            PoolList<Coords>.Free(pooledBsCoords);
            return valid;
        }

        private Predicate<HexCell> CellIsElligibleForRangedFactory(int _range)
        {
            // The closure captures the range and rejects the cell if any object within distance 0
            // to range has a team for which IsEnemyOf(Team.all) holds. It then requires the
            // minimum distance from both battleships.
            Predicate<HexCell> CellIsElligibleForRangedWithCurrentWeapon = delegate (HexCell _cell)
            {
                List<HexCellObject> pooledHco = PoolList<HexCellObject>.Reserve();
                _cell.FillWithHcoNeighbors(pooledHco, 0, _range);
                bool valid = true;
                foreach (HexCellObject neighborHco in pooledHco)
                {
                    if(neighborHco.Team.IsEnemyOf(PlayerStatus.Team.all))
                    {
                        valid = false;
                        break;
                    }
                }
                PoolList<HexCellObject>.Free(pooledHco);

                valid = valid && CellIsAtMinimumRangeFromBattleship(_cell, _range, Battlefield.Instance.PlayerBattleship);
                valid = valid && CellIsAtMinimumRangeFromBattleship(_cell, _range, Battlefield.Instance.EnemyBattleship);
                return valid;
            };
            return CellIsElligibleForRangedWithCurrentWeapon;
        }

        /// <summary>
        /// Check if a cell could be affected to this item
        /// </summary>
        /// <param name="_bgItemType"></param>
        /// <param name="_hco"></param>
        /// <param name="_coords"></param>
        /// <param name="_grid"></param>
        /// <returns>True if a cell has been affected</returns>
        private bool TrySetBattlegroundItem(BattlegroundItemType _bgItemType, HexCellObject _hco, Coords _coords, HexGabarit _gabarit, HexGrid _grid)
        {
            bool affected = false;
            HexCell destCell;
            Predicate<HexCell> celltest = null;

            // Objects that block or take space get the stricter blocking predicate; others may
            // share a cell with squadrons only.
            if (_hco.isBlocking || _hco.isTakingSpace)
            {
                celltest = CellIsElligibleForBloking;
            }
            else
            {
                celltest = CellIsElligible;
            }

            // The range is the larger of the type's minimum distance and the object's weapon
            // range. An EMP tower without a weapon uses 4, a turret with weapon range 3 uses 3,
            // and an asteroid uses 0, which skips the range predicate.
            int rangeToUse = _hco.HasRangedWeapon() ? _hco.RangedWeapon.Range : 0;
            int range = Mathf.Max(_bgItemType.GetMinDistFromBattleshipPart(), rangeToUse);
            if (range > 0)
            {
                destCell = _gabarit.GetCellWithDispersion(_coords, _grid, celltest, CellIsElligibleForRangedFactory(range));
            }
            else
            {
                destCell = _gabarit.GetCellWithDispersion(_coords, _grid, celltest);
            }
            if (destCell != null)
            {
                // The object is placed before the path checks so that they account for it; if
                // either check fails, CleanUponRemoval is called on it and false is returned.
                _hco.SetPosition(destCell);
                destCell.AddOccupant(_hco);
                if(HasSafePathBetweenBattleships() && IsNotBlockingSpace(_hco))
                {
                    affected = true;
                }
                else
                {
                    _hco.CleanUponRemoval();
                }
            }
            return affected;
        }

        /// <summary>
        /// Only blocking objects are checked. For each neighbour of the main cell that the object
        /// does not block, the safest path to the player's deploy cell is computed, and a risk of
        /// 99999 or more counts as no path. Once that happens the flag stays false and the callback
        /// returns false.
        /// </summary>
        private bool IsNotBlockingSpace(HexCellObject _hco)
        {
            bool isNotBlocking = true;
            if(_hco.isBlocking)
            {
                HexCell playerDeployCell = Battlefield.Instance.GetDeployDestCell(PlayerStatus.Team.player);
                _hco.MainCell.DoOnNeighbors((_hc) =>
                {
                    if(!_hc.IsBlockingFor(_hco))
                    {
                        List<HexCell> pooledPath = PoolList<HexCell>.Reserve();
                        float pathRisk = Battlefield.Instance.HexGrid.FillWithSafestPathBetween(pooledPath, _hc, playerDeployCell, PlayerStatus.Team.player);
                        bool pathBlocked = pathRisk >= 99999f;
                        if(pathBlocked)
                        {
                            isNotBlocking = !pathBlocked;
                        }
                        PoolList<HexCell>.Free(pooledPath);
                    }

                    return isNotBlocking;
                });
            }
            return isNotBlocking;
        }

        private bool HasSafePathBetweenBattleships()
        {
            List<HexCell> lCellWalked = PoolList<HexCell>.Reserve();
            HexCell srcCell = Battlefield.Instance.GetDeployDestCell(PlayerStatus.Team.player);
            HexCell dstCell = Battlefield.Instance.GetDeployDestCell(PlayerStatus.Team.enemy);
            float path = Battlefield.Instance.HexGrid.FillWithSafestPathBetween(lCellWalked, srcCell, dstCell, PlayerStatus.Team.player);
            // A 20-cell path allows a total risk of 2 * 0.1 * 20 = 4. The per-cell scan runs only
            // if that total passes, and it fails on any cell with risk above 1.
            float riskMax = BattlegroundDefinition.MAX_FULL_SAFEST_PATH_RISK_FACTOR * (0.1f * lCellWalked.Count);
            bool hasTooMuchRiskOnEntirePath = path > riskMax;
            bool hasATooRiskyCell = false;
            if(!hasTooMuchRiskOnEntirePath)
            {
                riskMax = BattlegroundDefinition.MAX_ONE_CELL_SAFEST_PATH_RISK_FACTOR * 0.1f;
                foreach(HexCell cell in lCellWalked)
                {
                    if(cell.GetRiskFor(PlayerStatus.Team.player) > riskMax)
                    {
                        hasATooRiskyCell = true;
                        break;
                    }
                }
            }
            PoolList<HexCell>.Free(lCellWalked);
            return !(hasATooRiskyCell || hasTooMuchRiskOnEntirePath);
        }
    }

    public static class BattlegroundItemTypeExtension
    {
        /// <summary>
        /// EMP towers need a base distance of 4 from battleship parts, before the margin is added;
        /// other types have none.
        /// </summary>
        public static int GetMinDistFromBattleshipPart(this BattlegroundItemType _type)
        {
            switch(_type)
            {
                case BattlegroundItemType.EmpTower: return 4;
                default: return 0;
            }
        }
    }
}
