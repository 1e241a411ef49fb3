using CryingSuns.Tools;
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Assertions;

namespace CryingSuns.Fight
{
    /// <summary>
    /// Hex grid in odd-r offset layout, stored row-major in one array whose slots become null when
    /// cells are removed. Caches cell positions, direct neighbours and safest paths, and clears
    /// each cache when the data it depends on changes.
    /// </summary>
    public class HexGrid
    {
        private Dictionary<int, Vector2> cellPositions = new Dictionary<int, Vector2>();
        private HexCell[] cells;

        // the distance between upper and lower vertex of the cell
        // cellHeight = 2 * halfCellSize
        private float cellHeight = 0.0f;

        // the vertical distance between two rows: 0.75 * cellHeight
        private float cellVSpacing = 0.0f;

        // the distance between left and right vertex of the cell (p4, p1 or p3, p0)
        // cellWidth = cellHeight * sqrt(3) / 2
        private float cellWidth = 0.0f;

        // the horizontal distance between left and right vertex (p4, p1 or p3, p0)
        private float cellHSpacing = 0.0f;

        private float gridHalfX;

        private float gridHalfY;

        private Dictionary<BufferedSafestPathKey, List<HexCell>> SafestPathsBuffer = new Dictionary<BufferedSafestPathKey, List<HexCell>>();

        private Dictionary<Coords, List<HexCell>> directNeighbourBuffer = new Dictionary<Coords, List<HexCell>>();

        public const float CELL_DIST_EPSILON = 0.001f;

        public event UnityAction<int, HexCell> OnCellAddedOrRemoved;

        /// <summary>
        /// The number of cells in the horizontal axis.
        /// </summary>
        public int NbCellX { get; private set; }

        /// <summary>
        /// The number of cells in the vertical axis.
        /// </summary>
        public int NbCellY { get; private set; }

        /// <summary>
        /// Counts null slots in cells. RemoveCellAt increments it, EnsureCellAt decrements it, and
        /// NewCellAt leaves it unchanged. The nearest-cell searches use cells.Length minus this
        /// value as the number of present cells.
        /// </summary>
        public int NbNullCell {
            get; private set;
        }

        public void ResetNullCellNb() {
            NbNullCell = 0;
        }

        public Coords RandomCoords {
            get {
                // Unity's integer Random.Range excludes the max, so the coords are in bounds. The
                // cell there may still be null after a removal.
                int x = UnityEngine.Random.Range(0, NbCellX);
                int y = UnityEngine.Random.Range(0, NbCellY);

                return new Coords(x, y);
            }
        }

        /// <summary>
        /// Half of the cell size. half of vertex to vertex distance.
        /// </summary>
        public Single HalfCellSize { get; private set; }

        public IList<HexCell> Cells {
            get {
                return cells;
            }
        }

        /// <summary>
        /// Best known cost to reach a cell, and the cell it was reached from.
        /// </summary>
        private struct PathPart {
            public Coords prevCoords;
            public float cost;

            public override string ToString() {
                return this.prevCoords + "_" + this.cost;
            }
        }

        public HexGrid(int _xCount = 0, int _yCount = 0, float _cellSize = 1.0f) {
            // _cellSize is passed to Resize, which treats it as the half cell size.
            this.Resize(_xCount, _yCount, _cellSize);
        }

        /// <summary>
        /// Converts the x and y coordinates of a grid cell in a single index which allow to access the cell in the grid list.
        /// </summary>
        /// <param name="_x">The column index of a cell in the grid.</param>
        /// <param name="_y">The row index of a cell in the grid.</param>
        /// <returns>The index of the cell in the grid list.</returns>
        public static int CoordsToIndex(int _x, int _y, int _xCount, int _yCount) {
            // Row-major: with 10 columns, (3,2) gives 3 + 2*10 = 23. Any coordinate out of range
            // gives -1, which Contains(int) rejects.
            if (_x >= 0 && _y >= 0 && _x < _xCount && _y < _yCount) {
                return _x + _y * _xCount;
            }

            return -1;
        }

        /// <summary>
        /// Converts a cell index in grid coordinates (x,y).
        /// </summary>
        /// <returns>The index to coords.</returns>
        /// <param name="_index">Index.</param>
        /// <param name="_xCount">_x count.</param>
        public static Coords IndexToCoords(int _index, int _xCount) {
            // Float division, then rounding. With 10 columns, 23 gives 2.3, so y = 2 and x =
            // round(0.3*10) = 3. The rounding absorbs the float error in 0.3.
            float cellCount = (float)_index / (float)_xCount;

            int y = Mathf.FloorToInt(cellCount);

            return new Coords(Mathf.RoundToInt((cellCount - (float)y) * _xCount), y);
        }

        /// <summary>
        /// Odd r to cube coords.
        /// </summary>
        /// <returns>The r coords to cube.</returns>
        /// <param name="_coords">Coords.</param>
        public static Vector3 OddRCoordsToCube(Coords _coords) {
            Vector3 hex = new Vector3();

            // Odd-r offset layout: odd rows are shifted half a cell right, as in ComputeCellPosAt.
            // Subtracting y & 1 makes the halving exact, so (2,3) gives x = 2 - 1 = 1, z = 3, y =
            // -4.
            hex.x = _coords.x - ((_coords.y - (_coords.y & 1)) / 2);
            hex.z = _coords.y;
            hex.y = -hex.x - hex.z;
            return hex;
        }

        public static Vector2 CoordsToPosition(Coords _coords, float _cellSize) {
            // _cellSize plays the role of cellHeight in Resize, with the same 0.75 and sqrt(3)/2
            // factors. There is no grid centering: (0,0) sits at the origin and rows go down.
            float cellSize = _cellSize;

            float verticalSpacing = cellSize * 0.75F;
            float cellWidth = cellSize * Mathf.Sqrt(3) / 2;
            Vector2 position;
            if (_coords.y % 2 == 0) {
                position = new Vector2(_coords.x * cellWidth, -_coords.y * verticalSpacing);
            }
            else {
                position = new Vector2(_coords.x * cellWidth + (cellWidth / 2), -_coords.y * verticalSpacing);
            }

            return position;
        }

        public static int CubeDistance(Vector3 from, Vector3 to) {
            // Half the sum of absolute cube differences. (0,0,0) to (1,-4,3) gives (1+4+3)/2 = 4.
            return (int)(Mathf.Abs(from.x - to.x) + Mathf.Abs(from.y - to.y) + Mathf.Abs(from.z - to.z)) / 2;
        }

        public static float PathUnitDistance(HexCell _cell, List<HexCell> _path) {
            float distance = 0f;
            // Sums straight-line lengths from _cell to the first path cell and then along the
            // path; an empty path gives 0. Positions at x 0, 1 and 2, with _cell at 0 and path
            // [1,2], give 1 + 1 = 2.
            if (_path.Count == 1) {
                distance = Vector3.Distance(_cell.Position, _path[0].Position);
            }
            else if (_path.Count > 1) {
                distance = Vector3.Distance(_cell.Position, _path[0].Position);
                for (int i = 1; i < _path.Count; i++) {
                    distance += Vector3.Distance(_path[i].Position, _path[i - 1].Position);
                }
            }

            return distance;
        }

        /// <summary>
        /// Axial coords are used directly as cube x and z, unlike Distance, which converts from
        /// odd-r offsets first.
        /// </summary>
        public static Vector3 AxialCoordsToCube(Coords _coords) {
            Vector3 hex = new Vector3();

            hex.x = _coords.x;
            hex.z = _coords.y;
            hex.y = -hex.x - hex.z;
            return hex;
        }

        public static int DistanceAxial(Coords from, Coords to) {
            Vector3 fromC = AxialCoordsToCube(from);
            Vector3 toC = AxialCoordsToCube(to);
            return CubeDistance(fromC, toC);
        }

        public static int Distance(Coords from, Coords to) {
            Vector3 fromC = OddRCoordsToCube(from);
            Vector3 toC = OddRCoordsToCube(to);
            return CubeDistance(fromC, toC);
        }

        public int IndicesToSingleIndex(int _x, int _y) {
            return CoordsToIndex(_x, _y, NbCellX, NbCellY);
        }

        /// <summary>
        /// recreate a new grid and destroys the previous one.
        /// </summary>
        /// <returns>this</returns>        
        public HexGrid Rebuild() {
            // Old cells must be removed while cells still refers to the old array. This
            // unsubscribes their handlers, clears the buffers and sends OnCellAddedOrRemoved with
            // null for each index. Each removal increments NbNullCell, and the recreation below
            // does not decrement it.
            if (cells != null) {
                foreach (HexCell cell in cells) {
                    if (cell != null) {
                        this.RemoveCellAt(cell.CellIndex);
                    }
                }
            }

            cells = new HexCell[NbCellX * NbCellY];

            for (int x = 0; x < NbCellX; x++) {
                for (int y = 0; y < NbCellY; y++) {
                    this.NewCellAt(x, y);
                }
            }

            return this;
        }

        /// <summary>
        /// Rebuild a grid with a new number of cell in x and y and with a new cell size
        /// grid.Resize => grid.Rebuild()
        /// </summary>
        /// <returns>this</returns>
        /// <param name="_xCount">the new x grid count.</param>
        /// <param name="_yCount">the new y grid count.</param>
        /// <param name="_halfCellSize">the new half size of the cells.</param>
        public HexGrid Resize(int _xCount, int _yCount, float _halfCellSize = 1.0f) {
            NbCellX = _xCount;
            NbCellY = _yCount;
            HalfCellSize = _halfCellSize;

            cellHeight = HalfCellSize * 2f;
            cellVSpacing = cellHeight * 0.75f;
            cellWidth = cellHeight * Mathf.Sqrt(3f) / 2;
            cellHSpacing = cellWidth;

            // Centers the grid horizontally, so even-row cell 0 sits at -gridHalfX and the last
            // odd-row cell at +gridHalfX. With half size 1 (spacing about 1.732) and 10 columns:
            // 8.66 - 0.433 = 8.227.
            gridHalfX = (cellHSpacing * NbCellX / 2) - (cellHSpacing / 4);
            // With vertical spacing 1.5 and 8 rows: 6 - 1.125 = 4.875, so row 0 is at y 4.875 and
            // row 7 at -5.625.
            gridHalfY = (cellVSpacing * NbCellY / 2) - (3 * cellVSpacing / 4);

            // Cached positions depend on the spacings and offsets above, so they are dropped
            // before rebuilding.
            this.cellPositions.Clear();

            return this.Rebuild();
        }

        public bool Contains(int _index) {
            return _index >= 0 && _index < NbCellX * NbCellY;
        }

        public bool Contains(int _x, int _y) {
            int index = this.IndicesToSingleIndex(_x, _y);
            return this.Contains(index);
        }

        public bool Contains(Coords _coords) {
            return this.Contains(_coords.x, _coords.y);
        }

        public bool IsOutOfBounds(int _index) {
            return !this.Contains(_index);
        }

        public bool IsOutOfBounds(int _x, int _y) {
            return !this.Contains(_x, _y);
        }

        public Vector2 GetCellPosAt(int _singleIndex) {
            Vector2 cellPos = Vector2.zero;

            // Computed once per index and cached. Resize clears the cache.
            if (!this.cellPositions.TryGetValue(_singleIndex, out cellPos)) {
                int yIndex = _singleIndex / this.NbCellX;
                int xIndex = _singleIndex - yIndex * this.NbCellX;

                cellPos = this.ComputeCellPosAt(xIndex, yIndex);

                this.cellPositions[_singleIndex] = cellPos;
            }

            return cellPos;
        }

        public Vector2 ComputeCellPosAt(Coords _coords) {
            return this.ComputeCellPosAt(_coords.x, _coords.y);
        }

        public Vector2 ComputeCellPosAt(int _x, int _y) {
            Vector2 cellPos;
            float gridHalfX = this.gridHalfX;
            float gridHalfY = this.gridHalfY;

            if (_y % 2 == 0) {
                // even row : 0, 2, 4 ...
                cellPos = new Vector2((_x * this.cellHSpacing) - gridHalfX, -_y * this.cellVSpacing + gridHalfY);
            }
            else {
                // odd row : 1, 3, 5 ...
                cellPos = new Vector2((_x * this.cellHSpacing) + (this.cellHSpacing / 2) - gridHalfX, -_y * this.cellVSpacing + gridHalfY);
            }

            return cellPos;
        }

        /// <summary>
        /// Converts _position to the closest set of grid coordinates.
        /// </summary>
        /// <param name="_position">Position (in local space) to convert to cell indices.</param>
        /// <returns>Grid coordinates (x,y) matching the position.</returns>
        public Coords PositionToCoords(Vector2 _position) {
            float fIndex;

            // The row is chosen first by rounding the vertical offset, then the column using that
            // row's half-cell shift. This inverts ComputeCellPosAt.
            int yIndex = Mathf.RoundToInt((gridHalfY - _position.y) / cellVSpacing);

            if (yIndex % 2 == 0) {
                // even row
                fIndex = (gridHalfX + _position.x) / cellHSpacing;
            }
            else {
                // odd row
                fIndex = (gridHalfX + _position.x - (cellHSpacing / 2)) / cellHSpacing;
            }
            return new Coords(Mathf.RoundToInt(fIndex), yIndex);

        }

        ///<summary>
        /// Get the single cell at _position.
        ///</summary>
        ///<param name="_position">compute the cell at this _position in local coordinates</param>
        /// <returns>the hex cell at _position. returns null if no luck.</returns>
        public HexCell GetCellAt(Vector2 _position) {
            return this.GetCellAt(this.PositionToCoords(_position));
        }

        public HexCell GetCellAt(int _singleIndex) {
            HexCell cell = null;
            if (!this.IsOutOfBounds(_singleIndex)) {
                cell = cells[_singleIndex];
            }

            return cell;
        }

        public HexCell GetCellAt(int _x, int _y) {
            return this.GetCellAt(IndicesToSingleIndex(_x, _y));
        }

        /// <summary>
        /// gets the cell at _coords.
        /// </summary>
        /// <returns>the hexcell at _coords. returns null if no luck.</returns>
        /// <param name="_coords">the hexcell coords in the hex grid.</param>
        public HexCell GetCellAt(Coords _coords) {
            return this.GetCellAt(_coords.x, _coords.y);
        }

        /// <summary>
        /// Creates a new HexCell at _x and _y.
        /// </summary>
        /// <param name="_x">the x in grid coords for the cell.</param>
        /// <param name="_y">they y in grid coords for the cell.</param>
        public HexCell NewCellAt(int _x, int _y) {
            HexCell newCell = null;
            if (!this.IsOutOfBounds(_x, _y)) {
                newCell = new HexCell(_x, _y, this);
                cells[newCell.CellIndex] = newCell;
                newCell.OnHcoAdded += OnHcoAddedCb;
                newCell.OnRiskChanged += OnRiskChangedCb;
                newCell.OnHcoRemoved += OnHcoRemovedCb;
                if (this.OnCellAddedOrRemoved != null) {
                    this.OnCellAddedOrRemoved(newCell.CellIndex, newCell);
                }
            }
            else {
                // When the assertion does not throw, null is returned.
                Assert.IsTrue(false, "Trying to create a cell out of grid bounds ! grid is " + this.NbCellX + "x" + this.NbCellY +
                " and new cell indices are (" + _x + ", " + _y + ")");
            }
            return newCell;
        }

        public HexCell EnsureCellAt(Coords _coords) {
            HexCell cell = this.GetCellAt(_coords);

            if (cell == null) {
                cell = this.NewCellAt(_coords.x, _coords.y);
                if (cell != null) {
                    // Only this creation path lowers the null count. The neighbour buffer is
                    // cleared because cached lists would miss the new cell.
                    this.NbNullCell--;
                    this.UnValidateNeighbourBuffer();
                }
            }

            return cell;
        }

        private void OnHcoAddedCb(HexCell _cell, HexCellObject _hco) {
            this.UnValidateEnemySafestPathBuffer();
        }

        private void OnRiskChangedCb(HexCell _cell) {
            this.UnValidateEnemySafestPathBuffer();
        }

        private void OnHcoRemovedCb(HexCell _cell, HexCellObject _hco) {
            this.UnValidateEnemySafestPathBuffer();
        }

        /// <summary>
        /// destroy a hexcell from grid coords _coords
        /// </summary>
        /// <param name="_coords">the grid coords to destroy the cell</param>
        public void RemoveCellAt(Coords _coords) {
            // Coords must be inside the grid, because the overload below indexes cells directly.
            int cellIndex = this.IndicesToSingleIndex(_coords.x, _coords.y);
            this.RemoveCellAt(cellIndex);
        }

        public void RemoveCellAt(int _cellIndex) {
            if (this.cells[_cellIndex] != null) {
                this.cells[_cellIndex].OnHcoAdded -= OnHcoAddedCb;
                this.cells[_cellIndex].OnRiskChanged -= OnRiskChangedCb;
                this.cells[_cellIndex].OnHcoRemoved -= OnHcoRemovedCb;
                cells[_cellIndex] = null;
                this.NbNullCell++;
                // Cached neighbour lists and buffered paths may hold this cell, so both are
                // invalidated.
                this.UnValidateNeighbourBuffer();
                this.UnValidateEnemySafestPathBuffer();

                if (this.OnCellAddedOrRemoved != null) {
                    this.OnCellAddedOrRemoved(_cellIndex, null);
                }
            }
        }

        /// <summary>
        /// Gets the nearest cell with space at a particular distance from a target.
        /// </summary>
        /// <returns>The nearest cell that is empty ( no hexcellobject on it) and at a particular distance from a target, the nearest one from the HCO coords.</returns>
        /// <param name="_hcoCoords">Origin coords for distance computation.</param>
        /// <param name="_targetCoord">Target cell coord from which compute this distance at which we want our result cell to be.</param>
        /// <param name="_distance">The distance from the target of the result we want to obtain.</param>
        public HexCell GetNearestWithSpaceAtDistance(Coords _hcoCoords, Coords _targetCoord, int _distance) {
            HexCell resultHc = null;
            float distBetweenFound = float.PositiveInfinity;

            foreach (HexCell c in cells) {
                if (c != null && c.HasSpace()) {
                    float distFromOrig = HexGrid.Distance(_hcoCoords, c.Coords);
                    float distFromTarget = HexGrid.Distance(_targetCoord, c.Coords);

                    // Only cells at exactly _distance from the target count. Among them the
                    // nearest to _hcoCoords wins, and on ties the first in index order. Returns
                    // null if none qualify.
                    if (distFromOrig < distBetweenFound && distFromTarget == _distance) {
                        resultHc = c;
                        distBetweenFound = distFromOrig;
                    }
                }
            }

            return resultHc;
        }

        public HexCell GetNearestWithSpaceFor(Vector2 _position, HexCellObject _hco = null) {
            HexCell hexcell = null;
            float distToBeat = float.MaxValue;
            int hcoCountToBeat = int.MaxValue;
            bool continuteSearching = true;

            // first the cell of the position.
            HexCell origCell = this.GetCellAt(_position);

            List<HexCell> neighbours = PoolList<HexCell>.Reserve();
            List<HexCell> alreadyProcessed = PoolList<HexCell>.Reserve();

            int dist = 1;
            int distMax = 1;
            while (hexcell == null && continuteSearching) {
                // min and max are both the current ring distance, so each pass looks only at the
                // ring at that distance. The first ring with a fitting cell ends the search.
                this.FillWithNeighbors(origCell, neighbours, distMax, dist);
                // The origin is put in front on every pass. alreadyProcessed makes it count only
                // once.
                neighbours.Insert(0, origCell);
                foreach (HexCell c in neighbours) {
                    if (c != null && !alreadyProcessed.Contains(c)) {
                        alreadyProcessed.Add(c);
                        if (c.HasSpaceFor(_hco)) {
                            // Rounded to 4 decimals so that equal distances compare equal despite
                            // float error, letting the destination-count tie-break apply.
                            float newDist = FloatExtensions.ERound((_position - this.GetCellPosAt(c.CellIndex)).magnitude, 4);
                            int hcoDestCount = 0;
                            if (_hco != null) {
                                hcoDestCount = _hco.Team == PlayerStatus.Team.player ? c.destinationCountForPlayer : c.destinationCountForEnemy;

                                // if i am a destination for this cell, do not count
                                if (_hco.DestinationCell == c) {
                                    hcoDestCount--;
                                }
                            }

                            if ((newDist < distToBeat || (newDist == distToBeat && hcoDestCount < hcoCountToBeat))) {
                                hexcell = c;
                                distToBeat = newDist;
                                hcoCountToBeat = hcoDestCount;
                            }
                        }
                    }
                }

                if (hexcell == null) {
                    distMax++;
                    dist++;
                    // Stops once every present cell was processed, so NbNullCell must equal the
                    // number of null slots or the loop ends too early or runs on.
                    continuteSearching = alreadyProcessed.Count < this.cells.Length - this.NbNullCell;
                }
                else {
                    continuteSearching = false;
                }
            }

            PoolList<HexCell>.Free(neighbours);
            PoolList<HexCell>.Free(alreadyProcessed);

            return hexcell;
        }

        public HexCell GetNearest(Vector2 _position) {
            HexCell hexcell = null;
            float distToBeat = float.PositiveInfinity;

            // first the cell of the position.
            HexCell origCell = this.GetCellAt(_position);

            List<HexCell> neighbours = PoolList<HexCell>.Reserve();
            // Only the origin cell and its direct neighbours are compared, at most 7 cells.
            this.FillWithNeighbors(origCell, neighbours);
            neighbours.Insert(0, origCell);
            foreach (HexCell c in neighbours) {
                if (c != null) {
                    float newDist = FloatExtensions.ERound((_position - this.GetCellPosAt(c.CellIndex)).magnitude, 4);
                    if (newDist < distToBeat) {
                        hexcell = c;
                        distToBeat = newDist;
                    }
                }
            }

            PoolList<HexCell>.Free(neighbours);

            return hexcell;
        }

        public HexCell GetNearestWithSpace(Vector2 _destination, Vector2 _origin, HexCellObject _hco, bool _withoutRisk) {
            HexCell hexcell = null;
            float distToBeat = float.PositiveInfinity;
            float orig2DistToBeat = float.PositiveInfinity;
            float orig1DistToBeat = float.PositiveInfinity;
            int hcoCountToBeat = int.MaxValue;
            // _hco is read here without a null check, so it must not be null even though it is
            // tested later.
            Vector2 original2 = _hco.Position;
            bool continuteSearching = true;

            // first the cell of the position.
            HexCell origCell = this.GetCellAt(_destination);

            List<HexCell> neighbours = PoolList<HexCell>.Reserve();
            List<HexCell> alreadyProcessed = PoolList<HexCell>.Reserve();

            int dist = 1;
            int distMax = 1;
            while (hexcell == null && continuteSearching) {
                this.FillWithNeighbors(origCell, neighbours, distMax, dist);
                neighbours.Insert(0, origCell);

                foreach (HexCell c in neighbours) {
                    bool cNotNull = c != null;
                    bool cHasSpace = cNotNull && c.HasSpaceFor(_hco);
                    // Read before the cell is added to alreadyProcessed below. Moving the Add
                    // above this line would make every cell look processed.
                    bool cNotProcessed = !alreadyProcessed.Contains(c);
                    bool noRisk = !_withoutRisk || (cNotNull && c.GetRiskFor(_hco.Team) <= 0);

                    // Cells without space or with risk are marked processed too, so the stop count
                    // below covers every present cell reached.
                    if (cNotNull && cNotProcessed) {
                        alreadyProcessed.Add(c);
                    }

                    if (cHasSpace && cNotProcessed && noRisk) {
                        float newDist = FloatExtensions.ERound((_destination - this.GetCellPosAt(c.CellIndex)).magnitude, 4);
                        int hcoDestCount = 0;
                        if (_hco != null) {
                            hcoDestCount = _hco.Team == PlayerStatus.Team.player ? c.destinationCountForPlayer : c.destinationCountForEnemy;

                            // if i am a destination for this cell, do not count
                            if (_hco.DestinationCell == c) {
                                hcoDestCount--;
                            }
                        }

                        // Ties are broken in layers: distance to _destination, then to _origin,
                        // then to the object's current position, then fewest objects already
                        // heading to the cell.
                        if (newDist <= distToBeat) {
                            // A strictly better upper layer resets the lower ones, so the new cell
                            // also wins them.
                            if (newDist < distToBeat) {
                                orig1DistToBeat = float.MaxValue;
                                orig2DistToBeat = float.MaxValue;
                                hcoCountToBeat = int.MaxValue;
                            }
                            distToBeat = newDist;

                            float orig1Dist = FloatExtensions.ERound((_origin - this.GetCellPosAt(c.CellIndex)).magnitude, 4);

                            if (orig1Dist < orig1DistToBeat || (orig1Dist == orig1DistToBeat && hcoDestCount < hcoCountToBeat)) {
                                if (orig1Dist < orig1DistToBeat) {
                                    orig2DistToBeat = float.MaxValue;
                                    hcoCountToBeat = int.MaxValue;
                                }
                                orig1DistToBeat = orig1Dist;

                                float orig2Dist = FloatExtensions.ERound((original2 - this.GetCellPosAt(c.CellIndex)).magnitude, 4);

                                if (orig2Dist < orig2DistToBeat || (orig2Dist == orig2DistToBeat && hcoDestCount < hcoCountToBeat)) {
                                    hcoCountToBeat = hcoDestCount;
                                    orig2DistToBeat = orig2Dist;
                                    hexcell = c;
                                }
                            }
                        }
                    }
                }

                if (hexcell == null) {
                    distMax++;
                    dist++;
                    continuteSearching = alreadyProcessed.Count < this.cells.Length - this.NbNullCell;
                }
                else {
                    continuteSearching = false;
                }
            }

            PoolList<HexCell>.Free(neighbours);
            PoolList<HexCell>.Free(alreadyProcessed);

            return hexcell;
        }

        /// <summary>
        /// Gets the nearest with space.
        /// </summary>
        /// <returns>The nearest with space.</returns>
        /// <param name="_cell">Cell.</param>
        public HexCell GetNearestWithSpace(HexCell _cell) {
            return this.GetNearestWithSpaceFor(_cell.Position);
        }

        public HexCell GetNearestWithSpace(HexCell _cell, HexCell _from, HexCellObject _hco, bool _withoutRisks) {
            return GetNearestWithSpace(_cell.Position, _from.Position, _hco, _withoutRisks);
        }

        /// <summary>
        /// Gets the top left hex cell.
        /// </summary>
        /// <value>The top left hex cell.</value>
        public HexCell TopLeft {
            get {
                // Falls back to (0,1) when (0,0) was removed.
                return this.GetCellAt(0) ?? this.GetCellAt(0, 1);
            }
        }

        /// <summary>
        /// Gets the top right coords.
        /// </summary>
        /// <value>The top right coords.</value>
        public Coords TopRightCoords {
            get {
                return new Coords(this.NbCellX - 1, 0);
            }
        }

        /// <summary>
        /// Gets the bottom left coords.
        /// </summary>
        /// <value>The bottom left coords.</value>
        public Coords BottomLeftCoords {
            get {
                return new Coords(0, this.NbCellY - 1);
            }
        }

        /// <summary>
        /// Gets the bottom right hex cell.
        /// </summary>
        /// <value>The bottom right hex cell.</value>
        public HexCell BottomRight {
            get {
                // Falls back to the row above when the last cell was removed.
                return this.GetCellAt(this.NbCellX - 1, this.NbCellY - 1) ?? this.GetCellAt(this.NbCellX - 1, this.NbCellY - 2);
            }
        }

        public float GetMoveRisk(List<HexCell> _path, float _speed, PlayerStatus.Team _team) {
            float totalRisk = 0.0f;
            foreach (HexCell oneCell in _path) {
                // Every cell's risk is summed, including the first cell of the path.
                totalRisk += oneCell.GetRiskFor(_team);
            }
            return totalRisk;
        }

        /// <summary>
        /// Unvalidate the buffer for the safest path for enemy.
        /// </summary>
        public void UnValidateEnemySafestPathBuffer() {
            // Called whenever an object is added to or removed from a cell, a cell's risk changes
            // or a cell is removed, since any of these can change move costs.
            foreach (List<HexCell> pathBuffered in SafestPathsBuffer.Values) {
                PoolList<HexCell>.Free(pathBuffered);
            }
            SafestPathsBuffer.Clear();
        }

        public float FillWithSafestPathBetween(List<HexCell> _pathToFill, HexCell _orig, HexCell _dest, PlayerStatus.Team _team, float _cellRiskFactor = 1f, Dictionary<HexCell, float> _additionalWeights = null) {
            _pathToFill.Clear();

            float cost = 0f;
            BufferedSafestPathKey key = new BufferedSafestPathKey() {
                origin = _orig,
                dest = _dest,
                team = _team,
                riskFactor = _cellRiskFactor
            };

            List<HexCell> bufferedPath = null;
            // The key cannot hold additional weights, so a buffered path is only read or stored
            // when none are given.
            if (SafestPathsBuffer.TryGetValue(key, out bufferedPath) && _additionalWeights == null) {
                _pathToFill.AddRange(bufferedPath);
                // Starts at 1 to skip the origin, matching the cost returned by
                // FillWithPathBetween.
                for (int i = 1; i < _pathToFill.Count; i++) {
                    cost += _pathToFill[i].GetMoveCost(_team, _cellRiskFactor);
                }
            }
            else {

                cost = FillWithPathBetween(_orig, _dest, _pathToFill, _cellRiskFactor, _team, _additionalWeights);

                if (_additionalWeights == null) {
                    // The buffer owns a pooled copy, so the caller may change _pathToFill freely.
                    // The copy goes back to the pool in UnValidateEnemySafestPathBuffer.
                    bufferedPath = PoolList<HexCell>.Reserve();
                    bufferedPath.AddRange(_pathToFill);
                    SafestPathsBuffer.Add(key, bufferedPath);
                }
            }

            return cost;
        }

        /// <summary>
        /// Gets the shortest path between from cell to to cell.
        /// take in account the weight of each cell to compute cost.
        /// </summary>
        /// <returns>The shortest path between.</returns>
        /// <param name="_orig">Origine cell.</param>
        /// <param name="_dest">Destination cell.</param>
        /// <param name="_team">the team for the path</param>
        public List<HexCell> GetShortestPathBetween(HexCell _orig, HexCell _dest, PlayerStatus.Team _team = PlayerStatus.Team.none) {
            List<HexCell> path = new List<HexCell>();
            this.FillWithShortestPathBetween(_orig, _dest, path, _team);

            return path;
        }

        /// <summary>
        /// Fills the with shortest path between origin and dest.
        /// </summary>
        /// <returns>The total cost of the path</returns>
        /// <param name="_orig">Origin cell.</param>
        /// <param name="_dest">Destination cell.</param>
        /// <param name="_listToFill">List to fill with path.</param>
        /// <param name="_team">team to check CellRisk</param>
        public float FillWithShortestPathBetween(HexCell _orig, HexCell _dest, IList<HexCell> _listToFill, PlayerStatus.Team _team) {
            // Uses a risk factor of 0, and unlike FillWithSafestPathBetween the result is never
            // buffered.
            return this.FillWithPathBetween(_orig, _dest, _listToFill, 0f, _team);
        }

        /// <summary>
        /// Fills the with path between origin and dest using weights.
        /// You can also fill a list of weights by cells to use.
        /// </summary>
        /// <returns>The total cost of the path</returns>
        /// <param name="_orig">Hexcell of origin for the path to compute (excluded of the computation)</param>
        /// <param name="_dest">Hexcell of destination for the path to compute (included of the computation)</param>
        /// <param name="_pathToFill">Path to fill (will be cleared in the process) with the hexcell path</param>
        /// <param name="_cellRiskFactor">_cell risk factor, this factor add risk depending on the cell risk for _team</param>
        /// <param name="_team">_team of the main unit for that path</param>
        /// <param name="_additionalWeights">_additionalWeights for more complex factors internal</param>
        public float FillWithPathBetween(HexCell _orig, HexCell _dest, IList<HexCell> _pathToFill, float _cellRiskFactor, PlayerStatus.Team _team = PlayerStatus.Team.none, Dictionary<HexCell, float> _additionalWeights = null) {
            if (_pathToFill == null) {
                Assert.IsNotNull(_pathToFill, "if you want to fill a _pathToFill it better be not null");
                return 0.0f;
            }
            _pathToFill.Clear();

            // A null destination leaves the list empty and returns 0.
            if (_dest == null) {
                Assert.IsNotNull(_dest, "_dest in FillWithPathBetween should not be null");
                return 0.0f;
            }
            // A null origin yields the one-cell path [_dest] with cost 0, when the assertion does
            // not throw.
            if (_orig == null) {
                Assert.IsNotNull(_orig, "origin in FillWithPathBetween should not be null");
                _pathToFill.Add(_dest);
                return 0.0f;
            }

            // Dijkstra manual implementation with a queue
            Queue<Coords> queue = Pool<Queue<Coords>>.Reserve();
            queue.Clear();
            List<HexCell> neighbours = PoolList<HexCell>.Reserve();
            List<PathPart> costsParts = PoolList<PathPart>.Reserve();

            // One entry per cell in row-major index order. int.MaxValue marks a cell not reached
            // yet, and (-1,-1) marks no predecessor.
            for (int i = 0; i < NbCellX * NbCellY; i++) {
                costsParts.Add(new PathPart() {
                    cost = int.MaxValue,
                    prevCoords = new Coords(-1, -1)
                });
            }

            Coords currentCoords;
            Coords destCoords = _dest.Coords;
            Coords origCoords = _orig.Coords;
            int index = origCoords.toSingleIndex(NbCellX);
            float cost;

            costsParts[index] = new PathPart() {
                cost = 0.0f,
                prevCoords = new Coords(-1, -1)
            };

            queue.Enqueue(origCoords);
            // A cell is enqueued again every time its cost drops, so this is a FIFO
            // label-correcting search. The loop ends only when no cost can be lowered, and with
            // non-negative move costs the costs are then minimal.
            while (queue.Count > 0) {
                currentCoords = queue.Dequeue();

                index = currentCoords.toSingleIndex(NbCellX);
                HexCell hccCurr = this.GetCellAt(currentCoords);
                if (hccCurr == null) {
                    Assert.IsNotNull(hccCurr, "Cannot find neighbour of a null cell current= " + currentCoords);
                }
                this.FillWithNeighbors(hccCurr, neighbours);

                foreach (HexCell c in neighbours) {
                    Coords newCoords = c.Coords;
                    int newIndex = newCoords.toSingleIndex(NbCellX);
                    float addCost = 0.0f;
                    if (_additionalWeights != null) {
                        _additionalWeights.TryGetValue(c, out addCost);
                    }
                    float weight = c.GetMoveCost(_team, _riskFactor: _cellRiskFactor) + addCost;

                    // The origin costs 0, so a path's cost is the sum of the move costs of every
                    // cell after the origin.
                    float newCost = costsParts[index].cost + weight;
                    if (costsParts[newIndex].cost > newCost) {
                        costsParts[newIndex] = new PathPart() {
                            cost = newCost,
                            prevCoords = currentCoords
                        };
                        queue.Enqueue(newCoords);
                    }
                }
            }

            PoolList<HexCell>.Free(neighbours);
            Pool<Queue<Coords>>.Free(queue);

            currentCoords = destCoords;
            index = currentCoords.toSingleIndex(NbCellX);
            cost = costsParts[index].cost;
            _pathToFill.Add(_dest);
            // Walks predecessors back from the destination. If the destination was never reached,
            // its predecessor is (-1,-1), the path is just [_dest] and the cost is int.MaxValue as
            // a float.
            while (currentCoords != origCoords && costsParts[index].prevCoords.x >= 0) {
                currentCoords = costsParts[index].prevCoords;
                index = currentCoords.toSingleIndex(NbCellX);
                _pathToFill.Add(this.GetCellAt(currentCoords));
            }

            // Reversed so the origin comes first. Example: (0,0) to (2,0) through (1,0) gives
            // [(0,0),(1,0),(2,0)], with cost = move cost of (1,0) + move cost of (2,0).
            _pathToFill.EReverse<HexCell>();
            PoolList<PathPart>.Free(costsParts);

            return cost;
        }

        public HexCell GetBestDestWithSpaceAtDest(HexCellObject _objectToMove, HexCell _origin, HexCell _dest, PlayerStatus.Team _team, bool _attack) {
            // Ranged attackers look at cells from distance 2 up to their weapon range around
            // _dest, and melee attackers at distance 1. Without _attack both bounds are 0.
            int range = _objectToMove.HasRangedWeapon() ? _objectToMove.RangedWeapon.Range : 1;
            int rangeMin = _objectToMove.HasRangedWeapon() ? 2 : 1;
            int distMin = _attack ? rangeMin : 0;
            int distMax = _attack ? range : 0;

            int minDistFound = int.MaxValue;
            float minRiskFound = float.MaxValue;
            HexCell targetCell = null;

            _dest.DoOnNeighbors(delegate (HexCell _cell) {
                if (_cell.HasSpaceFor(_objectToMove)) {
                    float newRisk = _cell.GetRiskFor(_team);
                    int newDist = _origin.Distance(_cell);

                    // Lowest risk wins, then shortest distance from _origin. On a full tie the
                    // first cell found is kept.
                    if (newRisk < minRiskFound) {
                        targetCell = _cell;
                        minDistFound = newDist;
                        minRiskFound = newRisk;
                    }
                    else if (newRisk == minRiskFound && newDist < minDistFound) {
                        targetCell = _cell;
                        minDistFound = newDist;
                        minRiskFound = newRisk;
                    }
                }
                return true;
            }, distMin, distMax);

            return targetCell;
        }

        public HexCell GetBestDestWithSpaceAtDestFromPath(HexCellObject _objectToMove, HexCell _origin, HexCell _dest, List<HexCell> _pathToFill, float _cellRiskFactor, PlayerStatus.Team _team, bool _attack) {
            int range = _objectToMove.HasRangedWeapon() ? _objectToMove.RangedWeapon.Range : 1;
            int rangeMin = _objectToMove.HasRangedWeapon() ? 2 : 1;
            int distMin = _attack ? rangeMin : 0;
            int distMax = _attack ? range : 0;

            float minCost = int.MaxValue;
            HexCell targetCell = null;

            _dest.DoOnNeighbors(delegate (HexCell _cell) {
                if (_cell.HasSpaceFor(_objectToMove)) {
                    // _pathToFill is used as scratch here. After the loop it holds the path to the
                    // last candidate tried, not to the one returned, so the caller must refill it.
                    float newCost = Battlefield.Instance.HexGrid.FillWithSafestPathBetween(_pathToFill, _origin, _cell, _team, _cellRiskFactor);
                    if (newCost < minCost) {
                        targetCell = _cell;
                        minCost = newCost;
                    }
                }

                return true;
            }, distMin, distMax);

            return targetCell;
        }

        public void FillWithPathWithSpaceAtDest(HexCellObject _objectToMove, HexCell _origin, HexCell _dest, List<HexCell> _pathToFill, float _cellRiskFactor, PlayerStatus.Team _team, bool _attack, Dictionary<HexCell, float> _additionalWeights = null) {
            // Without an attack, an occupied destination is replaced by a nearby cell with space.
            if (!_attack && !_dest.HasSpaceFor(_objectToMove)) {
                _dest = _dest.GetNearestWithSpaceFor(_origin, _objectToMove, false);
            }

            // The resulting path is only [origin, target], with no cells in between.
            if (_objectToMove.Abilities.Has(HcoAbilityName.Mago)) {
                HexCell dest = this.GetBestDestWithSpaceAtDest(_objectToMove, _origin, _dest, _team, _attack);
                _pathToFill.Clear();
                _pathToFill.Add(_origin);
                if (dest != null) {
                    _pathToFill.Add(dest);
                    return;
                }
                _pathToFill.Add(_dest);
                return;
            }

            // _additionalWeights only affect the final path below, not the choice of bestDest.
            HexCell bestDest = this.GetBestDestWithSpaceAtDestFromPath(_objectToMove, _origin, _dest, _pathToFill, _cellRiskFactor, _team, _attack);

            if (bestDest == null) {
                bestDest = _dest.GetNearestWithSpaceFor(_origin, _objectToMove, false);
                Battlefield.Instance.HexGrid.FillWithSafestPathBetween(_pathToFill, _origin, bestDest, _team, _cellRiskFactor, _additionalWeights);
            }
            else {
                Battlefield.Instance.HexGrid.FillWithSafestPathBetween(_pathToFill, _origin, bestDest, _team, _cellRiskFactor, _additionalWeights);
            }

        }

        public void FillWithOccupantsUnderGabarit(HexGabarit _hexGabarit, HexCell _gabaritOrigin, List<HexCellObject> _hcosToFill) {
            _hcosToFill.Clear();

            List<HexCell> cellsUnder = PoolList<HexCell>.Reserve();
            this.FillWithCellsUnderGabarit(_hexGabarit, _gabaritOrigin.Coords, cellsUnder);
            foreach (HexCell c in cellsUnder) {
                _hcosToFill.AddRange(c.GetOccupants());
            }
            PoolList<HexCell>.Free(cellsUnder);
        }

        public void FillWithCellsUnderGabarit(HexGabarit _hexGabarit, Coords _gabaritOrigin, IList<HexCell> _cellsToFill, HexGabarit _hexGabaritForbidden = null) {
            _cellsToFill.Clear();
            List<HexGabarit.HexGabaritItem> tmpGrid = PoolList<HexGabarit.HexGabaritItem>.Reserve();
            List<HexCell> forbidden = PoolList<HexCell>.Reserve();

            if (_hexGabaritForbidden != null) {

                // Recursive call with no forbidden gabarit, so it goes only one level deep.
                FillWithCellsUnderGabarit(_hexGabaritForbidden, _gabaritOrigin, forbidden);
            }

            _hexGabarit.FillWithPositionsFrom(_gabaritOrigin.x, _gabaritOrigin.y, tmpGrid);

            foreach (HexGabarit.HexGabaritItem hgi in tmpGrid) {

                HexCell c = this.GetCellAt(hgi.X, hgi.Y);
                // Off-grid positions and removed cells give null and are skipped.
                if (c != null && !forbidden.Contains(c)) {
                    _cellsToFill.Add(c);
                }
            }

            PoolList<HexGabarit.HexGabaritItem>.Free(tmpGrid);
            PoolList<HexCell>.Free(forbidden);
        }

        public void FillWithCellsNotUnderGabarit(HexGabarit _hexGabarit, Coords _gabaritOrigin, IList<HexCell> _cellsToFill) {
            _cellsToFill.Clear();
            List<HexCell> cellsUnder = PoolList<HexCell>.Reserve();

            this.FillWithCellsUnderGabarit(_hexGabarit, _gabaritOrigin, cellsUnder);

            // The complement among present cells only; removed cells appear in neither list.
            foreach (HexCell c in this.Cells) {
                if (c != null && !cellsUnder.Contains(c)) {
                    _cellsToFill.Add(c);
                }
            }

            PoolList<HexCell>.Free(cellsUnder);
        }

        /// <summary>
        /// The return value is the opposite of EveryHcoNeighbors: true here means _logic returned
        /// false for some cell.
        /// </summary>
        public bool DoOnNeighbors(HexCell _origin, ActionOnCell _logic, int _minDistIncluded = 1, int _maxDistIncluded = 1) {
            List<HexCell> cells = PoolList<HexCell>.Reserve();

            this.FillWithNeighbors(_origin, cells, _minDistIncluded, _maxDistIncluded);

            bool didBreak = false;
            foreach (HexCell c in cells) {
                bool res = _logic(c);
                if (!res) {
                    didBreak = true;
                    break;
                }
            }
            PoolList<HexCell>.Free(cells);

            // returns true if the logic stopped the lookup
            return didBreak;
        }

        /// <summary>
        /// Doses the on hco neighbors.
        /// </summary>
        /// <returns><c>true</c>, if on hco neighbors was done without breaks, <c>false</c> otherwise.</returns>
        /// <param name="_origin">Origin hex cell</param>
        /// <param name="_logic">the condition HexCellObject logic to apply on neighbours if return false we stop the lookup and return false </param>
        /// <param name="_minDistIncluded">Minimum distance neighbours should be.</param>
        /// <param name="_maxDistIncluded">Max distance of conserved neighbours.</param>
        public bool EveryHcoNeighbors(HexCell _origin, ActionOnHco _logic , int _minDistIncluded = 1 , int _maxDistIncluded = 1) {
            List<HexCellObject> hcos = PoolList<HexCellObject>.Reserve();

            this.FillWithHcoNeighbors(_origin, hcos, _minDistIncluded, _maxDistIncluded);

            bool didBreak = false;
            foreach (HexCellObject hco in hcos) {
                bool res = _logic(hco);
                if (!res) {
                    didBreak = true;
                    break;
                }
            }
            PoolList<HexCellObject>.Free(hcos);

            // if no break was done, return true
            return !didBreak ;
        }

        /// <summary>
        /// Ats the least one hco neighbour.
        /// </summary>
        /// <returns><c>true</c>, if least one hco neighbour true at least on neighbour, <c>false</c> false for all neighbours.</returns>
        /// <param name="_origin">Origin cell of all neighbours.</param>
        /// <param name="_logic">A condition applied on the neighbours that if return true at least on neighbour will stop the serach and return true.</param>
        /// <param name="_minDistIncluded">Minimum distance included in neighbours search.</param>
        /// <param name="_maxDistIncluded">Max distance included in neighbours search.</param>
        public bool AtLeastOneHcoNeighbour(HexCell _origin, ActionOnHco _logic , int _minDistIncluded = 1 , int _maxDistIncluded = 1) {
            List<HexCellObject> hcos = PoolList<HexCellObject>.Reserve();

            this.FillWithHcoNeighbors(_origin, hcos, _minDistIncluded, _maxDistIncluded);
            
            bool didBreak = false;
            foreach (HexCellObject hco in hcos) {
                bool res = _logic(hco);
                if (res) {
                    didBreak = true;
                    break;
                }
            }
            PoolList<HexCellObject>.Free(hcos);

            // if a break was done, return true
            return didBreak;
        }

        /// <summary>
        /// Compared with the default struct equality over these four fields, so the risk factor
        /// must match exactly to hit the buffer.
        /// </summary>
        private struct BufferedSafestPathKey {
            public HexCell dest;
            public HexCell origin;
            public PlayerStatus.Team team;
            public float riskFactor;
            // additional weights cannot be hashed yet.
        }

        public delegate bool ActionOnCell(HexCell _hc);
        public delegate bool ActionOnHco(HexCellObject _hco);

        /// <summary>
        /// Unvalidates the neighbour buffer.
        /// </summary>
        public void UnValidateNeighbourBuffer() {
            this.directNeighbourBuffer.Clear();
        }

        /// <summary>
        /// Fills the with neighbors of _hc between min and max dist param.
        /// </summary>
        /// <param name="_hcCenter">the center of the neighborhood desired.</param>
        /// <param name="_neighborsToFill">the list to fill with found neighbors.</param>
        /// <param name="_minDistIncluded">The minimum distance desired to see in result.</param>
        /// <param name="_maxDistIncluded">The maximum distance possible to see in result.</param>
        public void FillWithNeighbors(HexCell _hcCenter, List<HexCell> _neighborsToFill, int _minDistIncluded = 1, int _maxDistIncluded = 1) {
            if (_hcCenter == null) {
                Assert.IsNotNull(_hcCenter, "Cannot find neighbour of a null cell minDist= " + _minDistIncluded + " maxDist=" + _maxDistIncluded);
            }
            _neighborsToFill.Clear();

            List<HexCell> neighbours = null;
            // Only the direct neighbourhood (min and max both 1) is buffered by coords. Other
            // ranges are computed into the caller's list on every call.
            bool noMinDist = _minDistIncluded == 1 && _maxDistIncluded == 1;
            if (noMinDist && this.directNeighbourBuffer.TryGetValue(_hcCenter.Coords, out neighbours)) {
                // Copied out, so callers can change their list without altering the buffer.
                _neighborsToFill.AddRange(neighbours);
                return;
            }
            else if (noMinDist) {
                // Buffered lists are plain lists rather than pooled ones, since they live until
                // UnValidateNeighbourBuffer.
                neighbours = new List<HexCell>();
            }
            else {
                neighbours = _neighborsToFill;
            }

            // fill the neighbors with the neighbour gabarit...
            HexGabarit gabarit = HexGabarit.GetNeighbourGabaritForRange(_maxDistIncluded);
            this.FillWithCellsUnderGabarit(gabarit, _hcCenter.Coords, neighbours);

            // Removes cells nearer than the minimum, so min 2 and max 3 keep the rings at
            // distances 2 and 3. With min 0 the center stays in the result.
            if (_minDistIncluded > 0) {
                neighbours.RemoveAll(delegate (HexCell _hexcell) {
                    return HexGrid.Distance(_hcCenter, _hexcell) < _minDistIncluded;
                });
            }

            if (noMinDist) {
                this.directNeighbourBuffer[_hcCenter.Coords] = neighbours;
                _neighborsToFill.AddRange(neighbours);
            }
        }

        /// <summary>
        /// Fills the with neighbors of _cells between min and max dist param.
        /// The cells will not be added to neighbours and every neighbour is unique. (no member of _cells is added to neigbours)
        /// </summary>
        /// <param name="_cells">the centers of the neighborhood desired.</param>
        /// <param name="_neighborsToFill">the list to fill with found neighbors.</param>
        /// <param name="_minDistIncluded">The minimum distance desired to see in result.</param>
        /// <param name="_maxDistIncluded">The maximum distance possible to see in result.</param>
        public void FillWithNeighbors(List<HexCell> _cells, List<HexCell> _neighborsToFill, int _minDistIncluded = 1, int _maxDistIncluded = 1) {
            // An empty list triggers the assertion. If it does not throw, the result is simply
            // empty.
            if (_cells.Count <= 0) {
                Assert.IsTrue(false, "Cannot find neighbours of an empty cell lists");
            }
            _neighborsToFill.Clear();

            List<HexCell> neighbours = PoolList<HexCell>.Reserve();
            foreach (HexCell c in _cells) {
                this.FillWithNeighbors(c, neighbours, _minDistIncluded, _maxDistIncluded);
                foreach (HexCell n in neighbours) {
                    bool myselfContaintsNeighbour = _cells.Contains(n);
                    bool selfContaintsNeighbour = _neighborsToFill.Contains(n);
                    // With a minimum of 0 neither filter applies, so centers and duplicates can
                    // appear.
                    if (_minDistIncluded == 0 || (!myselfContaintsNeighbour && !selfContaintsNeighbour)) {
                        _neighborsToFill.Add(n);
                    }
                }
            }
            PoolList<HexCell>.Free(neighbours);
        }

        /// <summary>
        /// Returns the filled list itself.
        /// </summary>
        public List<HexCellObject> FillWithHcoNeighbors(HexCell _hc, List<HexCellObject> _hcoNeighborsResults, int _minDistIncluded = 1, int _maxDistIncluded = 1) {
            _hcoNeighborsResults.Clear();

            List<HexCell> neighbours = PoolList<HexCell>.Reserve();
            this.FillWithNeighbors(_hc, neighbours, _minDistIncluded, _maxDistIncluded);

            foreach (HexCell c in neighbours) {

                _hcoNeighborsResults.AddRange(c.GetOccupants());
                // AddPreviousOccupants writes into the same result list, after the cell's current
                // occupants.
                c.AddPreviousOccupants(_hcoNeighborsResults);
            }

            PoolList<HexCell>.Free(neighbours);

            return _hcoNeighborsResults;
        }

        public static int Distance(HexCell from, HexCell to) {
            return Distance(from.Coords, to.Coords);
        }
    }
}
