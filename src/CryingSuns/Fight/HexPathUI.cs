/*
 * Draws a unit's planned route on the battlefield with a LineRenderer and sprite markers: start
 * point, unit icon, destination flag with a looping glow, chased-target marker, control points and
 * danger cells. The UpdatePath overloads build or receive the list of HexCells, then the
 * Vector2-origin overload writes world points into the path array, pushes them to the line and
 * refreshes danger and control-point markers. Update reads the line's positions every frame to
 * place the markers, so Hide, which sets positionCount to zero, hides them all and stops the glow
 * tween. Marker sprites are pooled in lists reused by index; RefreshPathTime and UpdateColor
 * restyle the text and colours.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace CryingSuns.Fight
{
    /// <summary>
    /// Allows us to display paths with the LineRenderer.
    /// It takes a IMovable as main data
    /// </summary>
    [RequireComponent(typeof(LineRenderer))]
    public class HexPathUI : MonoBehaviour
    {
        #region Constants and statics

        private const int MAX_PATH_LENGTH = 0;

        #endregion

        #region inspector fields

        #region LineRenderer array

        /// <summary>
        /// World points for the line; the array only grows, and entries past pathLength are filled
        /// with a far-off point.
        /// </summary>
        [SerializeField]
        private Vector3[] path = null;
        [SerializeField]
        private int pathLength;
        [SerializeField]
        private SpriteRenderer dangerCellSymbol;
        [SerializeField]
        private SpriteRenderer controlPointPrefab;
        [SerializeField]
        private SpriteRenderer startingPoint;
        [SerializeField]
        private SpriteRenderer unitIcon;
        [SerializeField]
        private Transform unitIconContainer;
        [SerializeField]
        private SpriteRenderer targetFlag;
        [SerializeField]
        private SpriteRenderer targetFlagGlow;
        [SerializeField]
        private Transform targetChased;
        [SerializeField]
        private Transform targetChasingContainer;
        [SerializeField]
        private TMP_Text pathTime;
        // Stores the objects displaying dangerous cells
        List<SpriteRenderer> dangerCellSymbols = new List<SpriteRenderer>();
        /// <summary>
        /// Pool of control-point markers, reused by index.
        /// </summary>
        List<SpriteRenderer> controlPoints = new List<SpriteRenderer>();

        #endregion

        /// <summary>
        /// Reused buffer of control points to drop, since ControlPoints cannot be changed while it
        /// is being enumerated.
        /// </summary>
        private List<HexCell> controlPointsToRemove = new List<HexCell>();

        #endregion

        #region Propeties

        /// <summary>
        /// Set only when UpdatePath is called with chasing true; it drives the warning colour and
        /// the chase markers.
        /// </summary>
        public HexCellObject ChasedUnit { get; private set; } = null;
        /// <summary>
        /// Holds the caller's list itself, so the removals in UpdateControlPoints change that list.
        /// </summary>
        public List<HexCell> ControlPoints { get; set; } = null;
        /// <summary>
        /// Created on first use; holds the route cells without the origin.
        /// </summary>
        public List<HexCell> CellsPath
        {
            get
            {
                if (cellsPath == null)
                {
                    cellsPath = new List<HexCell>();
                }
                return cellsPath;
            }
        }

        #region reference gets

        public LineRenderer LineRenderer
        {
            get
            {
                if (lineRenderer == null)
                {
                    lineRenderer = GetComponent<LineRenderer>();
                    // The RequireComponent attribute adds the LineRenderer; the assert flags a
                    // missing one.
                    Assert.IsNotNull(lineRenderer, "Gameobject with a HexPathUI Must have a LineRenderer");
                }
                return lineRenderer;
            }
        }

        /// <summary>
        /// Selects the controlled-path texture in UpdateColor.
        /// </summary>
        public bool IsControlledPath { get; set; }

        #endregion

        #endregion

        #region Animation Variables

        /// <summary>
        /// Peak scale of the destination glow.
        /// </summary>
        private float targetScale = 1.2f;
        /// <summary>
        /// Full grow-and-shrink cycle: 2 seconds gives 1 second for each half.
        /// </summary>
        private float glowScalingAnimationTime = 2f;

        #endregion Animation Variables

        #region Computing variables

        /// <summary>
        /// When true the unit icon faces battlefield right instead of the next path point.
        /// </summary>
        bool isTeleport;
        /// <summary>
        /// Reused by UpdateColor for the line's properties.
        /// </summary>
        MaterialPropertyBlock materialPropertyBlock;
        List<HexCell> cellsPath;
        /// <summary>
        /// Looping glow tween; null means it is not running.
        /// </summary>
        Sequence mySequence;
        LineRenderer lineRenderer;
        /// <summary>
        /// Squadron from the last UpdatePath call with a movable; left unchanged when the movable
        /// is neither supported type, and used for the melee-flee danger test.
        /// </summary>
        protected HexCellObject hcoMovable;

        #endregion

        #region Unity events

        private void Awake()
        {
            materialPropertyBlock = new MaterialPropertyBlock();
        }

        private void Start()
        {
            // The inspector symbol becomes pool entry 0, so danger markers can be reused from the
            // first one.
            dangerCellSymbols.Add(dangerCellSymbol);
            targetChasingContainer.gameObject.SetActive(false);
            targetChased.gameObject.SetActive(false);
        }

        private void HideDangerCells()
        {
            foreach (SpriteRenderer spriteRenderer in dangerCellSymbols)
            {
                spriteRenderer.gameObject.SetActive(false);
            }
        }

        private void UpdateDangerCells()
        {
            // Every symbol is hidden first; only those reused below are shown again.
            HideDangerCells();

            // Pooled list, returned at the end of the method.
            List<HexCell> cellsRisks = PoolList<HexCell>.Reserve();
            foreach (HexCell cell in CellsPath)
            {
                // Negating EveryHcoNeighbors marks the cell when some neighbouring object is among
                // the enemies targeting hcoMovable in melee; with no movable this test is skipped.
                bool isSkirmishThreathenedIfFleeToThisCell = (hcoMovable != null) && !cell.EveryHcoNeighbors(_hco => !hcoMovable.EnemiesTargetingMeFromMelee.EContains(_hco));
                // Risk is always read for the player team.
                if (cell.GetRiskFor(Team.player) > 0f || isSkirmishThreathenedIfFleeToThisCell)
                {
                    cellsRisks.Add(cell);
                }
            }

            int i = 0;

            foreach (HexCell cell in cellsRisks)
            {
                // When the pool runs out a symbol is created and appended at index i, so the
                // indexing just below still hits it; for 3 risky cells and 1 pooled symbol, entry
                // 0 is moved and entries 1 and 2 are created.
                if (i >= dangerCellSymbols.Count)
                {
                    CreateDangerCell(cell);
                }
                else
                {
                    Reposition(dangerCellSymbols[i].transform, cell.Position);
                }
                dangerCellSymbols[i].gameObject.SetActive(true);
                ++i;
            }
            PoolList<HexCell>.Free(cellsRisks);
        }

        private void CreateDangerCell(HexCell _hc)
        {
            SpriteRenderer newdanger = Instantiate(dangerCellSymbol, transform);
            Reposition(newdanger.transform, _hc.Position);
            dangerCellSymbols.Add(newdanger);
        }

        /// <summary>
        /// Fight-space positions are converted to world unless the flag is false, for points
        /// already in world space such as line positions; rotation always matches the battlefield.
        /// </summary>
        private void Reposition(Transform _transform, Vector3 _position, bool _transformToWorld = true)
        {
            _transform.position = _transformToWorld ? FightController.GetWorldPosition(_position) : _position;
            _transform.rotation = FightController.GetBattlefieldWorldRotation();
        }

        private void UpdateControlPoints()
        {
            // Markers are hidden first and only the reused ones shown again.
            HideControlPoints();
            if (ControlPoints != null)
            {
                var i = 0;
                controlPointsToRemove.Clear();
                foreach (var hc in ControlPoints)
                {
                    // Same pool growth as the danger cells: creation appends at index i.
                    if (i >= controlPoints.Count)
                    {
                        CreateControlPoint(hc);
                    }
                    else
                    {
                        Reposition(controlPoints[i].transform, hc.Position);
                    }
                    controlPoints[i].gameObject.SetActive(true);
                    // A control point no longer on the path has its marker hidden and is queued
                    // for removal from ControlPoints.
                    if (!CellsPath.Contains(hc))
                    {
                        controlPoints[i].gameObject.SetActive(false);
                        controlPointsToRemove.Add(hc);
                    }
                    ++i;
                }
                foreach (var hc in controlPointsToRemove)
                {
                    ControlPoints.Remove(hc);
                }
            }
        }
        private void HideControlPoints()
        {
            foreach (SpriteRenderer spriteRenderer in controlPoints)
            {
                spriteRenderer.gameObject.SetActive(false);
            }
        }

        private void CreateControlPoint(HexCell _hc)
        {
            SpriteRenderer control = Instantiate(controlPointPrefab, transform);
            Reposition(control.transform, _hc.Position);
            controlPoints.Add(control);
        }
        public void RefreshUnitIcon(Sprite _unitIcon)
        {
            // A null sprite keeps the previous icon.
            if (_unitIcon != null)
            {
                unitIcon.sprite = _unitIcon;
            }
        }

        public void RefreshPathTime(ISquadron _squadron)
        {
            if (_squadron != null && CellsPath.Count > 0)
            {
                // Uses GetHcoSquadron, falling back to casting the squadron itself; with neither
                // the text is cleared.
                HcoSquadron hcoSquadron = _squadron.GetHcoSquadron();
                if (hcoSquadron == null)
                {
                    hcoSquadron = _squadron as HcoSquadron;
                }
                if (hcoSquadron != null)
                {
                    float time = 0;
                    // Stun time counts only when the squadron is deactivated and is shown as a
                    // prefix, not added to the travel time.
                    float stunDuration = hcoSquadron.IsDeactivated ? hcoSquadron.GetStunDuration() : 0f;
                    float actualSpeedNoStun = hcoSquadron.GetSpeedFactorsNoStun() * hcoSquadron.BaseSpeed;
                    string stringText = "";
                    float colorDarken = 0.5f;
                    // With zero speed and the Mago ability, the time is the remaining part of that
                    // ability's timer scaled by its speed factor.
                    if (actualSpeedNoStun == 0f && hcoSquadron.Abilities.Contains(HcoAbilityName.Mago))
                    {
                        // Mago's red circle is a bit longer than the speed aoe display, and the ability does not require the opponent to be on the speed aoe
                        time = hcoSquadron.Abilities.GetAbility(HcoAbilityName.Mago).TimerDuration * (1f - hcoSquadron.Abilities.GetAbility(HcoAbilityName.Mago).TimerPercent) * hcoSquadron.Abilities.GetAbility(HcoAbilityName.Mago).TimerSpeedFactor;
                    }
                    else
                    {
                        // Path distance from the squadron's cell divided by speed without stun:
                        // distance 6 at speed 2 gives 3.0.
                        time = HexGrid.PathUnitDistance(hcoSquadron.MainCell, CellsPath) / actualSpeedNoStun;
                    }
                    if (stunDuration > 0f)
                    {
                        // Stun 1.5 produces "1.5+" ahead of the localized duration.
                        stringText = stunDuration.ToString("0.0") + "+";
                    }
                    stringText += i18n.t("cs.global.units.seconds.short", new string[] { "DURATION", time.ToString("0.0") });
                    pathTime.text = stringText;
                    // Faster than base shows the positive colour, slower the negative one; the
                    // neutral case passes 0.75 instead of 0.5 to EDarken for the shadow.
                    if (hcoSquadron.BaseSpeed < hcoSquadron.Speed)
                    {
                        pathTime.color = GameConfig.Configuration.ColorsConfiguration.DefaultPositive;
                    }
                    else if (hcoSquadron.BaseSpeed > hcoSquadron.Speed)
                    {
                        pathTime.color = GameConfig.Configuration.ColorsConfiguration.DefaultNegative;
                    }
                    else
                    {
                        pathTime.color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral;
                        colorDarken = 0.75f;
                    }
                    ChangePathTimeTextColor(pathTime.color.EDarken(colorDarken));
                }
                else
                {
                    pathTime.text = "";
                }
            }
            else
            {
                pathTime.text = "";
            }
        }

        // Changes all the text's characters' shadow color according to _color
        private void ChangePathTimeTextColor(Color _color)
        {
            // A fresh block per call; the field of the same name is left for the line renderer.
            MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
            Renderer[] renderers = pathTime.GetComponentsInChildren<Renderer>();

            foreach (var renderer in renderers)
            {
                renderer.GetPropertyBlock(materialPropertyBlock);
                // Sets the text underlay colour on every child renderer of the text, then forces a
                // mesh update so it shows.
                materialPropertyBlock.SetColor(ShaderUtilities.ID_UnderlayColor, _color);
                renderer.SetPropertyBlock(materialPropertyBlock);
            }
            pathTime.ForceMeshUpdate();
        }

        public void UpdatePath(Vector2 originPosition, IList<HexCell> _cellPath = null, bool _isChasing = false, HexCellObject _chasedUnit = null, Team _team = Team.player)
        {
            // A null list keeps the current CellsPath and only redraws it.
            if (_cellPath != null)
            {
                CellsPath.Clear();
                CellsPath.AddRange(_cellPath);
            }

            // The extra slot is the origin: 4 cells give 5 points.
            pathLength = CellsPath.Count + 1;

            // need change
            if (path == null || pathLength > path.Length)
            {
                // Reallocated only to grow; a shorter path reuses the array.
                path = new Vector3[pathLength];
            }

            var i = 0;

            // set origin
            path[i] = FightController.GetWorldPosition(originPosition);

            // add all HexCell into path
            for (i = 1; i < pathLength; ++i)
            {
                path[i] = FightController.GetWorldPosition(CellsPath[i - 1].Position);
            }

            // finish to fill arry with no point
            for (i = pathLength; i < path.Length; ++i)
            {
                // Points past pathLength take a far-off position; only pathLength points reach the
                // line.
                path[i] = FightController.GetWorldPosition(float.MinValue, float.MinValue, float.MinValue);
            }

            if (_isChasing)
            {
                ChasedUnit = _chasedUnit;
            }
            else
            {
                ChasedUnit = null;
            }

            // Runs after CellsPath is final, since the danger and control-point markers read it.
            UpdateDisplayPath();
            UpdateDangerCells();
            UpdateControlPoints();
        }

        public void UpdatePath(Vector2 originPosition, HexCell _destCell, Team _team = Team.player)
        {
            // If the origin is off the grid nothing changes.
            HexCell originCell = Battlefield.Instance.HexGrid.GetCellAt(originPosition);
            if (originCell != null)
            {
                Battlefield.Instance.HexGrid.FillWithShortestPathBetween(originCell, _destCell, CellsPath, _team);
                // The first cell of the result is dropped, since the origin is added separately as
                // point 0.
                CellsPath.RemoveAt(0);
                // Marks the path as a jump, so the unit icon faces battlefield right rather than
                // the next point.
                isTeleport = true;
                UpdatePath(originPosition, null, false, null, _team);
            }
        }

        /// <summary>
        /// Appends a shortest leg from _origin to _destCell, dropping its first cell, which repeats
        /// the current last cell.
        /// </summary>
        private void AppendPath(HexCell _origin, HexCell _destCell, Team _team)
        {
            List<HexCell> intermediateCellsPath = PoolList<HexCell>.Reserve();
            Battlefield.Instance.HexGrid.FillWithShortestPathBetween(_origin, _destCell, intermediateCellsPath, _team);
            intermediateCellsPath.RemoveAt(0);
            cellsPath.AddRange(intermediateCellsPath);
            PoolList<HexCell>.Free(intermediateCellsPath);
        }

        /// <summary>
        /// Starts from the squadron's cell, or from _destCell when there is none, visits each
        /// control point in turn, then adds a final leg to _destCell; a non-squadron movable takes
        /// the safest path instead.
        /// </summary>
        public void UpdatePath(IMovable _movable, HexCell _destCell, bool _isTeleport, HexCellObject _chasedUnit = null, List<HexCell> _controlPoints = null)
        {
            if (_movable is HcoSquadronViz)
            {
                hcoMovable = (_movable as HcoSquadronViz).Squadron;
            }
            else if (_movable is DeployableSquadron)
            {
                hcoMovable = (_movable as DeployableSquadron).HasSquadronDeployed ? (_movable as DeployableSquadron).Squadron : null;
            }

            bool isMovable = hcoMovable != null;

            Vector2 position;
            if (isMovable && hcoMovable.MainCell != null)
            {
                position = hcoMovable.MainCell.Position;
            }
            else
            {
                position = _destCell.Position;
            }
            // An off-grid start leaves the path as it was, though isTeleport is still updated.
            var cell = _destCell.Grid.GetCellAt(position);

            // Holds the movable's own team, or the default Team when it has none; passed to each
            // pathfinding call.
            var basicEnemyTeam = default(Team);
            if (_movable is ITeamed)
            {
                basicEnemyTeam = (_movable as ITeamed).Team;
            }

            isTeleport = _isTeleport;

            if (cell != null)
            {
                ControlPoints = _controlPoints;

                if (isMovable)
                {
                    CellsPath.Clear();
                    // Seeds the list with the squadron's cell so each leg starts from the last
                    // element; it is removed again at the end.
                    CellsPath.Add(hcoMovable.MainCell);
                    bool hasControlPoints = _controlPoints != null;
                    if (hasControlPoints)
                    {
                        for (int i = 0; i < _controlPoints.Count; ++i)
                        {
                            AppendPath(CellsPath[CellsPath.Count - 1], _controlPoints[i], basicEnemyTeam);
                        }
                    }

                    List<HexCell> intermediateCellsPath = PoolList<HexCell>.Reserve();

                    Dictionary<HexCell, float> potentialSkirmishRisks = null;
                    // Extra skirmish risks are gathered only when enemies target the squadron in
                    // melee and there are no control points.
                    if (hcoMovable.IsTargetedByEnemiesFromMelee() && !hasControlPoints)
                    {
                        potentialSkirmishRisks = PoolDictionary<HexCell, float>.Reserve();
                        hcoMovable.AddAdditionalSkirmishRisksIfFleeing(potentialSkirmishRisks);
                    }

                    // Passes 0 with control points and 1 without, and true when a chased unit is
                    // given.
                    Battlefield.Instance.HexGrid.FillWithPathWithSpaceAtDest(hcoMovable, CellsPath[CellsPath.Count - 1], _destCell, intermediateCellsPath,
                        hasControlPoints ? 0 : 1, basicEnemyTeam, _chasedUnit != null, potentialSkirmishRisks);

                    // The first cell repeats the leg's start and is dropped.
                    intermediateCellsPath.RemoveAt(0);
                    CellsPath.AddRange(intermediateCellsPath);
                    // Drops the seeded squadron cell so CellsPath excludes the origin, which
                    // UpdatePath adds as point 0.
                    CellsPath.RemoveAt(0);
                    PoolList<HexCell>.Free(intermediateCellsPath);
                    if (potentialSkirmishRisks != null)
                    {
                        PoolDictionary<HexCell, float>.Free(potentialSkirmishRisks);
                    }
                }
                else
                {
                    Battlefield.Instance.HexGrid.FillWithSafestPathBetween(CellsPath, cell, _destCell, basicEnemyTeam);
                }

                // Draws from the start position; a chase is recorded only when a chased unit is
                // given.
                UpdatePath(position, null, _chasedUnit != null, _chasedUnit, basicEnemyTeam);
            }
        }

        public void UpdateColor(Color _c)
        {
            Color color = _c;
            Texture2D texture = GameConfig.Configuration.FightConfiguration.PathDefaulTexture;
            // While chasing a drawn path the warning colour replaces _c but keeps its alpha.
            if (ChasedUnit != null && LineRenderer.positionCount > 0)
            {
                color = GameConfig.Configuration.ColorsConfiguration.DefaultWarning.EWithAlpha(_c.a);
            }

            if (IsControlledPath)
            {
                texture = GameConfig.Configuration.FightConfiguration.PathControlledTexture;
            }

            // Reads the current block first so other properties on the renderer are kept.
            LineRenderer.GetPropertyBlock(materialPropertyBlock);
            materialPropertyBlock.SetFloat("_Alpha", 1f);
            materialPropertyBlock.SetTexture("_MainTex", texture);
            materialPropertyBlock.SetColor("_ForcedColor", color);
            LineRenderer.SetPropertyBlock(materialPropertyBlock);

            targetFlagGlow.color = color;
            targetFlag.color = color;
            targetChased.GetComponentInChildren<SpriteRenderer>().color = color;

            foreach(SpriteRenderer spriteRenderer in controlPoints)
            {
                spriteRenderer.color = color;
            }
            
            // Danger symbols keep their own colour and only change alpha: _c.a 0.8 gives 0.4 on
            // the symbol and 0.8 on its first child's sprite.
            foreach (SpriteRenderer dangerCell in dangerCellSymbols)
            {
                Color temp = dangerCell.color;
                dangerCell.color = temp.EWithAlpha(_c.a * 0.5f);
                dangerCell.transform.GetChild(0).GetComponentInChildren<SpriteRenderer>(true).color = temp.EWithAlpha(_c.a);
            }
        }

        public void UpdateDisplayPath()
        {
            // Only pathLength points are drawn, even when the path array is longer.
            LineRenderer.positionCount = pathLength;
            LineRenderer.SetPositions(path);
        }

        private void Update()
        {
            // Line positions are already in world space, hence Reposition with false.
            if (LineRenderer.positionCount > 0)
            {
                // Destination flag
                Reposition(targetFlag.transform, LineRenderer.GetPosition(LineRenderer.positionCount - 1), false);
                targetFlag.enabled = true;
                Reposition(targetFlagGlow.transform, LineRenderer.GetPosition(LineRenderer.positionCount - 1), false);
                targetFlagGlow.enabled = true;

                // Start flag
                Reposition(startingPoint.transform, LineRenderer.GetPosition(0), false);
                startingPoint.gameObject.SetActive(true);
                if (unitIconContainer != null)
                {
                    unitIconContainer.position = LineRenderer.GetPosition(0);
                    // The icon faces the next point; with a single point or a teleport it faces a
                    // point 20 units toward battlefield right.
                    if (LineRenderer.positionCount > 1 && !isTeleport)
                    {
                        unitIconContainer.LookAt(LineRenderer.GetPosition(1), FightController.GetBattlefieldUp());
                    }
                    else
                    {
                        Vector3 lookAtPos = LineRenderer.GetPosition(0) + FightController.GetBattlefieldRight() * 20f;
                        unitIconContainer.LookAt(lookAtPos, FightController.GetBattlefieldUp());
                    }
                    unitIconContainer.gameObject.SetActive(true);
                }

                // Chased Squadron flag
                if (ChasedUnit != null && ChasedUnit.State != HcoState.beingRemoved)
                {
                    targetChasingContainer.LookAt(FightController.GetWorldPosition(ChasedUnit.MainCell.Position), FightController.GetBattlefieldUp());
                    targetChasingContainer.gameObject.SetActive(true);
                    Reposition(targetChased, ChasedUnit.MainCell.Position);
                    targetChased.gameObject.SetActive(true);
                }
                else
                {
                    targetChased.gameObject.SetActive(false);
                    targetChasingContainer.gameObject.SetActive(false);
                }

                // The glow tween is created once and kept while the path is shown.
                if (mySequence == null)
                {
                    InitGlowingSequence();
                }
            }
            else
            {
                // An empty line hides every marker and clears the time text.
                SmoothKillTween();

                if (unitIconContainer != null)
                {
                    unitIconContainer.gameObject.SetActive(false);
                }
                startingPoint.gameObject.SetActive(false);

                targetFlag.enabled = false;
                targetFlagGlow.enabled = false;

                targetChasingContainer.gameObject.SetActive(false);
                targetChased.gameObject.SetActive(false);
                HideDangerCells();
                HideControlPoints();
                pathTime.text = "";
            }
        }

        private void InitGlowingSequence()
        {
            mySequence = DOTween.Sequence();

            // Grows to targetScale and back in two half-cycles, repeated without end by
            // SetLoops(-1).
            mySequence.Append(targetFlagGlow.transform.DOScale(targetScale, glowScalingAnimationTime / 2)).Append(targetFlagGlow.transform.DOScale(1f, glowScalingAnimationTime / 2)).
                SetLoops(-1);
        }
        private void SmoothKillTween()
        {
            if (mySequence != null)
            {
                // Killed without completing, so the glow keeps its current scale.
                mySequence.Kill(false);
                mySequence = null;
            }
        }

        private void OnDestroy()
        {
            // Stops the looping tween so it does not outlive the object.
            SmoothKillTween();
        }

        #endregion

        #region Active 

        public void Hide()
        {

            // Update sees zero points on its next run and hides all markers.
            LineRenderer.positionCount = 0;

        }

        #endregion


    }

}
