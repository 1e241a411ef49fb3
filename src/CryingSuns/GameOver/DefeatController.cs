/*
 * Runs the defeat screen that is shown when a run is lost. On Start it sets the restart button
 * from the save's first-game-over flag and then raises that flag; outside confined mode it also
 * grants the first-death achievement and ends the run. It then sets the localized text, shows beta
 * or demo content, starts the game-over music and fades in through the black screen. The restart
 * key, each button and quit all fade to black first, then act inside the fade callback.
 */
using CryingSuns.Cutscenes;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns.GameOver {
    public class DefeatController : FsmListenerBehaviour {
        [SerializeField]
        private UIGroupManager defeatPanel;

        [SerializeField]
        private TextMeshProUGUI defeatFeedbackText;

        [SerializeField]
        private GameObject restartAfterDefeatButton;

        [SerializeField]
        private RectTransform buttonPanel;

        [SerializeField]
        private Transform demoSpecificContent;

        [SerializeField]
        private Transform betaSpecificContent;
        
        private void Start() {
            // The button's visibility is read before the flag is set, so this order matters. On
            // the first defeat the flag is false, so the button stays hidden and the flag becomes
            // true. From the second defeat on, the button is visible.
            restartAfterDefeatButton.SetActive(GameState.CurrentSaveState.firstGameOver);
            GameState.CurrentSaveState.firstGameOver = true;

            // Confined mode skips both the achievement grant and EndRun, so the save's
            // achievements and run state are left as they are.
            if (!RootScene.GameInConfinedMode) {
                GameState.CurrentSaveState.AchievementsModel.Achieve(GameConfig.ProdDefinitions.Achievements.FirstDeathAchievementId);
                GameState.EndRun(RunState.GameOverType.defeat);
            }

            defeatFeedbackText.text = i18n.t("cs.gameOver.defeat.text");

            PlayMode playMode = GameConfig.Configuration.PlayMode;

            // Each mode check is separate, so at most one of the two blocks is active and both are
            // hidden in any other play mode.
            betaSpecificContent.gameObject.SetActive(playMode == PlayMode.Beta);
            demoSpecificContent.gameObject.SetActive(playMode == PlayMode.Demo);

            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Music_GameOver);
            
            // Outside confined mode the layout is rebuilt while the screen is black, and
            // Initialize runs only once the black screen has hidden. In confined mode only the
            // layout is rebuilt, and the panel is not shown from this class.
            if (!RootScene.GameInConfinedMode) {
                RootScene.ShowBlackScreen(1f, () =>
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(buttonPanel);
                    RootScene.HideBlackScreen(Initialize);
                }, true);
            } else {
                LayoutRebuilder.ForceRebuildLayoutImmediate(buttonPanel);
            }
        }
        
        private void Initialize() {
            defeatPanel.Show(-1);
        }
        
        private void Update()
        {
            // Polled every frame, so the restart key takes the same fade-and-restart path as the
            // button.
            if(InputManager.Menu_RestartKeyDown())
            {
                RestartButtonClick();
            }
        }

        public void RestartButtonClick() {
            RootScene.ShowBlackScreen(1f, () =>
            {
                RootScene.EndRunAndRestart(RunState.GameOverType.defeat, true);
            });
        }

        public void RestartAndRecapClicked() {
            RootScene.ShowBlackScreen(1f, () =>
            {
                // The flag is set before the main menu is loaded.
                // MainMenuControllerBehaviour.Start reads it to turn the click blocker off.
                CS001Controller.isFromRestartAndRecap = true;
                RootScene.EndRunAndMainMenu(RunState.GameOverType.defeat);
            });
        }

        public void MainMenuClicked() {
            RootScene.ShowBlackScreen(1f, () =>
            {
                RootScene.EndRunAndMainMenu(RunState.GameOverType.defeat);
            });
        }

        public void OnQuitButtonClicked()
        {
            RootScene.ShowBlackScreen(1f, () => {
                Application.Quit();
            });
        }
    }
}
