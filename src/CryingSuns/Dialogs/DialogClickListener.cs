/*
 * Catches pointer input on a full-screen overlay to advance the dialog. The overlay and the
 * speed-up hint follow the controller's active flag. A left click, or a skip-button release read
 * in Update, calls ContinueDialog. Holding the speed-up input longer than the configured hold
 * delay switches to a fast-forward cursor and continues once per frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using CryingSuns.UITools;
using CryingSuns.Tools.Audio;

namespace CryingSuns.Dialogs
{
    public class DialogClickListener : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Minimum seconds between two advances when typewriting is off.
        /// </summary>
        private const float MIN_TIME_BY_ENTRY = 0.3f;

        [SerializeField] private Image fullScreenOverlay;
        [SerializeField] private DialogChoiceController dialogController;
        [SerializeField] private UIGroupManager dialogSpeedupInstruction;
        /// <summary>
        /// Speed-up state from the previous frame; Update compares it with the current frame to
        /// detect when a hold starts and ends.
        /// </summary>
        bool wasSpedUpElligible = false;
        bool isSpedUpElligible = false;
        bool isActuallySpedUp = false;
        float spedUpStartedAt;
        float dialogContinueStartTime;

        void Start()
        {
            fullScreenOverlay.enabled = false;
            dialogController.OnDialogIsActiveChanged += OnDialogIsActiveChangedCb;
        }

        private void OnDestroy()
        {
            dialogController.OnDialogIsActiveChanged -= OnDialogIsActiveChangedCb;
            if (MouseFeedback.HasInstance)
            {
                MouseFeedback.Instance.ResetAll();
            }
        }

        private void OnDialogIsActiveChangedCb(bool _isDialogactive)
        {
            fullScreenOverlay.enabled = _isDialogactive;
            if (dialogSpeedupInstruction != null)
            {
                if (_isDialogactive)
                {
                    dialogSpeedupInstruction.Show();
                }
                else
                {
                    dialogSpeedupInstruction.Hide(0);
                    MouseFeedback.Instance.ResetAll();
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A null event comes from the skip button in Update; manual clicks are ignored while
            // fast-forward is running.
            if ((eventData == null || eventData.button == PointerEventData.InputButton.Left) && !isActuallySpedUp)
            {
                if(dialogController.WaitingForUser)
                {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.DialogEntryValidatedByPlayer);
                }

                ContinueDialog();
            }
        }

        private void Update()
        {
            // Uses the previous frame's values, so fast-forward starts one frame after the hold
            // passes the configured delay.
            bool wasActuallyDelayedElligible = wasSpedUpElligible && Time.realtimeSinceStartup - spedUpStartedAt > GameConfig.Configuration.TimingsConfiguration.ButtonHoldDelayForContinuousUsage;
            isActuallySpedUp = false;
            wasSpedUpElligible = isSpedUpElligible;
            if (fullScreenOverlay.isActiveAndEnabled && !RootScene.MenuIsOpen())
            {
                isSpedUpElligible = InputManager.Dialog_IsSpeedUpActive();

                if (InputManager.Dialog_IsSkipButtonUp())
                {
                    OnPointerClick(null);
                }

                if (isSpedUpElligible)
                {
                    if(!wasSpedUpElligible)
                    {
                        // The hold timer starts only on the first frame the input becomes
                        // eligible.
                        spedUpStartedAt = Time.realtimeSinceStartup;
                    }
                    if (wasActuallyDelayedElligible)
                    {
                        isActuallySpedUp = true;
                        if (MouseFeedback.Instance != null)
                        {
                            MouseFeedback.Instance.SetCursor(GameConfig.Configuration.CursorsConfiguration.FastforwardCursor);
                        }
                        ContinueDialog();
                    }
                }
                else if (wasSpedUpElligible && MouseFeedback.Instance != null) 
                {
                    MouseFeedback.Instance.ResetAll();
                }
            }
        }

        void ContinueDialog()
        {
            bool isATextEntry = dialogController.CurrentEntry != null && !dialogController.CurrentEntry.HasChoiceEntries;
            // With typewriting on, every request goes through. With it off, only text entries
            // advance, and only 0.3 s or more after the last advance.
            bool canProceed = (!GameOptions.TypewritingEnabled && Time.realtimeSinceStartup - dialogContinueStartTime >= MIN_TIME_BY_ENTRY && isATextEntry) || GameOptions.TypewritingEnabled;
            // No advance happens while the cinema mode controller is switching state.
            bool is010TransitionForbidden = CommandCenterController.Instance != null && CommandCenterController.Instance.CinemaModeController.IsTransitingBetweenState;
            if (canProceed && !is010TransitionForbidden)
            {
                dialogContinueStartTime = Time.realtimeSinceStartup;
                dialogController.Continue();
            }
            // On a choice entry the cursor is reset, which also ends the fast-forward cursor.
            if (!isATextEntry)
            {
                MouseFeedback.Instance.ResetAll();
            }
        }
    }
}
