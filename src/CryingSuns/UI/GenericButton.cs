/*
 * Extends Unity's Button with hover, press and click events, cursor changes through MouseFeedback,
 * and Wwise sounds that differ for meta buttons and for buttons that cannot be used.
 * Interactability is captured at pointer-down, so the click sound matches the state the press
 * began in. The label and glow components are found among the children on first use and cached.
 */
using CryingSuns.Tools.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CryingSuns.UI
{
    public class GenericButton : Button
    {
        /// <summary>
        /// Written in OnPointerDown and read in OnPointerClick.
        /// </summary>
        private bool wasInteractable;

        [SerializeField]
        public bool handleInactiveState = true;

        [SerializeField]
        public bool isMeta = false;

        private UIGraphicColorBlink glowingImage = null;
        private TextMeshProUGUI buttonLabel = null;

        public event UnityAction<bool> onPointerHovered;
        public event UnityAction<bool> onPointerClicked;
        public event UnityAction<bool> onPointerDown;

        #region Cursors inspector values
        private CursorsConfiguration CursorsConfig => GameConfig.Configuration.CursorsConfiguration;
        #endregion

        /// <summary>
        /// The glow search includes inactive children, while the label search covers only active
        /// ones. A missing component is searched for again on every access, because the cache stays
        /// null.
        /// </summary>
        protected UIGraphicColorBlink GlowingImage => (glowingImage == null) ? glowingImage = GetComponentInChildren<UIGraphicColorBlink>(true) : glowingImage;
        protected TextMeshProUGUI ButtonLabel => (buttonLabel == null) ? buttonLabel = GetComponentInChildren<TextMeshProUGUI>() : buttonLabel;

        #region Public API
        public void SetLabel(string _newLabel)
        {
            ButtonLabel.text = _newLabel;
        }

        public void SetGlowActive(bool _glowing)
        {
            if (GlowingImage != null)
            {
                if (_glowing)
                    GlowingImage.StartBlinking();
                else
                    GlowingImage.StopBlinking();
            }
        }
        #endregion

        public override void OnPointerEnter(PointerEventData eventData)
        {
            // Raised for every hover, whether the button is interactable or not.
            onPointerHovered?.Invoke(true);

            if (interactable)
            {
                if (isMeta)
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Toggle_Gen_Meta);
                else
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Toggle_Gen);

                if (MouseFeedback.Instance != null)
                    MouseFeedback.Instance.SetCursor(CursorsConfig.ClickableCursor);
            }
            else if (handleInactiveState && MouseFeedback.Instance != null)
            {
                MouseFeedback.Instance.SetCursor(CursorsConfig.UnclickableCursor);
            }
            
            base.OnPointerEnter(eventData);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            onPointerHovered?.Invoke(false);

            if (MouseFeedback.Instance != null)
                MouseFeedback.Instance.ResetAll();
            
            base.OnPointerExit(eventData);
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            // Clicks with any button other than the left are ignored entirely: no base handling,
            // no events and no sound.
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            
            // The base click invokes onClick only for an active, interactable button, but
            // onPointerClicked is raised in every case, always with false.
            base.OnPointerClick(eventData);
            onPointerClicked?.Invoke(false);

            // Uses the state from press time, so a button that its own onClick handler disables
            // still plays the validate sound.
            if (wasInteractable)
            {
                if (isMeta)
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Validate_Gen_Meta);
                else
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Validate_Gen);

                // The cursor resets after a successful click because the hover cursor no longer
                // applies.
                if (MouseFeedback.Instance != null)
                    MouseFeedback.Instance.ResetAll();
            }
            else if (handleInactiveState)
            {
                if (isMeta)
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Action_Impossible_Gen_Meta);
                else
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Action_Impossible_Gen);
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            onPointerDown?.Invoke(true);

            if (MouseFeedback.Instance != null)
            {
                if (interactable)
                    MouseFeedback.Instance.SetCursor(CursorsConfig.ClickedCursor);
                else if (handleInactiveState)
                    MouseFeedback.Instance.SetCursor(CursorsConfig.UnclickableCursor);
            }
            
            // Stored last, after the cursor is set; a pointer-up and click follow the press and
            // read this value.
            wasInteractable = interactable;
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            // The same onPointerDown event reports false on release, pairing with the true raised
            // on press.
            onPointerDown?.Invoke(false);
            
            if (MouseFeedback.Instance != null)
            {
                if (interactable)
                {
                    MouseFeedback.Instance.SetCursor(CursorsConfig.ClickableCursor);
                }
                else if (handleInactiveState)
                {
                    MouseFeedback.Instance.SetCursor(CursorsConfig.UnclickableCursor);
                }
            }
        }
    }
}
