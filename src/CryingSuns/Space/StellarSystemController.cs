/*
 * Drives the space view of a stellar system. It lays out one camera anchor for the sun and a grid
 * of anchors spread over horizontal and vertical angles around the origin, each at a random
 * distance, then flies the system camera between them along tweened Bezier paths while it swaps
 * the planet, middleground and foreground objects shown at the current point of interest. The
 * current system and POI come from GameState.PlayerState, whose change events re-run
 * InitSystemFromCurrentSystem and MoveToAnchor. Anchors must exist before any anchor is read,
 * because AnchorPosition and AnchorOrientation index anchorList by anchorCurrentIndex. Ambiance
 * definitions are pushed to registered AbstractStellarAmbianceConsumer components, and separate
 * DOTween sequences play the interstice jump, the folder fly-in and the command-center camera
 * zoom; each sequence is killed before it is rebuilt.
 */
using System.Collections.Generic;
using CryingSuns.Battleships;
using CryingSuns.Fight;
using CryingSuns.Navigation;
using CryingSuns.PlayerStatus;
using CryingSuns.Rendering;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace CryingSuns.Space
{
    public class StellarSystemController : MonoBehaviour
    {
        #region const and events
        public const float DEFAULT_FIELD_OF_VIEW_CHARACTERS_CAMERA = 53f;
        /// <summary>
        /// Distance in local camera units used by the flight tween in MoveToAnchor. When the Bezier
        /// point is closer than this to the target, the camera snaps to the exact anchor pose. The
        /// camera is only written once the point has moved farther than this from where the flight
        /// started.
        /// </summary>
        private const float ANCHOR_TRANSITION_DISTANCE_THRESHOLD = 0.0046875f;
        
        /// <summary>
        /// Raised synchronously at the end of the matching Fade* methods, right after the objects
        /// are shown or hidden; no fade animation runs before they fire.
        /// </summary>
        public UnityAction OnFadeOutForegroundEnded;
        public UnityAction OnFadeInForegroundEnded;
        public UnityAction OnFadeOutBackgroundEnded;
        public UnityAction OnFadeInBackgroundEnded;
        public UnityAction OnFadeOutMiddlegroundEnded;
        public UnityAction OnFadeInMiddlegroundEnded;
        #endregion
        
        #region serialized fields
        /// <summary>
        /// Start position of the system camera, set by InitSystemFromCurrentSystem. Half of it is
        /// also the anchor position used in hostile, non-exit systems, so the default (0, 0, -200)
        /// gives (0, 0, -100).
        /// </summary>
        [SerializeField]
        private Vector3 initialAnchorPos = new Vector3(0, 0, -200);
        [SerializeField]
        private Shuttle shuttle;
        [SerializeField]
        private PerspectiveCameraFieldMaintainer wallCamera;
        [SerializeField]
        private PerspectiveCameraFieldMaintainer charaCamera;
        [SerializeField]
        private PerspectiveCameraFieldMaintainer podCamera;
        [SerializeField]
        private PerspectiveCameraFieldMaintainer systemCamera;
        [FormerlySerializedAs("POIContentHolderTransform")]
        [SerializeField]
        private Transform poiContentHolderTransform;
        [FormerlySerializedAs("poiFrontObjectHolder")]
        [SerializeField]
        private Transform poiMiddleGroundHolder;
        [SerializeField]
        private Transform poiMiddleGroundHolder2;
        [FormerlySerializedAs("poiFrontObjectMainAnchorTransform")]
        [SerializeField]
        private Transform poiMiddlegroundMainAnchorTransform;
        [FormerlySerializedAs("poiFrontObjectSecondaryAnchorTransform")]
        [SerializeField]
        private Transform poiMiddlegroundSecondaryAnchorTransform;
        /// <summary>
        /// Parent of the foreground object. UseAsForegroundObject clears and refills it, and
        /// MoveToAnchor scales it to zero and back around each POI refresh.
        /// </summary>
        public Transform poiBattleshipHolder;
        [SerializeField]
        private Transform planetHolderTransform;
        [SerializeField]
        private Transform planetTransform; 
        [SerializeField]
        private Transform sunHolder;
        [SerializeField]
        private Transform sunReplacementPrefabHolder;
        [SerializeField]
        private Transform planetReplacementPrefabHolder;
        [SerializeField]
        private Transform planetMainAnchorTransform;
        [SerializeField]
        private Transform planetSecondaryAnchorTransform;
        [SerializeField]
        private Transform sunCameraAnchorTransform;
        /// <summary>
        /// Target scale of the first middleground holder when it grows back after a transition.
        /// currentMiddleGroundScale switches to neonPlusMiddleGroundScale instead when the sun
        /// anchor is reached with a second middleground object.
        /// </summary>
        [SerializeField]
        private float defaultMiddleGroundScale = 4;
        /// <summary>
        /// Scale chosen by MoveToAnchor before it builds its tween. The regrow tween takes this
        /// value when it is built, so RefreshPOI resetting it to the default mid-flight does not
        /// change that flight's target scale.
        /// </summary>
        private float currentMiddleGroundScale = 4;
        [SerializeField]
        private float neonPlusMiddleGroundScale = 100;
        [SerializeField]
        private Vector3 neonPlusMiddleObjectPosition = new Vector3(690,300, 1600);
        [SerializeField]
        private float defaultMiddleGroundScale2 = 5;
        [SerializeField]
        private float defaultBattleshipScale = 1;
        /// <summary>
        /// Distance the camera travels forward along its local facing during the interstice
        /// jump-in.
        /// </summary>
        [SerializeField]
        private float leaveDistance = 2000;
        private Color currentColor = Color.white;

        [SerializeField]
        private List<AbstractStellarAmbianceConsumer> stellarAmbianceConsumers;

        /// <summary>
        /// Length in seconds of the camera flight between anchors and of the folder opening moves;
        /// MoveToAnchor derives its shrink and regrow timings from it.
        /// </summary>
        [SerializeField] [Range(1, 20)]
        private float transitionDuration = 3;
        /// <summary>
        /// Distance of the first Bezier control point behind the camera's start pose, before the
        /// horde factors in MoveToAnchor scale it.
        /// </summary>
        [SerializeField] [Range(0, 100000)]
        private float startControlPoint = 5000f;
        /// <summary>
        /// Distance of the second Bezier control point from the destination anchor along its back
        /// (or left) axis, scaled by the horde factors.
        /// </summary>
        [SerializeField] [Range(0, 100000)]
        private float endControlPoint = 5000f;

        [Header("Values")]
        [SerializeField]
        private float anchorAngleDistance;
        [SerializeField]
        private int horizontalMinIndexDistance;
        /// <summary>
        /// Rows above and below the middle row; ColumnHeight is twice this plus one.
        /// </summary>
        [SerializeField]
        private int verticalIndexDispersion;
        [SerializeField]
        private float minPoiSunDistance;
        [SerializeField]
        private float maxPoiSunDistance;
        [SerializeField]
        private bool drawline;
        [SerializeField]
        private AnimationCurve transitionCurve;
        [SerializeField]
        private float maxAngle;
        /// <summary>
        /// Count passed to RandomDistributor.Request in RecomputeAnchors, whose generated values
        /// drive the pinning loop there.
        /// </summary>
        [SerializeField]
        private int numberOfAnchorToRandomize;
        
        #region ambiance

        /// <summary>
        /// Ambiance of the current system, set from GameState. AmbianceDefinition returns it unless
        /// a confined-mode test ambiance overrides it.
        /// </summary>
        private SystemAmbianceDefinition ambianceDefinition;
        
        [Header("Confined mode ambiance test")]
        [SerializeField]
        private SystemAmbianceDefinition systemTestAmbiance;
        private SystemAmbianceDefinition previousSystemTestAmbiance;
        [SerializeField]
        private SunAmbianceDefinition sunTestDefinition;
        [SerializeField]
        private StellarObjectAmbianceDefinition planetTestDefinition;
        private StellarObjectAmbianceDefinition previousPlanetTestDefinition;

        #endregion

        /// <summary>
        /// Index into AnchorList of the anchor the camera is at or flying to; after
        /// RecomputeAnchors, index 0 is the sun anchor.
        /// </summary>
        [HideInInspector]
        public int anchorCurrentIndex;
        [FormerlySerializedAs("spaceCameraFolderOpeningPosition")]
        [SerializeField]
        private Transform spaceCameraSunFolderOpeningPosition;
        [SerializeField]
        private Transform spaceCameraPlanetFolderOpeningPosition;
        [FormerlySerializedAs("spaceCameraIntoFolderPosition")]
        [SerializeField]
        private Transform spaceCameraIntoSunFolderPosition;
        [SerializeField]
        private Transform spaceCameraIntoPlanetFolderPosition;
        [SerializeField]
        private PostProcessingController spaceCameraPostProcessingController;
        [SerializeField]
        private GameObject particleFolder;
        [SerializeField]
        private SceneSwirl sceneSwirl;
        [SerializeField]
        private PostProcessingController wallCameraPostProcessingController;
        [SerializeField]
        private GameObject particleInterstice;

        /// <summary>
        /// True from the start of MoveIntoInterstice until MoveFromInterstice completes.
        /// MoveFromInterstice does nothing while it is false, and its negation is passed to the
        /// ambiance consumers on every apply.
        /// </summary>
        private bool inInterstice;
        private List<POIAnchor> anchorList;
        private Sequence transitionAnimation;
        private Sequence intersticeAnimation;
        private Sequence ccWallAnimation;
        /// <summary>
        /// Source of all random draws for the anchor layout and the test ambiances. Outside
        /// confined mode it is the current system's own randomizer, reset on each initialization.
        /// </summary>
        private SeededRandomizer randomizer;
        /// <summary>
        /// POI reached by the previous MoveToAnchor call; used only to shape the control points
        /// when leaving a horde POI.
        /// </summary>
        private POI previousPOI;
        #endregion
        
        #region static singleton
        /// <summary>
        /// Cached result of the lazy lookup in Instance. The lookup is repeated while the field
        /// compares equal to null, which for a Unity object includes after it has been destroyed.
        /// </summary>
        private static StellarSystemController stellarSystem;
        public static StellarSystemController Instance
        {
            get
            {
                if(stellarSystem == null)
                {
                    stellarSystem = FindObjectOfType<StellarSystemController>();
                }

                return stellarSystem;
            }
        }
        #endregion

        #region fields and properties
        public Shuttle Shuttle => shuttle;
        
        public Camera SystemCamera => systemCamera.ReferenceCamera;
        
        public Transform POIContentHolderTransform => poiContentHolderTransform;
        
        public Transform POIMiddleGroundHolder => poiMiddleGroundHolder; //movable middle layer that changed according to the poi from the system
        
        public GameObject MiddleObject { get; private set; }
        
        public GameObject MiddleObject2 { get; private set; }
        
        public GameObject ForegroundObject { get; private set; }
        
        /// <summary>
        /// Confined-mode test ambiance when the game runs in confined mode and one is assigned,
        /// otherwise the current system's ambiance.
        /// </summary>
        public SystemAmbianceDefinition AmbianceDefinition => TestAmbianceDefinition ?? ambianceDefinition;
        /// <summary>
        /// Each Test* property returns null outside confined mode, so the serialized test assets
        /// only take effect there.
        /// </summary>
        public SystemAmbianceDefinition TestAmbianceDefinition => RootScene.GameInConfinedMode ? systemTestAmbiance : null;
        public SunAmbianceDefinition TestSunDefinition => RootScene.GameInConfinedMode ? sunTestDefinition : null;
        public StellarObjectAmbianceDefinition TestPlanetDefinition => RootScene.GameInConfinedMode ? planetTestDefinition : null;
        
        /// <summary>
        /// Read-only view over anchorList, built on first access.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<POIAnchor> AnchorList
        {
            get
            {
                EnsureAnchorListInitialized();

                return anchorList.AsReadOnly();
            }
        }
        
        public SeededRandomizer Randomizer
        {
            get
            {
                // Outside confined mode the randomizer stays null until
                // InitSystemFromCurrentSystem assigns the system's own. In confined mode one
                // seeded with -1 is created on first use.
                if (RootScene.GameInConfinedMode && randomizer == null)
                {
                    randomizer = new SeededRandomizer(-1);
                }

                return randomizer;
            }
        }

        /// <summary>
        /// Set by UseAsForegroundObject to the foreground's BattleshipTopViz, or to null when the
        /// foreground has none or the slot is empty.
        /// </summary>
        public BattleshipTopViz BattleshipVisual
        {
            get; private set;
        }

        public DisplayableHandle fightDisplayableHandle = new DisplayableHandle();
        
        public int NumberOfAnchorToRandomize => numberOfAnchorToRandomize;
        /// <summary>
        /// Anchor grid dimensions. Example: verticalIndexDispersion 1, maxAngle 90 and
        /// anchorAngleDistance 20 give ColumnHeight 3 and AnchorCount 1 + 3 * ceil(4.5) = 16, which
        /// is the sun plus 15 grid anchors. LineWidth is then 15 / 3 = 5 columns.
        /// </summary>
        public int ColumnHeight => verticalIndexDispersion * 2 + 1;
        public int LineWidth => (AnchorCount - 1) / ColumnHeight;
        public int AnchorCount => 1 + ColumnHeight * Mathf.CeilToInt(maxAngle / anchorAngleDistance);
        /// <summary>
        /// Horizontal angle of the first column. With the numbers above it is 90 - 5 * 90 / 16 =
        /// 61.875 degrees, and each following column adds anchorAngleDistance.
        /// </summary>
        public float StartingAnchorAngle => maxAngle - LineWidth * maxAngle / AnchorCount;
        /// <summary>
        /// Hostile only when a player state exists, its current system is initialized, and that
        /// system's alert level is Hostile.
        /// </summary>
        public bool IsHostile => GameState.HasPlayerState && GameState.CurrentRunState.PlayerState.CurrentSystemIsInitialized && GameState.CurrentRunState.PlayerState.CurrentSystem.AlertLevel == NavigationAlertLevel.Hostile;
        /// <summary>
        /// In hostile systems other than exits, the camera ignores the anchor list and sits at half
        /// of initialAnchorPos with identity orientation. Otherwise the pose is read from
        /// AnchorList, which builds the anchors on first access.
        /// </summary>
        public Vector3 AnchorPosition => IsHostile 
                                                && GameState.PlayerState.CurrentSystem.Type != SystemType.Exit ? initialAnchorPos / 2 
                                                : AnchorList[anchorCurrentIndex].position;
        public Quaternion AnchorOrientation => IsHostile
                                                    && GameState.PlayerState.CurrentSystem.Type != SystemType.Exit ? UnityEngine.Quaternion.identity 
                                                    : AnchorList[anchorCurrentIndex].orientation;
        /// <summary>
        /// Column and row of the current anchor from GetAnchorIndicesFromIndex. For the sun anchor
        /// this is (0, -1), by C# integer division and remainder of -1.
        /// </summary>
        public Vector2Int AnchorIndices => GetAnchorIndicesFromIndex(anchorCurrentIndex);
        public bool IsOnSun => anchorCurrentIndex == 0;

        /// <summary>
        /// True only while a transition sequence exists, is alive and is playing, so a paused
        /// flight counts as not transiting.
        /// </summary>
        public bool IsTransiting => transitionAnimation != null && transitionAnimation.IsActive() && transitionAnimation.IsPlaying();
        /// <summary>
        /// RefreshSun activates exactly one of the two sun holders, so this returns whichever one
        /// is visible.
        /// </summary>
        public Transform SunTransform => sunHolder.gameObject.activeSelf ? sunHolder : sunReplacementPrefabHolder;
        
        /// <summary>
        /// Resolution order: the confined-mode sun test asset, then a sun drawn from the test
        /// ambiance with Randomizer on each read, then the current system's sun. When none applies,
        /// it asserts in play mode and returns null.
        /// </summary>
        public SunAmbianceDefinition SunAmbianceDefinition
        {
            get
            {
                SunAmbianceDefinition _sunDef = null;
                
                if(TestSunDefinition != null)
                {
                    _sunDef = TestSunDefinition;
                }
                else if (TestAmbianceDefinition != null)
                {
                    _sunDef = TestAmbianceDefinition.GetRandomSunAmbiance(Randomizer);
                }
                else if (GameState.HasPlayerState && GameState.PlayerState.CurrentSystemIsInitialized)
                {
                    _sunDef = GameState.PlayerState.CurrentSystem.Sun.StellarObjectAmbianceDefinition as SunAmbianceDefinition;
                }
                else if(Application.isPlaying)
                {
                    Assert.IsFalse(true, "Trying to get SunAmbianceDefinition without a system created");
                }

                return _sunDef;
            }
        }

        /// <summary>
        /// Same order as SunAmbianceDefinition: the planet test asset, then a planet drawn from the
        /// test ambiance, then the current POI's own definition. When none applies, it returns null
        /// with a play-mode assert.
        /// </summary>
        public StellarObjectAmbianceDefinition CurrentPoiAmbianceDefinition
        {
            get
            {
                StellarObjectAmbianceDefinition _planetDef = null;
                
                if(TestPlanetDefinition != null)
                {
                    _planetDef = TestPlanetDefinition;
                }
                else if (TestAmbianceDefinition != null)
                {
                    _planetDef = TestAmbianceDefinition.GetRandomPlanetAmbiance(Randomizer);
                }
                else if (GameState.HasPlayerState && GameState.PlayerState.CurrentPOIInitialized)
                {
                    _planetDef = GameState.PlayerState.CurrentPOI.StellarObjectAmbianceDefinition;
                }
                else if(Application.isPlaying)
                {
                    Assert.IsFalse(true, $"Trying to get CurrentPoiAmbianceDefinition without a poi initialized, system is: {GameState.PlayerState.CurrentSystem}");
                }

                return _planetDef;
            }
        }
        #endregion
        
        #region events
        /// <summary>
        /// Raised by the callback at the end of an animated MoveToAnchor, half a second after the
        /// camera flight tween ends; instant moves do not raise it.
        /// </summary>
        public event UnityAction OnTransitionEnded;
        #endregion

        #region unity methods
        
        /// <summary>
        /// Subscribes to system and POI changes for the component's lifetime; OnDestroy removes the
        /// handlers. Outside confined mode the view is built at once from the current system, while
        /// in confined mode that step is skipped here. Any LineRenderer on the object is switched
        /// off.
        /// </summary>
        private void Awake()
        {
            GameState.PlayerState.OnCurrentSystemChanged += OnCurrentSystemChangedCb;
            GameState.PlayerState.OnCurrentPoiChanged += OnCurrentPoiChangedCb;

            if(!RootScene.GameInConfinedMode)
            {
                InitSystemFromCurrentSystem();
            }

            var _lineRenderer = GetComponent<LineRenderer>();

            if(_lineRenderer != null)
            {
                _lineRenderer.enabled = false;
            }
        }

        public void HideFrontObject()
        {
            poiBattleshipHolder.gameObject.SetActive(false);
        }

        /// <summary>
        /// Replaces the content of poiBattleshipHolder with a new instance of the prefab, or, when
        /// _instantiate is false, with the given object reparented while keeping its local pose. A
        /// GameObjectContentRandomizer inside is driven by the current POI's ForegroundRandomizer,
        /// so a current POI is required whenever such an object is passed. Passing null leaves the
        /// holder empty but active and clears ForegroundObject and BattleshipVisual.
        /// </summary>
        public void UseAsForegroundObject(GameObject _foregroundObject, bool _instantiate, bool _tryDamageForegroundObject = false)
        {
            poiBattleshipHolder.gameObject.SetActive(true);
            // Children are destroyed with the editor flag only when editing outside play mode.
            var _destroyEditorChildren = !Application.isPlaying && Application.isEditor;
            poiBattleshipHolder.DestroyChildren(0, _destroyEditorChildren);

            if (_foregroundObject != null)
            {
                ForegroundObject = _foregroundObject;
                
                if (_instantiate)
                {
                    ForegroundObject = Instantiate(_foregroundObject, poiBattleshipHolder);
                }
                else
                {
                    ForegroundObject.transform.SetParent(poiBattleshipHolder, false);
                }

                var gameObjectContentRandomizer = ForegroundObject.GetComponentInChildren<GameObjectContentRandomizer>();
                if (gameObjectContentRandomizer)
                {
                    gameObjectContentRandomizer.RandomizeContent(GameState.PlayerState.CurrentPOI.ForegroundRandomizer);
                }
                
                ForegroundObject.ESetLayer(poiBattleshipHolder.gameObject.layer);

                // Only battleship visuals get their look-at targets set from the system camera's
                // tag and the optional damaged look.
                BattleshipVisual = ForegroundObject.GetComponent<BattleshipTopViz>();
                if (BattleshipVisual != null)
                {
                    BattleshipVisual.UpdateLookAts(SystemCamera.tag);
                    if (_tryDamageForegroundObject)
                    {
                        BattleshipVisual.DisplayAsDamaged();
                    }
                }
            }
            else
            {
                BattleshipVisual = null;
                
                ForegroundObject = null;
            }
        }

        /// <summary>
        /// Clears both middleground holders and instantiates each non-null prefab at its holder's
        /// origin. MiddleObject and MiddleObject2 are assigned only for non-null prefabs, so a null
        /// argument leaves the previous reference on the property while the holder itself is
        /// emptied.
        /// </summary>
        public void UseAsMiddlegroundObject(GameObject _middlegroundObject, GameObject _middlegroundObject2)
        {
            var _currentPoi = GameState.HasPlayerState && GameState.PlayerState.CurrentPOIInitialized ? GameState.PlayerState.CurrentPOI : null;
            // Unlike the foreground path, the editor destroy flag here is set whenever the game is
            // not playing.
            var _destroyEditorChildren = !Application.isPlaying;
            poiMiddleGroundHolder.DestroyChildren(0, _destroyEditorChildren);
            poiMiddleGroundHolder2.DestroyChildren(0, _destroyEditorChildren);

            if (_middlegroundObject != null)
            {
                MiddleObject = Instantiate(_middlegroundObject, poiMiddleGroundHolder);
                MiddleObject.transform.localPosition = Vector2.zero;
                MiddleObject.transform.localRotation = Quaternion.identity;
                poiMiddleGroundHolder.gameObject.ESetLayer(poiMiddleGroundHolder.gameObject.layer);
            }

            if (_middlegroundObject2 != null)
            {
                // Requires an initialized current POI whenever a second prefab is given, since its
                // second middleground type decides whether the object gets the beacon offset and
                // tilt.
                bool isPlanetBeaconContext = _currentPoi.GetMiddleGroundType2() == POIMiddleGroundType.beacon;
                MiddleObject2 = Instantiate(_middlegroundObject2, poiMiddleGroundHolder2);
                MiddleObject2.transform.localPosition = isPlanetBeaconContext ? new Vector3(0.5f, 0, -0.2f) : Vector3.zero;
                Quaternion localRotation = isPlanetBeaconContext ? Quaternion.Euler(0, 22, 39) : Quaternion.identity;
                MiddleObject2.transform.localRotation = localRotation;
                poiMiddleGroundHolder2.gameObject.ESetLayer(poiMiddleGroundHolder2.gameObject.layer);
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Resets the camera to initialAnchorPos with identity rotation, parks the interstice
        /// particles 15000 units ahead of it, and loads the current system's randomizer and
        /// ambiance. The randomizer is reset before RecomputeAnchors, so the anchor draws start
        /// from its reset state each time. Anchors must exist before MoveToActualAnchor reads the
        /// current anchor pose. Without an initialized POI the camera stays at initialAnchorPos;
        /// _instant skips the flight animation.
        /// </summary>
        public void InitSystemFromCurrentSystem(bool _instant = false)
        {
            systemCamera.transform.position = initialAnchorPos;
            systemCamera.transform.rotation = Quaternion.identity;
            Vector3 position = systemCamera.transform.localPosition + systemCamera.transform.localRotation * Vector3.forward * 15000;
            particleInterstice.transform.localPosition = position;
            randomizer = GameState.PlayerState.CurrentSystem.SystemVisualizationRandomizer;
            randomizer.Reset();
            ambianceDefinition = GameState.PlayerState.CurrentSystem.systemAmbiance;
            RecomputeAnchors();
            if (GameState.PlayerState.CurrentPOIInitialized)
            {
                anchorCurrentIndex = GameState.PlayerState.CurrentPOI.indexInSystem;
                MoveToActualAnchor(_instant);
            }

            RefreshSun();
        }

        /// <summary>
        /// Pushes the current system and sun ambiance to every consumer, then shows either the
        /// plain sun holder or the replacement-prefab holder depending on the sun definition.
        /// MoveToOpeningFolderAnchor and MoveIntoFolder later branch on which holder this left
        /// active.
        /// </summary>
        public void RefreshSun()
        {
            ApplySystemAndSunAmbiance(AmbianceDefinition, SunAmbianceDefinition);

            sunHolder.gameObject.SetActive(!SunAmbianceDefinition.HasReplacementPrefab);
            sunReplacementPrefabHolder.gameObject.SetActive(SunAmbianceDefinition.HasReplacementPrefab);
        }
        
        public Quaternion GetCameraRotation_systemMode()
        {
            return POIContentHolderTransform.rotation;
        }
        
        /// <summary>
        /// Rotation of the POI content holder expressed in poiBattleshipHolder's frame: the inverse
        /// of the holder's rotation times the content rotation.
        /// </summary>
        public Quaternion GetCameraRotationRelativeToBsHolder()
        {
            Quaternion _cameraSystemModeRotation = GetCameraRotation_systemMode();
            
            return Quaternion.Inverse(poiBattleshipHolder.rotation) * _cameraSystemModeRotation;
        }
        
        public Vector3 GetCameraPosition_systemMode()
        {
            return POIContentHolderTransform.position;
        }
        
        /// <summary>
        /// Position of the POI content holder converted into poiBattleshipHolder's local space,
        /// which also divides out the holder's scale.
        /// </summary>
        public Vector3 GetCameraPositionRelativeToBsHolder()
        {
            Vector3 _cameraSystemModePosition = GetCameraPosition_systemMode();

            return poiBattleshipHolder.InverseTransformPoint(_cameraSystemModePosition);
        }
        
        /// <summary>
        /// Turns the fight rig 180 degrees about the content holder's up axis, relative to the
        /// battleship holder's orientation. It then places the rig at the holder's position plus
        /// the fight's EnemyAnchorRelativePosition, which is added as a world offset without
        /// rotation.
        /// </summary>
        public void MoveFightToSystemView(FightController _fightController)
        {
            _fightController.transform.rotation = Quaternion.AngleAxis(180, POIContentHolderTransform.up) * poiBattleshipHolder.rotation;
            _fightController.transform.position = poiBattleshipHolder.position + _fightController.EnemyAnchorRelativePosition;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Kills all three tween sequences so none keeps driving this object's cameras and holders
        /// after destruction. The unsubscription is skipped when no player state exists.
        /// </summary>
        private void OnDestroy()
        {
            CleanIntersticeAnimation();
            CleanTransitionAnimation();
            CleanCcWallAnimation();
            
            if(GameState.HasPlayerState)
            {
                GameState.PlayerState.OnCurrentSystemChanged -= OnCurrentSystemChangedCb;
                GameState.PlayerState.OnCurrentPoiChanged -= OnCurrentPoiChangedCb;
            }
        }

        private void OnCurrentSystemChangedCb(NavigationSystem _system)
        {
            InitSystemFromCurrentSystem();
        }
        
        /// <summary>
        /// Each POI change starts a flight to that POI's indexInSystem anchor; the flight is
        /// animated when playing and instant otherwise.
        /// </summary>
        private void OnCurrentPoiChangedCb(POI _currentPoi)
        {
            MoveToAnchor(_currentPoi.indexInSystem);
        }

        /// <summary>
        /// Builds the anchors on first use only; later rebuilds come from the RecomputeAnchors call
        /// in InitSystemFromCurrentSystem.
        /// </summary>
        private void EnsureAnchorListInitialized()
        {
            if(anchorList == null)
            {
                RecomputeAnchors();
            }
        }
        
        /// <summary>
        /// Rebuilds anchorList in three steps: one entry per grid anchor, then a partial
        /// reordering, then the sun anchor inserted at index 0. It also refreshes
        /// ambianceDefinition from the current system, or clears it. Every draw goes through
        /// Randomizer, so outside confined mode InitSystemFromCurrentSystem must already have
        /// assigned it.
        /// </summary>
        private void RecomputeAnchors()
        {
            if(GameState.HasPlayerState && GameState.PlayerState.CurrentSystemIsInitialized)
            {
                ambianceDefinition = GameState.PlayerState.CurrentSystem.systemAmbiance;
            }
            else
            {
                ambianceDefinition = null;
            }
            
            if(anchorList == null)
            {
                anchorList = new List<POIAnchor>();
            }

            anchorList.Clear();
            
            // Grid anchors are generated column by column: list slot i holds grid anchor i + 1,
            // because the sun is inserted in front afterwards.
            for(int _index = 0; _index < AnchorCount - 1; _index++)
            {
                Vector2Int _indices = GetAnchorIndicesFromIndex(_index + 1);
                
                // Each anchor gets its own random distance from the origin between
                // minPoiSunDistance and maxPoiSunDistance.
                float _distance = Randomizer.Range(minPoiSunDistance, maxPoiSunDistance);
                float _horizontalAngle = StartingAnchorAngle + anchorAngleDistance * _indices.x;
                // Rows are centred on zero pitch. With ColumnHeight 3 and a 20 degree step, rows
                // 0, 1 and 2 give -20, 0 and 20 degrees.
                float _verticalAngle = anchorAngleDistance * _indices.y - anchorAngleDistance * (ColumnHeight - 1) * 0.5f;
                // The forward vector scaled by the distance is pitched first and then yawed,
                // placing the anchor at the given horizontal and vertical angles around the world
                // origin.
                Vector3 _position = Quaternion.Euler(0, _horizontalAngle, 0) * Quaternion.Euler(_verticalAngle, 0, 0) * (new Vector3(0, 0, _distance));
                Vector3 _lookToSunVector = -_position;
                // The camera faces the origin, then turns 20 degrees about its own up axis.
                Quaternion _orientation = Quaternion.LookRotation(_lookToSunVector) * Quaternion.Euler(0, 20, 0);
                anchorList.Add(new POIAnchor()
                                   {
                                       position = _position,
                                       orientation = _orientation,
                                   });
            }

            // Receives numberOfAnchorToRandomize, LineWidth, horizontalMinIndexDistance, twice
            // LineWidth and a seed drawn from Randomizer; only the column values it generates are
            // used below.
            var _distributor = RandomDistributor.Request(numberOfAnchorToRandomize,
                                                         LineWidth,
                                                         horizontalMinIndexDistance,
                                                         LineWidth * 2,
                                                         Randomizer.IntValue);

            int _sourceIndexColumn = 0;

            // Each pass pins one anchor at slot _sourceIndexColumn. The first rotation moves the
            // anchors in front of the chosen column and row to the end of the list. The second
            // moves the rest of that column after it, so the next pass starts on a column
            // boundary. Example with ColumnHeight 3 at slot 0: column 1, row 2 give _toCount 5,
            // anchors 0 to 4 go to the end and anchor 5 lands in slot 0. Then 0 anchors move, and
            // slot 1 starts at anchor 6.
            while(_distributor.IsDistributing())
            {
                int _destColumn = _distributor.GenerateInt() - 1;
                int _fromRows = Randomizer.Range(0, ColumnHeight);
                
                int _toCount = _destColumn * ColumnHeight + _fromRows;
                // Copies the leading _toCount anchors to the end before removing them, which
                // rotates the part of the list starting at _sourceIndexColumn.
                for(int _index = 0; _index < _toCount; _index++)
                {
                    anchorList.Add(anchorList[_sourceIndexColumn + _index]);
                }
                anchorList.RemoveRange(_sourceIndexColumn, _toCount);
                
                _sourceIndexColumn++;
                
                _toCount = ColumnHeight - 1 - _fromRows;

                for(int _index = 0; _index < _toCount; _index++)
                {
                    anchorList.Add(anchorList[_sourceIndexColumn + _index]);
                }
                anchorList.RemoveRange(_sourceIndexColumn, _toCount);
            }
            
            // The sun anchor takes sunCameraAnchorTransform's world pose and sits at index 0,
            // which IsOnSun and MoveToSunAnchor rely on.
            anchorList.Insert(0, new POIAnchor()
                                 {
                                     position = sunCameraAnchorTransform.position,
                                     orientation = sunCameraAnchorTransform.rotation,
                                 });
        }
        
        /// <summary>
        /// Maps a list index to (column, row) with the sun excluded. Example with ColumnHeight 3:
        /// index 5 gives trueIndex 4 and (1, 1), and index 1 gives (0, 0).
        /// </summary>
        private Vector2Int GetAnchorIndicesFromIndex(int _index)
        {
            int _trueIndex = _index - 1;
            Vector2Int _indices = new Vector2Int(_trueIndex / ColumnHeight, _trueIndex % ColumnHeight);
            
            return _indices;
        }

        /// <summary>
        /// Registers a consumer and brings it up to date at once. It gets the stellar light
        /// ambiance when both the system and sun definitions resolve, and the POI style when the
        /// current POI is initialized.
        /// </summary>
        public void AddStellarAmbianceConsumer(AbstractStellarAmbianceConsumer _consumer)
        {
            stellarAmbianceConsumers.Add(_consumer);
            
            if(AmbianceDefinition != null && SunAmbianceDefinition != null)
            {
                _consumer.ApplyStellarLightAmbiance(AmbianceDefinition, SunAmbianceDefinition, !inInterstice);
            }

            if(GameState.PlayerState.CurrentPOIInitialized)
            {
                _consumer.ApplyPoiStyle(CurrentPoiAmbianceDefinition, !inInterstice);
            }
        }
        
        /// <summary>
        /// Does nothing unless both definitions are non-null. Otherwise it stores the system
        /// definition as ambianceDefinition and forwards both definitions to every registered
        /// consumer.
        /// </summary>
        public void ApplySystemAndSunAmbiance(SystemAmbianceDefinition _systemDef, SunAmbianceDefinition _sunDef)
        {
            if (_systemDef != null && _sunDef != null)
            {
                if (ambianceDefinition != _systemDef)
                {
                    ambianceDefinition = _systemDef;
                }

                foreach (var stellarConsumer in stellarAmbianceConsumers)
                {
                    stellarConsumer.ApplyStellarLightAmbiance(_systemDef, _sunDef, !inInterstice);
                }
            }
        }

        private void RefreshCurrentPoiAmbiance()
        {
            RefreshPoiAmbiance(CurrentPoiAmbianceDefinition);
        }
        
        /// <summary>
        /// Shows either the regular planet or a fresh instance of the definition's replacement
        /// prefab, placed at the holder origin at unit scale and turned toward the POI content
        /// holder. The replacement holder is emptied on every call, even when no replacement is
        /// needed. A null definition counts as no replacement and is still forwarded to the
        /// consumers.
        /// </summary>
        private void RefreshPoiAmbiance(StellarObjectAmbianceDefinition _def)
        {
            bool _hasReplacement = _def != null && _def.HasReplacementPrefab;
            
            planetTransform.gameObject.SetActive(!_hasReplacement);
            planetReplacementPrefabHolder.gameObject.SetActive(_hasReplacement);

            planetReplacementPrefabHolder.EDestroyChildren();
            if (_hasReplacement)
            {
                GameObject _instance = Instantiate(_def.ReplacementPrefab, planetReplacementPrefabHolder);
                _instance.transform.localPosition = Vector3.zero;
                _instance.transform.localScale = Vector3.one;
                _instance.transform.LookAt(POIContentHolderTransform, POIContentHolderTransform.up);
            }

            foreach (AbstractStellarAmbianceConsumer stellarConsumer in stellarAmbianceConsumers)
            {
                stellarConsumer.ApplyPoiStyle(_def, !inInterstice);
            }
        }

        /// <summary>
        /// Lays out everything shown at the current anchor. It first moves the POI content holder
        /// to the anchor pose. In hostile systems it then clears both middleground holders and
        /// hides the planet; otherwise it places the planet and the first middleground holder and
        /// fills both middleground slots from the POI. MoveToAnchor calls this while the holders
        /// are scaled to zero, or directly for instant moves.
        /// </summary>
        public void RefreshPOI() 
        {
            POIContentHolderTransform.rotation = AnchorOrientation;
            POIContentHolderTransform.position = AnchorPosition;

            POI _currentPOI = GameState.HasPlayerState && GameState.PlayerState.CurrentPOIInitialized ? GameState.PlayerState.CurrentPOI : null;
            bool hasForegroundItem = _currentPOI != null && _currentPOI.ForegroundItemPrefabDef != null;
            bool hasMiddleGroundItem2 = _currentPOI != null && _currentPOI.MiddleObjectPrefabDef2 != null;

            if (IsHostile)
            {
                poiMiddleGroundHolder.DestroyChildren(0, !Application.isPlaying);
                poiMiddleGroundHolder2.DestroyChildren(0, !Application.isPlaying);
                planetHolderTransform.gameObject.SetActive(false);
            }
            else
            {
                // On the sun the planet holder is hidden, and its ambiance and position are left
                // untouched.
                planetHolderTransform.gameObject.SetActive(!IsOnSun);
                bool _hasMiddleObject = _currentPOI != null && _currentPOI.MiddleObjectPrefabDef != null;
                
                if(!IsOnSun){
                    RefreshPoiAmbiance(CurrentPoiAmbianceDefinition);

                    if (_hasMiddleObject) //An other item must pass in front of the planet -> move the planet back
                    {
                        planetHolderTransform.position = planetSecondaryAnchorTransform.position;
                    }
                    else
                    {
                        planetHolderTransform.position = planetMainAnchorTransform.position;
                    }
                }

                // Reset to the default after MoveToAnchor has already built its tween with the
                // scale it chose.
                currentMiddleGroundScale = defaultMiddleGroundScale;

                // The first middleground holder moves to its secondary anchor when another object
                // shares the view. On the sun with a second middleground object, it goes to the
                // neonPlus position instead.
                if (hasForegroundItem || hasMiddleGroundItem2)
                {
                    poiMiddleGroundHolder.localPosition = poiMiddlegroundSecondaryAnchorTransform.localPosition;
                    if (hasMiddleGroundItem2 && IsOnSun)
                    {
                        poiMiddleGroundHolder.localPosition = neonPlusMiddleObjectPosition;
                    }
                }
                else
                {
                    poiMiddleGroundHolder.localPosition = poiMiddlegroundMainAnchorTransform.localPosition;
                }

                GameObject _middlePrefab = null;

                GameObject _middlePrefab2 = null;
                
                if (_currentPOI != null)
                {
                    if (_currentPOI.MiddleObjectPrefabDef != null)
                    {
                        _middlePrefab = _currentPOI.MiddleObjectPrefabDef.Prefab;
                    }
                    if (_currentPOI.MiddleObjectPrefabDef2 != null)
                    {
                        _middlePrefab2 = _currentPOI.MiddleObjectPrefabDef2.Prefab;
                    }
                }
                
                UseAsMiddlegroundObject(_middlePrefab, _middlePrefab2);
            }

            GameObject _foregroundPrefab = null;
            
            if (hasForegroundItem)
            {
                _foregroundPrefab = _currentPOI.ForegroundItemPrefabDef.Prefab;
            }
            
            // The foreground slot is refilled in every case, including hostile systems and the
            // sun, and is shown damaged when the POI says so.
            UseAsForegroundObject(_foregroundPrefab, true, 
                                  _currentPOI != null && _currentPOI.ForegroundBattleshipIsDamaged);
        }

        /// <summary>
        /// needed if fleets can approach the star, since they don't have anchors on the star
        /// </summary>
        public void RefreshPositionIfLocalArmy()
        {
            // Moves only when EEqualsWithEpsilon, with tolerance 2, reports that the camera's
            // local position differs from AnchorPosition. The move is animated when playing.
            if (!systemCamera.transform.localPosition.EEqualsWithEpsilon(AnchorPosition, 2f))
            {
                MoveToActualAnchor();
            }
        }

        public void MoveToSunAnchor(bool _immediate = false)
        {
            MoveToAnchor(0, _immediate);
        }

        /// <summary>
        /// Bloom intensity of the space camera goes linearly from 5 at phase 0 to 1 at phase 1, so
        /// phase 0.5 gives 3. Mathf.Lerp clamps the phase to [0, 1].
        /// </summary>
        public void LerpPostProcessingFromSystemToFight(float _phase)
        {
            const float _SYSTEM_INTENSITY = 5;
            
            const float _FIGHT_INTENSITY = 1;
            
            spaceCameraPostProcessingController.bloom.bloom.intensity = Mathf.Lerp(_SYSTEM_INTENSITY ,
                                                                                    _FIGHT_INTENSITY, 
                                                                                    _phase);
        }


        public void MoveToActualAnchor(bool _immediate = false)
        {
            MoveToAnchor(anchorCurrentIndex, _immediate);
        }

        /// <summary>
        /// Sets the target anchor and moves the system camera there. The move is instant whenever
        /// _immediate is set or the game is not playing. Otherwise the camera follows a cubic
        /// Bezier curve inside a DOTween sequence that also shrinks the POI holders, calls
        /// RefreshPOI while they are invisible, and grows them back. Any running transition is
        /// killed first, so a new call restarts from the camera's current pose.
        /// </summary>
        private void MoveToAnchor(int _anchorIndex, bool _immediate = false)
        {            
            anchorCurrentIndex = _anchorIndex;
            
            var _currentPOI = GameState.HasPlayerState && GameState.PlayerState.CurrentPOIInitialized ? GameState.PlayerState.CurrentPOI : null;

            bool isNeonPlus = _currentPOI != null && _currentPOI.MiddleObjectPrefabDef2 != null;
            
            // The first middleground grows to neonPlusMiddleGroundScale only when arriving on the
            // sun with a second middleground object.
            if (IsOnSun && isNeonPlus)
            {
                currentMiddleGroundScale = neonPlusMiddleGroundScale;
            }
            else
            {
                currentMiddleGroundScale = defaultMiddleGroundScale;
            }
            
            // Half-second pause before the flight starts; all later timings are offset by it.
            float _waitBeforeStart = 0.5f;
            Quaternion _currentRotation = systemCamera.transform.localRotation;
            Vector3 _currentPosition = systemCamera.transform.localPosition;
            Vector3 _startPosition = _currentPosition;
            Vector3 _endPosition = AnchorPosition;
            Vector3 _controlPoint1;
            Vector3 _controlPoint2;

            float _startFactor = 1.0f;
            float _endFactor = 1.0f;
            var _endOrientationDir = Vector3.back;

            // Horde POIs flatten the curve. Arriving at a horde puts the first control point on
            // the start position and shortens the second to a quarter. Leaving a horde shortens
            // the first to a quarter and pulls the second from the anchor's left instead of its
            // back. With the default 5000, arriving at a horde puts the second control point 1250
            // units behind the anchor.
            if (_currentPOI != null && _currentPOI.Category == POICategory.horde)
            {
                _startFactor = 0.0f;
                _endFactor = 0.25f;
            }
            else if (previousPOI != null && previousPOI.Category == POICategory.horde)
            {
                _startFactor = 0.25f;
                _endFactor = 1.0f;
                _endOrientationDir = Vector3.left;
            }
            
            // Control point 1 lies behind the camera along its current local back axis; control
            // point 2 is offset from the destination anchor along its back or left axis.
            _controlPoint1 = _currentPosition + _currentRotation * (Vector3.back) * (startControlPoint * _startFactor);
            _controlPoint2 = AnchorPosition + AnchorOrientation *
                             _endOrientationDir * (endControlPoint * _endFactor);

            // Stored before the tween is built, so the next call sees this POI as the previous one
            // even if this flight is killed.
            previousPOI = _currentPOI;

            CleanTransitionAnimation();

            if(!_immediate && Application.isPlaying)
            {
                // Timeline with the default 3 s duration: flight from 0.5 to 3.5 s, holders shrink
                // from 1.4 to 2.0 s, RefreshPOI at 2.0 s, holders regrow from 2.1 to 2.7 s, and
                // the end callback at 4.0 s.
                var _transitionDurationWithDelay = transitionDuration + _waitBeforeStart;
                var _scaleDuration = transitionDuration / 5;
                var _scaleBirth = transitionDuration / 2 - _scaleDuration + _waitBeforeStart;
                var _scaleBirthMax = _scaleBirth + _scaleDuration + 0.1f;
                
                transitionAnimation = DOTween.Sequence();
                // Motion blur is taken over for the flight and handed back in the end callback.
                spaceCameraPostProcessingController.controlMotionBlur = true;
                spaceCameraPostProcessingController.enableMotionBlur = true;
                spaceCameraPostProcessingController.motionBlur.frameBlending = 0;
                // The scale tweens take their end values when the sequence is built.
                // AnchorOrientation is read every frame inside this tween, and the camera rotation
                // is forced to it once the whole sequence completes.
                transitionAnimation.Insert(_waitBeforeStart, DOTween.To(t =>
                {                    
                    Vector3 _position = Bezier.ComputeBezierPoint(t, _startPosition, _controlPoint1, _controlPoint2, _endPosition);

                    Quaternion _rotation = Quaternion.Slerp(_currentRotation, AnchorOrientation, t);
                    const float _THRESHOLD = ANCHOR_TRANSITION_DISTANCE_THRESHOLD;
                    
                    // Measured against the start position captured when the sequence was built;
                    // until the curve leaves the threshold around it, the camera is not written.
                    float _distCurrentPosition = Vector3.Distance(_position, _currentPosition);

                    // Near the destination, the exact anchor pose is written instead of the curve
                    // point.
                    if(Vector3.Distance(_position, _endPosition) < _THRESHOLD)
                    {
                        systemCamera.transform.localPosition = _endPosition;
                        systemCamera.transform.localRotation = AnchorOrientation;
                    }
                    else if(_distCurrentPosition > _THRESHOLD)
                    {
                        systemCamera.transform.localPosition = _position;
                        systemCamera.transform.localRotation = _rotation;
                    }

                    // Shutter angle rises from 0 at t = 0 to 360 at t = 0.5 and falls back to 0 at
                    // t = 1, where t is the eased progress.
                    spaceCameraPostProcessingController.motionBlur.shutterAngle = 360 * Mathf.PingPong(t, 0.5f) * 2;
                    
                }, 0f, 1f, transitionDuration).SetEase(Ease.InOutQuint))
                .Insert(_scaleBirth, POIMiddleGroundHolder.DOScale(0, _scaleDuration))
                .Insert(_scaleBirth, poiMiddleGroundHolder2.DOScale(0, _scaleDuration))
                .Insert(_scaleBirth, poiBattleshipHolder.DOScale(0, _scaleDuration))
                .InsertCallback(_scaleBirth + _scaleDuration, () => RefreshPOI())
                .Insert(_scaleBirthMax, POIMiddleGroundHolder.DOScale(currentMiddleGroundScale, _scaleDuration))
                .Insert(_scaleBirthMax, poiMiddleGroundHolder2.DOScale(defaultMiddleGroundScale2, _scaleDuration))
                .Insert(_scaleBirthMax, poiBattleshipHolder.DOScale(defaultBattleshipScale, _scaleDuration))
                .InsertCallback(_transitionDurationWithDelay + 0.5f, () =>
                {
                    spaceCameraPostProcessingController.enableMotionBlur = false;
                    spaceCameraPostProcessingController.controlMotionBlur = false;
                    
                    OnTransitionEnded?.Invoke();
                })
                .OnComplete(() => systemCamera.transform.localRotation = AnchorOrientation);
            }
            else
            {
                // The instant path refreshes the POI before snapping the camera and leaves the
                // holders at whatever scale they had.
                RefreshPOI();

                systemCamera.transform.localPosition = AnchorPosition;
                systemCamera.transform.localRotation = AnchorOrientation;
            }
        }

        /// <summary>
        /// Looks up the prefab definition by id in the prefab database and instantiates it as the
        /// foreground. The event fires immediately, with an assert if nothing could be shown.
        /// </summary>
        public void FadeInForeground(string _foregroundId)
        {
            var _foregroundDef = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, _foregroundId, this);
            UseAsForegroundObject(_foregroundDef.Prefab, true);
            if (ForegroundObject != null)
            {
                ForegroundObject.SetActive(true);
            }
            else
            {
                Assert.IsFalse(true, "Should have found a foreground to display: " + _foregroundId);
            }

            OnFadeInForegroundEnded?.Invoke();
        }

        /// <summary>
        /// Hides the current foreground instance, so ForegroundObject must be set; the event fires
        /// immediately.
        /// </summary>
        public void FadeOutForeground()
        {
            ForegroundObject.SetActive(false);
            OnFadeOutForegroundEnded?.Invoke();
        }

        /// <summary>
        /// Swaps in the middleground prefab with the given id. When a second middleground object
        /// exists, the new prefab replaces that slot and the first slot is re-instantiated from the
        /// current MiddleObject instance. Otherwise the new prefab fills the first slot and the
        /// second slot is cleared. The event fires right after the objects are activated.
        /// </summary>
        public void FadeInMiddleground(string _middlegroundId)
        {
            var _middlegroundDef = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, _middlegroundId, this);
            
            GameObject _middle1 = MiddleObject;
            GameObject _middle2 = null;
            
            if (MiddleObject2 != null)
            {
                _middle2 = _middlegroundDef.Prefab;
            }
            else
            {
                _middle1 = _middlegroundDef.Prefab;
            }
            
            UseAsMiddlegroundObject(_middle1, _middle2);

            if (MiddleObject != null)
            {
                MiddleObject.SetActive(true);
            }
            else
            {
                Assert.IsFalse(true, "Should have found a MiddleObject to display: " + _middlegroundId);
            }
            
            if (MiddleObject2 != null)
            {
                MiddleObject2.SetActive(true);
            }
            
            OnFadeInMiddlegroundEnded?.Invoke();
        }

        /// <summary>
        /// Hides both middleground instances, so MiddleObject must be set; the event fires
        /// immediately.
        /// </summary>
        public void FadeOutMiddleground()
        {
            MiddleObject.SetActive(false);
            if (MiddleObject2 != null)
            {
                MiddleObject2.SetActive(false);
            }
            OnFadeOutMiddlegroundEnded?.Invoke();
        }

        /// <summary>
        /// Applies the background with the given id. On the sun anchor it is looked up as a sun
        /// ambiance and sent to the consumers; elsewhere it is looked up as a stellar object
        /// ambiance and applied through RefreshPoiAmbiance. The planet holder is shown afterwards
        /// in both cases.
        /// </summary>
        public void FadeInBackground(string _backgroundId)
        {
            //we are on sun
            if (anchorCurrentIndex == 0)
            {
                var _sunDef = AmbianceDefinition.GetSunAmbianceDefinitionById(_backgroundId, true);
                if (_sunDef != null)
                {
                    ApplySystemAndSunAmbiance(AmbianceDefinition, _sunDef);
                }
                else
                {
                    Assert.IsFalse(true, "Unable to find SunAmbianceDefinition from id " + _backgroundId);
                }
            }
            else
            {
                var _def = AmbianceDefinition.GetStellarObjectAmbianceDefinitionById(_backgroundId, true);
                if (_def != null)
                {
                    RefreshPoiAmbiance(_def);
                }
                else
                {
                    Assert.IsFalse(true, "Unable to find StellarObjectAmbianceDefinition from id " + _backgroundId);
                }
            }
            
            planetHolderTransform.gameObject.SetActive(true);
            OnFadeInBackgroundEnded?.Invoke();
        }

        /// <summary>
        /// Hides the planet holder and fires the event immediately.
        /// </summary>
        public void FadeOutBackGround()
        {
            planetHolderTransform.gameObject.SetActive(false);
            OnFadeOutBackgroundEnded?.Invoke();
        }
        
        #region CC Wall - closing
        /// <summary>
        /// Reticle shown at the start of MoveIntoInterstice, then faded out and scaled up just
        /// before the jump.
        /// </summary>
        [SerializeField]
        private CanvasGroup intersticeReticle;

        [ContextMenu("Hide CC Wall")]
        private void HideCCWallContextMenu() { HideCCWall(null); }
        
        /// <summary>
        /// Narrows the wall, character and pod camera fields of view from their original targets to
        /// 34, 22 and 40 degrees over one second, then calls _callback if given. SetUpdate(true)
        /// runs the sequence independently of Time.timeScale.
        /// </summary>
        public void HideCCWall(UnityAction _callback)
        {
            CleanCcWallAnimation();

            ccWallAnimation = DOTween.Sequence();
            ccWallAnimation.SetUpdate(true);
            ccWallAnimation.Append(DOTween.To(t => 
            { 
                wallCamera.FieldOfView = Mathf.Lerp(wallCamera.OriginalTargetFOV, 34, t);
                charaCamera.FieldOfView = Mathf.Lerp(charaCamera.OriginalTargetFOV, 22,t);
                podCamera.FieldOfView = Mathf.Lerp(podCamera.OriginalTargetFOV, 40, t);
                
            },0, 1, 1));
            
            ccWallAnimation.OnComplete(() => {
                
                if(_callback != null)
                {
                    _callback();
                }
            });
        }

        [ContextMenu("Show CC Wall")]
        private void ShowCCWallContextMenu() { ShowCCWall(); }
        
        /// <summary>
        /// Restores the three fields of view, either at once (the default) or over half a second
        /// from the narrowed values 34, 22 and 40 on unscaled time. A running wall animation is
        /// killed first, so this also drops a pending HideCCWall callback.
        /// </summary>
        public void ShowCCWall(bool _instant = true)
        {
            CleanCcWallAnimation();
            if (_instant)
            {
                wallCamera.FieldOfView = wallCamera.OriginalTargetFOV;
                charaCamera.FieldOfView = charaCamera.OriginalTargetFOV;
                podCamera.FieldOfView = podCamera.OriginalTargetFOV;
            }
            else
            {
                ccWallAnimation = DOTween.Sequence();
                ccWallAnimation.SetUpdate(true);
            
                ccWallAnimation.Append(DOTween.To(t => 
                { 
                    wallCamera.FieldOfView = Mathf.Lerp(34, wallCamera.OriginalTargetFOV, t);
                    charaCamera.FieldOfView = Mathf.Lerp(22, charaCamera.OriginalTargetFOV,t);
                    podCamera.FieldOfView = Mathf.Lerp(40, podCamera.OriginalTargetFOV, t);
                
                },0, 1, 0.5f));
            }
        }
        #endregion CC Wall
        /// <summary>
        /// animation opening plateau for stellar system scene
        /// </summary>

        public void MoveToOpeningFolderAnchor()
        {
            // Chooses the sun folder when RefreshSun left the sun replacement holder active, and
            // the planet folder otherwise.
            if (sunReplacementPrefabHolder.gameObject.activeSelf)
            {
                MoveToOpeningSunFolderAnchor();
            }
            else
            {
                MoveToOpeningPlanetFolderAnchor();
            }
        }

        /// <summary>
        /// Moves the camera in world space to the sun folder opening transform over
        /// transitionDuration with transitionCurve easing. On the same timing, its world rotation
        /// is slerped from the current anchor orientation to that transform's rotation.
        /// </summary>
        public void MoveToOpeningSunFolderAnchor()
        {
            CleanTransitionAnimation();
            transitionAnimation = DOTween.Sequence();
            
            transitionAnimation.Append(systemCamera.transform.DOMove(spaceCameraSunFolderOpeningPosition.position, transitionDuration).SetEase(transitionCurve));
            transitionAnimation.Insert(0, DOTween.To(x => { systemCamera.transform.rotation = Quaternion.Slerp(AnchorOrientation, spaceCameraSunFolderOpeningPosition.rotation, x); }, 0, 1, transitionDuration).SetEase(transitionCurve));
        }

        /// <summary>
        /// Same as the sun variant, but targets the planet folder opening transform.
        /// </summary>
        public void MoveToOpeningPlanetFolderAnchor()
        {
            CleanTransitionAnimation();

            transitionAnimation = DOTween.Sequence();

            transitionAnimation.Append(systemCamera.transform.DOMove(spaceCameraPlanetFolderOpeningPosition.position, transitionDuration).SetEase(transitionCurve));
            transitionAnimation.Insert(0, DOTween.To(x => { systemCamera.transform.rotation = Quaternion.Slerp(AnchorOrientation, spaceCameraPlanetFolderOpeningPosition.rotation, x); }, 0, 1, transitionDuration).SetEase(transitionCurve));
        }

        #region general stellar system scene travelExperience
        /// <summary>
        /// Context-menu hook that starts MoveIntoInterstice, without a callback, after 3 seconds of
        /// unscaled time.
        /// </summary>
        [ContextMenu("move into interstice")]
        public void IntoInterstice()
        {
            DOVirtual.DelayedCall(3, () => MoveIntoInterstice(), true);
        }

        /// <summary>
        /// Each Clean* method kills its sequence only while it is still active; a completed or
        /// already killed sequence is left as is.
        /// </summary>
        public void CleanIntersticeAnimation()
        {
            if(intersticeAnimation != null && intersticeAnimation.IsActive())
            {
                intersticeAnimation.Kill();
            }
        }

        public void CleanTransitionAnimation()
        {
            if(transitionAnimation != null && transitionAnimation.IsActive())
            {
                transitionAnimation.Kill();
            }
        }

        public void CleanCcWallAnimation()
        {
            if(ccWallAnimation != null && ccWallAnimation.IsActive())
            {
                ccWallAnimation.Kill();
            }
        }

        /// <summary>
        /// Plays the jump out of the system. It arms the swirl and the wall camera bloom, then a
        /// sequence shows the reticle, pushes the camera leaveDistance forward with camera shakes,
        /// spawns the interstice particles, widens the field of view to 100, and grows the swirl
        /// tinted toward the skybox color. Default timing: push from 1.15 to 1.9 s, particles at
        /// 1.25 s, swirl and field of view from 1.55 s, front object hidden at 2.3 s, and _callback
        /// at 2.3 s plus travelDuration.
        /// </summary>
        public void MoveIntoInterstice(UnityAction _callback = null, float travelDuration = 0)
        {
            // Set at once, which is what lets a later MoveFromInterstice run.
            inInterstice = true;
            CleanIntersticeAnimation();
            particleInterstice.SetActive(false);
            sceneSwirl.enabled = true;
            sceneSwirl.fadingRadiusIn = 0;
            sceneSwirl.swirlRadius = 0;
            sceneSwirl.fadingRadiusOut = 0.5f;

            intersticeAnimation = DOTween.Sequence();

            // Wall camera bloom is taken over at intensity 0, raised to 1 during the warm-up and
            // to 5 later. MoveFromInterstice brings it back to 0 and disables it.
            wallCameraPostProcessingController.controlBloom = true;
            wallCameraPostProcessingController.enableBloom = true;
            wallCameraPostProcessingController.bloom.bloom.intensity = 0;
            wallCameraPostProcessingController.bloom.bloom.threshold = 0.3f;
            wallCameraPostProcessingController.bloom.bloom.radius = 2;
            wallCameraPostProcessingController.bloom.bloom.softKnee = 1;

            // Captured here as the start of the swirl blend in MoveFromInterstice. If the system
            // changes in between, that blend goes from the old system's tint to the new one's.
            currentColor = ambianceDefinition.SkyboxTint;
            intersticeAnimation.AppendCallback(() =>
            {                
                intersticeReticle.alpha = 1;
                intersticeReticle.GetComponent<Animator>().SetTrigger("restart");
                intersticeReticle.gameObject.SetActive(true);
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Interstice_Warmup);
            });

            // Destination computed when the sequence is built, from the camera pose at that
            // moment.
            Vector3 leaveDestination = systemCamera.transform.localPosition + systemCamera.transform.localRotation * Vector3.forward * leaveDistance;

            intersticeAnimation.AppendInterval(1);
            //warm up
            intersticeAnimation.Append(DOTween.To(t =>
            {
                sceneSwirl.swirlRadius = Mathf.Lerp(0, 0.4f, t);
                sceneSwirl.fadingRadiusOut = Mathf.Lerp(0.5f, 0.25f, t);
                wallCameraPostProcessingController.bloom.bloom.intensity = t * 1;
            }, 0, 1, 0.15f));

            // 1.15 s at this point: the reticle callback, the one-second interval and the 0.15 s
            // warm-up.
            float offsetTimeline = intersticeAnimation.Duration(true);

            //in
            intersticeAnimation.Insert(1.15f, systemCamera.transform.DOLocalMove(leaveDestination, 0.75f));
            intersticeAnimation.Insert(1, wallCamera.ReferenceCamera.DOShakePosition(0.75f, 0.2f, 40, 50f));
            intersticeAnimation.Insert(1, charaCamera.ReferenceCamera.DOShakePosition(0.75f, 0.1f, 40, 50f));
            intersticeAnimation.InsertCallback(1, () =>
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Interstice_In);
            });
            intersticeAnimation.InsertCallback(1.15f, () =>
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Interstice_Speed);
            });
            
            // Reference point of 1.4 s. The particles start 0.15 s before it, and the
            // field-of-view widening and bright swirl start 0.15 s after it, at 1.55 s.
            offsetTimeline += 0.25f;
            const float particleOffsetBeforeFade = 0.15f;
            intersticeAnimation.InsertCallback(offsetTimeline - particleOffsetBeforeFade, () =>
            {
                Vector3 pos = systemCamera.transform.localPosition + systemCamera.transform.localRotation * Vector3.forward * 15000;
                particleInterstice.transform.localPosition = pos;
                particleInterstice.SetActive(true);
                particleInterstice.GetComponent<ParticleSystem>().Play();
            });
            
            //POV looseness
            intersticeAnimation.Insert(offsetTimeline + particleOffsetBeforeFade, DOTween.To(t =>
            {
                systemCamera.FieldOfView = Mathf.Lerp(systemCamera.OriginalTargetFOV, 100, t);
            }, 0, 1, 0.25f));
            
            float brightEndDuration = 0.75f;
            intersticeAnimation.Insert(offsetTimeline + particleOffsetBeforeFade, DOTween.To(t =>
            {
                sceneSwirl.swirlRadius = Mathf.Lerp(0.4f, 2, t);
                sceneSwirl.swirlColor = Color.Lerp(Color.white, currentColor, t);
                wallCameraPostProcessingController.bloom.bloom.intensity = 1 + t * 4;
            }, 0, 1, brightEndDuration).SetEase(Ease.OutCirc));

            // Reticle fades out and grows to 1.5 from 1.15 to 1.4 s, just before the particles
            // appear.
            intersticeAnimation.Insert(offsetTimeline - 0.25f, DOTweenModuleUI.DOFade(intersticeReticle, 0, 0.25f));
            intersticeAnimation.Insert(offsetTimeline - 0.25f, intersticeReticle.transform.DOScale(1.5f, 0.25f));
            intersticeAnimation.AppendCallback(() =>
            {
                //restore reticle
                intersticeReticle.transform.localScale = Vector3.one;
                
                HideFrontObject();
            });

            if (_callback != null)
            {
                offsetTimeline = intersticeAnimation.Duration(true);
                // Placing the callback travelDuration after the current end lengthens the sequence
                // by that much.
                intersticeAnimation.InsertCallback(offsetTimeline + travelDuration, () => _callback());
            }
        }

        /// <summary>
        /// Context-menu hook that starts MoveFromInterstice after 3 seconds of unscaled time.
        /// </summary>
        [ContextMenu("move from interstice")]
        public void FromInterstice()
        {
            DOVirtual.DelayedCall(3, () => MoveFromInterstice(), true);
        }


        /// <summary>
        /// Because the interstice travel can take place when the space is instantied, the context can be invalid
        /// </summary>
        public void MoveFromInterstice(UnityAction _callback = null)
        {
            // Runs only after MoveIntoInterstice has set inInterstice. The swirl restarts at
            // radius 2, where the jump-in left it. A one-second sequence blends its color from the
            // captured tint to the current skybox tint and then to white, opens the fade radius
            // while wall bloom falls from 5 to 0, and returns the field of view from 100 to its
            // target in the first 0.25 s. At 1 s the effects are switched off, the music reset is
            // requested and _callback runs; inInterstice clears on completion.
            if (!inInterstice)
            {
                return;
            }
            
            CleanIntersticeAnimation();
            intersticeAnimation = DOTween.Sequence();
            
            sceneSwirl.fadingRadiusIn = 0;
            sceneSwirl.swirlRadius = 2f;
            sceneSwirl.fadingRadiusOut = 1;
            
            intersticeAnimation.AppendCallback(() =>
            {
                particleInterstice.SetActive(true);
                particleInterstice.GetComponent<ParticleSystem>().Play();
                                        
                // Particles are placed 25000 units ahead in world space and stop emitting right
                // away, so only the particles already alive play out.
                Vector3 pos = systemCamera.transform.localPosition + systemCamera.transform.localRotation * Vector3.forward * 25000;
                particleInterstice.transform.position = pos;
                particleInterstice.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
                
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Interstice_Out);
            });
            
            intersticeAnimation.Insert(0, DOTween.To(t =>
            {
                // ambianceDefinition is read every frame, so the blend targets the system that is
                // current at that time.
                sceneSwirl.swirlColor = Color.Lerp(currentColor, ambianceDefinition.SkyboxTint, t);
            }, 0, 1, 0.5f));
            intersticeAnimation.Insert(0.5f, DOTween.To(t =>
            {
                sceneSwirl.swirlColor = Color.Lerp(ambianceDefinition.SkyboxTint, Color.white, t);
            }, 0, 1, 0.5f));
            
            //Zooming out
            intersticeAnimation.Insert(0, DOTween.To(t =>
            {
                sceneSwirl.fadingRadiusIn = Mathf.Lerp(0, 1, t);
                wallCameraPostProcessingController.bloom.bloom.intensity = (1 - t) * 5;

            }, 0, 1, 1).SetEase(Ease.OutCubic));
            
            //unPov
            intersticeAnimation.Insert(0, DOTween.To(t =>
            {
                systemCamera.FieldOfView = Mathf.Lerp(100, systemCamera.OriginalTargetFOV, t);

            }, 0, 1, 0.25f));

            intersticeAnimation.AppendCallback(() =>
            {               
                sceneSwirl.enabled = false;
                wallCameraPostProcessingController.bloom.bloom.intensity = 0;
                wallCameraPostProcessingController.enableBloom = false;
                sceneSwirl.swirlRadius = 0;
                
                CommandCenterController.Instance.TryResetMusicAtMove();
            });

            if(_callback != null)
            {
                float offsetTimeline = intersticeAnimation.Duration(true);
                intersticeAnimation.InsertCallback(offsetTimeline, () => _callback());
            }
            
            intersticeAnimation.OnComplete(() =>
            {
                inInterstice = false;
            });
        }

        /// <summary>
        /// Picks the sun or planet folder fly-in by the same rule as MoveToOpeningFolderAnchor, and
        /// returns the sequence so callers can chain onto it or wait for it.
        /// </summary>
        public Sequence MoveIntoFolder()
        {
            if (sunReplacementPrefabHolder.gameObject.activeSelf)
            {
                return MoveIntoSunFolder();
            }
            else
            {
                return MoveIntoPlanetFolder();
            }
        }
        
        public Sequence MoveIntoSunFolder()
        {
            return MoveIntoFolder(spaceCameraSunFolderOpeningPosition, spaceCameraIntoSunFolderPosition);
        }
        
        public Sequence MoveIntoPlanetFolder()
        {
            return MoveIntoFolder(spaceCameraPlanetFolderOpeningPosition, spaceCameraIntoPlanetFolderPosition);
        }
        
        /// <summary>
        /// Flies the camera from the opening pose into the folder. It turns toward the folder from
        /// 0 to 1 s, with particles and sound at 0.9 s, then shakes hard from 1 to 2 s while the
        /// field of view goes to 60. Bloom ramps from 1.8 s. The move into the folder runs from 2
        /// to 2.4 s, with a 90 degree roll to 2.5 s and the field of view jumping to 179 at 2.4 s.
        /// A 0.45 s hold follows, for 3.25 s in total. The turn starts from _beforeTransform's
        /// rotation, so the camera should already be at that pose.
        /// </summary>
        public Sequence MoveIntoFolder(Transform _beforeTransform, Transform _intoFolderTransform)
        {
            CleanTransitionAnimation();
                       
            spaceCameraPostProcessingController.enableBloom = true;
            spaceCameraPostProcessingController.controlBloom = true;
            // Folder particles are placed at the destination before they are switched on at 0.9 s.
            particleFolder.transform.position = _intoFolderTransform.position;

            transitionAnimation = DOTween.Sequence();
            
            //rotate to face folder
            transitionAnimation.Insert(0, DOTween.To(x => { systemCamera.transform.rotation = Quaternion.Slerp(_beforeTransform.rotation, _intoFolderTransform.rotation, x); }, 0, 1, 1).SetEase(Ease.OutCubic));
            transitionAnimation.InsertCallback(0.9f, () =>
            {
                particleFolder.SetActive(true);
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Interstice_In);
            });
            //acceleration
            transitionAnimation.Append(systemCamera.ReferenceCamera.DOShakePosition(1, 100, 40, 50f));
            transitionAnimation.InsertCallback(1.9f, () =>
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Interstice_Speed);
            });
            //fly through folder
            transitionAnimation.Append(systemCamera.transform.DOMove(_intoFolderTransform.position, 0.4f).SetEase(Ease.OutFlash));
            //rotation inside
            transitionAnimation.Insert(2, DOTween.To(x => { systemCamera.transform.rotation = Quaternion.Slerp(_intoFolderTransform.rotation, _intoFolderTransform.rotation * Quaternion.Euler(0, 0, 90), x); }, 0, 1, 0.5f));

            //POV
            transitionAnimation.Insert(1, DOTween.To(x =>
            {
                systemCamera.FieldOfView = x;
            }, systemCamera.OriginalTargetFOV, 60, 1));
            
            //Peaking of POV
            transitionAnimation.Insert(2.4f, DOTween.To(x =>
            {
                systemCamera.FieldOfView = x;
            }, 60, 179, 0.15f));
            
            //Effect  
            transitionAnimation.Insert(1.8f, DOTween.To(x =>
            {
                spaceCameraPostProcessingController.bloom.bloom.intensity = Mathf.Lerp(5, 10, x);
                spaceCameraPostProcessingController.bloom.bloom.threshold = Mathf.Lerp(1, 0, x);
                spaceCameraPostProcessingController.bloom.bloom.radius = Mathf.Lerp(4.64f, 7, x);
            }, 0, 1, 1));
            
            transitionAnimation.AppendInterval(0.45f);

            return transitionAnimation;
        }
        
        /// <summary>
        /// Undoes MoveIntoFolder: hides the folder particles, puts bloom back to the 5, 1 and 4.64
        /// values the folder ramp starts from, and restores the camera's field of view. It then
        /// snaps the camera to the current anchor, which also runs RefreshPOI.
        /// </summary>
        public void ResetFolderEffects()
        {
            particleFolder.SetActive(false);
            spaceCameraPostProcessingController.enableBloom = true;
            spaceCameraPostProcessingController.controlBloom = true;

            spaceCameraPostProcessingController.bloom.bloom.intensity = 5;
            spaceCameraPostProcessingController.bloom.bloom.threshold = 1;
            spaceCameraPostProcessingController.bloom.bloom.radius = 4.64f;

            systemCamera.FieldOfView = systemCamera.OriginalTargetFOV;

            MoveToActualAnchor(true);
        }
        #endregion
        #endregion
    }
}
