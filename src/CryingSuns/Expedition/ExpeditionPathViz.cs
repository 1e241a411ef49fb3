/*
 * Draws and animates an expedition route on a vector canvas. Init builds a grid from the ground
 * material's displacement texture, finds a path between a random cell near the left edge and one
 * near the right, jitters it into a natural-looking line, and spreads random stop percentages
 * along it. While walking, Update advances elapsed time, lays dash sprites up to the current
 * progress and halts at each stop, raising OnPathPartDone so the caller can resume with
 * StartMoving. ClearPath resets the line, dashes, stops and walking state; it runs from Awake and
 * before each build.
 */
using System.Collections.Generic;
using UnityEngine;
using LineWorks;
using CryingSuns.Tools;
using UnityEngine.Assertions;
using UnityEngine.Events;
using CryingSuns.Tools.Audio;

namespace CryingSuns.Expedition
{
    public class ExpeditionPathViz : MonoBehaviour
    {
        #region properties
        [SerializeField] private ExpeditionGround expeditionGround = null;

        [Header("Expedition path")]
        [SerializeField] private float timeWalked = 0f;
        [SerializeField] private Transform pathHolder = null;
        [SerializeField] private LW_Canvas lwCanvas = null;
        [SerializeField] private RectTransform dashPrefab = null;
        
        [Header("Expedition grid")]
        [SerializeField] private int textureTilingX = 3;
        [SerializeField] private int textureTilingY = 2;
        [SerializeField] private int gridTextureMipMapLevel = 1;

        /// <summary>
        /// Walk seconds allotted per stop; the total duration is the stop count times this.
        /// </summary>
        [SerializeField] private int avgTimeByStop = 1;

        /// <summary>
        /// Recursive subdivision stops once the halved displacement or the segment length is no
        /// longer above this.
        /// </summary>
        [SerializeField] private float minNaturalifyDisplacement = 0f;
        /// <summary>
        /// Largest displacement at the first subdivision of each segment; the actual offset is
        /// random within plus or minus half of it.
        /// </summary>
        [SerializeField] private float maxNaturalifyDisplacement = 0f;

        [Header("Debugs")]
        [SerializeField] private bool buildDebugGrid = false;
        [SerializeField] private RectTransform debugGridVizHolder = null;

        /// <summary>
        /// Path percent of the last dash placed, so new dashes are only added beyond it.
        /// </summary>
        private float lastPercentDash = 0f;

        public LW_Path2D LWPath
        {
            get
            {
                // The first graphic on the canvas is taken as the path; the as-cast yields null
                // for any other graphic type.
                return lwCanvas.graphic[0] as LW_Path2D;
            }
        }
        public Vector2 StartingPosition
        {
            get
            {
                return (Vector2)LWPath.FindPointAtPercentage(0);
            }
        }
        public Vector2 NextStopPosition
        {
            get
            {
                // Stop percents are clamped when created, so an out-of-range value here trips an
                // assertion.
                if (stopsPercents[nextStopIndex] < 0 || stopsPercents[nextStopIndex] > 1)
                {
                    Assert.IsTrue(false, "Invalid stop percent at " + nextStopIndex + " value is " + stopsPercents[nextStopIndex]);
                }
                return (Vector2)LWPath.FindPointAtPercentage(stopsPercents[nextStopIndex]);
            }
        }
        public Vector2 LastStopPosition
        {
            get
            {
                // Only meaningful once the first stop has been reached.
                Assert.IsTrue(nextStopIndex > 0, "nextStopIndex must be greater than zero for this function to be called");
                return (Vector2)LWPath.FindPointAtPercentage(stopsPercents[nextStopIndex-1]);
            }
        }
        public float NextStopPercent
        {
            get
            {
                return stopsPercents[nextStopIndex];
            }
        }

        public float WalkDuration
        {
            get
            {
                // Four stops at 1 second each give a 4 second walk, whatever the path length.
                return stopsPercents.Count * avgTimeByStop;
            }
        }
        public float PercentForArrival
        {
            get
            {
                // Capped at 1; 2.5 s walked over a 4 s walk gives 0.625.
                return Mathf.Min(1.0f, timeWalked / WalkDuration);
            }
        }
        public Vector3 CurrentPathPosition
        {
            get
            {
                return LWPath.FindPointAtPercentage(Mathf.Clamp(PercentForArrival, 0f, 1f));
            }
        }
        #endregion properties

        #region initializations
        void Awake()
        {
            ClearPath();
        }

        /// <summary>
        /// Order matters. The randomizer must be set before BuildPath uses it, and BuildPath clears
        /// the stops, so stops are generated after it. The path must also exist before
        /// UpdateVisualProgress samples it.
        /// </summary>
        public void Init(SeededRandomizer _randomizer, int _stopCount)
        {
            timeWalked = 0f;

            // determine random stops percent
            randomizer = _randomizer;
            BuildPath();

            // Each stop adds a random step from the distributor to a running total clamped to
            // 0..1, so percents never decrease; once the total passes 1, later stops sit at the
            // path's end.
            RandomDistributor distributor = RandomDistributor.Request(_stopCount, 1, 0.07f, 0.2f, _randomizer.IntValue);
            float currDist = 0;
            for (int i = 0; i < _stopCount; i++)
            {
                currDist += distributor.Generate(float.MinValue);
                stopsPercents.Add(Mathf.Clamp01(currDist));
            }

            UpdateVisualProgress();
        }

        #endregion initializations

        #region grid
        /// <summary>
        /// Increasing path percentages where walking halts, indexed by nextStopIndex.
        /// </summary>
        private List<float> stopsPercents = new List<float>();
        #endregion grid

        #region path
        #region lwcanvas
        /// <summary>
        /// Builds the grid from the ground's displacement texture, then sizes and places this rect
        /// so grid cells follow the texture as drawn on the background, which is this transform's
        /// grandparent.
        /// </summary>
        private void GenerateGrid()
        {
            // generate grid
            Texture texture = expeditionGround.GroundRenderer.sharedMaterial.GetTexture("_DispTex");
            Vector2 tilingScale = expeditionGround.GroundRenderer.sharedMaterial.GetTextureScale("_DispTex");
            Vector2 tilingOffset = expeditionGround.GroundRenderer.sharedMaterial.GetTextureOffset("_DispTex");
            // Spacing starts at 1 and is replaced below by SetCellSize once the on-screen cell
            // size is known.
            grid = new ExpeditionPathGrid(texture as Texture2D, textureTilingX, textureTilingY, gridTextureMipMapLevel, 1, randomizer);

            RectTransform bgTransform = transform.parent.parent as RectTransform;
            
            // Background width over the texture scale is one texture repeat in pixels; a 1920 wide
            // background at scale 2 gives 960.
            float textureSizeInPixels = (float)bgTransform.rect.width / tilingScale.x;

            // Grid cells per texture repeat, which equals the mip width.
            float textureGridSizeInPixels = grid.Width / (float)textureTilingX;
            float gridSizeX = textureSizeInPixels * textureTilingX;
            float gridSizeY = textureSizeInPixels * textureTilingY;
            // 960 px per repeat, tiling 3 and grid width 96 give 2880 / 96 = 30 px per cell.
            float gridCellSize = gridSizeX / grid.Width;
            grid.SetCellSize(gridCellSize);

            // The offset is wrapped into 0..1 before scaling, so offsets 1.25 and 0.25 place the
            // rect the same way.
            float upperLeftCornerX = Mathf.Repeat(tilingOffset.x, 1f) * textureGridSizeInPixels - gridSizeX;
            float upperLeftCornerY = Mathf.Repeat(tilingOffset.y, 1f) * textureGridSizeInPixels + gridSizeY; 
            (transform as RectTransform).anchoredPosition = new Vector2(upperLeftCornerX, upperLeftCornerY);
            (transform as RectTransform).sizeDelta = new Vector2(grid.Width * grid.GridPointDistance, grid.Height * grid.GridPointDistance);
        }
        /// <summary>
        /// Clears, rebuilds the grid, finds a route from start to end, jitters it, and adds each
        /// resulting point to the canvas path.
        /// </summary>
        public void BuildPath()
        {
            ClearPath();
            GenerateGrid();
        
            // generate path
            List<IPathItem> pathIndices = new List<IPathItem>();
            FillPath(pathIndices);
        
            // apply random offset to points
            List<Vector2> finalPathPositions = new List<Vector2>();
            NaturalifyPath(pathIndices, finalPathPositions, randomizer);
        
            // fill path
            for (int i = 0; i < finalPathPositions.Count; i++)
            {
                Vector2 point = finalPathPositions[i];
                LWPath.Add(point);
            }
        }
        
        private void FillPath(List<IPathItem> _pathIndicesToFill)
        {
            GridPoint startingPoint;
            GridPoint endingPoint;
            // The pathfinder writes the route between the two points into the given list.
            FindPathExtremities(grid, out startingPoint, out endingPoint);
            Pathfinder.FillWithPath(_pathIndicesToFill, startingPoint, endingPoint);
        }
        
        /// <summary>
        /// The start comes from the leftmost sixth of columns and the end from the rightmost sixth,
        /// both on any row; width 96 gives bounds 0..16 for the start column and 80..96 for the
        /// end.
        /// </summary>
        private void FindPathExtremities(ExpeditionPathGrid grid, out GridPoint startingPoint, out GridPoint endingPoint)
        {
            // determine 2 starting and ending pos following randomizer and constraints
            int startingMaxX = grid.Width / 6;
            int endingMinX = grid.Width - grid.Width / 6;
            Vector2 startingIndices = new Vector2(randomizer.Range(0, startingMaxX), randomizer.Range(0, grid.Height));
            Vector2 endingIndices = new Vector2(randomizer.Range(endingMinX, grid.Width), randomizer.Range(0, grid.Height));
            startingPoint = grid.GetAt(startingIndices);
            endingPoint = grid.GetAt(endingIndices);
        }
        
        /// <summary>
        /// Midpoint displacement. Inserts the segment's midpoint pushed sideways along its normal
        /// by a random amount within half the max, then recurses on both halves with the max
        /// halved. Returns how many points it inserted, which the second call uses to find where
        /// its half begins.
        /// </summary>
        private int ApplyCenteredDisplacement_rec(List<Vector2> _points, int _firstSegmentIndex, float _maxDisplacement, SeededRandomizer _randomizer)
        {
            Vector2 segmentDir = _points[_firstSegmentIndex + 1] - _points[_firstSegmentIndex];
            Vector2 newPoint = (_points[_firstSegmentIndex] + _points[_firstSegmentIndex + 1]) / 2;
            Vector2 segementNormalCCW = new Vector2(segmentDir.y, -segmentDir.x).normalized;
            segementNormalCCW *= _randomizer.Range(-_maxDisplacement / 2, _maxDisplacement / 2);
            newPoint += segementNormalCCW;
            _points.Insert(_firstSegmentIndex + 1, newPoint);
        
            int displacementCount = 1;
            _maxDisplacement /= 2f;
            // Recursion ends once the halved max or the original segment length is no larger than
            // the minimum. With minimum and max both zero, each segment just gets one unmoved
            // midpoint.
            if (_maxDisplacement > minNaturalifyDisplacement && segmentDir.magnitude > minNaturalifyDisplacement)
            {
                displacementCount += ApplyCenteredDisplacement_rec(_points, _firstSegmentIndex, _maxDisplacement, _randomizer);
                // Points inserted in the first half shift the second half, whose first point sits
                // at the original index plus the count so far.
                displacementCount += ApplyCenteredDisplacement_rec(_points, _firstSegmentIndex+ displacementCount, _maxDisplacement, _randomizer);
            }
            return displacementCount;
        }
        
        private void NaturalifyPath(List<IPathItem> _pathGridPoints, List<Vector2> _pathPositionsToFill, SeededRandomizer _randomizer)
        {
            foreach (IPathItem pathItem in _pathGridPoints)
            {
                _pathPositionsToFill.Add((pathItem as GridPoint).position);
            }
        
            // apply random displacement recursively
            for (int i = _pathPositionsToFill.Count-2; i >= 0; i--)
            {
                ApplyCenteredDisplacement_rec(_pathPositionsToFill, i, maxNaturalifyDisplacement, _randomizer);
            }
        }
        #endregion lwcanvas

        /// <summary>
        /// Also runs from Awake, so the canvas path must already exist at that point.
        /// </summary>
        public void ClearPath()
        {
            HierarchyTools.DestroyChildren(pathHolder);
            LWPath.Clear();
            LWPath.isVisible = false;
        
            stopsPercents.Clear();
        
            // reset some vars
            walking = false;
            nextStopIndex = 0;
            lastPercentDash = 0;
        }
        #endregion path

        /// <summary>
        /// Raised each time walking stops, including when a stop is reached; OnMoved is raised
        /// every walking frame.
        /// </summary>
        public UnityAction OnPathPartDone;
        public UnityAction OnMoved;

        private bool walking = false;
        private SeededRandomizer randomizer;
        private int nextStopIndex = 0;
        private ExpeditionPathGrid grid = null;

        #region externalAPI
        /// <summary>
        /// Update only advances progress while this flag is set.
        /// </summary>
        public void StartMoving()
        {
            walking = true;
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionStartMovingOnPath);
        }
        public void StopMoving()
        {
            walking = false;
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionStopMovingOnPath);
            OnPathPartDone?.Invoke();
        }
        #endregion externalAPI

        #region internalAPI
        /// <summary>
        /// Lays one dash every 0.5 percent of the path up to the current progress. From a fresh
        /// start, progress 0.012 adds dashes at 0.005 and 0.01.
        /// </summary>
        private void UpdateVisualProgress()
        {
            float dashIncrementPercent = 0.005f;
            while (lastPercentDash + dashIncrementPercent < PercentForArrival)
            {
                lastPercentDash += dashIncrementPercent;
                RectTransform newDash = Instantiate(dashPrefab, pathHolder);
                Vector3 posAt = LWPath.FindPointAtPercentage(Mathf.Clamp(lastPercentDash, 0f, 1f));
                newDash.anchoredPosition = posAt;

                Vector3 beforePointPos = LWPath.FindPointAtPercentage(Mathf.Clamp(lastPercentDash - dashIncrementPercent, 0f, 1f));
                Vector3 afterPointPos = LWPath.FindPointAtPercentage(Mathf.Clamp(lastPercentDash + dashIncrementPercent, 0f, 1f));
                // Points the dash's up direction along the path tangent, taken from samples just
                // before and after it.
                newDash.localRotation = Quaternion.LookRotation(Vector3.forward, afterPointPos - beforePointPos);
            }
        }

        /// <summary>
        /// For each segment between consecutive fixed points, checks whether it crosses any later
        /// non-adjacent segment. On a crossing it returns false and leaves the output list
        /// untouched; otherwise it appends the fixed points in order and returns true.
        /// </summary>
        public bool CheckPathValidity(List<Vector2> _positions, List<int> _fixedIndices, List<Vector2> _pathToFill)
        {
            Vector2 startVector = _positions[_fixedIndices[0]];
            for (int i = 1; i < _fixedIndices.Count; i++)
            {
                Vector2 endVector = _positions[_fixedIndices[i]];
                for (int j = i + 1; j < _fixedIndices.Count - 1; j++)
                {
                    if (Geometry.FasterLineSegmentIntersection(startVector,
                                                        endVector,
                                                        _positions[_fixedIndices[j]],
                                                        _positions[_fixedIndices[j + 1]]))
                    {
                        return false;
                    }
                }
                startVector = endVector;
            }
            for (int i = 0; i < _fixedIndices.Count; i++)
            {
                _pathToFill.Add(_positions[_fixedIndices[i]]);
            }
            return true;
        }
        #endregion internalAPI

        #region Unity
        /// <summary>
        /// Progress, dashes and the move callback run only while walking. Reaching the next stop's
        /// percent advances the stop index before stopping.
        /// </summary>
        void Update()
        {
            if (walking)
            {
                // Scaled by the user time factor, so speeding up the game shortens the walk in
                // real time.
                timeWalked += Time.deltaTime * TimeManager.Instance.UserSpeedupTimeFactor;
                UpdateVisualProgress();
                OnMoved?.Invoke();
                if (PercentForArrival >= NextStopPercent)
                {
                    nextStopIndex++;
                    StopMoving();
                }
            }
        }

        #endregion Unity
    }
}
