/*
 * Draws a navigation system's points of interest as planets orbiting on tilted ellipses, with one
 * UI button per point of interest, and animates the whole view. Init stores the system, restarts
 * its visualization randomizer and calls BuildElipsis, which rebuilds orbits, planet visuals and
 * buttons and routes their click and hover events back here. Update advances a shared orbit clock
 * scaled by rotationFactor, moves planets along their ellipses and handles arrow keys and mouse
 * drag. Hover and click handlers share hoveredTween, while Show, Hide, ToStaticPosition and
 * ToMovingPosition share apparitionSequence, and each kills the running one first. Clicks and
 * hover effects are ignored until Show's halo fade completes and sets interactable.
 */
using System.Collections.Generic;
using CryingSuns.Navigation;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.UITools;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace CryingSuns.Exploration
{
    public class SystemViz : MonoBehaviour
    {
        /// <summary>
        /// Mouse movement is measured as a fraction of screen width and multiplied by this to give
        /// degrees: a 50 px move on a 1000 px wide screen gives 0.05 * 200 = 10 degrees.
        /// </summary>
        private const float DRAG_FACTOR = 200f;

        /// <summary>
        /// Raised by OnPoiClickedCb only when a listener is set, the view is interactable and the
        /// point of interest is not lockedForTuto.
        /// </summary>
        public UnityAction<POI> OnPoiClicked;

        /// <summary>
        /// The serialized value is overwritten by Init with POICount. It sets how many points
        /// BuildElipsis builds and bounds Update's orbit loop.
        /// </summary>
        [SerializeField] [Range(0, 6)] private int elipsisCount = 1;
        /// <summary>
        /// Passed to each Ellipsis; the resulting point count sizes the matching LineRenderer.
        /// </summary>
        [SerializeField] [Range(6, 96)] private int segmentsCount = 88;
        [SerializeField] [Range(0.001f, 1f)] private float lineWidth = 1f;
        [SerializeField] private List<Ellipsis> elipsisList = new List<Ellipsis>();
        [SerializeField] private PlanetViz poiVizPrefab;
        [SerializeField] private Transform planets;
        [SerializeField] private Transform poiButtonContainer;
        [SerializeField] private SystemPOIButton poiButtonPrefab;
        [SerializeField] private LineRenderer elipsisVizPrefab;
        /// <summary>
        /// Per-frame multiplier applied to rotationFactor while a planet is hovered. With 0.9 the
        /// factor is 0.9^21 ≈ 0.109 after 21 frames and 0.9^22 ≈ 0.098 after 22, so Update snaps it
        /// to 0 on frame 22.
        /// </summary>
        [SerializeField] private float decelerationFree = 0.9f;
        [SerializeField] private GameObject selectedIndicator;
        [SerializeField] private Image halo;
        [SerializeField] private GameObject particles;
        [SerializeField] private RectTransform anomalyInfo;
        /// <summary>
        /// Seconds for one full orbit at rotationFactor 1. elapsedAnimationTime wraps on it, and
        /// elapsed / animationLength is the orbit time passed to GetPositionForTime.
        /// </summary>
        [SerializeField] private float animationLength;
        [SerializeField] private GameObject sunPoiViz;

        /// <summary>
        /// elipsisList, elipsisVizList and poiVizList each gain one entry per non-sun point in the
        /// same iteration, so equal indices refer to the same orbit. poiButtonList gets one button
        /// for every point.
        /// </summary>
        private List<LineRenderer> elipsisVizList = new List<LineRenderer>();
        private List<Transform> poiVizList = new List<Transform>();
        private List<SystemPOIButton> poiButtonList = new List<SystemPOIButton>();
        /// <summary>
        /// Lets ResetHover run only once after a hover.
        /// </summary>
        private bool hovered = true;
        /// <summary>
        /// A value of 1 keeps rotationFactor unchanged each frame, so orbits keep full speed.
        /// </summary>
        private float deceleration = 1f;
        private float elapsedAnimationTime;
        private float rotationFactor = 1f;
        /// <summary>
        /// Multiplier applied by the indicator tween setters: 0.5 for the sun, 0.25 for planets.
        /// </summary>
        private float planetFactor = 0.25f;
        /// <summary>
        /// Set on mouse press and updated on every drag frame, so each DragRotation call applies
        /// only that frame's movement.
        /// </summary>
        private Vector3 lastMousePosition = Vector3.one;
        private Sequence hoveredTween;
        private Sequence apparitionSequence;
        /// <summary>
        /// Update keeps the selection indicator on this planet. It is cleared only when
        /// ResetHover's shrink completes, so the indicator follows the planet while it shrinks.
        /// </summary>
        private PlanetViz planetVizBeingHovered;
        /// <summary>
        /// While true, the orbit clock stops and planets hold their positions.
        /// </summary>
        private bool staticPosition;
        /// <summary>
        /// Tilt chosen in BuildElipsis. Show and ToMovingPosition rotate the planets toward it, and
        /// Hide starts its outro from it.
        /// </summary>
        private Quaternion nonStaticAngle;
        private NavigationSystem systemModel;
        private bool initialized;
        /// <summary>
        /// Set at the end of Show's halo fade and cleared at the start of Hide.
        /// </summary>
        private bool interactable;

        #region Unity

        /// <summary>
        /// Keeps the indicator invisible until a hover scales it up.
        /// </summary>
        private void Start()
        {
            selectedIndicator.transform.localScale = Vector3.zero;
            selectedIndicator.gameObject.SetActive(false);
        }

        #endregion

        #region INIT

        /// <summary>
        /// Also called by RefreshPois when the player's current system differs from the shown one.
        /// It resets the transforms before rebuilding.
        /// </summary>
        public void Init(NavigationSystem _system)
        {
            systemModel = _system;
            elipsisCount = systemModel.POICount;

            transform.localScale = planets.localScale = Vector3.one;
            transform.rotation = planets.rotation = Quaternion.Euler(0f, 0f, 0f);

            // The reset comes before BuildElipsis, so every Range draw below follows it in a fixed
            // order.
            systemModel.LocalNavigationSystemVisualizationRandomizer.Reset(0);
            anomalyInfo.gameObject.SetActive(false);
            selectedIndicator.transform.localScale = Vector3.zero;
            selectedIndicator.gameObject.SetActive(false);

            BuildElipsis();
            initialized = true;
        }

        /// <summary>
        /// Subscribed to every button's OnClick and to each PlanetViz's OnPoiClicked. A locked
        /// point only plays the impossible-action sound, and nothing happens while the view is not
        /// interactable.
        /// </summary>
        public void OnPoiClickedCb(POI _poi)
        {
            if (OnPoiClicked != null && !_poi.lockedForTuto && interactable)
            {
                OnPoiClicked.Invoke(_poi);

                CleanHoveredTween();
                hoveredTween = DOTween.Sequence();
                // The indicator shrinks to zero in 0.15 s. The anomaly panel fades and slides to x
                // 150 in 0.25 s, and that slide's completion deactivates both.
                hoveredTween.Append(DOTween.To(() => { return selectedIndicator.transform.localScale; },
                    _scale => { selectedIndicator.transform.localScale = _scale * planetFactor; }, Vector3.zero,
                    0.15f));
                hoveredTween.Insert(0f, anomalyInfo.GetComponent<CanvasGroup>().DOFade(0f, 0.25f));
                hoveredTween.Insert(0f, anomalyInfo.DOAnchorPosX(150f, 0.25f)
                    .OnComplete(() =>
                    {
                        anomalyInfo.gameObject.SetActive(false);
                        selectedIndicator.gameObject.SetActive(false);
                    }));
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Local_System_Map_Poi_Validate);

                // Clears the hover cursor set in HoverPoi.
                MouseFeedback.Instance.ResetAll();
            }
            else if (OnPoiClicked != null && _poi.lockedForTuto && interactable)
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Action_Impossible_Gen);
            }
        }

        /// <summary>
        /// Rebuilds every orbit, planet and button from systemModel. All layout values come from
        /// the system's randomizer, which Init has just reset.
        /// </summary>
        private void BuildElipsis()
        {
            // Tilt of the moving view: X from the 40 to 50 range and Y from the -34 to -24 range,
            // in degrees.
            nonStaticAngle = Quaternion.Euler(new Vector3(
                systemModel.LocalNavigationSystemVisualizationRandomizer.Range(40, 50),
                systemModel.LocalNavigationSystemVisualizationRandomizer.Range(-34, -24), 0f));

            // Clears the lists and destroys the previous children first, so a repeated Init does
            // not stack old orbits and buttons.
            elipsisList.Clear();
            elipsisVizList.Clear();
            poiVizList.Clear();
            poiButtonList.Clear();
            HierarchyTools.DestroyChildren(planets);
            HierarchyTools.DestroyChildren(poiButtonContainer);

            for (var index = 0; index < elipsisCount; ++index)
            {
                // POICount bounds index, so it must not exceed PointsOfInterest's length.
                var poi = systemModel.PointsOfInterest[index];

                SystemPOIButton poiButton = null;
                poiButton = Instantiate(poiButtonPrefab, poiButtonContainer);
                poiButton.InitFromPOI(poi);
                poiButton.OnClick += OnPoiClickedCb;
                poiButtonList.Add(poiButton);
                // Buttons start hidden, and Show reveals them one by one.
                poiButton.GetComponent<UIGroupManager>().InstantHide();

                if (poi.Category == POICategory.Sun)
                {
                    var planetViz = sunPoiViz.GetComponent<PlanetViz>();
                    planetViz.Init(poi, poiButton);
                    // Removing each handler before adding it keeps exactly one subscription of
                    // each when Init runs again on the same sunPoiViz.
                    planetViz.OnPoiClicked -= OnPoiClickedCb;
                    planetViz.OnPoiEntered -= HoverPoi;
                    planetViz.OnPoiExited -= ResetHover;
                    planetViz.OnPoiClicked += OnPoiClickedCb;
                    planetViz.OnPoiEntered += HoverPoi;
                    planetViz.OnPoiExited += ResetHover;
                    poiButton.SetPlanetViz(planetViz);
                }
                else
                {
                    float width = 1f, height = 1f;
                    // Width and height end up equal. The first orbit takes a size in 1.25 to 1.5,
                    // and each later one adds 0.4 to 0.7 to the previous orbit's height: 1.4 then
                    // +0.5 gives 1.9. The sun adds no entry, so "previous" means the previous
                    // planet orbit.
                    if (elipsisList.Count == 0)
                    {
                        width = systemModel.LocalNavigationSystemVisualizationRandomizer.Range(1.5f, 1.75f);
                        width = height = systemModel.LocalNavigationSystemVisualizationRandomizer.Range(1.25f, 1.5f);
                    }
                    else
                    {
                        width = elipsisList[elipsisList.Count - 1].Width +
                                systemModel.LocalNavigationSystemVisualizationRandomizer.Range(0.4f, 0.7f);
                        width = height = elipsisList[elipsisList.Count - 1].Height +
                                         systemModel.LocalNavigationSystemVisualizationRandomizer.Range(0.4f, 0.7f);
                    }

                    var ellipsis = new Ellipsis(segmentsCount, width, height,
                        systemModel.LocalNavigationSystemVisualizationRandomizer);
                    elipsisList.Add(ellipsis);

                    var elipsisViz = Instantiate(elipsisVizPrefab, transform);
                    var elipsisRoot = elipsisViz.gameObject;
                    elipsisRoot.name = "Elipsis" + index;
                    elipsisViz.alignment = LineAlignment.Local;
                    elipsisViz.positionCount = ellipsis.Count;
                    elipsisViz.SetPositions(ellipsis.ToArray());
                    elipsisViz.widthMultiplier = lineWidth;
                    elipsisVizList.Add(elipsisViz);
                    elipsisRoot.layer = 21;
                    elipsisRoot.transform.SetParent(planets);
                    // Spins the orbit about its local Z by a quarter of a 0 to 360 draw, which
                    // gives 0 to 90 degrees: a draw of 200 gives 50 degrees.
                    elipsisRoot.transform.Rotate(0f, 0f,
                        systemModel.LocalNavigationSystemVisualizationRandomizer.Range(0, 360) * 0.25f);

                    var poiViz = Instantiate(poiVizPrefab, elipsisRoot.transform);
                    // The planet starts at orbit time 0, and Update moves it from there.
                    poiViz.transform.localPosition = ellipsis.GetPositionForTime(0f);
                    var randomScale = systemModel.LocalNavigationSystemVisualizationRandomizer.Range(0.3f, 0.35f);
                    poiViz.transform.localScale = new Vector3(randomScale, randomScale, randomScale);
                    // The PlanetViz is parented to its orbit's root, so it inherits that orbit's
                    // spin and the planets tilt.
                    poiViz.Init(poi, poiButton, elipsisViz);
                    poiViz.OnPoiClicked += OnPoiClickedCb;
                    poiViz.OnPoiEntered += HoverPoi;
                    poiViz.OnPoiExited += ResetHover;
                    poiVizList.Add(poiViz.transform);
                    poiButton.SetPlanetViz(poiViz);
                }
            }
        }

        /// <summary>
        /// Rebuilds everything when the player is in another system. Otherwise it refreshes each
        /// existing planet and the sun in place.
        /// </summary>
        public void RefreshPois()
        {
            if (GameState.PlayerState.CurrentSystem != systemModel)
            {
                Init(GameState.PlayerState.CurrentSystem);
            }
            else
            {
                foreach (var viz in poiVizList)
                {
                    viz.GetComponent<PlanetViz>().Refresh();
                }

                sunPoiViz.GetComponent<PlanetViz>().Refresh();
            }
        }

        private void Update()
        {
            if (!initialized)
                return;

            if (!staticPosition)
            {
                // Orbit time advances more slowly as rotationFactor falls, so a hover slows the
                // planets gradually.
                elapsedAnimationTime += Time.deltaTime * rotationFactor;
                if (rotationFactor > 0f)
                {
                    rotationFactor *= deceleration;
                    // Clamping keeps the factor within 0 to 1.
                    rotationFactor = Mathf.Clamp01(rotationFactor);
                }

                if (elapsedAnimationTime > animationLength)
                {
                    // Subtracting instead of zeroing keeps the overshoot: with a length of 60, an
                    // elapsed time of 60.02 becomes 0.02.
                    elapsedAnimationTime -= animationLength;
                }

                // When the factor is 0, planets keep their last positions.
                if (rotationFactor != 0f && poiVizPrefab != null)
                {
                    var time = elapsedAnimationTime / animationLength;
                    // Index i reads elipsisList and poiVizList together, which relies on both
                    // lists being filled in the same order.
                    for (var i = 0; i < elipsisCount - 1; i++)
                    {
                        poiVizList[i].localPosition = elipsisList[i].GetPositionForTime(time);
                    }
                }
                
            }

            // Snaps any factor under 0.1 to zero so orbits stop instead of crawling. This runs
            // even in static position.
            rotationFactor = rotationFactor < 0.1 ? 0f : rotationFactor;


            // Debug-style toggles between the flat, half-size layout and the tilted, moving one.
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                ToStaticPosition();
            }

            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                ToMovingPosition();
            }

            if (Input.GetMouseButtonDown(0))
            {
                lastMousePosition = Input.mousePosition;
            }

            if (Input.GetMouseButton(0))
            {
                DragRotation();
            }

            // Planets move every frame, so the indicator is repositioned each frame.
            if (planetVizBeingHovered != null)
                selectedIndicator.transform.position = planetVizBeingHovered.transform.position;
        }

        #endregion

        #region ANIM

        /// <summary>
        /// Rotates the whole view, not only planets. Horizontal mouse motion turns it about Y
        /// (negated) and vertical motion about X, and each frame's rotation is composed onto the
        /// current one.
        /// </summary>
        private void DragRotation()
        {
            var mousePosition = Input.mousePosition;
            var mouseDelta = (mousePosition - lastMousePosition) / Screen.width * DRAG_FACTOR;
            mouseDelta = new Vector3(mouseDelta.y, -mouseDelta.x, 0f);

            var quat = Quaternion.Euler(mouseDelta);
            transform.rotation *= quat;
            lastMousePosition = mousePosition;
        }

        private void HoverPoi(PlanetViz _planetViz)
        {
            // The indicator snaps to the planet even when the rest of the hover is skipped.
            selectedIndicator.transform.position = _planetViz.transform.position;
            // The rest is skipped when not interactable or when the same planet is re-entered
            // while still hovered.
            if (interactable && (!hovered || planetVizBeingHovered != _planetViz))
            {
                CleanHoveredTween();
                hoveredTween = DOTween.Sequence();
                selectedIndicator.gameObject.SetActive(true);
                if (_planetViz.PoiModel.Category == POICategory.Sun)
                    planetFactor = 0.5f;
                else
                    planetFactor = 0.25f;

                // Tweens toward 1.2 and writes that value times planetFactor.
                hoveredTween.Append(DOTween.To(() => { return selectedIndicator.transform.localScale; },
                    (_scale) => { selectedIndicator.transform.localScale = _scale * planetFactor; },
                    Vector3.one * 1.2f, 0.25f));

                // The anomaly panel slides in to x 140 only for points with a potential threat.
                // Otherwise it fades out to x 150 and deactivates.
                if (_planetViz.PoiModel.HasPotentialThreat())
                {
                    anomalyInfo.gameObject.SetActive(true);
                    hoveredTween.Insert(0f, anomalyInfo.GetComponent<CanvasGroup>().DOFade(1f, 0.25f));
                    hoveredTween.Insert(0f, anomalyInfo.DOAnchorPosX(140f, 0.25f));
                }
                else
                {
                    hoveredTween.Insert(0f, anomalyInfo.GetComponent<CanvasGroup>().DOFade(0f, 0.25f));
                    hoveredTween.Insert(0f,
                        anomalyInfo.DOAnchorPosX(150f, 0.25f).OnComplete(() => { anomalyInfo.gameObject.SetActive(false); }));
                }

                hovered = true;
                // Starts decelerating the orbits so the hovered planet comes to rest.
                deceleration = decelerationFree;
                planetVizBeingHovered = _planetViz;

                // Dims every other planet to 0.1. The sun is not in poiVizList and keeps its look.
                foreach (var planetViz in poiVizList)
                {
                    var poiViz = planetViz.GetComponent<PlanetViz>();
                    if (poiViz != _planetViz)
                        poiViz.Fade(0.1f);
                }

                // Locked points get a different sound and the unclickable cursor.
                if (!_planetViz.PoiModel.lockedForTuto)
                {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Local_System_Map_Poi_Hover_On);
                    
                    MouseFeedback.Instance.SetCursor(GameConfig.Configuration.CursorsConfiguration.ClickableCursor);
                }
                else
                {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Local_System_Map_Poi_Hover_On_Locked);
                    
                    MouseFeedback.Instance.SetCursor(GameConfig.Configuration.CursorsConfiguration.UnclickableCursor);
                }
            }
        }

        private void ResetHover(PlanetViz _planetViz)
        {
            // Runs once per hover because it clears hovered.
            if (hovered)
            {
                CleanHoveredTween();
                hoveredTween = DOTween.Sequence();
                hoveredTween.Append(DOTween.To(() => { return selectedIndicator.transform.localScale; },
                    (_scale) => { selectedIndicator.transform.localScale = _scale * planetFactor; },
                    Vector3.zero, 0.15f));

                if (anomalyInfo.gameObject.activeInHierarchy)
                {
                    hoveredTween.Insert(0f, anomalyInfo.GetComponent<CanvasGroup>().DOFade(0f, 0.25f));
                    hoveredTween.Insert(0f,
                        anomalyInfo.DOAnchorPosX(150f, 0.25f).OnComplete(() => { anomalyInfo.gameObject.SetActive(false); }));
                }

                hoveredTween.OnComplete(() =>
                {
                    selectedIndicator.gameObject.SetActive(false);
                    planetVizBeingHovered = null;
                });

                hovered = false;
                // Restores full orbit speed with no further slowing.
                rotationFactor = 1f;
                deceleration = 1f;
                // Undoes HoverPoi's dimming of the other planets.
                foreach (Transform planetViz in poiVizList)
                {
                    var poiViz = planetViz.GetComponent<PlanetViz>();
                    if (poiViz != _planetViz)
                        poiViz.Fade(1f);
                }

                MouseFeedback.Instance.ResetAll();
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Local_System_Map_Poi_Hover_Off);
            }
        }

        [ContextMenu("ToStaticPosition")]
        private void ToStaticPosition()
        {
            staticPosition = true;
            CleanApparitionSequence();
            apparitionSequence = DOTween.Sequence();
            apparitionSequence.Insert(0f, planets.DORotate(Vector3.zero, 1f));
            apparitionSequence.Insert(0f, planets.DOScale(Vector3.one * 0.5f, 1f));
            apparitionSequence.Insert(0f, sunPoiViz.transform.DOScale(new Vector3(0.5f, 0.5f, 0.5f), 1f));
        }

        [ContextMenu("ToMovingPosition")]
        private void ToMovingPosition()
        {
            staticPosition = false;
            var startPosition = planets.rotation;
            CleanApparitionSequence();
            apparitionSequence = DOTween.Sequence();
            // A float tweened from 0 to 1 drives a slerp toward the tilt, with OutCubic easing.
            apparitionSequence.Insert(0f,
                DOTween.To(() => { return 0f; },
                        (_percent) =>
                        {
                            planets.rotation = Quaternion.Slerp(startPosition, nonStaticAngle, _percent);
                        }, 1f, 1f)
                    .SetEase(Ease.OutCubic));
            apparitionSequence.Insert(0f, planets.DOScale(Vector3.one, 1f));
            apparitionSequence.Insert(0f, sunPoiViz.transform.DOScale(new Vector3(0.75f, 0.75f, 0.75f), 1f));
        }


        #endregion

        #region APPEAR/DISAPEAR

        /// <summary>
        /// Puts the view into its start state: random rotation, planets, particles and sun at zero
        /// scale, a transparent halo, and the object and buttons active.
        /// </summary>
        private void PreShowInit()
        {
            planets.rotation = Random.rotation;
            planets.localScale = Vector3.zero;
            particles.transform.localScale = Vector3.zero;
            sunPoiViz.transform.localScale = Vector3.zero;
            halo.color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EWithAlpha(0f);
            gameObject.SetActive(true);

            foreach (var poiButton in poiButtonList)
                poiButton.gameObject.SetActive(true);
        }

        public void Show()
        {
            PreShowInit();
            var startPosition = planets.rotation;

            CleanApparitionSequence();
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Local_System_Map_Appear);
            apparitionSequence = DOTween.Sequence();

            // Over 1.25 s, rotates from the random start to the tilt.
            apparitionSequence.Insert(0f,
                DOTween.To(() => { return 0f; },
                        (_percent) =>
                        {
                            planets.rotation = Quaternion.Slerp(startPosition, nonStaticAngle, _percent);
                        }, 1f, 1.25f)
                    .SetEase(Ease.OutCubic));

            // Over 0.75 s, scales planets and particles to 1 and the sun to 0.75 of that.
            apparitionSequence.Insert(0f,
                DOTween.To(() => { return Vector3.zero; },
                        (_scale) =>
                        {
                            planets.localScale = _scale;
                            particles.transform.localScale = _scale;
                            sunPoiViz.transform.localScale = _scale * 0.75f;
                        },
                        Vector3.one, 0.75f)
                    .SetEase(Ease.OutCubic));
            // After the 0.25 s halo fade-in, buttons appear 0.15 s apart (the third at 0.3 s), and
            // only then does the view become interactable.
            apparitionSequence.Insert(0f, halo.DOColor(GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EWithAlpha(0.5f), 0.25f)
                .OnComplete(() =>
                {
                    var c = 0;
                    var offset = 0.15f;
                    foreach (var poiButton in poiButtonList)
                    {
                        poiButton.GetComponent<UIGroupManager>().Show(c * offset);
                        c++;
                    }

                    interactable = true;
                })
                .SetEase(Ease.InCubic));
            apparitionSequence.Insert(0f, halo.transform.DOScaleX(1f, 0.75f));
        }

        public void Hide(UnityAction _callback = null)
        {
            // Cleared first so clicks during the outro are ignored.
            interactable = false;
            var endPosition = Random.rotation;

            CleanApparitionSequence();
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Local_System_Map_Disappear);
            var outroInsert = 0f;
            foreach (var poiButton in poiButtonList)
                poiButton.GetComponent<UIGroupManager>().Hide(0f, 0.5f);
            
            apparitionSequence = DOTween.Sequence();
            apparitionSequence.Insert(outroInsert,
                DOTween.To(() => { return 0f; },
                        (_percent) =>
                        {
                            // Rotates from the tilt to a new random rotation over 0.75 s.
                            planets.rotation = Quaternion.Slerp(nonStaticAngle, endPosition, _percent);
                        }, 1f, 0.75f)
                    .OnComplete(() =>
                    {
                        // The callback runs before the object is deactivated. The scales are then
                        // set back to their shown values while the object is hidden.
                        _callback?.Invoke();
                        gameObject.SetActive(false);
                        planets.localScale = Vector3.one;
                        particles.transform.localScale = Vector3.one;
                        sunPoiViz.transform.localScale = Vector3.one * 0.75f;
                    }));

            apparitionSequence.Insert(outroInsert,
                DOTween.To(() => { return Vector3.one; },
                    (_scale) =>
                    {
                        planets.localScale = _scale;
                        particles.transform.localScale = _scale;
                        sunPoiViz.transform.localScale = _scale * 0.75f;
                    }, Vector3.zero, 0.75f));
            apparitionSequence.Insert(outroInsert,
                halo.DOColor(GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EWithAlpha(0f), 0.25f));
            apparitionSequence.Insert(outroInsert, halo.transform.DOScaleX(0f, 0.25f));
        }

        /// <summary>
        /// Killing the old tween before a new one is built means at most one hover animation writes
        /// to the indicator at a time.
        /// </summary>
        private void CleanHoveredTween()
        {
            hoveredTween?.Kill();
            hoveredTween = null;
        }

        /// <summary>
        /// Same rule for the appear, hide and layout animations sharing apparitionSequence.
        /// </summary>
        private void CleanApparitionSequence()
        {
            apparitionSequence?.Kill();
            apparitionSequence = null;
        }

        /// <summary>
        /// Kills both tweens, since their setters and callbacks write to this object's transforms.
        /// </summary>
        private void OnDestroy()
        {
            CleanHoveredTween();
            CleanApparitionSequence();
        }

        #endregion
    }
}
