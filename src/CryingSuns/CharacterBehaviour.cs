/*
 * Drives a character built from Spine skeletons on its direct children: it plays named animations
 * on every active part and reports pointer hover and clicks. Init runs once, from Start or from an
 * earlier caller. It gathers the skeletons, checks whether any active part has an animation
 * starting with gimmick, arms a random timer and starts Idle. Update counts the timer down and
 * plays a gimmick when one is allowed. TryPlayAnimation resolves aliases and numbered variants,
 * sets the animation on each part that has it, and hooks the first matching part's Complete event
 * to end the gimmick or report the finished attitude and fall back to Idle. The inGimmick flag is
 * shared by these paths and pauses the timer while it is set.
 */
using Spine;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;
using System;

namespace CryingSuns {
 
    public class CharacterBehaviour : MonoBehaviour, IDefinitionSubItem, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {
        public enum NamedAnimation { Idle, Gimmick, Talk }
        
        /// <summary>
        /// Triggered when the character pointer enter the character view
        /// </summary>
        public UnityAction<CharacterBehaviour> OnCharacterPointerEntered;
        
        /// <summary>
        /// Triggered when the character pointer has exited from the character view
        /// </summary>
        public UnityAction<CharacterBehaviour> OnCharacterPointerExited;
        
        /// <summary>
        /// callback of character
        /// </summary>
        public UnityAction<CharacterBehaviour> OnCharacterSelected;
        
        /// <summary>
        /// Raised with the animation name when a non-gimmick animation, Idle included, completes
        /// its first loop; invoked only when not null.
        /// </summary>
        public UnityAction<CharacterBehaviour, string> OnAttitudeCompleted;

        // Gimmick animations management 
        public const float ANIMATION_GIMMICK_DELAY_MIN = 10;
        /// <summary>
        /// A new gimmick delay is drawn uniformly between the two bounds, so a gimmick fires after
        /// 10 to 20 seconds of time in which gimmicks are allowed.
        /// </summary>
        public const float ANIMATION_GIMMICK_DELAY_MAX = 20;
        /// <summary>
        /// Matched case-insensitively as a prefix, so gimmick, Gimmick_1 and GIMMICKwave all count
        /// in CheckGimmickPresence.
        /// </summary>
        private const string GIMMICK_ANIM_NAME = "gimmick";

        /// <summary>
        /// Holds every Spine part found on a direct child, SkeletonGraphic parts first and then
        /// SkeletonAnimation parts; inactive parts are kept here and filtered when used.
        /// </summary>
        private List<IAnimationStateComponent> spineSkeletons = new List<IAnimationStateComponent>();

        // /!\ We need to share the filled list of ISkeletonComponent with the CharacterMoodPlayableBehaviours
        protected List<ISkeletonComponent> skeletonDataAssetComponents = new List<ISkeletonComponent>();

        /// <summary>
        /// Decided once in Init; when false, the timer never fires and TryPlayAnimation refuses the
        /// exact name Gimmick.
        /// </summary>
        protected bool HasGimmick { get; private set; }
        /// <summary>
        /// Seconds left before the next automatic gimmick; it only decreases while IsGimmickAllowed
        /// holds.
        /// </summary>
        private float gimmickTimer;
        /// <summary>
        /// Set by PlayGimmick and cleared when the gimmick completes or another animation is
        /// started; while it is set the timer is frozen.
        /// </summary>
        protected bool inGimmick;

        private bool isClickable;
        /// <summary>
        /// Set in Start: true outside confined mode, or inside it only when the command center and
        /// its system view controller exist; it gates the exploration-event block in
        /// IsGimmickAllowed.
        /// </summary>
        bool currentBuildCanForbidGimmick;

        [SerializeField] private Collider2D mouseDetector;

        [SerializeField] private Transform talkingAnchor;

        /// <summary>
        /// When set, automatic gimmicks never fire, though PlayGimmick can still be called
        /// directly.
        /// </summary>
        [SerializeField] private bool disallowGimmick;

        /// <summary>
        /// When set, Init hides the character's enabled mesh renderers until the end of the frame
        /// in which it runs.
        /// </summary>
        [SerializeField] private bool disableRenderersForFirstFrame;

        /// <summary>
        /// Maps a requested name to the animation actually played; the first entry whose eventName
        /// equals the request wins.
        /// </summary>
        [Serializable]
        private struct TriggerAlias {
            public string eventName;
            public string animationName;
        }

        [Header("Triggers")]
        [SerializeField] private TriggerAlias[] triggerAliases;

        [Header("Events")]
        [SerializeField] private UnityEvent gimmickStartedEvent;
        [SerializeField] private UnityEvent gimmickEndedEvent;

        /// <summary>
        /// regex to detect a suffix of the form _0, _1, _2, etc
        /// </summary>
        private static Regex animationSuffixRegex = new Regex("_\\d+$");

        public Transform TalkingAnchor => talkingAnchor;

        public IEnumerable<ISkeletonComponent> SpineSkeletonDataAssetComponents => skeletonDataAssetComponents;

        /// <summary>
        /// Retrieves all Spine components among the children of the character and
        /// adds them to the spineSkeletons and skeletonDataAssetComponents lists.
        /// It is useful to reduce the number of GetComponent calls as it reduces the GC alloc
        /// </summary>
        public virtual void InitSpineSkeletons(bool _includeInactiveGameObjects = true) { 
            // Only this list is cleared here; InitSkeletonDataAssetComponents clears its own list,
            // so calling this again rebuilds both without duplicates.
            spineSkeletons.Clear();

            InitWithCanvasSpineSkeletons(_includeInactiveGameObjects);
            InitWithNonCanvasSpineSkeletons(_includeInactiveGameObjects);
            // Must run after both searches because it filters the freshly filled spineSkeletons
            // list.
            InitSkeletonDataAssetComponents();
        }


        private void InitWithCanvasSpineSkeletons(bool _includeInactiveGameObjects) {
            AddComponentsInDirectChildren<SkeletonGraphic, IAnimationStateComponent>(spineSkeletons, _includeInactiveGameObjects);
        }

        private void InitWithNonCanvasSpineSkeletons(bool _includeInactiveGameObjects) {
            AddComponentsInDirectChildren<SkeletonAnimation, IAnimationStateComponent>(spineSkeletons, _includeInactiveGameObjects);
        }

        private void InitSkeletonDataAssetComponents() {
            skeletonDataAssetComponents.Clear();
            foreach(IAnimationStateComponent spineSkeleton in spineSkeletons) {
                // Only parts whose own GameObject is active at this moment are shared, so a part
                // activated later is missing until InitSpineSkeletons runs again.
                if(((MonoBehaviour)spineSkeleton).gameObject.activeSelf) {
                    ISkeletonComponent sdAssetComponent = spineSkeleton as ISkeletonComponent;
                    if(sdAssetComponent != null) {
                        skeletonDataAssetComponents.Add(sdAssetComponent);
                    }
                }
            }
        }

        /// <summary>
        /// Looks only at the immediate children of this transform and takes at most one T per
        /// child. It appends to the given list without clearing it, and T must convert to the
        /// list's element type V.
        /// </summary>
        protected void AddComponentsInDirectChildren<T,V>(List<V> _list, bool _includeInactiveGameObjects) where T : V {
            foreach (Transform child in transform) {
                if (!_includeInactiveGameObjects && !child.gameObject.activeSelf) {
                    continue;
                }
                T component = child.GetComponent<T>();
                if (component != null) {
                    _list.Add(component);
                }
            }
        }

        private void Start() {                        
            currentBuildCanForbidGimmick = !RootScene.GameInConfinedMode || (CommandCenterView.Instance != null && CommandCenterView.Instance.SystemViewController != null);
            Init();  
        }

   

        bool initialized = false;
        /// <summary>
        /// Guarded by initialized, so the first call does all the work and later calls do nothing,
        /// whatever flag they pass.
        /// </summary>
        public void Init(bool _includeInactiveGameObjects = true) {
            if(!initialized) {
                InitSpineSkeletons(_includeInactiveGameObjects);
                HasGimmick = CheckGimmickPresence();
                // The timer is armed before Idle starts, so the first gimmick waits a full random
                // delay.
                ResetGimmickTimer();
                TryPlayAnimation(NamedAnimation.Idle.ToString());
                initialized = true;
                if(disableRenderersForFirstFrame) {
                    MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>(true);
                    for(int i = 0; i < meshRenderers.Length; ++i) {
                        // Renderers already disabled are nulled out so the coroutine does not
                        // switch on something meant to stay off; the array then holds only the
                        // renderers hidden here.
                        if(meshRenderers[i].enabled) {
                            meshRenderers[i].enabled = false;
                            // keep reference for next frame
                        } else {
                            meshRenderers[i] = null; // skip
                        }
                    }

                    StartCoroutine(ReenableRenderersAfterOneFrame(meshRenderers));
                }
            }
        }

        /// <summary>
        /// WaitForEndOfFrame resumes after the current frame has rendered, so the hidden renderers
        /// miss the frame in which Init ran; null slots are skipped.
        /// </summary>
        IEnumerator ReenableRenderersAfterOneFrame(MeshRenderer[] _renderers) {            
            yield return new WaitForEndOfFrame();
            foreach(MeshRenderer meshRenderer in _renderers) {
                if(meshRenderer != null) {
                    meshRenderer.enabled = true;
                }
            }
        }

        private void ResetGimmickTimer() {
            // The float overload of Random.Range is used, so any value from 10 to 20 seconds is
            // possible, e.g. 13.7.
            gimmickTimer = UnityEngine.Random.Range(ANIMATION_GIMMICK_DELAY_MIN, ANIMATION_GIMMICK_DELAY_MAX);
        }

        private void UpdateGimmickTimer() {
            // While gimmicks are not allowed, the timer is neither decreased nor reset, so a
            // blocked countdown resumes where it stopped.
            if(IsGimmickAllowed()) {
                gimmickTimer -= Time.deltaTime;
                if(gimmickTimer <= 0f) {
                    // PlayGimmick sets inGimmick, which stops the countdown, so the fresh delay
                    // drawn next only starts counting once the gimmick has ended.
                    PlayGimmick();
                    ResetGimmickTimer();
                }
            }
        }

        private void Update() {
            UpdateGimmickTimer();    
        }

        private bool IsGimmickAllowed() {
            // Gimmicks are blocked only when all of these hold: the main scene is Exploration,
            // Expedition or Navigation; currentBuildCanForbidGimmick is true; the command center
            // and its system view controller exist; and the exploration controller reports
            // EventInProgress.
            bool isExplorarionBlocked = (GameState.MainScene == SceneName.Exploration || GameState.MainScene == SceneName.Expedition || GameState.MainScene == SceneName.Navigation) && currentBuildCanForbidGimmick && CommandCenterView.Instance != null && CommandCenterView.Instance.SystemViewController && CommandCenterView.Instance.SystemViewController.explorationControllerBehaviour.CurrentStateStr == "EventInProgress";
            return HasGimmick && !inGimmick && !disallowGimmick && !isExplorarionBlocked;
        }

        /// <summary>
        /// Returns true as soon as any active part's skeleton data has an animation whose name
        /// starts with gimmick, ignoring case. It returns false when no part qualifies or the list
        /// is empty.
        /// </summary>
        protected virtual bool CheckGimmickPresence() {
            foreach(IAnimationStateComponent spineSkeleton in spineSkeletons) {
                ISkeletonComponent sdAssetComponent = (ISkeletonComponent)spineSkeleton;
                if(((MonoBehaviour)sdAssetComponent).gameObject.activeSelf) {
                    SkeletonData skeletonData = sdAssetComponent.SkeletonDataAsset.GetSkeletonData(true);
                    foreach(Spine.Animation animation in skeletonData.Animations) {
                        if(animation.Name.StartsWith(GIMMICK_ANIM_NAME, true, CultureInfo.InvariantCulture)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private void EnsureSkeletonIsInitialized(IAnimationStateComponent _skeleton) {
            // Initializes a part that is not yet valid, so its AnimationState can be read and set
            // even before the component has set itself up; other component types are left
            // untouched.
            if(_skeleton is SkeletonGraphic) {
                SkeletonGraphic skeleton = _skeleton as SkeletonGraphic;
                if(!skeleton.IsValid) {
                    skeleton.Initialize(false);
                }
            } else if(_skeleton is SkeletonAnimation) {
                SkeletonAnimation skeleton = _skeleton as SkeletonAnimation;
                if(!skeleton.valid) {
                    skeleton.Initialize(false);
                }
            }
        }

        // ====================== ANIMATIONS ==============================

        [ContextMenu("PlayIdle")]
        public void PlayIdle() {
            TryPlayAnimation(NamedAnimation.Idle.ToString());
        }

        public void PlayGimmick() {
            // The flag is raised and the start event fired before the animation is tried;
            // TryPlayAnimation and OnGimmickCompletedCb are the paths that later clear it.
            inGimmick = true;        
            NotifyGimmickStarted();
            TryPlayAnimation(NamedAnimation.Gimmick.ToString());
        }

        public void PlayTalk() {
            TryPlayAnimation(NamedAnimation.Talk.ToString());
        }

        /// <summary>
        /// Searches the serialized aliases in order; an unmatched name comes back unchanged.
        /// </summary>
        private string FindAnimationAlias(string _rawAnimationName) {
            foreach(TriggerAlias alias in triggerAliases) {
                if(alias.eventName == _rawAnimationName) {
                    return alias.animationName;
                }
            }
            return _rawAnimationName;
        }

        /// <summary>
        /// Resolves the alias first. When randomness is requested and at least one part exists, it
        /// scans only the first part's skeleton data for names that start with the resolved name,
        /// ignoring case, and continue with nothing or a _digits suffix. Example: for Talk with
        /// Talk, Talk_1, talk_2 and TalkLoud, the first three match and one of them is picked at
        /// random.
        /// </summary>
        protected string GetAnimationName(string _animationName, bool _useRandomAnimation) {            
            string animationName = FindAnimationAlias(_animationName);
            List<string> matchingAnimations = new List<string>();
            if(spineSkeletons.Count > 0 && _useRandomAnimation) {
                ISkeletonComponent sdAssetComponent = spineSkeletons[0] as ISkeletonComponent;
                if(sdAssetComponent != null) {
                    
                    SkeletonData skeletonData = sdAssetComponent.SkeletonDataAsset.GetSkeletonData(true);
                    foreach(Spine.Animation animation in skeletonData.Animations) {
                        if(animation.Name.StartsWith(animationName, true, CultureInfo.InvariantCulture)) {
                            string namedSuffixCandidate = animation.Name.Substring(animationName.Length);
                            bool suffixFound = !string.IsNullOrEmpty(namedSuffixCandidate) && animationSuffixRegex.IsMatch(namedSuffixCandidate);
                            if(string.IsNullOrEmpty(namedSuffixCandidate) || suffixFound) {
                                matchingAnimations.Add(animation.Name);
                            }
                        }
                    }
                }
                if (matchingAnimations.Count > 0) {
                    // The integer overload of Random.Range excludes its upper bound, so the index
                    // runs from 0 to Count - 1; with no match, the resolved name is kept.
                    animationName = matchingAnimations[Mathf.RoundToInt(UnityEngine.Random.Range(0,matchingAnimations.Count))];
                }
            }
            return animationName;
        }

        /// <summary>
        /// Attempt to play the passed named animation on all registered character parts
        /// </summary>
        /// <param name="_animationName"></param>
        /// <param name="_useRandomAnimation"></param>
        /// <returns>True if the animation could be started on atleast one character part.</returns>
        public virtual bool TryPlayAnimation(string _animationName, bool _useRandomAnimation = true) {
            _animationName = GetAnimationName(_animationName, _useRandomAnimation);
            Spine.AnimationState firstFoundAnimationState = null;

            // Only the exact name Gimmick is refused here when HasGimmick is false; the check runs
            // after alias and variant resolution.
            if(_animationName == NamedAnimation.Gimmick.ToString() && !HasGimmick) {
                return false;
            }

            // Every active part whose skeleton has an animation with exactly this case-sensitive
            // name loops it on track 0, replacing what that track played. The state of the first
            // such part is kept to watch for completion.
            foreach(IAnimationStateComponent spineSkeleton in spineSkeletons) {
                if(((MonoBehaviour)spineSkeleton).gameObject.activeSelf) {           
                    EnsureSkeletonIsInitialized(spineSkeleton);
                    foreach(Spine.Animation animation in spineSkeleton.AnimationState.Data.SkeletonData.Animations) {
                        if(animation.Name == _animationName) {
                            if(firstFoundAnimationState == null) {
                                firstFoundAnimationState = spineSkeleton.AnimationState;
                            }
                            spineSkeleton.AnimationState.SetAnimation(0, _animationName, true);
                        }
                    }
                }
            }

            bool startsGimmick = _animationName.StartsWith(NamedAnimation.Gimmick.ToString(), true, CultureInfo.InvariantCulture);
            // A non-gimmick animation that actually started interrupts a running gimmick, so the
            // flag is cleared and the end event fired here rather than on completion.
            if(firstFoundAnimationState != null && inGimmick && !startsGimmick) {
                inGimmick = false;
                NotifyGimmickEnded();
            }

            // Completion is handled when something played, and also when a gimmick was requested
            // but no part had it, so the gimmick state still ends.
            if(firstFoundAnimationState != null || startsGimmick) {
                // In the second case the assertion reports the missing animation, and the else
                // branch below finishes the request at once.
                UnityEngine.Assertions.Assert.IsNotNull(firstFoundAnimationState, string.Format("Animation {0} was not found in character {1}", _animationName, gameObject.name));

                bool isGimmick = _animationName.StartsWith(NamedAnimation.Gimmick.ToString(), true, CultureInfo.InvariantCulture);

                if(firstFoundAnimationState != null) {
                    // The handler removes itself on the first Complete of this animation, which
                    // for a looping entry is the end of its first loop; Complete events for other
                    // animations on that state are ignored.
                    Spine.AnimationState.TrackEntryDelegate onAnimationComplete = null;
                    if(isGimmick) {
                        if(spineSkeletons.Count > 0) {
                            onAnimationComplete = delegate (TrackEntry _entryCompleted) {
                                if(_entryCompleted.Animation.Name == _animationName) {
                                    firstFoundAnimationState.Complete -= onAnimationComplete;
                                    // Ends the gimmick, which also returns the character to Idle.
                                    OnGimmickCompletedCb();
                                }
                            };
                            firstFoundAnimationState.Complete += onAnimationComplete;
                        }                       
                    } else {
                        onAnimationComplete = delegate (TrackEntry _entryCompleted) {
                            if (_entryCompleted.Animation.Name == _animationName) {
                                firstFoundAnimationState.Complete -= onAnimationComplete;
                                // Reports the finished attitude, then falls back to Idle unless
                                // the name was exactly Idle.
                                NotifyAttitudeCompleted(_animationName);
                            }
                        };
                        firstFoundAnimationState.Complete += onAnimationComplete;
                    }
                } else {
                    if(isGimmick) {
                        OnGimmickCompletedCb();
                    } else {
                        NotifyAttitudeCompleted(_animationName);
                    }
                }
            }
            // True when at least one active part had the animation, even while its completion
            // handler is still pending.
            return firstFoundAnimationState != null;
        }

        public virtual void ResetAllAnimTrigger() {
            
        }

        public virtual bool TriggerEvent(string _eventName, bool _addTriggerPrefix = true) {
            // The alias is resolved here, and TryPlayAnimation resolves once more on the result.
            string animationName = FindAnimationAlias(_eventName);
            return TryPlayAnimation(animationName);
        }

        void OnSpineGimmickCompletedCb(TrackEntry _entry) {
            OnGimmickCompletedCb();
        }

        public virtual void OnGimmickCompletedCb() {
            // The inGimmick guard turns repeated or late completion calls into no-ops, so the end
            // event and the return to Idle happen once per gimmick.
            if(inGimmick) {
                inGimmick = false;   
                NotifyGimmickEnded();
                PlayIdle();
            }
        }

        protected void NotifyGimmickStarted() {
            gimmickStartedEvent.Invoke();
        }

        protected void NotifyGimmickEnded() {
            gimmickEndedEvent.Invoke();
        }

        public void NotifyAttitudeCompleted(string _attitude) {
            // Listeners run before the fall back to Idle, so an animation a listener starts is
            // replaced by PlayIdle unless the attitude was Idle.
            if(OnAttitudeCompleted != null) {
                OnAttitudeCompleted(this, _attitude);
            }

            if(_attitude != NamedAnimation.Idle.ToString()) {
                PlayIdle();
            }
        }

        // ===============================================

        public void EnableSelection(bool _isClickable = false) {
            mouseDetector.enabled = true;
            // isClickable is set only here, so a click is reported only if the last call passed
            // true.
            isClickable = _isClickable;
        }

        public void DisableSelection() {
            // isClickable keeps its value; the next EnableSelection overwrites it.
            mouseDetector.enabled = false;
        }

        #region IPointerEnterHandler - IPointerExitHandler - IPointerClickHandler

        public void OnPointerEnter(PointerEventData eventData) {
            if (OnCharacterPointerEntered != null)
                OnCharacterPointerEntered(this);
        }

        public void OnPointerExit(PointerEventData eventData) {
            if (OnCharacterPointerExited != null)
                OnCharacterPointerExited(this);
        }

        public void OnPointerClick(PointerEventData eventData) {
            // Only left clicks while clickable reach OnCharacterSelected; other buttons are
            // ignored.
            if (eventData.button == PointerEventData.InputButton.Left && isClickable) {
                if (OnCharacterSelected != null)
                    OnCharacterSelected(this);
            }
        }

        #endregion


        public bool IsCanvas()
        {
            // Returns true when this object's transform is a RectTransform, as it is for objects
            // in a UI canvas.
            return transform is RectTransform;
        }
        
        
    }
  
}
