/*
 * Extends Unity's Toggle with Wwise UI sounds, cursor changes through MouseFeedback, and C# events
 * for hover, click and press. The isMeta flag selects the meta variant of each sound. Pointer down
 * records whether the toggle was interactable, and the following click uses that recorded value to
 * choose between the validate sound and the action-impossible sound.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CryingSuns.Tools.Audio;

namespace CryingSuns.UI
{
    public class GenericToggle : Toggle
    {
        /// <summary>
        /// Unity event raised when the pointer is hovering the selectable.
        /// </summary>
        public event UnityAction<bool> onPointerHovered;
        public event UnityAction<bool> onPointerClicked;
        public event UnityAction<bool> onPointerDown;
        private CursorsConfiguration CursorsConfig => GameConfig.Configuration.CursorsConfiguration;
        [SerializeField]
        public bool isMeta = false;

        public override void OnPointerEnter(PointerEventData eventData)
        {
            // hover sound
            onPointerHovered?.Invoke(true);
            // The hover event fires before this check, so listeners hear about hover even on a
            // disabled toggle; only the sound and the clickable cursor depend on interactable.
            if (interactable)
            {
                if(isMeta)
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Toggle_Gen_Meta);
                else
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Toggle_Gen);
                MouseFeedback.Instance.SetCursor(CursorsConfig.ClickableCursor);
            }
            else
            {
                MouseFeedback.Instance.SetCursor(CursorsConfig.UnclickableCursor);
            }
            base.OnPointerEnter(eventData);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            onPointerHovered?.Invoke(false);
            MouseFeedback.Instance.ResetAll();
            base.OnPointerExit(eventData);
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            // Only the left button (value 0) goes further; other buttons return before the base
            // Toggle handler, so they neither play a sound nor flip the toggle.
            if (eventData.button != 0)
                return;

            // click sound
            if (wasInteractable)
            {
                if (isMeta)
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Validate_Gen_Meta);
                else
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Validate_Gen);
                MouseFeedback.Instance.ResetAll();
            }
            else
            {
                if(isMeta)
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Action_Impossible_Gen_Meta);
                else
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Action_Impossible_Gen);
            }
            // Runs before onPointerClicked, so listeners see isOn after the base handler has had
            // its chance to change it.
            base.OnPointerClick(eventData);
            onPointerClicked?.Invoke(false);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            onPointerDown?.Invoke(true);
            // The pressed cursor appears only when interactable; a disabled toggle keeps the
            // unclickable cursor during the press.
            if (interactable)
                MouseFeedback.Instance.SetCursor(CursorsConfig.ClickedCursor);
            else
            {
                MouseFeedback.Instance.SetCursor(CursorsConfig.UnclickableCursor);
            }
            // Snapshot read by OnPointerClick, so the click sound reflects whether the toggle was
            // usable when pressed, even if interactable changed before release.
            wasInteractable = interactable;
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            // onPointerDown doubles as the release signal: true on press, false here.
            onPointerDown?.Invoke(false);

            if (interactable)
                MouseFeedback.Instance.SetCursor(CursorsConfig.ClickableCursor);
            else
            {
                MouseFeedback.Instance.SetCursor(CursorsConfig.UnclickableCursor);
            }
        }
        
        private bool wasInteractable;
    }
}
