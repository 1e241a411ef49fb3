/*
 * Controls the main menu scene. Awake shows the black screen at once, mutes the menu music and
 * hooks the chapter panel events. Start resets the time scale, loads the save, hooks unlock
 * popups, and Initialize sets buttons, badges and panels from GameState while leaving the menu
 * hidden. DelayedInitialization later fades the menu in, and during that fade it grants the
 * chapter-selection and skin unlocks once their conditions hold. Starting a game passes through a
 * confirm panel, RefreshChapter ends the current run, and then the stored callback or StartGame
 * loads the new run behind a black screen and fires the "startGame" FSM event.
 */
using System;
using CryingSuns.Cutscenes;
using CryingSuns.Rendering;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns.MainMenu {
    public class MainMenuControllerBehaviour : FsmListenerBehaviour {
        [SerializeField]
        private UIGroupManager blackScreen;

        [SerializeField]
        private GenericButton continueGameButton;

        [SerializeField]
        private GenericButton introButton;

        [SerializeField]
        private GenericButton chapterButton;

        [SerializeField]
        private ChapterSelectionUI chapterPanel;

        [SerializeField]
        private FadingImageEffects[] fadingImageEffectsControllers;

        [SerializeField]
        private UIGroupManager uIControl;

        [SerializeField]
        private GameObject title;

        [SerializeField]
        private Image clickBlocker;

        [SerializeField]
        private TMP_Text continueText;

        [SerializeField]
        private MenuRunStateUI menuRunStateUI;

        [SerializeField]
        private ChapterTimeline ChapterTimeline;

        [SerializeField]
        private WwiseEventBehaviour musicEvent;

        [SerializeField]
        private TMP_Text versionID;

        [SerializeField]
        private GameObject achievementAllEasyNormal;

        [SerializeField]
        private GameObject achievementAllHard;

        /// <summary>
        /// Stored by DelayedInitialization. When set, OnStartConfirmPanelClosed passes StartGame to
        /// it instead of calling StartGame, so the caller decides when the game actually starts.
        /// </summary>
        private UnityAction<UnityAction> onStartCallback;

        /// <summary>
        /// Falls back to a scene-wide search when the serialized array is null or empty, and caches
        /// the result in the field so later reads skip the search.
        /// </summary>
        private FadingImageEffects[] FadingImageEffectsControllers
        {
            get
            {
                if (fadingImageEffectsControllers == null || fadingImageEffectsControllers.Length == 0)
                {
                    fadingImageEffectsControllers = FindObjectsOfType<FadingImageEffects>();
                }

                return fadingImageEffectsControllers;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Covers the menu until Initialize hides the black screen during Start.
            blackScreen.InstantShow();
            DebugShortcuts.InitDebug();
            // Music stays off until ActivateMenuMusic or DelayedInitialization enables the event.
            musicEvent.enabled = false;

            chapterPanel.Hide();
            chapterPanel.OnChapterSelected += OnChapterSelectedCb;
            chapterPanel.OnChapterReset += OnChapterResetCb;
        }

        private void Start()
        {
            // Puts time back to normal speed, whatever scale was last set, so the menu's timed
            // transitions play.
            Time.timeScale = 1f;
            // The save must be loaded before ListenToUnlocks and Initialize, because both read
            // CurrentSaveState.
            GameState.LoadFromFiles();
            ListenToUnlocks();
            GameState.SetCurrentScene(SceneName.Menu);
            Initialize();
            // The title is shown in both branches. Only returning players get the intro button and
            // the click blocker.
            if (!IsPlayerFirstStart())
            {
                // normal start of the game
                title.SetActive(true);
                introButton.gameObject.SetActive(true);
                clickBlocker.gameObject.SetActive(true);
            }
            else
            {
                title.SetActive(true);
                introButton.gameObject.SetActive(false);
                clickBlocker.gameObject.SetActive(false);
            }

            // Arriving from chapter four or from restart-and-recap turns the blocker off,
            // whichever branch ran above.
            if (CS001Controller.isFromChapterFour || CS001Controller.isFromRestartAndRecap) {
                clickBlocker.gameObject.SetActive(false);
            }
        }

        public void ActivateMenuMusic(bool _activate) {
            musicEvent.enabled = _activate;
        }

        private void Initialize()
        {
            versionID.SetText(GlobalGameSettings.VersionId);
            HideBlackScreen();
            if (GameState.CurrentSaveState != null)
            {
                // Each badge object mirrors its achievement. With no save loaded, both badges are
                // hidden.
                achievementAllHard.SetActive(GameState.CurrentSaveState.AchievementsModel.IsAchievementUnlocked("achievement_win_all_chapers_with_all_bs_hard"));
                achievementAllEasyNormal.SetActive(GameState.CurrentSaveState.AchievementsModel.IsAchievementUnlocked("achievement_win_all_chapers_with_all_bs_easy_normal"));
            }
            else
            {
                achievementAllHard.SetActive(false);
                achievementAllEasyNormal.SetActive(false);
            }

            // Continue needs a saved run, and chapter selection needs one finished game. Once
            // chapter selection is available, the button's tooltip is destroyed.
            continueGameButton.interactable = GameState.HasCurrentRunState;
            chapterButton.interactable = GameState.HasFinishedGameOnce;
            if (GameState.HasFinishedGameOnce)
            {
                Destroy(chapterButton.GetComponentInChildren<Tooltip>(true));
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(uIControl.transform as RectTransform);
            // The hover preview is wired only when a run exists. OnChapterResetCb and OnDestroy
            // unwire it again.
            if (GameState.HasCurrentRunState)
            {
                continueGameButton.onPointerHovered += OnContinueButtonHovered;
                menuRunStateUI.Init();
            }
            else
            {
                menuRunStateUI.InstantHide();
            }

            ChapterTimeline.Init();

            chapterPanel.Init(GameState.CurrentChapterNumber);
            // Initialize leaves the menu hidden, and DelayedInitialization is what reveals it.
            uIControl.InstantHide(false);
        }

        /// <summary>
        /// Blocks clicks, optionally starts the music, shows the chapter timeline and fades the
        /// menu in with Show(2f). A null callback leaves any previously stored onStartCallback
        /// untouched.
        /// </summary>
        public void DelayedInitialization(UnityAction<UnityAction> _callback = null, bool _launchMusic = true) {
            clickBlocker.gameObject.SetActive(true);

            ActivateMenuMusic(_launchMusic);

            ChapterTimeline.Show();

            // Declared as null first so the lambda can refer to itself and unsubscribe.
            UnityAction<UIGroupManager, float, UIGroupManagerState> onShowing = null;
            // Runs on every transition tick and rebuilds the layout each time. When the appearing
            // transition passes 0.25, it unsubscribes itself, so the unlock block runs once.
            // TryShowDataDisclaimer sits outside that block, so it is called on every tick
            // received.
            onShowing = (_unused, percent, state) =>
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(uIControl.transform as RectTransform);
                if (state == UIGroupManagerState.appearing && percent > .25f)
                {
                    uIControl.OnGroupTransitioning -= onShowing;
                    
                    clickBlocker.gameObject.SetActive(false);

                    if (GameState.HasFinishedGameOnce) {
                        string chapterSelection = "chapter-selection";

                        // Checking IsUnlocked first means the unlock and ImmediateSave happen only
                        // the first time.
                        if (!GameState.CurrentSaveState.UnlocksModel.IsUnlocked(chapterSelection)) {
                            GameState.CurrentSaveState.UnlocksModel.AddUnlocked(chapterSelection, DateTime.UtcNow);

                            GameState.ImmediateSave();
                        }
                    }

                    if (GameState.CurrentSaveState.AchievementsModel.IsAchievementUnlocked("achievement_win_all_chapers_with_all_bs_hard")) {
                        // The first entry of UNLOCKABLE_IDAHO_SKINS is the skin tied to the hard
                        // all-chapters achievement.
                        string idahoSkin = SaveState.UNLOCKABLE_IDAHO_SKINS[0];

                        if (!GameState.CurrentSaveState.UnlocksModel.IsUnlocked(idahoSkin)) {
                            GameState.CurrentSaveState.UnlocksModel.AddUnlocked(idahoSkin, DateTime.UtcNow);

                            GameState.ImmediateSave();
                        }
                    }
                }

                RootScene.TryShowDataDisclaimer();
            };

            uIControl.OnGroupTransitioning += onShowing;
            
            uIControl.Show(2f);

            if (_callback != null)
            {
                onStartCallback = _callback;
            }
        }

        /// <summary>
        /// The handler is removed before it is added, so it ends up attached once even if this runs
        /// again on the same save. Confined mode attaches nothing.
        /// </summary>
        private void ListenToUnlocks()
        {
            if (!RootScene.GameInConfinedMode)
            {
                GameState.CurrentSaveState.UnlocksModel.OnUnlocked -= UnlockablePopup.Instance.OnItemUnlocked;
                GameState.CurrentSaveState.UnlocksModel.OnUnlocked += UnlockablePopup.Instance.OnItemUnlocked;
            }
        }

        private void OnContinueButtonHovered(bool _hovered)
        {
            if (_hovered)
            {
                menuRunStateUI.Show(false);
            }
            else
            {
                menuRunStateUI.Hide();
            }
        }

        /// <summary>
        /// Keeps the continue label in step with the debug config each frame. With a debug
        /// run-state path set, " (debug)" is appended once. With no path, everything from the tag
        /// onward is cut, so "Continue (debug)" becomes "Continue".
        /// </summary>
        private void Update()
        {
            // Inject debug to text
            string debugTag = " (debug)";
            if(!string.IsNullOrEmpty(GameConfig.Configuration.DebugRunStatePath))
            {
                if(!continueText.text.Contains(debugTag))
                {
                    continueText.text += debugTag;
                }
            }
            else if(continueText.text.Contains(debugTag))
            {
                continueText.text = continueText.text.Substring(0, continueText.text.IndexOf(debugTag));
            }
        }

        public void OnQuitButtonClicked()
        {
            RootScene.ShowBlackScreen(1f, () =>
            {
                Application.Quit();
            });
        }

        public void OnCreditsButtonClicked()
        {
            clickBlocker.gameObject.SetActive(true);
            uIControl.Hide(0f);
            RootScene.LaunchCutscene(SceneName.Credits, null);
        }

        public void OnOptionsButtonClicked()
        {
            RootScene.OpenOptionsMenu();
        }

        /// <summary>
        /// True only in chapter 1, and only when either no save file exists or a loaded save still
        /// has firstStartDone false. For example, chapter 1 with a save whose flag is false gives
        /// true, while chapter 2 always gives false.
        /// </summary>
        public bool IsPlayerFirstStart(){
            return (!GameState.SaveStateFileExists || (GameState.CurrentSaveState != null && !GameState.CurrentSaveState.firstStartDone)) && GameState.CurrentChapterNumber == 1;
        }

        public bool IsPlayerFirstChapterFiveStart(){
            // Requires a loaded save, chapter 5, and firstStartChapter5Done still false.
            return GameState.CurrentSaveState != null && !GameState.CurrentSaveState.firstStartChapter5Done && GameState.CurrentChapterNumber == 5;
        }

        private void OnChapterSelectedCb(ChapterSelectionUI _chapterSelection)
        {
            StartGameButtonClick();
        }

        /// <summary>
        /// A chapter reset can remove the saved run. The continue button is then disabled, and the
        /// preview is hidden and unhooked.
        /// </summary>
        private void OnChapterResetCb(ChapterSelectionUI _chapterSelection)
        {
            continueGameButton.interactable = GameState.HasCurrentRunState;
            if (!GameState.HasCurrentRunState)
            {
                menuRunStateUI.InstantHide();
                continueGameButton.onPointerHovered -= OnContinueButtonHovered;
            }
        }

        /// <summary>
        /// Runs only after confirmation. It applies the panel's chapter when it differs, flags the
        /// opening dialog for refresh, ends the current run as a restart and closes the panel.
        /// </summary>
        private void RefreshChapter()
        {
            if (chapterPanel.CurrentChapterNumber != GameState.CurrentChapterNumber)
            {
                GameState.SetChapter(chapterPanel.CurrentChapterNumber);
            }

            CS001Controller.refreshDialog = true;
            GameState.EndRun(RunState.GameOverType.restart);
            chapterPanel.Hide();
        }

        public void StartGameButtonClick()
        {
            // The handler is subscribed before anything else, so it catches the panel's answer.
            // When no warning is needed, it is called directly with true and unsubscribes itself
            // at once.
            ConfirmPanel.OnPanelClosed += OnStartConfirmPanelClosed;
            if (GameState.WarnForLostSave && GameState.HasCurrentRunState)
            {
                ConfirmPanel.Display(i18n.t("cs.ui.warning"), i18n.t("cs.runState.deletionWarning"), i18n.t("global.labels.continueAndLoseSavedRun"), i18n.t("global.buttons.cancel.label"));
            }
            else
            {
                OnStartConfirmPanelClosed(true);
            }
        }

        private void OnStartConfirmPanelClosed(bool _confirmed)
        {
            // Unsubscribing first makes each subscription handle exactly one close. A cancel does
            // nothing further.
            ConfirmPanel.OnPanelClosed -= OnStartConfirmPanelClosed;
            if (_confirmed)
            {
                Debug.Log("User StartGameButtonClick confirmed");
                RefreshChapter();
                if (onStartCallback != null)
                    onStartCallback(StartGame);
                else
                    StartGame();
            }
        }

        /// <summary>
        /// Behind a black screen shown with 0f, this starts the new run and marks the first start
        /// done. The chapter-five flag is set only when IsPlayerFirstChapterFiveStart holds at that
        /// moment, and then the FSM moves on through "startGame".
        /// </summary>
        public void StartGame()
        {
            RootScene.ShowBlackScreen(0f, () =>
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.AwakeningDialogSceneEnded);
                RootScene.StartNewRunAndLoadScenes();
                GameState.CurrentSaveState.firstStartDone = true;
                if(IsPlayerFirstChapterFiveStart()){
                    GameState.CurrentSaveState.firstStartChapter5Done = true;
                }
                FiniteStateMachine.Event("startGame");
            }, true);
        }

        /// <summary>
        /// The optional callback is wrapped in a one-shot OnGroupHidden handler. Raycast blocking
        /// is turned off before hiding, so clicks stop reaching the menu at once.
        /// </summary>
        public void Hide(UnityAction _callback = null)
        {
            if (_callback != null)
            {
                UnityAction<UIGroupManager> onCloseAction = null;
                onCloseAction = (_uigm) =>
                {
                    uIControl.OnGroupHidden -= onCloseAction;
                    if (_callback != null) _callback();
                };
                
                uIControl.OnGroupHidden += onCloseAction;
            }

            uIControl.CanvasGroup.blocksRaycasts = false;
            uIControl.Hide(0f);
        }

        /// <summary>
        /// Unlike starting a game, continuing asks for no confirmation. It loads the saved run
        /// behind the loading screen and fires "continueGame".
        /// </summary>
        public void ContinueGameButtonClick()
        {
            Debug.Log("User ContinueGameButtonClick");
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.AwakeningDialogSceneEnded);
            RootScene.ShowLoading(() =>
            {
                RootScene.ContinueRunAndLoadScenes();
                FiniteStateMachine.Event("continueGame");
            });
        }

        public void OnChapterButtonClicked()
        {
            chapterPanel.Show();
        }
        
        public void CinematicButtonClick()
        {
            StartCinematic();
        }
        
        private void HideBlackScreen()
        {
            blackScreen.Hide(0f);
        }

        /// <summary>
        /// Clicks are blocked and the menu hidden before the intro cutscene launches, the same
        /// order the credits button uses.
        /// </summary>
        private void StartCinematic()
        {
            clickBlocker.gameObject.SetActive(true);

            uIControl.Hide(0f);
            RootScene.LaunchCutscene(SceneName.CS001_Gehenna_TheAwakening, null);
        }

        protected override void OnDestroy()
        {
            // Null checks cover serialized references that are unassigned or already destroyed.
            // Only the handlers this class added are removed.
            base.OnDestroy();
            if (continueGameButton != null)
                continueGameButton.onPointerHovered -= OnContinueButtonHovered;
            if (chapterPanel != null)
            {
                chapterPanel.OnChapterSelected -= OnChapterSelectedCb;
                chapterPanel.OnChapterReset -= OnChapterResetCb;
            }
        }
    }
}
