/*
 * One cell of the expedition grid that the pathfinder can use. It keeps its 2D and flat indices, a
 * weight, and a centered position worked out from the owning grid's spacing and size. Neighbour
 * lists cover the up to eight surrounding cells and come back in a random order drawn from the
 * shared randomizer.
 */
using CryingSuns.Tools;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Expedition
{
    public class GridPoint : IPathItem
    {
        #region properties
        public int singleIndex; // the 1d index corresponding to _indices
        public Vector2 indices;
        public Vector2 position;
        public ExpeditionPathGrid grid = null;
        public SeededRandomizer randomizer = null;
        public float Weight { get; set; }
        #endregion properties

        #region initializations
        /// <summary>
        /// The grid's Width and Height must already be set, since both the position and the flat
        /// index read them.
        /// </summary>
        public GridPoint(ExpeditionPathGrid _grid, int _x, int _y, SeededRandomizer _randomizer, float _weight=0f)
        {
            grid = _grid;
            Weight = _weight;
            indices = new Vector2(_x, _y);
            RecomputePosition();
            singleIndex = _grid.IndicesToSingleIndex(indices);
            randomizer = _randomizer;
        }
        #endregion initializations

        #region externalAPI
        public void ApplyRandomWeight()
        {
            // Sets the weight to 1 when Range(0, 2) draws zero and to 10 otherwise.
            Weight = randomizer.Range(0, 2) == 0 ? 1 : 10;
        }
        #endregion externalAPI

        #region internalAPI
        public void RecomputePosition()
        {
            // Cell centers, shifted so the grid is centered on the origin; spacing 30 on a 96-wide
            // grid puts column 0 at (0.5 - 48) * 30 = -1425. Width / 2 is integer division, so an
            // odd width leaves the grid half a cell off center.
            position = new Vector2((indices.x+0.5f) * grid.GridPointDistance, (indices.y + 0.5f) * grid.GridPointDistance) - grid.GridPointDistance*new Vector2(grid.Width / 2, grid.Height / 2);

        }
        #endregion internalAPI


        /// <summary>
        /// Edge and corner cells get five or three neighbours because GetAt returns null outside
        /// the grid.
        /// </summary>
        public void FillWithNeighbours(List<IPathItem> _neighbours)
        {
            _neighbours.Clear();
            // add the 8 neighbours that are not none
            GridPoint grid_point;
            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    if (i != 0 || j != 0)
                    {
                        grid_point = grid.GetAt(indices + new Vector2(i, j));
                        if (grid_point != null)
                        {
                            _neighbours.Add(grid_point);
                        }
                    }
                }
            }

            // randomize the array
            int tabSize = _neighbours.Count;
            IPathItem tmp;
            int ittMinus1 = tabSize - 1;
            int rand;
            // Fisher-Yates shuffle: each slot swaps with a random slot at or after it; the
            // assertion expects Range to stay below tabSize.
            for (int i = 0; i < ittMinus1; i++)
            {
                rand = randomizer.Range(i, tabSize);
                Assert.AreNotEqual(tabSize, rand, "GridPoint.FillWithNeighbours : index r (" + rand + ") should be different from neighbours count(" + tabSize + ")");
                if (i >= 0 && i < ittMinus1 && rand >= 0 && rand < tabSize)
                {
                    tmp = _neighbours[i];
                    _neighbours[i] = _neighbours[rand];
                    _neighbours[rand] = tmp;
                }
                else
                {
                    Assert.IsTrue(false, "One of index i: " + i + ",r: " + rand + " is out of range : 0-" + tabSize);
                }
            }


        }

        public override string ToString()
        {
            return indices.ToString() + " pos:" + position.ToString() + " weight:" + Weight;
        }
    }
}
