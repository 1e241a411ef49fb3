using CryingSuns.Tools.Internationalization;
using CryingSuns.UITools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace CryingSuns
{
    /// <summary>
    /// Controller of the persistent root scene: it carries the game's main FSM, whose states load the game's scenes,
    /// and reaches the loading screen, the game menu and the options menu that live beside it.
    /// A scene played without the root scene runs in confined mode.
    /// </summary>
    [RequireComponent(typeof(PlayMakerFSM))]
    public class RootScene : MonoBehaviour
    {
        /// <summary>
        /// These names are sent to the PlayMakerFSM on this object and have to match its events.
        /// </summary>
        private const string RESTART_EVENT = "restart";
        private const string GAME_START_EVENT = "gameStart";
        private const string NAVIGATION_ENTER_EVENT = "navigationEnter";

        [SerializeField] private LoadingController loadingController;
        [SerializeField] private GameMenu gameMenu;
        [SerializeField] private GameOptionsMenu gameOptionsMenu;
        [SerializeField] private UIGroupManager dataDisclaimer;

        public bool fightMusicStuckInLowMode = false;

        private PlayMakerFSM fsm;
        private SceneName currentCutscene = SceneName.none;

        private static RootScene instance = null;
        public static RootScene Instance { get { return instance; } }

        /// <summary> True when a scene runs on its own, without the root scene </summary>
        public static bool GameInConfinedMode { get { return instance == null; } }

        private void Awake()
        {
            // Any later copy of the root scene destroys itself, so only the first instance keeps
            // the FSM and the sceneLoaded handler.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            fsm = GetComponent<PlayMakerFSM>();
            DontDestroyOnLoad(gameObject);
            // Subscribed only by the kept instance and removed only by it in OnDestroy, so the
            // handler is never added twice.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnDestroy()
        {
            // A copy destroyed in Awake never subscribed and must not clear the static instance.
            if (instance == this)
            {
                SceneManager.sceneLoaded -= OnSceneLoaded;
                instance = null;
            }
        }

        /// <summary> The game menu is active while a run's scenes are up (once their loading is over, see FinishLoading), and inactive in the main menu </summary>
        private void OnSceneLoaded(Scene _scene, LoadSceneMode _mode)
        {
            // Scenes other than these two leave the game menu as it is.
            if (_scene.name == SceneName.RunCustomization.ToString())
            {
                ActivateGameMenu(true);
            }
            else if (_scene.name == SceneName.Menu.ToString())
            {
                ActivateGameMenu(false);
            }
        }

        #region Game flow
        public static void TriggerEvent(string _eventName)
        {
            // Without the root scene there is no FSM, so the event is logged and dropped.
            if (GameInConfinedMode)
            {
                Debug.LogWarning("RootScene event \"" + _eventName + "\" ignored: the game runs in confined mode");
                return;
            }

            instance.fsm.Fsm.Event(_eventName);
        }

        public static bool RunIsActive()
        {
            return GameState.HasCurrentRunState;
        }

        public static void StartNewRunAndLoadScenes()
        {
            // A RunSeedConfig whose seed differs from the production value forces that seed for
            // the new run.
            RunSeedConfig seedConfig = instance.GetComponent<RunSeedConfig>();
            if (seedConfig != null && seedConfig.SpecificSeed != RunSeedConfig.SPECIFIC_SEED_PROD_VALUE)
            {
                GameState.StartNewRun(seedConfig.SpecificSeed);
            }
            else
            {
                GameState.StartNewRun();
            }

            // The strategy is set before the event, since the event may run the reloading screen
            // at once.
            ReloadingScreenController.reloadingStrategy = ReloadingStrategy.SkipIntro;
            TriggerEvent(MagicPlaymakerNames.restartGame);
        }

        public static void ContinueRunAndLoadScenes()
        {
            GameState.PrepareRun();
            ReloadingScreenController.reloadingStrategy = ReloadingStrategy.ContinueGame;
            TriggerEvent(GAME_START_EVENT);
        }

        /// <summary> Ends the run, then goes through the reloading screen to a new run or back to the main menu </summary>
        public static void EndRunAndRestart(RunState.GameOverType _gameOverType, bool _startNewRun)
        {
            GameState.gameOverType = _gameOverType;
            ReloadingScreenController.reloadingStrategy = _startNewRun ? ReloadingStrategy.SkipIntro : ReloadingStrategy.ReturnToMenu;
            TriggerEvent(RESTART_EVENT);
        }

        public static void EndRunAndMainMenu(RunState.GameOverType _gameOverType)
        {
            EndRunAndRestart(_gameOverType, false);
        }

        /// <summary> The chapter is won: its battleship (or skin) is unlocked, the next one is saved, and the end of chapter screen shown if asked </summary>
        public static void EndCurrentChapter(bool _showEndChapter)
        {
            // Kept before NextChapter so the badge and the end chapter screen use the chapter just
            // played.
            int endedChapter = GameState.CurrentChapterNumber;
            GameState.CurrentSaveState.AchievementsModel.AchieveChapterBadge(endedChapter, GameState.PlayerState.Battleship.BattleShipId, GameState.CurrentRunState.RunDifficulty);
            string unlockKey = GameState.CurrentRunState.VictoryUnlockKey;
            // Each key is unlocked once; VictoryUnlockKey is null when there is nothing to unlock
            // for this chapter.
            if (unlockKey != null && !GameState.CurrentSaveState.UnlocksModel.IsUnlocked(unlockKey))
            {
                GameState.CurrentSaveState.UnlocksModel.AddUnlocked(unlockKey, System.DateTime.UtcNow);
            }

            GameState.NextChapter();
            // Saved at once so the unlock and the chapter change persist even if the game stops
            // before the end screen.
            GameState.ImmediateSave();

            if (_showEndChapter)
            {
                instance.loadingController.ShowEndChapter(endedChapter);
            }
        }
        #endregion

        #region Loading and black screens
        /// <summary>
        /// In confined mode there is no loading controller: nothing is shown and the callback runs
        /// at once.
        /// </summary>
        public static void ShowBlackScreen(float _duration, UnityAction _callback = null, bool _instant = false, bool _hide = false)
        {
            if (GameInConfinedMode)
            {
                _callback?.Invoke();
                return;
            }

            instance.loadingController.ShowBlackScreen(_duration, _callback, _instant, _hide);
        }

        public static void HideBlackScreen(UnityAction _callback = null)
        {
            if (GameInConfinedMode)
            {
                _callback?.Invoke();
                return;
            }

            instance.loadingController.HideBlackScreen(_callback);
        }

        /// <summary>
        /// Needs the root scene: instance is used here without a confined mode check.
        /// </summary>
        public static void ShowLoading(UnityAction _callback = null)
        {
            // The game menu is off while loading and comes back in FinishLoading.
            ActivateGameMenu(false);
            instance.loadingController.ShowLoading(GameState.CurrentChapterNumber, _callback);
        }

        /// <summary> The scenes of the run are loaded: the loading screen gives way to the sector, after which the game menu answers </summary>
        public static void FinishLoading(int _sectorNumber, int _chapterNumber, UnityAction _callback = null)
        {
            instance.loadingController.SceneIsLoaded(_sectorNumber, _chapterNumber, () =>
            {
                ActivateGameMenu(true);
                _callback?.Invoke();
            });
        }

        public static void ShowSector(int _sectorNumber, int _chapterNumber, UnityAction _callback = null, UnityAction _afterCallback = null)
        {
            instance.loadingController.ShowSector(_sectorNumber, _chapterNumber, _callback, false, _afterCallback);
        }
        #endregion

        #region Cutscenes
        /// <summary> Loads the cutscene's scene behind a black screen, then calls back </summary>
        public static void LaunchCutscene(SceneName _cutscene, UnityAction _callback)
        {
            ShowBlackScreen(1f, () =>
            {
                // Recorded so UnloadCutscene knows which scene to drop; only one cutscene is
                // tracked at a time.
                instance.currentCutscene = _cutscene;
                // Additive, so the root scene and the run's scenes stay loaded under the cutscene.
                SceneManager.LoadScene(_cutscene.ToString(), LoadSceneMode.Additive);
                _callback?.Invoke();
                HideBlackScreen();
            });
        }

        /// <summary> Unloads the cutscene's scene behind a black screen, then goes to the credits, calls back, or returns to the main menu </summary>
        public static void QuitCutscene(bool _goToCredits = false, UnityAction _callback = null)
        {
            ShowBlackScreen(1f, () =>
            {
                instance.UnloadCutscene();

                if (_goToCredits)
                {
                    // The credits start while the black screen is still up, and LaunchCutscene
                    // hides it.
                    LaunchCutscene(SceneName.Credits, _callback);
                }
                else if (_callback != null)
                {
                    _callback();
                    HideBlackScreen();
                }
                else
                {
                    // With neither credits nor callback, the run is left through the reloading
                    // screen to the main menu, and the black screen is not hidden here.
                    ReloadingScreenController.reloadingStrategy = ReloadingStrategy.ReturnToMenu;
                    TriggerEvent(RESTART_EVENT);
                }
            });
        }

        /// <summary> A cutscene played during the run ends: back to the command center's navigation, or only unloaded </summary>
        public void BackFromCutscene(bool _backToRun)
        {
            if (_backToRun)
            {
                CommandCenterController.Instance.SetNavigationMode();
                TriggerEvent(NAVIGATION_ENTER_EVENT);
            }
            else
            {
                UnloadCutscene();
            }
        }

        private void UnloadCutscene()
        {
            // A none value or a scene that is no longer loaded is skipped, so it is never unloaded
            // twice.
            if (currentCutscene != SceneName.none && SceneManager.GetSceneByName(currentCutscene.ToString()).isLoaded)
            {
                SceneManager.UnloadSceneAsync(currentCutscene.ToString());
            }

            // Reset even when nothing was unloaded, so a second call does nothing.
            currentCutscene = SceneName.none;
        }
        #endregion

        #region Menus
        public static void ActivateGameMenu(bool _activate)
        {
            if (_activate)
            {
                instance.gameMenu.Activate();
            }
            else
            {
                instance.gameMenu.Deactivate();
            }
        }

        public static bool MenuIsOpen()
        {
            // False in confined mode, where there is no game menu.
            return !GameInConfinedMode && instance.gameMenu.IsOpen;
        }

        public static void OpenOptionsMenu(bool _fromGameMenu = false)
        {
            instance.gameOptionsMenu.Show(_fromGameMenu);
        }

        /// <summary> Shows the data disclaimer once, until the player has seen it </summary>
        public static void TryShowDataDisclaimer()
        {
            // The presence of the key alone marks the disclaimer as seen; its value is never read.
            if (GameInConfinedMode || instance.dataDisclaimer == null || PlayerPrefs.HasKey(PlayerPrefsTools.PLAYER_PREFS_DISCLAIMER_SEEN))
            {
                return;
            }

            instance.dataDisclaimer.Show();
            // Marked as seen as soon as it is shown, not when it is closed.
            PlayerPrefs.SetInt(PlayerPrefsTools.PLAYER_PREFS_DISCLAIMER_SEEN, 1);
            PlayerPrefsTools.Save();
        }
        #endregion

        #region Language
        public static void ChangeGameLanguage(string _languageKey)
        {
            // PlayerPrefs is not saved here; ChangeLanguageFromMenu saves right after.
            PlayerPrefs.SetString(PlayerPrefsTools.PREFNAME_LANG, _languageKey);
            i18n.SetLang(_languageKey);
        }

        public static void ChangeLanguageFromMenu(string _languageKey)
        {
            ChangeGameLanguage(_languageKey);
            PlayerPrefsTools.Save();
        }
        #endregion
    }
}
