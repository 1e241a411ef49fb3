/*
 * Keeps a pool of HexCellUI child objects in step with a HexGrid. AttachTo subscribes to the
 * grid's cell-change event, pads cellUis with nulls up to nbCellH*nbCellV slots, then resizes the
 * grid; each reported index then goes through RefreshCellAt. RefreshCellAt binds a cell to its
 * slot, reusing a child whose Cell is null before it instantiates the prefab, and releases the
 * slot's view when the grid has no cell there. Every bound view's displayable handle is added to
 * displayableHandle, so showing or hiding the grid reaches each cell, and the handle's OnHidden
 * deactivates the whole object.
 */
using CryingSuns.Tools;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;

namespace CryingSuns.Fight
{
    /// <summary>
    /// Is the object containing all HexCellUI for the battlefield grid.
    /// Is there to manage pooling.
    /// </summary>
    public class HexGridUI : MonoBehaviour
    {
        /// <summary>
        /// Column count passed to grid.Resize; times nbCellV it gives the number of slots AttachTo
        /// ensures in cellUis.
        /// </summary>
        [SerializeField] private int nbCellH;
        /// <summary>
        /// Row count passed to grid.Resize; times nbCellH it gives the slot count.
        /// </summary>
        [SerializeField] private int nbCellV;
        /// <summary>
        /// Half the cell size, forwarded unchanged to grid.Resize.
        /// </summary>
        [SerializeField] private float halfCellSize;
        [SerializeField] private GameObject cellPrefab;

        /// <summary>
        /// Collects the handles of bound cell views; when it holds none, the show and hide methods
        /// fall back to its instant show or hide.
        /// </summary>
        public DisplayableHandleMany displayableHandle = new DisplayableHandleMany();

        /// <summary>
        /// Indexed by cell index; a null entry means no view is bound to that cell.
        /// </summary>
        [SerializeField] private List<HexCellUI> cellUis = null;
        HexGrid grid;

        private void Awake()
        {
            // The handle must know its owner and be hooked before any show or hide call, so this
            // is done in Awake.
            displayableHandle.target = this;
            displayableHandle.OnHidden += OnHiddenCb;
        }

        private void OnHiddenCb(AbstractDisplayableHandle _handle)
        {
            gameObject.SetActive(false);
        }

        #region Singleton management

        private static HexGridUI instance = null;
        /// <summary>
        /// Found lazily on first read; if the scene has no HexGridUI it stays null and the search
        /// runs again on the next read.
        /// </summary>
        public static HexGridUI Instance { get { if (instance == null) { instance = FindObjectOfType<HexGridUI>(); } return instance; } }

        #endregion

        #region Grid management

        public void AttachTo(HexGrid _grid)
        {
            // Reset first, so a previously attached grid loses its subscription and the old views
            // are released before the new grid is bound.
            Reset();
            grid = _grid;
            grid.OnCellAddedOrRemoved += OnCellAddedOrRemovedCb;
            // akward solution because the array has alot of cells already put to null
            // ok since we won't change the grid size ( I think )
            for (int i = nbCellH * nbCellV, cellUiCount = cellUis.Count; cellUiCount < i; ++cellUiCount)
            {
                // Pads up to nbCellH*nbCellV entries: a 10x8 grid with an empty list after Reset
                // gets 80 nulls, so indexing by cell index stays in range; a longer list is left
                // as it is.
                cellUis.Add(null);
            }
            // Runs after the subscription and the padding, so any cell-change event raised here
            // finds a slot for its index.
            grid.Resize(nbCellH, nbCellV, halfCellSize);
        }

        public void OnCellAddedOrRemovedCb(int cellIndex, HexCell _newValue)
        {
            // The new value is ignored; RefreshCellAt reads the current cell back from the grid.
            RefreshCellAt(cellIndex);
        }

        [ContextMenu("Reset")]
        public void Reset()
        {
            // grid is null until the first AttachTo.
            if (grid != null)
            {
                grid.OnCellAddedOrRemoved -= OnCellAddedOrRemovedCb;
            }

            // In edit mode the children are destroyed at once; in play mode they are kept for
            // reuse and only reset.
            if (!Application.isPlaying)
            {
                // Caps the destroy loop at 10000 iterations.
                var i = 10000;
                while (this.transform.childCount > 0 && i > 0)
                {
                    DestroyImmediate(transform.GetChild(0).gameObject);
                    --i;
                }

                if (i < 0)
                {
                    Assert.IsFalse(true, "avoided an infinite loop in hexgridui Reset");
                }
            }
            else
            {
                // Children kept here are found again by GetAvailableCellUIInChild.
                foreach (Transform transform in transform)
                {
                    transform.GetComponent<HexCellUI>().Reset();
                }
            }

            // Handles and slots are cleared together so no handle points at a view missing from
            // cellUis.
            displayableHandle.Clear();
            cellUis.Clear();
        }

        /// <summary>
        /// Returns the first child whose Cell is null, active or not, or null when every child is
        /// bound, which tells RefreshCellAt to instantiate; it scans all children on each call.
        /// </summary>
        public HexCellUI GetAvailableCellUIInChild()
        {
            foreach (Transform t in transform)
            {
                HexCellUI cell = t.GetComponent<HexCellUI>();
                if (cell.Cell == null)
                {
                    return cell;
                }
            }
            return null;
        }

        public void RefreshCellAt(int _cellIndex)
        {
            // A null cell means the slot was emptied, which takes the release branch below.
            HexCell cell = grid.GetCellAt(_cellIndex);
            HexCellUI hexCellUi;
            if (cell != null)
            {
                if (cellUis[cell.CellIndex] != null)
                {
                    hexCellUi = cellUis[cell.CellIndex];
                }
                else
                {
                    hexCellUi = GetAvailableCellUIInChild();
                    // need new instantiation;
                    if (hexCellUi == null)
                    {
                        hexCellUi = GameObject.Instantiate(cellPrefab, this.transform).GetComponent<HexCellUI>();
                    }

                    // Pooled children may have been deactivated when they were released.
                    hexCellUi.gameObject.SetActive(true);
                    cellUis[_cellIndex] = hexCellUi;
                }

                // A view with no Cell is not yet in the handle list, so it is added exactly once
                // when first bound.
                if (hexCellUi.Cell == null)
                {
                    displayableHandle.AddHandle(hexCellUi.displayableHandle);
                }

                // Init only runs when the bound cell changes, so refreshing the same cell again
                // does nothing.
                if (hexCellUi.Cell != cell)
                {
                    hexCellUi.Init(cell);
                }
            }
            else
            {
                hexCellUi = cellUis[_cellIndex];
                if (hexCellUi != null)
                {
                    // The view is reset, hidden, dropped from the handle list and the slot
                    // cleared, so the next free-child search can pick it up.
                    hexCellUi.Reset();
                    hexCellUi.gameObject.SetActive(false);
                    displayableHandle.RemoveHandle(hexCellUi.displayableHandle);
                    cellUis[_cellIndex] = null;
                }
            }
        }

        public HexCellUI GetCellUIFromCell(HexCell _cell)
        {
            // Returns null when no view is bound to that cell.
            return cellUis[_cell.CellIndex];
        }

        #endregion

        #region Displayable Management

        public void StartShowing()
        {
            // Activated first so the cells' show animations can run.
            gameObject.SetActive(true);
            foreach (HexCellUI hcuObject in cellUis)
            {
                if (hcuObject)
                {
                    hcuObject.StartShowing();
                }
            }

            // With no cell handles nothing would finish a show, so the handle is shown instantly.
            if (displayableHandle.Count == 0)
            {
                displayableHandle.InstantShow();
            }
        }

        public void StartHiding()
        {
            foreach (HexCellUI hcuObject in cellUis)
            {
                if (hcuObject)
                {
                    hcuObject.StartHidding();
                }

            }

            // Same fallback as StartShowing: with no cell handles the handle is hidden instantly.
            if (displayableHandle.Count == 0)
            {
                displayableHandle.InstantHide();
            }
        }

        public void InstantHide()
        {
            foreach (HexCellUI hcuObject in cellUis)
            {
                if (hcuObject)
                {
                    hcuObject.InstantHide();
                }
            }

            if (displayableHandle.Count == 0)
            {
                // With no cell handles the grid-level handle is hidden directly.
                displayableHandle.InstantHide();
            }
        }

        #endregion
    }
}
