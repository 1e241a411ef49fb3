using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;

namespace CryingSuns
{
    /// <summary>
    /// A MonoBehaviour allowing to manage the display of in-game button both for the title and in-game screens.
    /// </summary>
    public class MenuButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        #region INSPECTOR FIELDS (title screen only)

        /// <summary>
        /// The button to manage.
        /// </summary>
        [SerializeField] private Button menuButton = default;

        #endregion //INSPECTOR FIELDS (title screen only)

        #region PRIVATE ATTRIBUTES

        /// <summary>
        /// The current menu button tween.
        /// </summary>
        private Tween buttonTweening;

        #endregion //PRIVATE ATTRIBUTES

        [SerializeField] private Transform hiddenAnchor;
        [SerializeField] private Transform shownAnchor;

        #region BUILT-IN METHODS

        /// <summary>
        /// Event invoked when the player hovers this selectable.
        /// </summary>
        /// <param name="_eventData">The event data for this event.</param>
        public void OnPointerEnter(PointerEventData _eventData)
        {
            // Stops any running slide so two tweens never drive the position at once.
            ResetTweening();
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.GameMenuAppear);
            // SetUpdate(true) runs the tween on unscaled time, so it still plays while the time
            // scale is zero.
            buttonTweening = menuButton.transform.
                DOLocalMove(shownAnchor.localPosition, GameConfig.Configuration.TimingsConfiguration.FadeInDefault).
                SetUpdate(true).OnComplete(() =>
                    {
                        // The button only becomes clickable once the slide-in has finished, not
                        // while it is still moving.
                        menuButton.GetComponent<Image>().raycastTarget = true;
                    });
        }

        /// <summary>
        /// Event invoked when the player stops hovering this selectable.
        /// </summary>
        /// <param name="_eventData">The event data for this event.</param>
        public void OnPointerExit(PointerEventData _eventData)
        {
            // Clicks are blocked at once, before the slide-out starts.
            menuButton.GetComponent<Image>().raycastTarget = false;

            // A null event data means Deactivate called this rather than the pointer, so the
            // disappear sound is skipped.
            if (_eventData != null)
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.GameMenuDisappear);
            }
            
            ResetTweening();
            buttonTweening = menuButton.transform.
                DOLocalMove(hiddenAnchor.localPosition, GameConfig.Configuration.TimingsConfiguration.FadeInDefault).
                SetUpdate(true);
        }

        /// <summary>
        /// Reset menu buttons tweening.
        /// </summary>
        private void ResetTweening()
        {
            if (buttonTweening != null)
            {
                // Kill(false) leaves the button where it is mid-move rather than snapping it to
                // the old target.
                buttonTweening.Kill(false);
            }
        }

        #endregion //BUILT-IN METHODS

        #region PUBLIC METHODS

        /// <summary>
        /// Activate the button's controlling behaviour.
        /// </summary>
        public void Activate()
        {
            enabled = true;
            GetComponent<Image>().raycastTarget = true;
        }

        /// <summary>
        /// Deactivate the button's controlling behaviour.
        /// </summary>
        public void Deactivate(bool _hide = false)
        {
            enabled = false;
            GetComponent<Image>().raycastTarget = false;

            if (_hide)
            {
                OnPointerExit(null);
            }
        }

        #endregion //PUBLIC METHODS

        /// <summary>
        /// Function called when this MonoBehaviour gets destroyed
        /// </summary>
        private void OnDestroy()
        {
            // Stops the tween so it does not keep moving a destroyed transform.
            ResetTweening();
        }
    }
}
