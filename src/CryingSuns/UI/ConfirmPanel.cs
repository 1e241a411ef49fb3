/*
 * Runs one persistent modal confirmation dialog through static calls. Display fills the title,
 * message, icon and optional dismiss button, disables the other enabled GraphicRaycasters on the
 * panel's layer so input reaches only this panel, then shows the group. A button answer stores the
 * choice and hides the panel. When the group's hidden event fires, the stored raycasters are
 * re-enabled and OnPanelClosed reports the answer. In confined mode Display skips the panel and
 * reports a confirmation straight away.
 */
using CryingSuns.UITools;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns.UI
{
    public class ConfirmPanel : UIGroupManager
    {
        [Header("References")]
        [SerializeField] private TextMeshProUGUI titleText = default;
        [SerializeField] private TextMeshProUGUI panelText = default;
        [SerializeField] private TextMeshProUGUI confirmButtonText = default;
        [SerializeField] private TextMeshProUGUI dismissButtonText = default;
        [SerializeField] private Button dismissButton = default;
        [SerializeField] private Image confirmImage = default;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy. The static Display and IsActive reach the panel
        /// only through this reference.
        /// </summary>
        private static ConfirmPanel singleInstance = null;

        public static event UnityAction<bool> OnPanelClosed;

        /// <summary>
        /// True from Display until the hidden event is handled, so hide events not preceded by
        /// Display notify nobody.
        /// </summary>
        private bool hasBeenShown;
        private bool userDidAnswer;

        public static bool IsActive()
        {
            return singleInstance != null && singleInstance.hasBeenShown;
        }

        private void Awake()
        {
            Assert.IsNull(singleInstance, "There should be only one ConfirmPanel");
            singleInstance = this;
            // The parent object survives scene loads, keeping the same dialog available across
            // scenes.
            DontDestroyOnLoad(transform.parent.gameObject);
            InstantHide();

            // Closing work hangs on the group's hidden event rather than on the button, so
            // listeners hear the answer only once the hide has happened.
            OnGroupHidden += OnPanelHidden;
        }

        private void OnDestroy()
        {
            if (singleInstance == this)
                singleInstance = null;
        }

        public void ButtonCallbackAnswered(bool _confirmed)
        {
            // The answer is only stored here; OnPanelHidden reports it.
            userDidAnswer = _confirmed;
            Hide(0);
        }

        private void OnPanelHidden(UIGroupManager _manager)
        {
            // Resetting the flag makes a second hidden event after one Display report nothing and
            // re-enable nothing.
            if (hasBeenShown)
            {
                hasBeenShown = false;
                EnableOtherGraphicRaycasters();
                OnPanelClosed?.Invoke(userDidAnswer);
            }
        }

        /// <summary>
        /// Holds exactly the raycasters this panel switched off, so raycasters that were already
        /// disabled stay disabled.
        /// </summary>
        private List<GraphicRaycaster> raycastersToReactivate = new List<GraphicRaycaster>();

        private void EnableOtherGraphicRaycasters()
        {
            foreach (GraphicRaycaster raycaster in raycastersToReactivate)
                raycaster.enabled = true;

            raycastersToReactivate.Clear();
        }

        private void DisableOtherGraphicRaycasters()
        {
            GraphicRaycaster myRaycaster = GetComponentInParent<GraphicRaycaster>();
            GraphicRaycaster[] allRaycasters = FindObjectsOfType<GraphicRaycaster>();
            foreach (GraphicRaycaster raycaster in allRaycasters)
            {
                // A raycaster is switched off and remembered only if it is currently enabled, is
                // not the panel's own parent raycaster, and sits on the panel's layer.
                if (raycaster.enabled && raycaster != myRaycaster && raycaster.gameObject.layer == gameObject.layer)
                {
                    raycastersToReactivate.Add(raycaster);
                    raycaster.enabled = false;
                }
            }
        }

        public static void Display(string _title, string _message, string _confirmText, string _dismissText, Sprite _iconSprite = null)
        {
            // If we are in confined mode, the player shouldn't be able to choose, so we just confirm
            if (RootScene.GameInConfinedMode)
            {
                // Listeners receive true at once, and no text, raycaster or visibility state
                // changes.
                OnPanelClosed?.Invoke(true);
                return;
            }

            Assert.IsNotNull(singleInstance, "ConfirmPanel object must exists");
            if (singleInstance != null)
            {
                singleInstance.titleText.text = _title;
                singleInstance.panelText.text = _message;
                
                if (_iconSprite != null)
                {
                    singleInstance.confirmImage.gameObject.SetActive(true);
                    singleInstance.confirmImage.sprite = _iconSprite;
                }
                else
                {
                    singleInstance.confirmImage.gameObject.SetActive(false);
                }
                
                // The icon's parent is queued for rebuild because showing or hiding the icon
                // changes what that layout contains.
                LayoutRebuilder.MarkLayoutForRebuild(singleInstance.confirmImage.transform.parent.transform as RectTransform);


                singleInstance.confirmButtonText.text = _confirmText;
                // A null or empty dismiss text hides the dismiss button, leaving a single-choice
                // panel.
                bool showDismissButton = !string.IsNullOrEmpty(_dismissText);
                singleInstance.dismissButton.gameObject.SetActive(showDismissButton);
                if (showDismissButton)
                    singleInstance.dismissButtonText.text = _dismissText;

                // Calling Display again while the panel is shown adds nothing twice, because
                // raycasters disabled the first time no longer pass the enabled check.
                singleInstance.DisableOtherGraphicRaycasters();

                singleInstance.hasBeenShown = true;
                singleInstance.Show();
            }
        }
    }
}
