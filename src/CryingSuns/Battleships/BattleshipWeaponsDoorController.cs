using CryingSuns.Fight;
using CryingSuns.Rendering;
using Spine.Unity;
using UnityEngine;
using Spine;
using UnityEngine.Assertions;

namespace CryingSuns.Battleships
{
    /// <summary>
    /// Open and Close only send events to this FSM; its Opening and Closing states drive the
    /// animations.
    /// </summary>
    [RequireComponent(typeof(PlayMakerFSM))]
    public class BattleshipWeaponsDoorController : FsmListenerBehaviour, IDefinitionSubItem
    {
        /// <summary>
        /// Must match animation names in the door skeletons' Spine data, since animations are
        /// looked up by name.
        /// </summary>
        private const string OPEN_ANIMATION_NAME = "Open";
        private const string CLOSE_ANIMATION_NAME = "Close";

        [SerializeField]
        private SkeletonAnimation[] doorsSkeletons;
        [SerializeField]
        private SpriteColorReplacement targetColor;
        [SerializeField]
        private bool isOnWeaponModule;
        
        private WeaponViz weaponViz;
        /// <summary>
        /// Whether this door is on an actual weapon module or not
        /// </summary>
        public bool IsOnWeaponModule => isOnWeaponModule;

        private Dock linkedDock;
        public WeaponViz WeaponViz => weaponViz;
        /// <summary>
        /// The number of animations that have been completed since a new animation has been started
        /// </summary>
        private int animationCompleteCount;

        /// <summary>
        /// Whether the door animation is playing or not
        /// </summary>
        private bool isPlaying = false;
        /// <summary>
        /// Current animation name, for transitions between animations
        /// </summary>
        private string currentAnimationName;

        private bool hasRegisteredThings = false;

        /// <summary>
        /// Skeletons start on the first frame of Open with time frozen until an animation is
        /// played.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            foreach (var _skeleton in doorsSkeletons)
            {
                _skeleton.Initialize(false);
                _skeleton.AnimationName = OPEN_ANIMATION_NAME;
                _skeleton.timeScale = 0;
            }
        }

        /// <summary>
        /// Enabling or disabling always starts the Close animation, so a door that reappears comes
        /// back closed.
        /// </summary>
        private void OnEnable()
        {
            TryRegisterThings();
            SetCurrentAnimation(CLOSE_ANIMATION_NAME);
        }

        private void OnDisable()
        {
            SetCurrentAnimation(CLOSE_ANIMATION_NAME);
        }

        private void TryRegisterThings()
        {
            // Subscribes only while active and linked to a dock; the flag keeps repeated calls
            // from subscribing twice. A door linked while inactive subscribes on its next
            // OnEnable.
            if (gameObject.activeInHierarchy && linkedDock != null && !hasRegisteredThings)
            {
                linkedDock.OnStateChanged += OnStateChangedCb;
                linkedDock.OnDeployableChanged += OnWeaponChangedCb;
                hasRegisteredThings = true;
                if (!RegisterOnAwake)
                {
                    RegisterToFsm();
                }
                foreach (var _skeleton in doorsSkeletons)
                {
                    _skeleton.AnimationName = OPEN_ANIMATION_NAME;
                    _skeleton.timeScale = 0;
                    // Complete fires once per skeleton, and OnTrackEntryComplete counts the calls.
                    _skeleton.state.Complete += OnTrackEntryComplete;
                }
            }
        }

        /// <summary>
        /// Called only from Init and OnDestroy, so subscriptions stay in place while the object is
        /// disabled.
        /// </summary>
        private void UnRegisterThings()
        {
            if (hasRegisteredThings)
            {
                if (linkedDock != null)
                {
                    linkedDock.OnStateChanged -= OnStateChangedCb;
                    linkedDock.OnDeployableChanged -= OnWeaponChangedCb;
                }

                foreach (var _skeleton in doorsSkeletons)
                {
                    _skeleton.state.Complete -= OnTrackEntryComplete;
                }

                hasRegisteredThings = false;
            }
        }

        public void SetDoorColor(Color _color)
        {
            targetColor.MinColor = _color;
        }
        
        /// <summary>
        /// Set the target dock
        /// </summary>
        public void Init(Dock _dock)
        {
            // Unsubscribes from the old dock before relinking. It then syncs weapon and door state
            // at once, so a dock that is already deploying opens.
            UnRegisterThings();
            linkedDock = _dock;
            TryRegisterThings();
            RefreshWeaponViz();
            RefreshOpenState();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnRegisterThings();
        }

        private void OnWeaponChangedCb(Dock _dock, AbstractDeployable _previous, AbstractDeployable _current)
        {
            RefreshWeaponViz();
        }

        protected void RefreshWeaponViz()
        {
            Assert.IsTrue(linkedDock.CurrentDeployable is DeployableWeapon || linkedDock.CurrentDeployable == null);
            
            DeployableWeapon _weapon = linkedDock.CurrentDeployable as DeployableWeapon;

            // Unity's bool operator treats a destroyed viz as false. Destroy is deferred to the
            // end of the frame, so the old and new viz exist together briefly.
            if (weaponViz)
            {
                Destroy(weaponViz.gameObject);
            }

            if (_weapon != null)
            {
                // Parented to the door's parent, not the door, at the door's world position; its
                // rotation then matches the parent.
                weaponViz = Instantiate(_weapon.WeaponViz, transform.position, Quaternion.identity, transform.parent);
                weaponViz.transform.localRotation = Quaternion.identity;
                weaponViz.InitUponWeaponLoad(linkedDock);
            }
        }

        protected void OnStateChangedCb(ModelState<DockState> _model, DockState _fromState, DockState _toState)
        {
            RefreshOpenState();
        }

        protected void RefreshOpenState()
        {
            // Only deploying and undeploying move the door; any other state leaves it as it is.
            bool _needsToClose = linkedDock.State == DockState.undeploying;
            bool _needsToOpen =  linkedDock.State == DockState.deploying;

            if (_needsToClose)
            {
                Close();
            }
            else if (_needsToOpen)
            {
                Open();
            }
        }

        [ContextMenu("Open Door")]
        public void Open()
        {
            // Event names must match transitions in the PlayMaker FSM.
            FiniteStateMachine.Event("openDoor");
        }

        [ContextMenu("Close Door")]
        public void Close()
        {
            FiniteStateMachine.Event("closeDoor");
        }

        [FsmListenerMethod("Opening", FsmListenerPhase.OnEntered)]
        protected void OnOpeningEntered(FsmListenerPhase _phase, string _state, string _fromState)
        {
            SetCurrentAnimation(OPEN_ANIMATION_NAME);
        }

        [FsmListenerMethod("Closing", FsmListenerPhase.OnEntered)]
        protected void OnClosingEntered(FsmListenerPhase _phase, string _state, string _fromState)
        {
            SetCurrentAnimation(CLOSE_ANIMATION_NAME);
        }

        /// <summary>
        /// Set the current animation, if two animations are playing at the same time - in particular open and close - we
        /// need to make the transition as smooth as possible, so we find the current play time and then play the end of
        /// the proper animation 
        /// </summary>
        /// <param name="_animationName">The animation name to set as current on the door</param>
        private void SetCurrentAnimation(string _animationName)
        {
            currentAnimationName = _animationName;

            PlayAnimation(_animationName);
        }

        /// <summary>
        /// Play the given animation on the Spine skeleton object, having first calculated how long the current
        /// animation has to go before completing and set the track time to the matching end for the new animation
        /// </summary>
        /// <param name="_animationName">The animation name to play on the door</param>
        private void PlayAnimation(string _animationName)
        {
            // Reset so that completions from an interrupted animation don't count towards the new
            // one.
            animationCompleteCount = 0;
            float _timeBeforeAnimationComplete = 0;
            foreach (var _skeleton in doorsSkeletons)
            {
                // On a mid-animation switch, the new animation starts at the time the current one
                // had left. Example: with 1.0 s animations interrupted at 0.3 s, the new one
                // starts at 0.7 s.
                if (isPlaying)
                {
                    float _currentTime = _skeleton.state.GetCurrent(0).TrackTime;
                     _timeBeforeAnimationComplete = _skeleton.Skeleton.Data.FindAnimation(currentAnimationName).Duration - _currentTime;
                }

                _skeleton.AnimationName = _animationName;
                _skeleton.timeScale = 1;
                if (isPlaying)
                {
                    Spine.Animation _to = _skeleton.Skeleton.Data.FindAnimation(_animationName);
                    TrackEntry _trackEntry = _skeleton.state.SetAnimation(0, _to, false);
                    _trackEntry.TrackTime = _timeBeforeAnimationComplete;
                }
            }

            // Stays true until every skeleton reports completion.
            isPlaying = true;
        }

        /// <summary>
        /// Callback when one of the door's Spine animation has completed. We need all the animations for a given state
        /// to be complete before we send the new event thru the FSM
        /// </summary>
        /// <param name="_trackEntry"></param>
        private void OnTrackEntryComplete(TrackEntry _trackEntry)
        {
            animationCompleteCount++;

            // The FSM gets one animationComplete, and only after all skeletons have finished.
            if (animationCompleteCount == doorsSkeletons.Length)
            {
                isPlaying = false;
                FiniteStateMachine.Event("animationComplete");
            }
        }
    }
}
