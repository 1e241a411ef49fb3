/*
 * Runs the end-of-run disclaimer screen. It starts fully black, shows the beta or demo marker that
 * matches the play mode, and after one second fades the black screen out, with every button locked
 * until the fade ends. Clicking return to menu fades to black again and, once the black screen is
 * fully shown, ends the run as a victory and restarts.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using CryingSuns.UITools;

namespace CryingSuns.UI
{
    public class EndDisclaimerController : MonoBehaviour
    {
        [SerializeField] UIGroupManager blackScreen;
        [SerializeField] Transform betaVersion;
        [SerializeField] Transform demoVersion;

        private void Start()
        {
            var playMode = GameConfig.Configuration.PlayMode;

            betaVersion.gameObject.SetActive(playMode == PlayMode.Beta);
            demoVersion.gameObject.SetActive(playMode == PlayMode.Demo);

            blackScreen.InstantShow();
            StartCoroutine(ProgressiveHide());
        }

        private IEnumerator ProgressiveHide()
        {
            yield return new WaitForSeconds(1f);
            Deactivatebuttons();
            blackScreen.Hide(0f, 0.5f);
            // The handler unsubscribes itself, so buttons are re-enabled only for this one fade.
            blackScreen.OnGroupHidden += ActivateButtons;
        }

        public void OnReturnToMenuClick()
        {
            blackScreen.OnGroupShown += OnGroupShownCb;
            blackScreen.Show(0f, 2f);
        }

        private void OnGroupShownCb(UIGroupManager _unused)
        {
            // Removing the handler first keeps a later show of the same black screen from ending
            // the run a second time.
            blackScreen.OnGroupShown -= OnGroupShownCb;
            ReturnToMenu();
        }
        
        private void ReturnToMenu()
        {
            RootScene.EndRunAndRestart(RunState.GameOverType.victory, false);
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
            
            // FindObjectsOfType returns every active Button in the loaded scenes, not just this
            // screen's own buttons.
            foreach(var button in FindObjectsOfType<Button>())
            {
                button.interactable = _isInteractable;
            }
        }
    }
}
