/*
 * Controls the start disclaimer screen, which is shown only in beta play mode; in any other mode
 * it jumps straight to the menu. The screen starts black and the localized text is set. After one
 * frame the black screen fades out, with all buttons locked until it is gone. Continuing fades
 * back to black and, once the black screen is shown, fires the root scene's acknowledgement event.
 */
using System.Collections;
using CryingSuns.Tools.Internationalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CryingSuns.UITools;

namespace CryingSuns.UI
{
    public class StartDisclaimerController : MonoBehaviour
    {
        [SerializeField] UIGroupManager blackScreen;
        [SerializeField] TextMeshProUGUI disclaimerText;

        private void Start()
        {
            blackScreen.InstantShow();
            
            if (GameConfig.Configuration.PlayMode == PlayMode.Beta)
            {
                // The key is built from the lowercased mode name, so beta mode reads
                // cs.disclaimer.beta.startText.
                var mode = GameConfig.Configuration.PlayMode.ToString().ToLower();               
                disclaimerText.text = i18n.t($"cs.disclaimer.{mode}.startText");                
            
                StartCoroutine(ProgressiveHide());
            }
            else
            {
                GoToMenu();
            }
        }

        private IEnumerator ProgressiveHide()
        {
            // Waits until the end of the first frame before the fade and the button lock begin.
            yield return new WaitForEndOfFrame();
            Deactivatebuttons();
            blackScreen.Hide(0f, 0.15f);
            blackScreen.OnGroupHidden += ActivateButtons;
        }

        public void OnContinueButtonClick()
        {
            blackScreen.Show(0f, 0.15f);
            blackScreen.OnGroupShown += OnGroupShownCb;
        }

        private void OnGroupShownCb(UIGroupManager _unused)
        {
            blackScreen.OnGroupShown -= OnGroupShownCb;
            GoToMenu();
        }

        private void GoToMenu()
        {
            RootScene.TriggerEvent("startDisclaimerAcknowledged");
        }

        private void Deactivatebuttons()
        {
            ChangeButtonState(false);
        }

        private void ActivateButtons(UIGroupManager _unused)
        {
            blackScreen.OnGroupHidden -= ActivateButtons;
            ChangeButtonState(true);
        }

        private void ChangeButtonState(bool _isInteractable)
        {
            foreach(var button in FindObjectsOfType<Button>())
            {
                button.interactable = _isInteractable;
            }
        }
    }
}
