/*
 * Shows a range overlay on the hex grid, using a pool of HexGabaritCellUI children placed over the
 * positions of a HexGabarit around a centre cell. Init must run first, because CenterOnCoords
 * returns until it has, and Init leaves the overlay hidden. Show only clears that flag, so cells
 * are drawn by the next CenterOnCoords; when the overlay follows the pointer, the Raycaster's
 * cell-entered event triggers that call. CenterOnCoords hides every cell and then places one cell
 * UI per grid cell inside the gabarit, giving each a state from ComputeHexGabaritCellState and the
 * shared damage-by-range array, which weapon states rebuild from the associated projectile.
 */
using UnityEngine;
using System.Collections.Generic;
using CryingSuns.Tools;
using UnityEngine.Assertions;
using UnityEngine.Assertions.Must;
using System;
using UnityEngine.Events;
using System.Linq;

namespace CryingSuns.Fight
{
    public class HexGabaritUI : MonoBehaviour
    {
        /// <summary>
        /// Instantiated under this transform once per pooled cell UI.
        /// </summary>
        private HexGabaritCellUI gabaritItemUIPrefab;

        private HexGrid hexGrid;

        private HexGabarit gabarit;

        /// <summary>
        /// While true, CenterOnCoords only records the centre and draws nothing. Init and Hide set
        /// it (unless Hide is told not to), and only Show clears it.
        /// </summary>
        private bool hidden;
        #region Serialized Properties

        public HexGabarit Gabarit
        {
            get => gabarit;
        }

        public bool Hidden => hidden;

        #endregion

        /// <summary>
        /// Created by Init when null, grown by CenterOnCoords as needed, and set back to null when
        /// Hide destroys the children, so the next Init builds it again.
        /// </summary>
        private List<HexGabaritCellUI> gabaritItemsUI;

        /// <summary>
        /// Only when this is true does the overlay subscribe to Raycaster.OnCellEntered.
        /// </summary>
        private bool followPointer;

        /// <summary>
        /// Last centre passed to CenterOnCoords. It is stored even while hidden, and RefreshDps and
        /// Contains reuse it.
        /// </summary>
        private Coords centerCoords = new Coords(0, 0);

        private Vector3 gabaritCenterPosition;

        #region Serialized Properties

        public Vector3 GabaritCenterPosition => gabaritCenterPosition;

        #endregion

        /// <summary>
        /// When set, weapon states use it both to mark cells as NoEffect and to rebuild dpsData.
        /// </summary>
        private ProjectileData? projectileData = null;

        /// <summary>
        /// Damage per range index, handed to every cell. Init and RefreshDps replace it, and
        /// ChangeDpsData overwrites it for weapon states.
        /// </summary>
        private float[] dpsData = null;

        /// <summary>
        /// Guards against subscribing twice, because RegisterEvents runs from Init and again from
        /// every CenterOnCoords that asks for it.
        /// </summary>
        private bool eventAlreadyRegistered;

        private bool isInitialized;

        private HexGabaritCellState defaultGabaritState;
        private Sprite forcedIcon;


        #region initialize

        /// <summary>
        /// Unsubscribes from the Raycaster singleton so it no longer calls back into a destroyed
        /// object, and destroys the cell children.
        /// </summary>
        private void OnDestroy()
        {
            Hide(true, true);
        }

        /// <summary>
        /// Can be called again on the same object. The existing cell pool is kept, while the grid,
        /// gabarit, prefab, default state, icon and damage data are replaced. The overlay ends up
        /// hidden, so the caller must Show and then CenterOnCoords to see anything.
        /// </summary>
        public void Init(HexGrid _hexGrid, HexGabarit _gabarit, HexGabaritCellUI _gabaritItemUIPrefab, HexGabaritCellState _defaultGabaritState, bool _followPointer = true, float[] _dpsData = null, Sprite _forcedIcon = null)
        {
            hexGrid = _hexGrid;
            gabarit = _gabarit;
            gabaritItemUIPrefab = _gabaritItemUIPrefab;
            defaultGabaritState = _defaultGabaritState;
            forcedIcon = _forcedIcon;
            isInitialized = true;

            if (gabaritItemsUI == null)
            {//Do not re-create UI gabarit if already created
                CreateUIItemsFromGabarit(_defaultGabaritState);
            }
            followPointer = _followPointer;
            RegisterEvents();

            hidden = true;

            dpsData = _dpsData;
        }

        public void AssociateToProjectile(ProjectileData _projectileData)
        {
            projectileData = _projectileData;
        }

        private void RegisterEvents()
        {
            // If no Raycaster exists yet, nothing is subscribed and the flag stays false, so a
            // later CenterOnCoords with registration enabled tries again.
            if (!eventAlreadyRegistered && followPointer && Raycaster.Instance != null)
            {
                eventAlreadyRegistered = true;
                Raycaster.Instance.OnCellEntered += OnCellEnteredCb;
            }
        }

        private void UnregisterEvents()
        {
            // When followPointer is false nothing was ever subscribed, but the flag is reset
            // either way.
            if (followPointer && Raycaster.Instance != null)
            {
                Raycaster.Instance.OnCellEntered -= OnCellEnteredCb;
            }
            eventAlreadyRegistered = false;
        }

        #endregion

        #region Contains

        /// <summary>
        /// Tests the coordinates against the gabarit placed at the current centre, not at the
        /// origin.
        /// </summary>
        public bool Contains(Coords _coords)
        {
            return gabarit.Contains(_coords, centerCoords);
        }

        #endregion

        #region Refresh DPS
        /// <summary>
        /// Re-centres on the same coordinates without re-registering, so visible cells redraw with
        /// the new values. While hidden it only stores the array, and weapon states with a
        /// projectile overwrite it again during the redraw.
        /// </summary>
        public void RefreshDps(float[] _dpsData)
        {
            dpsData = _dpsData;
            CenterOnCoords(centerCoords, false);
        }
        #endregion

        #region Center

        public void CenterOnCoords(Coords _coords, bool _registerEvents = true)
        {
            if (!isInitialized)
            {
                return;
            }
            if (_registerEvents)
            {
                RegisterEvents();
            }

            centerCoords = _coords;
            if (!hidden)
            {
                List<HexGabarit.HexGabaritItem> gabaritPositions = PoolList<HexGabarit.HexGabaritItem>.Reserve();
                gabarit.FillWithPositionsFrom(_coords, gabaritPositions);
                int i = 0;
                // Deactivates every cell UI without unsubscribing or touching the hidden flag; the
                // loop below reactivates only the cells it places.
                Hide(false, false, false);

                int minX = int.MaxValue;
                int minY = int.MaxValue;
                foreach (HexGabarit.HexGabaritItem hgi in gabaritPositions)
                {
                    // Positions outside the grid return null and are skipped, so they use no cell
                    // UI.
                    HexCell cell = hexGrid.GetCellAt(hgi.X, hgi.Y);
                    if (cell != null)
                    {
                        // The counter goes up before it is used, so cell UIs are taken from index
                        // 1 onward. A new one is instantiated whenever the index reaches the pool
                        // size, so the list always covers the index.
                        i++;
                        if (i >= gabaritItemsUI.Count)
                        {
                            CreateHexGabaritCellUI();
                        }
                        HexGabaritCellUI cellUI = gabaritItemsUI[i];
                        // A cell that fails this test stays inactive but still receives
                        // ChangeState below.
                        if (Contains(cell.Coords))
                        {
                            cellUI.gameObject.SetActive(true);
                            if (hgi.X < minX || hgi.Y < minY)
                            {
                                minX = hgi.X;
                                minY = hgi.Y;
                            }
                            // The grid-space cell position is converted to world space and aligned
                            // with the battlefield rotation.
                            Vector3 cellPos = (Vector3)hexGrid.ComputeCellPosAt(hgi.X, hgi.Y);
                            cellUI.transform.position = FightController.GetWorldPosition(cellPos);
                            cellUI.transform.rotation = FightController.GetBattlefieldWorldRotation();
                        }

                        HexGabaritCellState state = ComputeHexGabaritCellState(cellUI, cell);

                        cellUI.ChangeState(state, hgi, dpsData, forcedIcon);
                    }
                }

                // Kept in grid space (not converted to world space) and only recomputed while the
                // overlay is shown.
                gabaritCenterPosition = (Vector3)hexGrid.ComputeCellPosAt(centerCoords.x, centerCoords.y);

                // Returns the pooled list, because PoolList reserves and frees lists in pairs.
                PoolList<HexGabarit.HexGabaritItem>.Free(gabaritPositions);
            }
        }
        #endregion 

        #region Gabarit State Computation

        /// <summary>
        /// Turns the overlay's default state into a per-cell state. The two weapon states become
        /// NoEffect on cells the projectile cannot affect or that hold a big asteroid. Cruiser and
        /// deploy states become NoEffect only on a big asteroid. Any other default is returned
        /// unchanged.
        /// </summary>
        public HexGabaritCellState ComputeHexGabaritCellState(HexGabaritCellUI _cell, HexCell _gabaritCell)
        {
            var gabaritStateToCompute = defaultGabaritState;


            switch (gabaritStateToCompute) 
            {
                case HexGabaritCellState.PersistantBSWeapon:
                    gabaritStateToCompute = HexGabaritCellState.PersistantBSWeapon;
                    // True when a projectile is associated, the cell holds a battleship part of
                    // any team, and the projectile cannot pierce armour.
                    bool isWeaponAbleToPierceArmor = projectileData != null
                        && _gabaritCell.HasBattleshipPart(PlayerStatus.Team.all)
                        && !projectileData.Value.isAbleToPierceArmour;

                    // True when a projectile is associated, the cell has no battleship part, and
                    // the projectile has noFieldDamage set.
                    bool isWeaponNotIneffectiveInEmptyBackground = projectileData != null            
                        && !_gabaritCell.HasBattleshipPart(PlayerStatus.Team.all)
                        && projectileData.Value.noFieldDamage;

                    if (isWeaponAbleToPierceArmor || isWeaponNotIneffectiveInEmptyBackground 
                        || _gabaritCell.HasBigAsteroid())
                    {
                        gabaritStateToCompute = HexGabaritCellState.NoEffect;
                    }

                    // Rebuilds dpsData for each cell before CenterOnCoords hands it to
                    // ChangeState, so weapon cells always show the projectile's values.
                    ChangeDpsData();
                    break;
                case HexGabaritCellState.StandardBSWeapon:
                    gabaritStateToCompute = HexGabaritCellState.StandardBSWeapon;
                    // This branch reads projectileData.Value with no null check, so
                    // AssociateToProjectile must have been called before a standard weapon overlay
                    // is drawn.
                    if ((_gabaritCell.HasBattleshipPart(PlayerStatus.Team.all) && !projectileData.Value.isAbleToPierceArmour) 
                        || (!_gabaritCell.HasBattleshipPart(PlayerStatus.Team.all) && projectileData.Value.noFieldDamage)
                        || _gabaritCell.HasBigAsteroid())
                    {
                        gabaritStateToCompute = HexGabaritCellState.NoEffect;
                    }
                    ChangeDpsData();
                    break;
                case HexGabaritCellState.AllyCruiserRange:
                    gabaritStateToCompute = HexGabaritCellState.AllyCruiserRange;
                    if (_gabaritCell.HasBigAsteroid())
                    {
                        gabaritStateToCompute = HexGabaritCellState.NoEffect;
                    }
                    break;
                case HexGabaritCellState.EnemyCruiserRange:
                    gabaritStateToCompute = HexGabaritCellState.EnemyCruiserRange;
                    if (_gabaritCell.HasBigAsteroid())
                    {
                        gabaritStateToCompute = HexGabaritCellState.NoEffect;
                    }
                    break;
                case HexGabaritCellState.Deploy:
                    gabaritStateToCompute = HexGabaritCellState.Deploy;
                    if (_gabaritCell.HasBigAsteroid())
                    {
                        gabaritStateToCompute = HexGabaritCellState.NoEffect;
                    }
                    break;
            }

            return gabaritStateToCompute;
        }

        /// <summary>
        /// Builds Range + 1 entries, one per distance from 0 to Range, all holding the same value:
        /// the damage-over-time per second when the projectile spawns one, otherwise its flat
        /// damage. For example, Range 2 and damages 40 give [40, 40, 40]. Without a projectile,
        /// dpsData is left as it was.
        /// </summary>
        private void ChangeDpsData()
        {
            if (projectileData != null)
            {
                dpsData = new float[Gabarit.Range + 1];
                for (int i = 0; i < Gabarit.Range + 1; i++)
                {
                    if (projectileData.Value.HasSpawnedDOT())
                    {
                        dpsData[i] = projectileData.Value.weaponHcoData.damagePerSec;
                    }
                    else
                    {
                        dpsData[i] = projectileData.Value.damages;
                    }

                }
            }
        }

        #endregion 

        /// <summary>
        /// Draws nothing by itself; the cells appear on the next CenterOnCoords.
        /// </summary>
        public void Show()
        {
            hidden = false;
        }

        /// <summary>
        /// Always deactivates every cell. The flags choose whether it also unsubscribes from the
        /// Raycaster, destroys all children (so Init must rebuild the pool), and marks the overlay
        /// hidden.
        /// </summary>
        public void Hide(bool _unregisterEvents = true, bool _destroyChildren = false, bool _changeHideState = true)
        {
            if (gabaritItemsUI != null)
            {
                foreach (HexGabaritCellUI cellUI in gabaritItemsUI)
                {
                    cellUI.gameObject.SetActive(false);
                }
            }

            if (_unregisterEvents)
            {
                UnregisterEvents();
            }

            if (_destroyChildren)
            {
                transform.DestroyChildren();
                gabaritItemsUI = null;
            }

            if (_changeHideState)
            {
                hidden = true;
            }
        }

        /// <summary>
        /// Creates one cell UI per gabarit position around the origin. Only the count matters here,
        /// so grid bounds are not checked.
        /// </summary>
        private void CreateUIItemsFromGabarit(HexGabaritCellState _defaultState)
        {
            List<HexGabarit.HexGabaritItem> gabaritPositions = PoolList<HexGabarit.HexGabaritItem>.Reserve();
            gabarit.FillWithPositionsFrom(Coords.zero, gabaritPositions);
            gabaritItemsUI = new List<HexGabaritCellUI>();
            int i = 0;
            foreach (HexGabarit.HexGabaritItem hgi in gabaritPositions)
            {
                CreateHexGabaritCellUI();
                i++;
            }
            PoolList<HexGabarit.HexGabaritItem>.Free(gabaritPositions);
        }

        /// <summary>
        ///   Instanciate UI Part
        /// </summary>
        private HexGabaritCellUI CreateHexGabaritCellUI()
        {
            // The new cell gets the default state with no gabarit item, so it shows that state's
            // full colour and default icon until CenterOnCoords updates it.
            HexGabaritCellUI cellUI = GameObject.Instantiate(gabaritItemUIPrefab, transform);
            gabaritItemsUI.Add(cellUI);
            cellUI.ChangeState(defaultGabaritState);
            return cellUI;
        }

        #region Callbacks

        /// <summary>
        /// Re-centres without re-registering, because this callback only runs while already
        /// subscribed.
        /// </summary>
        private void OnCellEnteredCb(HexCellUI _hexCellUI)
        {
            CenterOnCoords(_hexCellUI.Cell.Coords, false);
        }

        #endregion
    }
}
