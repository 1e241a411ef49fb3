/*
 * Runs the command center scene. On Start it binds the HUD panels to the player's battleship and
 * subscribes to run-state events. After a ten-frame delay it enters exploration or navigation
 * mode. Every mode switch works the same way: record the new scene in GameState, hide the view for
 * GameState.PreviousMainScene through HidePrevious, show the new view, and run the caller's
 * callback when that view reports it is shown. Dialog events drive music, cinema mode, boss
 * visuals and outcome panels, and most of these paths end in
 * RefreshPlayerBattleshipStateUIAndResources. The fightWasGenerated flag carries fight outcomes
 * forward into the music chosen when the dialog ends.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using CryingSuns.Dialogs;
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Space;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.UI;
using UnityEngine.Assertions;
using System.Linq;
using CryingSuns.Fight;
using CryingSuns.Navigation;
using CryingSuns.Rendering;
using CryingSuns.UITools;
using CryingSuns.Tutorial;
using DG.Tweening;

namespace CryingSuns
{
    public class CommandCenterController : MonoBehaviour
    {
        /// <summary>
        /// Listeners get the officer visual forwarded from allCharacterController's events or from
        /// the public HoverCharacter and SelectCharacter calls. Both delegates are null-checked
        /// before each invocation, so they may stay unassigned.
        /// </summary>
        public UnityAction<CommandCenterOfficerVizPrefab> OnOfficerSelected;
        public UnityAction<CommandCenterOfficerVizPrefab> OnOfficerHovered;

        [SerializeField] Dialogs.DialogChoiceController dialogController;
        public Dialogs.DialogChoiceController DialogController
        {
            get { return dialogController; }
        }

        /// <summary>
        /// These renderers get the boss material when a boss dialog starts or resumes, and are
        /// reset at the end of every dialog.
        /// </summary>
        [SerializeField] private Rendering.MaterialSwitcher[] holoMaterialSwitchers;

        [SerializeField] private Tools.CinemaMode cinemaModeController;
        public Tools.CinemaMode CinemaModeController
        {
            get
            {
                return cinemaModeController; }
        }

        /// <summary>
        /// Filled lazily by the Instance getter through a scene search. IsCommandCenterDisplayed
        /// reads this field directly, so it reports false until something has read Instance at
        /// least once.
        /// </summary>
        private static CommandCenterController instance;
        public static CommandCenterController Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<CommandCenterController>();
                }
                return instance;
            }
        }

        /// <summary>
        /// DeactivateInGameControls turns the cameras root off for cutscenes and
        /// ActivateInGameControls turns it back on, so this is false while a cutscene is running.
        /// </summary>
        public static bool IsCommandCenterDisplayed
        {
            get { return instance != null && instance.cameras.activeInHierarchy; }
        }

        [SerializeField] CommandCenterView commandCenterView;
        [SerializeField] AllCharactersController allCharacterController;
        [SerializeField] BattleshipStateUI battleshipStateUI;
        [SerializeField] AuxiliarySystemsListUI auxiliarySystemsListUI;
        [SerializeField] StellarSystemController stellarSystemController;
        [SerializeField] OutcomeResultUI outcomeResultUI;
        public OutcomeResultUI OutcomeResultUI
        {
            get { return outcomeResultUI; }
        }

        [SerializeField]
        SurrenderPanel surrenderPanelUI;
        /// <summary>
        /// Goes through Instance, so reading it can trigger the lazy FindObjectOfType lookup.
        /// </summary>
        public static SurrenderPanel SurrenderPanelUI
        {
            get => Instance.surrenderPanelUI;
        }

        [SerializeField] GameObject blockingOverlay;
        [SerializeField] public GameObject cameras;
        /// <summary>
        /// Activated in Awake only when the game runs confined and the configuration allows sound
        /// in that mode; otherwise it is deactivated.
        /// </summary>
        [SerializeField] public GameObject audioInitializer;

        /// <summary>
        /// Set when a dialog outcome carries a fight. Read by both music selectors. Cleared only
        /// when a dialog ends with no follow-up dialog, so a dialog chained after a fight still
        /// sees it.
        /// </summary>
        bool fightWasGenerated;
        /// <summary>
        /// Set by SelectAppropriateMusicMoodAtEnd after a boss fight. TryResetMusicAtMove consumes
        /// it once to bring back normal music.
        /// </summary>
        public bool shouldResetMusicAtMove;
        /// <summary>
        /// When true, the next TryResetMusicAtMove call skips the music reset and clears this flag.
        /// The pending reset then happens on the call after that.
        /// </summary>
        public bool directFromExpedition;

        void Awake()
        {
            // Each handler is attached to both the start event and the end event of the same
            // transition. The system UI is therefore toggled as soon as the outcome panel starts
            // moving, and toggled again when it settles.
            outcomeResultUI.OnGroupShown += OnOutcomeResultUIShownCb;
            outcomeResultUI.OnGroupShowing += OnOutcomeResultUIShownCb;
            outcomeResultUI.OnGroupHidden += OnOutcomeResultUIHiddenCb;
            outcomeResultUI.OnGroupHiding += OnOutcomeResultUIHiddenCb;

            if(audioInitializer != null) audioInitializer.SetActive(RootScene.GameInConfinedMode && GameConfig.Configuration.PlaySoundInConfinedMode);
        }

        void OnOutcomeResultUIShownCb(UIGroupManager a)
        {
            // The system view controller can be absent, so hiding is skipped in that case.
            if (commandCenterView.SystemViewController != null)
            {
                commandCenterView.SystemViewController.HideSystemUI(true);
            }
        }
        void OnOutcomeResultUIHiddenCb(UIGroupManager a)
        {
            // The system UI is restored only in exploration; in other scenes it stays hidden after
            // the outcome panel closes.
            if (commandCenterView.SystemViewController != null && GameState.MainScene == SceneName.Exploration)
            {
                commandCenterView.SystemViewController.ShowSystemUI();
            }
        }

        /// <summary>
        /// Called once from Start. The panels are bound to the battleship before the event
        /// subscriptions are made. The starting lighting depends on the reload strategy: continuing
        /// a game starts lit, any other strategy starts dark.
        /// </summary>
        void Initialize()
        {
            auxiliarySystemsListUI.Init(GameState.PlayerState.Battleship);
            battleshipStateUI.Init(GameState.PlayerState.Battleship);
            allCharacterController.LinkTo(GameState.PlayerState.Battleship);
            GameState.CurrentRunState.OnFightGenerated += OnFightGeneratedCb;
            GameState.PlayerState.OnCurrentPoiChanged += OnCurrentPoiChangedCb;
            GameState.CurrentRunState.OnSectorChanged += OnSectorChangedCb;
            allCharacterController.OnCharacterHovered += OnCharacterHoveredCb;
            allCharacterController.OnCharacterSelected += OnCharacterSelectedCb;

            if(ReloadingScreenController.reloadingStrategy == ReloadingStrategy.ContinueGame)
            {
                commandCenterView.LightenCommandCenter();
            } else {
                commandCenterView.DarkenCommandCenter();
            }

            StartCoroutine(DelayedLoading());
        }

        /// <summary>
        /// Waits ten end-of-frame yields before finishing. Outside confined mode it hands
        /// FinishInit to RootScene.FinishLoading as a callback, together with the sector and
        /// chapter numbers; in confined mode it calls FinishInit directly.
        /// </summary>
        IEnumerator DelayedLoading()
        {
            for(int i=0; i<10; i++) {
                yield return new WaitForEndOfFrame();
            }
            if (!RootScene.GameInConfinedMode)
            {
                RootScene.FinishLoading(GameState.CurrentRunState.SectorNumber, GameState.CurrentChapterNumber, FinishInit);
            }
            else
            {
                FinishInit();
            }
        }

        /// <summary>
        /// A story dialog is attempted first. Outside confined mode, a continued game with no story
        /// dialog resumes in exploration; a new game, or any start that launched a story dialog,
        /// opens navigation. In confined mode no scene mode is set, and only the HUD is refreshed.
        /// </summary>
        public void FinishInit() 
        {
            bool hasLaunchedDialog = InitDialogController();
            if(!RootScene.GameInConfinedMode)
            {
                if(! hasLaunchedDialog && ReloadingScreenController.reloadingStrategy == ReloadingStrategy.ContinueGame)
                {
                    SetSystemViewMode();
                    RootScene.TriggerEvent("explorationEnter");
                }
                else
                {
                    SetNavigationMode();
                    RootScene.TriggerEvent("navigationEnter");
                }
            }
            RefreshPlayerBattleshipStateUIAndResources();
        }
        
        /// <summary>
        /// Derives three separate visibilities from the scene, the dialog and the cinema state.
        /// Example: in Fight with ShoulShowBattleshipStateUI true, _showOnCombat is true, so the
        /// auxiliary systems and battleship state are shown. The resources stay hidden, because
        /// they need exploration, navigation or expedition.
        /// </summary>
        public void RefreshPlayerBattleshipStateUIAndResources()
        {
            // A dialog counts as displayed while it has an id and is not complete.
            bool dialog_displayed = DialogController.CurrentDialogId != null && ! DialogController.DialogIsComplete;

            bool wasStoryDialog = dialog_displayed && DialogController.DialogDefinition.HasStoryTag;
            // This is false for the whole of a story dialog, so the HUD hides as soon as a story
            // dialog is open, before cinema mode finishes activating.
            bool CinemaModeInactive = ! wasStoryDialog && ! cinemaModeController.IsActivated && ! cinemaModeController.IsTransitingBetweenState;

            bool _isInExploration = GameState.MainScene == SceneName.Exploration;
            bool _isInExpedition = GameState.MainScene == SceneName.Expedition;

            // In exploration the panels show when a dialog is up with cinema mode inactive, or
            // whenever the system view lets the user act.
            bool _showOnExploration = _isInExploration && ((dialog_displayed && CinemaModeInactive)
                || commandCenterView.SystemViewController.UserCanAct);

            // This condition checks no scene. It holds whenever the system view exists, the user
            // can act, the POI navigation buttons are hidden and no dialog is open.
            bool _showOnPrison = (commandCenterView.SystemViewController != null)
                                && !commandCenterView.SystemViewController.NavigationPoiButtonsDisplayed
                                && commandCenterView.SystemViewController.UserCanAct
                                && !dialog_displayed;

            // The navigation state machine must also not be in its "Moving" state, so the HUD
            // hides while the ship travels.
            bool _showOnNavigation =
                GameState.MainScene == SceneName.Navigation & CinemaModeInactive && NavigationControllerBehaviour.Instance.CurrentStateStr != "Moving";

            bool _showOnCombat = GameState.MainScene == SceneName.Fight && CommandCenterView.Instance.FightController.ShoulShowBattleshipStateUI;

            if (_showOnPrison || _showOnCombat)
            {
                CommandCenterView.Instance.ShowAuxiliarySystems();
            }
            else
            {
                CommandCenterView.Instance.HideAuxiliarySystems();
            }
            
            // Resources are always shown in expedition, whatever the dialog or cinema state.
            if (_showOnExploration || _showOnNavigation || _isInExpedition)
            {
                commandCenterView.ShowResources();
            }
            else
            {
                commandCenterView.HideResources();
            }

            if (_showOnExploration || _showOnNavigation || _showOnCombat)
            {
                CommandCenterView.Instance.PlayerBattleshipStateUI.Show();
            }
            else
            {
                CommandCenterView.Instance.PlayerBattleshipStateUI.Hide();
            }
        }

        /// <summary>
        /// Enables the star map toggle in two cases. The first is story premises while exploring
        /// the entry system. The second is outside story premises while idle in navigation or
        /// exploration, with no shop or drop lock and not during the forced first expedition.
        /// Example: chapter 1, forceExpeditionBeforeMap set, first expedition not done, so
        /// isFirstExpedition is true and the toggle stays off even when idle.
        /// </summary>
        public void RefreshToggleStarMap()
        {
            bool playerStateAccessible = (GameState.HasPlayerState && GameState.PlayerState.CurrentSystemIsInitialized);
            bool isInStoryPremises = GameState.CurrentSaveState != null && GameState.CurrentSaveState.StoryProgression.IsInStoryPremises;
            bool onEnter = playerStateAccessible && GameState.PlayerState.CurrentSystem.Type == SystemType.Enter;

            bool _showOnExploration = (GameState.MainScene == SceneName.Exploration) && isInStoryPremises && onEnter;

            // All four conditions must hold. From chapter 2 on, or once hasDoneFirstExpedition is
            // set, this is false.
            bool
                isFirstExpedition = ((GameState.CurrentSaveState != null) && (GameState.CurrentSaveState.forceExpeditionBeforeMap) && (!GameState.CurrentSaveState.hasDoneFirstExpedition) && (GameState.CurrentRunState.ChapterNumber == 1)),
                _navigationMapIdle = GameState.MainScene == SceneName.Navigation
                     && commandCenterView.NavigationMap.CurrentStateStr == "Idle",
                _explorationIdle = GameState.MainScene == SceneName.Exploration
                    && commandCenterView.SystemViewController.explorationControllerBehaviour.CurrentStateStr == "AwaitingAction";
            bool _shopOrDropLocked = commandCenterView.SystemViewController != null
                && commandCenterView.SystemViewController.ShopOrDropLock;
            bool _isInBase = (_navigationMapIdle || _explorationIdle) && !_shopOrDropLocked;
            bool _showOnPrologue = ! isInStoryPremises && playerStateAccessible && _isInBase && !isFirstExpedition;

            if (_showOnExploration || _showOnPrologue)
            {
                CommandCenterView.Instance.StarMapToggle.Activate();
            }
            else
            {
                CommandCenterView.Instance.StarMapToggle.Deactivate();
            }
        }


        /// <summary>
        /// Handler for allCharacterController's hover event. It forwards exactly like the public
        /// HoverCharacter overload.
        /// </summary>
        void OnCharacterHoveredCb(CommandCenterOfficerVizPrefab _officerViz)
        {
            if (OnOfficerHovered != null)
            {
                OnOfficerHovered(_officerViz);
            }
        }
        public void HoverCharacter(CommandCenterOfficerVizPrefab _officerViz)
        {
            if (OnOfficerHovered != null)
            {
                OnOfficerHovered(_officerViz);
            }
        }
        /// <summary>
        /// The officer state is resolved to its visual by allCharacterController, and the lookup
        /// result is forwarded unchanged.
        /// </summary>
        public void HoverCharacter(OfficerState _officer)
        {
            HoverCharacter(allCharacterController.GetOfficerVizFromState(_officer));
        }

        /// <summary>
        /// Attached to allCharacterController's hover event only while the hover panel is active. A
        /// null officer hides the info popup. Otherwise the popup is anchored to the officer's
        /// transform and uses the first camera tagged "CharactersCamera" for placement.
        /// </summary>
        void OnOfficerHoveredCb(CommandCenterOfficerVizPrefab _hoveredOfficer)
        {
            if (_hoveredOfficer == null)
            {
                commandCenterView.UnitInfoPopupUI.Hide();
            }
            else
            {
                Camera camera;
                Camera.allCameras.ETryPickFirstWithCondition(out camera, _item => _item.tag == "CharactersCamera");
                commandCenterView.UnitInfoPopupUI.Show(_hoveredOfficer.LinkedOfficerState, _hoveredOfficer.transform, camera);
            }
        }
        void OnCharacterSelectedCb(CommandCenterOfficerVizPrefab _officerViz)
        {
            SelectCharacter(_officerViz);
        }

        public void SelectCharacter(CommandCenterOfficerVizPrefab _officerViz)
        {
            if (OnOfficerSelected != null)
            {
                OnOfficerSelected(_officerViz);
            }
        }
        public void SelectCharacter(OfficerState _officer)
        {
            SelectCharacter(allCharacterController.GetOfficerVizFromState(_officer));
        }

        /// <summary>
        /// Detaches this controller from GameState objects that outlive it, so their events stop
        /// calling into a destroyed component. Each detach is guarded by the matching Has check or
        /// null check, because those objects may already be gone at teardown.
        /// </summary>
        void OnDestroy()
        {
            if (dialogController != null)
            {
                dialogController.OnOutcomeGenerated -= OnDialogOutcomeGeneratedCb;
            }
            if (GameState.HasPlayerState)
            {
                GameState.PlayerState.OnCurrentPoiChanged -= OnCurrentPoiChangedCb;
            }
            if (GameState.HasCurrentRunState)
            {
                GameState.CurrentRunState.OnFightGenerated -= OnFightGeneratedCb;
                GameState.CurrentRunState.OnSectorChanged -= OnSectorChangedCb;
            }
            if (cinemaModeController != null)
            {
                cinemaModeController.OnCinemaModeDeactivated -= RefreshPlayerBattleshipStateUIAndResources;
            }
            DeactivateOfficerHoverPanel();
        }

        /// <summary>
        /// Every POI change replaces the dialog randomizer with that POI's randomizer, so dialog
        /// rolls follow the current POI.
        /// </summary>
        void OnCurrentPoiChangedCb(POI _current)
        {
            dialogController.OverwriteRandomizer(_current.Randomizer);
        }

        /// <summary>
        /// Builds a fight descriptor from a child of the current POI's randomizer and stores it on
        /// the player state. When fights are skipped by configuration, or the game runs confined,
        /// the fight resolves at once. Boss dialogs get an empty OutcomeResult, other dialogs get
        /// the descriptor's computed outcome, and the outcome panel shows the result. Otherwise
        /// exploration switches to fight mode, and any other scene only fails the assertion.
        /// </summary>
        void OnFightGeneratedCb(string _fightData)
        {
            FightDescriptor currentFightDescriptor = new FightDescriptor(GameState.PlayerState.CurrentPOI.Randomizer.CreateChild(-1), _fightData);
            GameState.PlayerState.CurrentFightDescriptor = currentFightDescriptor;
            if (GameConfig.Configuration.SkipFights || RootScene.GameInConfinedMode)
            {
                OutcomeResult outcome = ( DialogDatabase.GetRealDialog(dialogController.CurrentDialogId).IsBossDialog ) ? 
                                                   new OutcomeResult():
                                                   GameState.PlayerState.CurrentFightDescriptor.GetFightOutcomeResult();
                // Subscribed per outcome; OnDialogOutcomeAcknowledgedCb removes itself when the
                // panel is acknowledged.
                outcomeResultUI.OnOutcomeAcknowledged += OnDialogOutcomeAcknowledgedCb;
                outcomeResultUI.Init(outcome, outcome.OutcomeResultContext);
            }
            else
            {
                Assert.IsTrue(GameState.MainScene == SceneName.Exploration, "Fight not handled for scene other than exploration for the moment " + GameState.MainScene);
                if (GameState.MainScene == SceneName.Exploration)
                {
                    SetFightMode();
                }
            }
        }

        /// <summary>
        /// Leaving a sector drops any dialog that was in progress.
        /// </summary>
        void OnSectorChangedCb()
        {
            dialogController.ClearDialogInProgress();
        }


        void Start()
        {
            // The base time scale is applied before Initialize, so the delayed loading runs at the
            // configured speed.
            Time.timeScale = GameConfig.Configuration.BaseTimeScale;
            Initialize();
        }

        /// <summary>
        /// Listed in the component's editor context menu.
        /// </summary>
        [ContextMenu("Go To Next Sector")]
        public void GoToNextSector()
        {
            GameState.CurrentRunState.NextSector();
        }

        #region OFFICERS

        /// <summary>
        /// By default the selector is shown and officers cannot be clicked.
        /// </summary>
        public void EnableOfficerSelection(bool _showSelector = true, bool _isClickable = false)
        {
            allCharacterController.EnableOfficerSelection(_showSelector, _isClickable);
        }

        public void DisableOfficerSelection()
        {
            allCharacterController.DisableOfficerSelection();
        }

        /// <summary>
        /// Removing the handler before adding it means repeated activation leaves a single
        /// subscription, since removing an absent handler from a C# event does nothing. Selection
        /// is then enabled with the selector hidden.
        /// </summary>
        public void ActivateOfficerHoverPanel()
        {
            if (allCharacterController != null)
            {
                allCharacterController.OnCharacterHovered -= OnOfficerHoveredCb;
            }
            allCharacterController.OnCharacterHovered += OnOfficerHoveredCb;
            EnableOfficerSelection(false);
        }

        public void DeactivateOfficerHoverPanel()
        {
            if (allCharacterController != null)
            {
                allCharacterController.OnCharacterHovered -= OnOfficerHoveredCb;
            }
            DisableOfficerSelection();
        }

        /// <summary>
        /// Each controller that exists can veto hover through AllowHoverOnHero, and a missing
        /// controller counts as allowing it. Example: system view present with AllowHoverOnHero
        /// false means the panel is deactivated, even if navigation allows hover. In expedition
        /// nothing changes.
        /// </summary>
        public void RefreshOfficerHoverActivation()
        {
            bool hasSystemViewController =  (commandCenterView.SystemViewController != null)?
                                            commandCenterView.SystemViewController.AllowHoverOnHero:
                                            true;
            bool hasNavigationController = (commandCenterView.NavigationMap != null)?
                                            commandCenterView.NavigationMap.AllowHoverOnHero:
                                            true;
            if(GameState.MainScene != SceneName.Expedition) {
                if (hasSystemViewController && hasNavigationController)
                {
                    ActivateOfficerHoverPanel();
                } else {
                    DeactivateOfficerHoverPanel();
                }
            }
        }

        #endregion

        /// <summary>
        /// Switches back to normal music once after a boss ending. This needs the current system to
        /// be initialized and not the entry system, and it is skipped when coming straight from an
        /// expedition. The expedition flag is cleared on every call, so it delays the reset by one
        /// call only.
        /// </summary>
        public void TryResetMusicAtMove() {
            bool currentGameStateInitializedAndNotEnter = GameState.PlayerState.CurrentSystemIsInitialized
                                                       && GameState.PlayerState.CurrentSystem.Type != SystemType.Enter;
            if(shouldResetMusicAtMove && currentGameStateInitializedAndNotEnter && !directFromExpedition) {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.CommandCenterMusicNormal);
                shouldResetMusicAtMove = false;
            }
            if(directFromExpedition) {
                directFromExpedition = false;
            }
        }


        /// <summary>
        /// Try to start a special story dialog
        /// </summary>
        bool InitDialogController()
        {
            // Dialog handlers are attached here rather than in Initialize, so they exist only once
            // FinishInit runs. The return value is true when story progression started a dialog.
            if(GameState.PlayerState.CurrentPOIInitialized)
            {
                dialogController.OverwriteRandomizer(GameState.PlayerState.CurrentPOI.Randomizer);
            }
            dialogController.OnOutcomeGenerated += OnDialogOutcomeGeneratedCb;
            dialogController.OnDialogStartedOrResumed += OnDialogStartedOrResumedCb;
            dialogController.OnDialogStarted += OnDialogStarted;
            dialogController.OnDialogCompletedEvent.AddListener(OnDialogEndedCb);
            // A HUD refresh follows every cinema mode deactivation from this point on.
            cinemaModeController.OnCinemaModeDeactivated += RefreshPlayerBattleshipStateUIAndResources;            
            
            return GameState.CurrentSaveState.StoryProgression.TryStartingStoryDialog(dialogController);
        }

        /// <summary>
        /// Closes any event-specific music first. A Hostile alert level picks the hostile track,
        /// and any other level picks the normal track.
        /// </summary>
        WwiseEventLinkNames GetMusicFromAlertLevel() {
            ResetEventsSpecificsMusic();
            NavigationAlertLevel currentAlertLevel = GameState.PlayerState.CurrentSystem.AlertLevel;
            
            WwiseEventLinkNames musicName;
            if(currentAlertLevel == NavigationAlertLevel.Hostile) {
                musicName = WwiseEventLinkNames.CommandCenterMusicHostile;
            } else {
                musicName = WwiseEventLinkNames.CommandCenterMusicNormal;
            }
            return musicName;
        }

        /// <summary>
        /// Priority order: boss dialog after a fight, boss dialog before a fight, story dialog,
        /// then alert-level music. A last boss is a boss dialog in the chapter's last sector.
        /// Example: a boss dialog resumed after its fight gives the boss victory music in an
        /// ordinary sector, and solemn calm music in the last sector.
        /// </summary>
        WwiseEventLinkNames SelectAppropriateMusicMoodAtStart(DialogDefinition _dialog) {
            WwiseEventLinkNames wwiseEvent = WwiseEventLinkNames.EventNormalStart;

            bool isStory = _dialog.HasStoryTag;
            bool isBoss= _dialog.IsBossDialog;
            bool isLastBoss = GameState.CurrentRunState.IsLastSectorOfChapter && isBoss;
            
            if(fightWasGenerated && isBoss) {
                if(isLastBoss) {
                    wwiseEvent = WwiseEventLinkNames.MusicMood_Event_Story_Solemn_Calm;
                } else {
                    wwiseEvent = WwiseEventLinkNames.Mus_Battle_Boss_Victory;
                }
            } else if(isBoss) {
                if(isLastBoss) {
                    wwiseEvent = WwiseEventLinkNames.Mus_Battle_Boss_Story_PreFight;
                } else {
                    wwiseEvent = WwiseEventLinkNames.Mus_Battle_Boss_PreFight;
                }
            } else if(isStory) {
                wwiseEvent = GetStoryMusicFromTag(_dialog);
            } else {
                wwiseEvent = GetMusicFromAlertLevel();
            }

            return wwiseEvent;
        }

        /// <summary>
        /// Tolerates a missing run state; isInitGame matters only for boss dialogs after a fight.
        /// Both boss branches arm shouldResetMusicAtMove, so normal music returns on a later move.
        /// The flag is cleared first, so every other ending leaves it off.
        /// </summary>
        WwiseEventLinkNames SelectAppropriateMusicMoodAtEnd(DialogDefinition _dialog) {
            ResetEventsSpecificsMusic();
            
            WwiseEventLinkNames wwiseEvent = WwiseEventLinkNames.EventNormalEnd;

            bool isBossDialog = _dialog.IsBossDialog;
            bool isBoss = fightWasGenerated && isBossDialog;
            bool isLastBoss = GameState.CurrentRunState != null && GameState.CurrentRunState.IsLastSectorOfChapter && isBossDialog;
            bool isInitGame = GameState.CurrentRunState == null;
            
            shouldResetMusicAtMove = false; //always false unless defined otherwise
            if(isBoss) {
                if(isLastBoss || isInitGame) {
                    wwiseEvent = WwiseEventLinkNames.MusicMood_Event_Story_Solemn_Calm;
                    shouldResetMusicAtMove = true;
                } else {
                    wwiseEvent = WwiseEventLinkNames.Mus_Battle_Boss_Victory;
                    shouldResetMusicAtMove = true;
                }
            } else {
                wwiseEvent = GetMusicFromAlertLevel();
            }

            return wwiseEvent;
        }

        /// <summary>
        /// Sends the end link for both story and normal event music, whichever is playing.
        /// </summary>
        void ResetEventsSpecificsMusic() {
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.EventStoryEnd);
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.EventNormalEnd);
        }

        /// <summary>
        /// Reads the dialog's first music tag. "solemn-calm" and "solemn-intense" pick the solemn
        /// tracks. A missing tag, a tag without a value, or any other value gives the plot music.
        /// </summary>
        WwiseEventLinkNames GetStoryMusicFromTag(DialogDefinition _dialogDef) {
            WwiseEventLinkNames wwiseEvent = WwiseEventLinkNames.MusicMood_Event_Story_Plot;
            
            Tag? musicTag = _dialogDef.TryGetFirstTag(WwiseEventLinks.MUSIC_TAG);
            if(musicTag.HasValue && musicTag.Value.HasSpecifiedValue)
            {
                switch(musicTag.Value.specifiedValue)
                {
                    case "solemn-calm":
                        wwiseEvent = WwiseEventLinkNames.MusicMood_Event_Story_Solemn_Calm;
                        break;
                    case "solemn-intense":
                        wwiseEvent = WwiseEventLinkNames.MusicMood_Event_Story_Solemn_Intense;
                        break;
                    default:
                        wwiseEvent = WwiseEventLinkNames.MusicMood_Event_Story_Plot;
                        break;
                }
            }

            return wwiseEvent;
        }

        void OnDialogStarted() {
            DialogDefinition realDialogDefinition = DialogDatabase.GetRealDialog(dialogController.CurrentDialogId);
            // Dialogs with a scene tag leave the screen as it is, because they hand over to a
            // cutscene; all others fade in from black.
            if(! realDialogDefinition.HasSceneTag)
            {
                commandCenterView.FadingImageEffect.FadeFromBlack();
            }
        }
        public void OnDialogStartedOrResumedCb(UnityAction _dialogStarterCallback)
        {
            // Runs on each start or resume, and the dialog itself begins only when
            // _dialogStarterCallback is invoked. The steps run in order: special tags, the scene
            // tag (which can leave early into a cutscene), boss visuals, starting the dialog now
            // or after cinema mode activates, then start music. When playMusic is true, cinema
            // mode and start music are both skipped.
            DialogDefinition dialogDef = DialogDatabase.GetRealDialog(dialogController.CurrentDialogId);

            bool playMusic = dialogController.CurrentDialog != null && dialogController.CurrentDialog.DialogWillEnd;

            //SPECIAL SUN
            if(dialogDef.HasTag( "special=goto-sun") && GameState.PlayerState.CurrentPOI.Category != POICategory.Border) {
                GameState.PlayerState.CurrentSystem.Sun.ForceFolderAmbiance();
                stellarSystemController.MoveToSunAnchor(_immediate: false);
            }
            //BROKEN CC
            if(dialogDef.HasTag( "special=brokencc")) {
                CommandCenterView.Instance.BrokeCommandCenter();
                BattleshipDefinition playerBattleshipDef = GameState.CurrentRunState.PlayerState.Battleship.BattleshipDef;
                GameState.CurrentSaveState.AchievementsModel.Achieve(playerBattleshipDef.AchievementRunId);
                if (GameState.CurrentRunState.RunDifficulty == Difficulty.Hard)
                {
                    GameState.CurrentSaveState.AchievementsModel.Achieve(GameConfig.ProdDefinitions.Achievements.HardRunAchievement);
                }
            }

            // SCENE CUTSCENE
            if(dialogDef.HasSceneTag) {
                SceneName? scene = null;
                foreach(var sceneName in System.Enum.GetValues(typeof(SceneName))) {
                    if(sceneName.ToString().ToLower() == dialogDef.GetTagValue("scene").Replace('-','_')){
                        scene = (SceneName)sceneName;
                        break;
                    }
                }

                // On a match, the dialog id is stored as the cutscene dialog and cutscene mode
                // starts. Returning here skips the starter callback, the boss visuals and the
                // music in this handler.
                if(scene.HasValue) {
                    GameState.CurrentRunState.CutsceneDialogId = dialogController.CurrentDialogId;
                    SetCutsceneMode(scene.Value);
                    return;
                }
                else {
                    Assert.IsTrue(false, "The Scene tag " + dialogDef.GetTagValue("scene") + " doesn't exist");
                }
            }
            
            // BOSS
            if(dialogDef.IsBossDialog) {
                foreach (var t in holoMaterialSwitchers)
                {
                    t.SetBossMaterial();
                }
                // Boss dialogs whose id contains "automated-battleship" keep the command center
                // untinted.
                if(!dialogDef.Id.Contains("automated-battleship")) {
                    commandCenterView.TintCommandCenter();
                }
            }
            // Story dialogs that are not about to end, started while cinema mode is off, wait for
            // cinema mode to activate. Non-boss intro dialogs also hide the nav pictograms, which
            // OnDialogEndedCb restores.
            if (dialogDef.HasStoryTag && ! cinemaModeController.IsActivated && ! playMusic)
            {
                if (!dialogDef.IsBossDialog && dialogDef.Id.Contains("intro"))
                {
                    CommandCenterView.Instance.HideNavPictos();
                }

                // Declared as null first so the lambda can refer to itself and unsubscribe. This
                // makes it one-shot, so a later cinema activation does not start the dialog a
                // second time.
                UnityAction cinemaModeActivatedCb = null;
                cinemaModeActivatedCb = () =>
                {
                    cinemaModeController.OnCinemaModeActivated -= cinemaModeActivatedCb;
                    _dialogStarterCallback();
                };
                cinemaModeController.OnCinemaModeActivated += cinemaModeActivatedCb;
                cinemaModeController.ActivateCinemaMode();
            }
            else
            {
                _dialogStarterCallback();
            }

            //NORMAL
            if(! playMusic && !dialogDef.HasSceneTag) {
                WwiseEventLinks.TriggerNamedLink(SelectAppropriateMusicMoodAtStart(dialogDef));
            }
        }

        /// <summary>
        /// If the current dialog was flagged as a story box, 
        /// put back the layers and restore battleship & resources
        /// </summary>
        public void OnDialogEndedCb()
        {
            DialogDefinition dialog = DialogDatabase.GetRealDialog(dialogController.CurrentDialogId);

            // The dialog chain ends when the dialog has no trigger values or the controller has no
            // next dialog id.
            bool no_following_dialog = dialog.GetDialogTriggerValues().Count == 0 || string.IsNullOrEmpty(dialogController.NextDialogId);

            bool isInCutscene = GameState.CurrentRunState != null && !string.IsNullOrEmpty(GameState.CurrentRunState.CutsceneDialogId);
            //NORMAL / TIT FOR TAT

            if(! isInCutscene && no_following_dialog) {
                WwiseEventLinks.TriggerNamedLink(SelectAppropriateMusicMoodAtEnd(dialog));
            } else if(! isInCutscene) {
                ResetEventsSpecificsMusic();
            }

            //BOSS
            foreach (var t  in holoMaterialSwitchers)
            {
                t.ResetMaterial();
            }
            if(GameState.MainScene != SceneName.Navigation) {
                commandCenterView.LightenCommandCenter(); // never light in navigation scene
            }

            // The handler is registered before DeactivateCinemaMode is called, so it catches that
            // same deactivation. It then unsubscribes, restores the nav pictograms and refreshes
            // the HUD.
            if(dialog.Id.Contains("intro"))
            {
                UnityAction action = null;
                action = () =>
                {
                    cinemaModeController.OnCinemaModeDeactivated -= action;
                    CommandCenterView.Instance.ShowNavPictos();
                    RefreshPlayerBattleshipStateUIAndResources();
                };

                cinemaModeController.OnCinemaModeDeactivated += action;
            }
            cinemaModeController.DeactivateCinemaMode();
            // Also refreshed right away, not only when cinema mode reports it has deactivated.
            RefreshPlayerBattleshipStateUIAndResources();

            // reset everyting to default
            if (no_following_dialog)
            {
                fightWasGenerated = false;
                commandCenterView.FadingImageEffect.FadeFromBlack();
            }
        }


        /// <summary>
        /// A fight outcome sets fightWasGenerated. If cinema mode is active, the HUD refresh and
        /// the outcome panel wait until cinema mode reports it has deactivated, through a one-shot
        /// handler. All other outcomes are displayed at once.
        /// </summary>
        void OnDialogOutcomeGeneratedCb(OutcomeResult _outcome)
        {
            if (_outcome.HasGeneratedFight)
            {
                fightWasGenerated = true; 
                if (cinemaModeController.IsActivated)
                {
                    cinemaModeController.DeactivateCinemaMode();
                    UnityAction action = null;
                    action =  () =>
                    {
                        cinemaModeController.OnCinemaModeDeactivated -= action;
                        RefreshPlayerBattleshipStateUIAndResources();
                        DisplayDialogOutcome(_outcome);
                    };
                    cinemaModeController.OnCinemaModeDeactivated += action;
                }
                else
                {
                    DisplayDialogOutcome(_outcome);
                }
            }
            else
            {
                DisplayDialogOutcome(_outcome);
            }
        }

        /// <summary>
        /// A fight outcome uses the PrepareToFight context. If the dialog defines a bookmark named
        /// after the current entry bookmark plus "_return", that name is saved on the player state.
        /// Example: entry "ambush" stores "ambush_return" when that bookmark exists.
        /// </summary>
        void DisplayDialogOutcome(OutcomeResult _outcome)
        {
            OutcomeContext outcomeContext = OutcomeContext.EventOutcome;

            if (_outcome.HasGeneratedFight)
            {
                outcomeContext = OutcomeContext.PrepareToFight;
                
                string returnBookmark = dialogController.CurrentDialog.CurrentEntryBookmark + "_return";
                if(dialogController.CurrentDialog.CurrentClonedDefinition.BookmarkExists(returnBookmark)) {
                    GameState.PlayerState.dialogBookmark = returnBookmark;
                }
            }
            outcomeResultUI.OnOutcomeAcknowledged += OnDialogOutcomeAcknowledgedCb;
            outcomeResultUI.Init(_outcome, outcomeContext);
        }

        /// <summary>
        /// Unsubscribes first, so each panel Init is paired with one handler call. The dialog
        /// continues only for outcomes without a fight.
        /// </summary>
        void OnDialogOutcomeAcknowledgedCb(OutcomeResult _outcome)
        {
            outcomeResultUI.OnOutcomeAcknowledged -= OnDialogOutcomeAcknowledgedCb;
            if (!_outcome.HasGeneratedFight)
            {
                dialogController.Continue(true);
            }
        }

        /// <summary>
        /// <para>
        /// Close the current scene related UIs and hide it depending on the current main scene
        /// Finally the callback method is called
        /// </para>
        /// </summary>
        /// <param name="_callback">callback activated at the end </param>
        void HidePrevious(UnityAction _callback = null)
        {
            // The officer popup is hidden instantly first. Navigation, exploration, expedition and
            // fight block input before hiding, while cutscenes and the menu-like scenes do not.
            // Expedition has no view to hide: it refreshes the anomaly indicator and calls back at
            // once. An unknown scene fails the assertion but still calls back, so the transition
            // continues.
            commandCenterView.UnitInfoPopupUI.InstantHide();
            switch (GameState.PreviousMainScene)
            {
                case SceneName.Navigation:
                    DisablePlayerInteraction();
                    HideNavigation(() =>
                    {
                        if (_callback != null)
                        {
                            _callback();
                        }
                    });
                    break;
                case SceneName.Exploration:
                    DisablePlayerInteraction();
                    HideSystemView(() =>
                    {
                        if (_callback != null)
                        {
                            _callback();
                        }
                    });
                    break;
                case SceneName.Expedition:
                    DisablePlayerInteraction();
                    commandCenterView.RefreshAnomalyIndicator(true);
                    if (_callback != null)
                    {
                        _callback();
                    }
                    break;
                case SceneName.Fight:
                    DisablePlayerInteraction();
                    HideFight(() =>
                    {
                        if (_callback != null)
                        {
                            _callback();
                        }
                    });
                    break;
                case SceneName.CS100_Oberon:
                case SceneName.CS002_Jail:
                case SceneName.CS004_Master_Node_Terminal:
                case SceneName.CS004_Master_Node_Terminal_part_2:
                case SceneName.CS005_Rebecca_Cryoprison:
                case SceneName.CS003_Awakening_Scene:
                    HideCutScene(() =>
                    {
                        if (_callback != null)
                        {
                            _callback();
                        }
                    });
                    break;
                case SceneName.none:
                case SceneName.RunCustomization:
                case SceneName.Menu:
                    if (_callback != null)
                    {
                        _callback();
                    }
                    break;
                default:
                    Assert.IsTrue(false, "Unandheld hiding of scene " + GameState.PreviousMainScene);
                    if (_callback != null)
                    {
                        _callback();
                    }
                    break;
            }
        }

        void HideFight(UnityAction _callback = null)
        {
            // Waits for the fight handle's OnHidden event and removes its one-shot handler before
            // calling back. If the system view controller is missing, it asserts and calls back at
            // once.
            if(commandCenterView.SystemViewController != null) 
            {
                UnityAction<AbstractDisplayableHandle> onSceneHiddenCb = null;
                onSceneHiddenCb = _ =>
                {
                    commandCenterView.FightController.displayableHandle.OnHidden -= onSceneHiddenCb;
                    if (_callback != null)
                    {
                        _callback();
                    }
                };
                commandCenterView.FightController.displayableHandle.OnHidden += onSceneHiddenCb;
                commandCenterView.FightController.StartHidding();
            }
            else
            {
                Assert.IsTrue(false, "Unable to find needed controllers");
                if (_callback != null)
                {
                    _callback();
                }
            }
        }

        void ShowFight(UnityAction _callback = null)
        {
            // On OnShown, the caller's callback runs first, then input is unblocked.
            if(commandCenterView.FightController != null) 
            {
                UnityAction<AbstractDisplayableHandle> onSceneShownCb = null;
                onSceneShownCb = _ =>
                {
                    commandCenterView.FightController.displayableHandle.OnShown -= onSceneShownCb;
                    if (_callback != null)
                    {
                        _callback();
                    }
                    EnablePlayerInteraction();
                };
                commandCenterView.FightController.displayableHandle.OnShown += onSceneShownCb;
                commandCenterView.FightController.StartShowing();
            }
            else
            {
                Assert.IsTrue(false, "Unable to find needed controllers");
                if (_callback != null)
                {
                    _callback();
                }
            }
        }

        void HideSystemView(UnityAction _callback = null)
        {
            // The new scene is already set when this runs. So when the system view hides on the
            // way into an expedition, the navigation state machine is not re-entered. The POI
            // button flag is cleared before hiding, which feeds the _showOnPrison check.
            if(commandCenterView.SystemViewController != null) 
            {
                UnityAction onSystemViewHiddenCb = null;
                onSystemViewHiddenCb = () =>
                {
                    if(GameState.MainScene != SceneName.Expedition) { //do not return to NavigationFSM when going into an expedition
                        commandCenterView.SystemViewController.ReturnToNavigationFSM();
                    }
                    commandCenterView.SystemViewController.OnSystemViewHidden -= onSystemViewHiddenCb;
                    if (_callback != null)
                    {
                        _callback();
                    }
                };
                commandCenterView.SystemViewController.OnSystemViewHidden += onSystemViewHiddenCb;
                commandCenterView.SystemViewController.NavigationPoiButtonsDisplayed = false;
                commandCenterView.SystemViewController.HideSystemUI();
            }
            else
            {
                Assert.IsTrue(false, "Unable to find needed controllers");
                if (_callback != null)
                {
                    _callback();
                }
            }
        }

        void ShowSystemView(UnityAction _callback = null)
        {
            // Same one-shot pattern as ShowFight: callback first, then input unblocked.
            if(commandCenterView.SystemViewController != null) 
            {
                UnityAction onSystemViewShownCb = null;
                onSystemViewShownCb = () =>
                {
                    commandCenterView.SystemViewController.OnSystemViewShown -= onSystemViewShownCb;
                    if (_callback != null)
                    {
                        _callback();
                    }
                    EnablePlayerInteraction();
                };
                commandCenterView.SystemViewController.OnSystemViewShown += onSystemViewShownCb;
                commandCenterView.SystemViewController.ShowSystemUI();
            }
            else
            {
                Assert.IsTrue(false, "Unable to find needed controllers");
                if (_callback != null)
                {
                    _callback();
                }
            }
        }

        void HideNavigation(UnityAction _callback = null)
        {
            // Confined mode always takes the fallback path, which asserts and calls back without
            // animating.
            if (!RootScene.GameInConfinedMode && commandCenterView.NavigationMap != null)
            {
                UnityAction onNavigationCb = null;
                onNavigationCb = () =>
                {
                    commandCenterView.NavigationMap.OnNavigationHidden -= onNavigationCb;
                    if (_callback != null)
                    {
                        _callback();
                    }
                };
                commandCenterView.NavigationMap.OnNavigationHidden += onNavigationCb;
                commandCenterView.NavigationMap.HideNavigation();
            }
            else
            {
                Assert.IsTrue(false, "Unable to find needed controllers");
                if (_callback != null)
                {
                    _callback();
                }
            }
        }

        void ShowNavigation(UnityAction _callback = null)
        {
            // There is no null guard here. The battleship UI switches to command center mode
            // immediately, without waiting for the map. Once the map reports shown: callback,
            // unblock input, and outside story premises attempt three navigation tutorials in
            // order.
            UnityAction onNavigationCb = null;
            onNavigationCb = () =>
            {
                commandCenterView.NavigationMap.OnNavigationShown -= onNavigationCb;
                if (_callback != null)
                {
                    _callback();
                }
                EnablePlayerInteraction();
                if(!GameState.CurrentSaveState.StoryProgression.IsInStoryPremises) {
                    // First navigation for real gameplay, not in story progression anymore, show navigation tutorial
                    TutorialController.TryStartTutorial(TutorialKey.navigation_all);
                    TutorialController.TryStartTutorial(TutorialKey.navigation_legend);
                    TutorialController.TryStartTutorial(TutorialKey.navigation_alert);
                }
                
            };
            commandCenterView.RefreshAnomalyIndicator(false);
            commandCenterView.NavigationMap.OnNavigationShown += onNavigationCb;
            commandCenterView.NavigationMap.ShowNavigation();
            battleshipStateUI.SwitchToCommandCenterMode();
        }

        public void SetSystemViewMode(UnityAction _callback = null)
        {
            // The scene is set before HidePrevious, which switches on GameState.PreviousMainScene.
            // Coming from navigation fires "explorationEnter". Coming from fight makes the command
            // center show without the instant flag.
            GameState.SetCurrentScene(SceneName.Exploration);
            bool _instantShow = true;
            if (GameState.PreviousMainScene == SceneName.Navigation)
            {
                RootScene.TriggerEvent("explorationEnter");
            }
            if (GameState.PreviousMainScene == SceneName.Fight)
            {
                _instantShow = false;
            }
            UnityAction onTransitioningEndsFn = () =>
            {
                if (_callback != null)
                {
                    _callback();
                }
            };

            HidePrevious(() =>
            {
                commandCenterView.Show(_instantShow);
                commandCenterView.LightenCommandCenter(() =>
                {
                    commandCenterView.AuxiliarySystemsListUI.SetInCCmode();
                    battleshipStateUI.SwitchToCommandCenterMode();

                    // In confined mode without a system view controller, nothing after the
                    // lightening runs, including _callback.
                    if (!RootScene.GameInConfinedMode || commandCenterView.SystemViewController != null)
                    {
                        ShowSystemView(onTransitioningEndsFn);
                        if (!RootScene.GameInConfinedMode)
                        {
                            RootScene.FinishLoading(GameState.CurrentRunState.SectorNumber, GameState.CurrentChapterNumber, null);
                        }
                    }
                });
            });
        }

        public void SetNavigationMode(UnityAction _callback = null)
        {
            // The dock is hidden before the previous view. Both branches below show navigation,
            // and FinishLoading runs after _callback outside confined mode.
            GameState.SetCurrentScene(SceneName.Navigation);
            UnityAction onTransitioningEndsFn = () =>
            {
                if (_callback != null)
                {
                    _callback();
                }
                if (!RootScene.GameInConfinedMode)
                {
                    RootScene.FinishLoading(GameState.CurrentRunState.SectorNumber, GameState.CurrentChapterNumber, null);
                }
            };

            battleshipStateUI.SetDockVisibility(false);

            HidePrevious(() =>
            {
                commandCenterView.Show();
                commandCenterView.DarkenCommandCenter(() =>
                {
                    if(!RootScene.GameInConfinedMode || commandCenterView.NavigationMap != null) 
                    {
                        ShowNavigation(onTransitioningEndsFn);
                    }
                    else 
                    {
                        Assert.IsTrue(RootScene.GameInConfinedMode, "Unable to find needed controllers");
                        ShowNavigation(onTransitioningEndsFn);
                    }
                });
            });
        }

        public void SetExpeditionMode(UnityAction _callback = null)
        {
            // No view is shown for expedition. After the previous view hides, the command center
            // darkens, input is unblocked and the caller is notified. Because MainScene is already
            // Expedition, HideSystemView skips the return to the navigation state machine.
            GameState.SetCurrentScene(SceneName.Expedition);
            UnityAction onTransitioningEndsFn = () =>
            {
                if (_callback != null)
                {
                    _callback();
                }
            };

            battleshipStateUI.SetDockVisibility(false);

            commandCenterView.RefreshAnomalyIndicator(false);

            HidePrevious(() =>
            {
                commandCenterView.DarkenCommandCenter(() =>
                {
                    EnablePlayerInteraction();
                    onTransitioningEndsFn();
                });
            });
        }

        public void SetFightMode(UnityAction _callback = null)
        {
            GameState.SetCurrentScene(SceneName.Fight);
            UnityAction onTransitioningEndsFn = () =>
            {
                if (_callback != null)
                {
                    _callback();
                }
            };
            // The HUD is refreshed after the scene switches to Fight, so the combat visibility
            // rules apply before anything is hidden.
            RefreshPlayerBattleshipStateUIAndResources();
            HidePrevious(() =>
            {
                commandCenterView.Hide();
                battleshipStateUI.SwitchToCombatMode();
                commandCenterView.AuxiliarySystemsListUI.SetInFightMode();
                ShowFight(onTransitioningEndsFn);
            });
        }

        /// <summary>
        /// Reverses DeactivateInGameControls. Re-enabling cameras makes IsCommandCenterDisplayed
        /// true again.
        /// </summary>
        void ActivateInGameControls()
        {
            commandCenterView.Show();
            RefreshPlayerBattleshipStateUIAndResources();
            stellarSystemController.gameObject.SetActive(true);
            commandCenterView.AuxiliarySystemsListUI.gameObject.SetActive(true);
            cameras.SetActive(true);
            CommandCenterView.TurnLightsOn();
        }

        void HideCutScene(UnityAction _callback = null)
        {
            // Outside confined mode, the in-game controls are restored only after RootScene
            // reports the cutscene has closed. In confined mode it asserts and calls back only
            // when a callback was given.
            if (!RootScene.GameInConfinedMode)
            {
                UnityAction wrapperCallback = () =>
                {
                    ActivateInGameControls();
                    if (_callback != null)
                    {
                        _callback();
                    }
                };
                    
                RootScene.QuitCutscene(false, wrapperCallback);
            }
            else
            {
                if (_callback != null)
                {
                    Assert.IsTrue(false, "game in confined mode, can’t handle cutscenes");
                    _callback();
                }
            }
        }

        /// <summary>
        /// Tears down every in-game view and turns off cameras and lights, so only the cutscene
        /// remains visible.
        /// </summary>
        void DeactivateInGameControls()
        {
            commandCenterView.NavigationMap.HideNavigation();
            commandCenterView.SystemViewController.HideSystemUI();
            commandCenterView.Hide();
            battleshipStateUI.InstantHide();
            stellarSystemController.gameObject.SetActive(false);
            commandCenterView.AuxiliarySystemsListUI.gameObject.SetActive(false);
            cameras.SetActive(false);
            CommandCenterView.TurnLightsOff();
        }

        void ShowCutscene(SceneName _sceneName, UnityAction _callback = null)
        {
            // The controls are torn down only once the cutscene has launched. In confined mode
            // nothing happens and _callback is never invoked.
            if (!RootScene.GameInConfinedMode)
            {
                UnityAction wrapperCallback = () =>
                {
                    DeactivateInGameControls();
                    if (_callback != null)
                    {
                        _callback();
                    }
                };
                RootScene.LaunchCutscene(_sceneName, wrapperCallback);
            }
        }
        public void SetCutsceneMode(SceneName _sceneName = SceneName.none, UnityAction _callback = null)
        {
            // The scene is recorded as given, so the next HidePrevious treats it as a cutscene
            // through PreviousMainScene.
            GameState.SetCurrentScene(_sceneName);

            ShowCutscene(_sceneName, _callback);
        }

        void DisablePlayerInteraction()
        {
            // The overlay is this controller's only input gate. The Show* methods and
            // SetExpeditionMode clear it once their view is ready.
            blockingOverlay.SetActive(true);
        }
        void EnablePlayerInteraction()
        {
            blockingOverlay.SetActive(false);
        }
    }
}
