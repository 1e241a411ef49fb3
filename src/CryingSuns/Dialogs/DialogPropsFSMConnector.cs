/*
 * Relays the dialog controller's events to the state machine it listens to, as named events. When
 * a custom trigger parses to one of four attitude trigger names, its first argument is sent as the
 * event. When the dialog starts, "dialog-start" is sent. Handlers are attached in Awake and
 * removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Dialogs
{
    /// <summary>
    /// Set by spawner in case a dialog is going to be played
    /// it was designed to send every callback required by the COmmander
    /// </summary>
    public class DialogPropsFSMConnector : FsmListenerBehaviour
    {
        [SerializeField]
        private DialogController dialogController;

        protected override void Awake()
        {
            base.Awake();

            Assert.IsNotNull(dialogController, "Dialog controller must be set for DialogPropsFSMConnector");
            if (dialogController != null)
            {
                dialogController.OnCustomTrigger += OnCustomTriggerCb;
                dialogController.OnDialogStarted += OnDialogStartedCb;
            }
            OnStateChanged += OnStateChangedCb;
        }

        private void OnCustomTriggerCb(string _customTriggerToParse)
        {
            string[] argz;
            string customTrigger = CustomTriggerController.ParseCustomTrigger(_customTriggerToParse, out argz);

            // The blocking and non-blocking forms, both pre and post, are treated the same here.
            // Any other custom trigger is ignored, and argz[0] must exist for these names.
            if (customTrigger == "preAttitude" ||
                customTrigger == "postAttitude" ||
                customTrigger == "preAttitudeBlocking" ||
                customTrigger == "postAttitudeBlocking"
            )
            {
                string attitudeId = argz[0];
                SendEvent(attitudeId);
            }
        }

        private void OnStateChangedCb(string _previousStateName, string _currentStateName)
        {
        }

        private void OnDialogStartedCb()
        {
            SendEvent("dialog-start");
        }

        /// <summary>
        /// Detaches the same handlers that Awake attached, so a destroyed connector stops receiving
        /// controller events.
        /// </summary>
        protected override void OnDestroy()
        {
            dialogController.OnCustomTrigger -= OnCustomTriggerCb;
            dialogController.OnDialogStarted -= OnDialogStartedCb;
        }
    }
}
