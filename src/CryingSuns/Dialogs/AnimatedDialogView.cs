/*
 * Displays a dialog entry whose appearance and disappearance are driven by an Animator. Show
 * activates the object and fires the show trigger. The shown event is dispatched later, when the
 * animator state behaviour reports that the appearing animation has finished. Hide either fires
 * the hide trigger, or finishes at once when asked to or when the object is inactive.
 * DisappearanceAnimationComplete then deactivates the object and dispatches the hidden event. The
 * speaker name goes into its own label rather than into the dialog text.
 */
using CryingSuns.Events;
using CryingSuns.Rendering.LineWorks;
using CryingSuns.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

#pragma warning disable 0649 // Field is never assigned

namespace CryingSuns.Dialogs {
    [RequireComponent(typeof(Animator))]
    public class AnimatedDialogView : DialogView {
        [Header("Animated Dialog Settings")]
        [SerializeField] private TextMeshProUGUI speakerLabel;
        [SerializeField] private PredefinedColor speakerColor;

        private const string SHOW_TRIGGER = "DialogEntryShow";
        private const string HIDE_TRIGGER = "DialogEntryHide";

        /// <summary>
        /// Looked up on every access rather than cached. RequireComponent on the class keeps the
        /// Animator present, so the lookup is not expected to return null.
        /// </summary>
        private Animator Animator => GetComponent<Animator>();

        /// <summary>
        /// The `true` argument also reaches children that are currently inactive, so line-works
        /// pieces shown later by the animation get the same vertex color as the rest.
        /// </summary>
        private void Start() {
            foreach (LineWorksAnimationController animationCtrl in GetComponentsInChildren<LineWorksAnimationController>(true)) {
                animationCtrl.SetVertexColor(color);
            }

            // The PredefinedColor is assigned straight to the label color, so this depends on that
            // type converting to a Unity Color.
            speakerLabel.color = speakerColor;
        }

        /// <summary>
        /// Moves the speaker name into the dedicated label and returns the text unchanged, so the
        /// body text carries no speaker prefix.
        /// </summary>
        protected override string HandleSpeaker(string _text, DialogModelTextInfo _info) {
            speakerLabel.text = GetSpeakerName(_info);
            return _text;
        }

        public override void Show() {
            gameObject.SetActive(true);
            Visible = true;
            // Visible is set before the animation runs, so code checking it treats the dialog as
            // shown while it is still appearing. The shown event waits for
            // AppearanceAnimationComplete.
            Animator.SetTrigger(SHOW_TRIGGER);
            HandleShowSound();
        }

        /// <summary>
        /// Called from AnimatedDialogViewStateMachineBehaviour once the "Appearing" state has
        /// passed its end.
        /// </summary>
        public void AppearanceAnimationComplete() {
            DispatchShownEvent();
        }

        public override void Hide(bool _instantly = false) {
            Clear();
            CleanBubble(true);
            Visible = false;

            // An inactive GameObject does not update its Animator, so a hide trigger would never
            // reach "Disappearing" and the hidden event would never fire. This branch completes
            // the hide directly instead.
            if (_instantly || !gameObject.activeInHierarchy) {
                DisappearanceAnimationComplete();
            }
            else {
                Animator.SetTrigger(HIDE_TRIGGER);
                HandleHideSound();
            }
        }

        /// <summary>
        /// Reached either from the "Disappearing" state exit or directly from Hide. Zeroing the
        /// CanvasGroup alpha, when one exists, leaves the view invisible before the next Show
        /// animation starts.
        /// </summary>
        public virtual void DisappearanceAnimationComplete() {
            CanvasGroup cg = GetComponent<CanvasGroup>();
            if (cg != null) {
                cg.alpha = 0;
            }

            gameObject.SetActive(false);
            DispatchHiddenEvent();
        }
    }
}
