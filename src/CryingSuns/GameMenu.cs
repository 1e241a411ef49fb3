/*
 * In-game pause menu. While active, Update polls input: the option key opens the menu, and once it
 * is fully shown the menu's own shortcut keys pick an action. Nothing is polled while a confirm
 * panel is up. Show freezes time by setting Time.timeScale to 0. Hide recomputes the scale from
 * the current scene and fight state instead of restoring a saved value. Activate and Deactivate
 * decide whether any of this responds, and the menu starts deactivated.
 */
using System;
using CryingSuns.Customization;
using UnityEngine;
using CryingSuns.UI;
using CryingSuns.UITools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;

using TMPro;

namespace CryingSuns
{
    public class GameMenu : MonoBehaviour
    {
        [SerializeField] private UIGroupManager panelMenu;
        [SerializeField] private UIGroupManager buttonsPanel;
        [SerializeField] private MenuButtonController menuButton;
        [SerializeField] private GenericButton restartButton;
        [SerializeField] private TextMeshProUGUI difficultyText;
        [SerializeField] private MenuRunStateUI menuRunStateUI;
        [SerializeField] private TMP_Text versionID;

        /// <summary>
        /// Gates keyboard handling in Update. It is separate from IsOpen, which only tracks whether
        /// the panel is meant to be visible.
        /// </summary>
        private bool isActive;
        public bool IsOpen { get; private set;}
        /// <summary>
        /// Captured in Show and used only by the restart confirmation handler. Hide computes its
        /// own time scale.
        /// </summary>
        private float previousTimeScale = 1f;

        private void Start()
        {
            // The menu does nothing until some caller runs Activate.
            Deactivate();
        }

        private void Update()
        {
            if (isActive && !ConfirmPanel.IsActive())
            {
                if (panelMenu.State == UIGroupManagerState.shown)
                {
                    HandleKeyDownInMenu();
                }
                else if (InputManager.HasOptionKeyDown()
                         && panelMenu.State != UIGroupManagerState.appearing)
                {
                    Show();
                }
            }
        }

        public void Activate()
        {
            isActive = true;
            menuButton.Activate();
            buttonsPanel.Show();
        }

        public void Deactivate(bool _hideMenuButton = false)
        {
            isActive = false;
            menuButton.Deactivate(_hideMenuButton);

            if (_hideMenuButton)
            {
                buttonsPanel.InstantHide();
            }
            else
            {
                buttonsPanel.Hide();
            }
        }

        private void HandleKeyDownInMenu()
        {
            if (InputManager.Menu_QuitKeyDown())
            {
                SaveAndQuit();
            }
            else if (InputManager.Menu_MainMenuKeyDown())
            {
                MainMenu();
            }
            else if (InputManager.Menu_RestartKeyDown() && restartButton.interactable)
            {
                Restart();
            }
            else if (InputManager.Menu_OptionKeyDown())
            {
                OpenOptionsMenu();
            }
            else if (InputManager.HasExitKeyDown() || InputManager.Menu_BackToGameKeyDown())
            {
                ReturnToGame();
            }
        }

        public void Show()
        {
            // Does nothing while inactive, so Show cannot freeze time when the menu is
            // deactivated.
            if (isActive)
            {
                versionID.SetText(GlobalGameSettings.VersionId);

                IsOpen = true;

                // Remembers the current scale, for example 3 during fast-forward, before pausing.
                previousTimeScale = Time.timeScale;
                Time.timeScale = 0;

                panelMenu.Show(-1f);

                if (GameState.HasCurrentRunState)
                {
                    // The localisation key is built from the difficulty enum name in lower case; a
                    // value named Hard would give "cs.difficulty.hard".
                    difficultyText.text = i18n.t("cs.difficulty." + GameState.CurrentRunState.RunDifficulty.ToString().ToLower());
                }
                else
                {
                    difficultyText.text = string.Empty;
                }

                menuRunStateUI.Init();
                menuRunStateUI.Show(true);

                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.GameMenuEnter, null);

                // Restart is unavailable whenever a RunCustomizationController exists in the
                // loaded scenes.
                bool runCustomizationModeOn = FindObjectOfType<RunCustomizationController>() != null;
                restartButton.interactable = !runCustomizationModeOn;
            }
        }

        public void Hide(bool _playsound = true, bool _resetTimeScale = true)
        {
            IsOpen = false;

            // In a fight the scale follows the battlefield: 0 if it is paused, 3 if
            // fast-forwarding, otherwise 1. Any other scene, or a fight scene with no battlefield,
            // gets 1.
            if (_resetTimeScale)
            {
                if (GameState.MainScene == SceneName.Fight)
                {
                    if (Fight.Battlefield.HasInstance)
                    {
                        if (Fight.Battlefield.IsPaused)
                        {
                            Time.timeScale = 0f;
                        }
                        else if (Fight.Battlefield.IsFastForward)
                        {
                            Time.timeScale = 3f;
                        }
                        else
                        {
                            Time.timeScale = 1f;
                        }
                    }
                    else
                    {
                        Time.timeScale = 1f;
                    }
                }
                else
                {
                    Time.timeScale = 1f;
                }
            }

            panelMenu.Hide();

            if (_playsound)
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.GameMenuExit, null);
            }
        }

        public void SaveAndQuit()
        {
            Debug.Log("User SaveAndQuit");

            // Calls the menu button's pointer-exit handler directly, with no event data.
            menuButton.OnPointerExit(null);

            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.GameMenuButtonQuit, null);
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.GameQuit, null);

            // Hides without the exit sound, since quit sounds have already been played.
            Hide(false);

            // The application quits only after a 1 s black-screen transition.
            RootScene.ShowBlackScreen(1, () => { Application.Quit(); }, false, false);
        }

        public void OpenOptionsMenu()
        {
            // Stops this menu from polling keys while options are open. The panel is not hidden
            // and time stays frozen.
            Deactivate();
            RootScene.OpenOptionsMenu(true);
        }

        public void Restart()
        {
            // Hides the panel but keeps time frozen while the player decides.
            Hide(false, false);
            // The handler is subscribed before the panel is shown. The direct call below also
            // removes it, so the subscription never outlives one restart attempt.
            ConfirmPanel.OnPanelClosed += OnRestartConfirmPanelClosed;

            // A confirmation is asked only outside confined mode, and only if a saved run exists
            // that the game warns about losing.
            if (!RootScene.GameInConfinedMode
                && GameState.WarnForLostSave
                && GameState.HasCurrentRunState)
            {
                ConfirmPanel.Display
                (
                    i18n.t("cs.ui.warning"),
                    i18n.t("cs.runState.deletionWarning"),
                    i18n.t("global.labels.continueAndLoseSavedRun"),
                    i18n.t("global.buttons.cancel.label")
                );
            }
            else
            {
                OnRestartConfirmPanelClosed(true);
            }
        }

        private void OnRestartConfirmPanelClosed(bool _confirmed)
        {
            // Unsubscribes first, so a later confirm panel opened for something else cannot
            // trigger a restart.
            ConfirmPanel.OnPanelClosed -= OnRestartConfirmPanelClosed;

            if (_confirmed)
            {
                Debug.Log("User Restart confirmed");

                // Restores the time scale captured when the menu opened, so the fade and the
                // restart run at normal speed.
                Time.timeScale = previousTimeScale;

                if (GameState.MainScene == SceneName.Fight)
                {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightDefeat, null);
                }

                RootScene.ShowBlackScreen(0.25f, () =>
                {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.GameMenuButtonRestart, null);
                    RootScene.EndRunAndRestart(RunState.GameOverType.restart, true);
                }, false, false);
            }
            else
            {
                // On cancel the menu is already hidden, so the player goes straight back to the
                // game at the scale captured in Show.
                Time.timeScale = previousTimeScale;

                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.GameMenuButtonReturnToGame, null);
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.GameMenuExit, null);
            }
        }

        public void MainMenu()
        {
            Debug.Log("User MainMenu");

            // Cleared before hiding, so Update stops reacting to keys during the transition.
            isActive = false;
            Hide(false);

            ReturnToMainMenu();
        }

        /// <summary>
        /// Static so it can be called without a menu instance. It ends the current run with the
        /// returnToMenu type after a 0.25 s black screen.
        /// </summary>
        public static void ReturnToMainMenu()
        {
            RootScene.ShowBlackScreen(0.25f, () =>
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.GameMenuButtonReturnToStartMenu, null);
                RootScene.EndRunAndRestart(RunState.GameOverType.returnToMenu, false);
            }, false, false);
        }

        /// <summary>
        /// Hide restores the time scale and plays the exit sound.
        /// </summary>
        public void ReturnToGame()
        {
            Hide();

            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.GameMenuButtonReturnToGame, null);

            menuButton.OnPointerExit(null);
        }
    }
}
