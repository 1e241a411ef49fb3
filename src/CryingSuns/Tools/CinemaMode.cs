/*
 * Plays a cinema-mode (black bar) animation by scrubbing an Animator by hand over
 * activationDuration seconds instead of letting it run. The component's state moves from
 * deactivated to activating to activated, then through deactivating back to deactivated. Start
 * sizes the child bars from the screen aspect ratio. ActivateCinemaMode and DeactivateCinemaMode
 * only set the target state, and Update advances the timer, sets the animation's normalized time,
 * and raises the matching event when the transition ends. Start must run first, since it captures
 * the animator state that every later Play call uses.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns.Tools
{
    /// <summary>
    /// Put cinema mode behavior on a Unity Game Object. 
    /// It activation value is driven by this Component.
    /// </summary>
    public class CinemaMode : MonoBehaviour
    {
        #region events
        public event UnityAction OnCinemaModeActivated;
        public event UnityAction OnCinemaModeDeactivated;
        #endregion
        /// <summary>
        /// True as soon as activation starts, not only once the bars are fully in.
        /// </summary>
        public bool IsActivated { get { return cinemaModeState == CinemaModeState.activating || cinemaModeState == CinemaModeState.activated; } }
        public bool IsTransitingBetweenState { get { return cinemaModeState == CinemaModeState.activating || cinemaModeState == CinemaModeState.deactivating; } }

        #region save
        #endregion

        #region editor
        [SerializeField]
        Animator cinemaAnimator;

        /// <summary>
        /// Serialized for inspection, but Start always resets it to deactivated.
        /// </summary>
        [SerializeField]
        CinemaModeState cinemaModeState;

        [SerializeField]
        float activationDuration = 1f;

        [Header("Screen Ratio Adaptation")]
        [SerializeField]
        float maxScreenRatio = 16f / 9f;
        [SerializeField]
        float minScreenRatio = 4f / 3f;
        /// <summary>
        /// Bar heights in the RectTransform's sizeDelta units, used at the two ratio ends and
        /// interpolated in between.
        /// </summary>
        [SerializeField]
        float blackBarSizeAtMaxRatio = 80;
        [SerializeField]
        float blackBarSizeAtMinRatio = 20;
        #endregion

        #region variables
        float currentTimer = 0f;
        /// <summary>
        /// Animator state whose fullPathHash every Play call scrubs; it is captured in Start and
        /// again when an activation begins.
        /// </summary>
        AnimatorStateInfo currentState;
        /// <summary>
        /// Shared by both transitions; the latest Activate or Deactivate call decides whether the
        /// end event fires.
        /// </summary>
        bool launchEventsAfterTransition = true;
        #endregion

        #region mono behavior
        private void Start()
        {
            cinemaModeState = CinemaModeState.deactivated;
            currentState = cinemaAnimator.GetCurrentAnimatorStateInfo(0);
            // Speed 0 freezes the animator, so only the explicit Play calls with a normalized time
            // move the bars.
            cinemaAnimator.speed = 0f;

            float screenRatio = (float)Screen.width / (float)Screen.height;
            // Clamping keeps ratios outside the range at the end values. For example, 1920x1080
            // gives about 1.778 and 80, 1024x768 gives 1.333 and 20, and a 1.5 ratio gives 0.375
            // and 42.5.
            float ratiPercent = Mathf.Clamp01(Mathf.InverseLerp(minScreenRatio, maxScreenRatio, screenRatio));
            float blackBarSize = Mathf.Lerp(blackBarSizeAtMinRatio, blackBarSizeAtMaxRatio, ratiPercent);

            // Passing true includes inactive children, so bars hidden at start are sized too.
            foreach (var image in GetComponentsInChildren<Image>(true))
            {
                RectTransform rect = image.transform as RectTransform;
                Vector2 size = rect.sizeDelta;
                size.y = blackBarSize;
                rect.sizeDelta = size;
            }
        }


        private void Update()
        {
            if (IsTransitingBetweenState)
            {
                currentTimer += Time.deltaTime;
                // Deactivation plays the clip backwards from 1 to 0, and activation plays it
                // forwards from 0 to 1, both over activationDuration.
                if (cinemaModeState == CinemaModeState.deactivating)
                    cinemaAnimator.Play(currentState.fullPathHash, 0, Mathf.Clamp01(1f - currentTimer / activationDuration));
                else if (cinemaModeState == CinemaModeState.activating)
                    cinemaAnimator.Play(currentState.fullPathHash, 0, Mathf.Clamp01(currentTimer / activationDuration));

                if (currentTimer >= activationDuration)
                {
                    if (cinemaModeState == CinemaModeState.deactivating)
                    {
                        cinemaModeState = CinemaModeState.deactivated;
                        if (OnCinemaModeDeactivated != null && launchEventsAfterTransition)
                        {
                            // The exact end pose is replayed only when the event is sent, that is,
                            // when launching is enabled and there is at least one subscriber.
                            cinemaAnimator.Play(currentState.fullPathHash, 0, 0f);
                            OnCinemaModeDeactivated();
                        }
                            
                    }
                    else if (cinemaModeState == CinemaModeState.activating)
                    {
                        cinemaModeState = CinemaModeState.activated;
                        if (OnCinemaModeActivated != null && launchEventsAfterTransition)
                        {
                            cinemaAnimator.Play(currentState.fullPathHash, 0, 1f);
                            OnCinemaModeActivated();
                        }
                            
                    }
                    // Resets only when a transition completes.
                    currentTimer = 0f;
                }
            }
        }
        #endregion

        #region apis
        [ContextMenu("ActivateCinemaMode")]
        public void ActivateCinemaMode(bool _launchEvent = true)
        {
            bool wasActivated = cinemaModeState == CinemaModeState.activating || cinemaModeState == CinemaModeState.activated;
            launchEventsAfterTransition = _launchEvent;
            // Starting from deactivated or deactivating, this begins a fresh activation. When
            // already activating or activated, no transition starts, and the event fires
            // immediately with the bars snapped to the end pose.
            if (!wasActivated)
            {
                currentState = cinemaAnimator.GetCurrentAnimatorStateInfo(0);
                cinemaAnimator.speed = 0f;
                cinemaModeState = CinemaModeState.activating;
            }
            else
            {
                if (OnCinemaModeActivated != null && launchEventsAfterTransition)
                {
                    cinemaAnimator.Play(currentState.fullPathHash, 0, 1f);
                    OnCinemaModeActivated();
                }
                    
            }
        }

        [ContextMenu("DeactivateCinemaMode")]
        public void DeactivateCinemaMode(bool _launchEvent = true)
        {
            bool wasDeactivated = cinemaModeState == CinemaModeState.deactivating || cinemaModeState == CinemaModeState.deactivated;
            launchEventsAfterTransition = _launchEvent;
            if (!wasDeactivated)
            {
                // Keeps the animator state captured at the last activation or in Start, so the
                // same clip is reversed.
                cinemaAnimator.speed = 0f;
                cinemaModeState = CinemaModeState.deactivating;
            }
            else
            {
                // When already deactivated or deactivating, the deactivated event fires at once
                // with the bars snapped to pose 0.
                if (OnCinemaModeDeactivated != null && launchEventsAfterTransition)
                {
                    cinemaAnimator.Play(currentState.fullPathHash, 0, 0f);
                    OnCinemaModeDeactivated();
                }
                    
            }
        }
        #endregion
    }
}
