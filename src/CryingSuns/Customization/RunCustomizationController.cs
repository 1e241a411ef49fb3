/*
 * Runs the screen shown before a run starts, where the player picks a battleship and a set of
 * officers. When the state machine enters "CustomisationInit", it either goes straight into a run
 * if a battleship already exists, or builds the officer rosters and the battleship list, selects
 * one ship and animates the ship page in. Selecting a ship writes it, plus the difficulty's extra
 * hull upgrades, into GameState's current run, and the upgrade, unit and officer lists are rebuilt
 * from that state. Officer buttons and special-officer tiles report back through callbacks that
 * maintain selectedOfficers, and UpdateStartStatus turns that selection into start-button state
 * and the battleship's officer list. Page swaps and the final fade-out are DOTween sequences kept
 * in windowChangeSequence, and the last one opens the loading screen, which then calls LaunchRun.
 */
using System;
using System.Collections.Generic;
using CryingSuns.Fight;
using CryingSuns.PlayerStatus;
using CryingSuns.Serialization;
using CryingSuns.Space;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Tutorial;
using CryingSuns.UI;
using CryingSuns.UITools;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CryingSuns.Customization
{
    /// <summary>
    /// Methods tagged with FsmListenerMethod are its entry points from the state machine. Awake and
    /// OnDestroy call the base versions first.
    /// </summary>
    public class RunCustomizationController : FsmListenerBehaviour
    {
        private const int SQUADRON_LIST_HEADER_AND_SPACE_COUNT = 2;
        private const int WEAPON_LIST_HEADER_AND_SPACE_COUNT = 3;
        /// <summary>
        /// Length in seconds of each page-swap tween. The incoming page starts at 0.15 s, so the
        /// outgoing (0 to 0.25 s) and incoming (0.15 to 0.40 s) animations overlap by 0.1 s.
        /// </summary>
        private const float TRANSITION_DURATION = .25f;
        /// <summary>
        /// Length of the first reveal in InitializeInterface. The title text starts typing when
        /// this ends, at 0.75 s.
        /// </summary>
        private const float START_TRANSITION_DURATION = .75f;
        private const float MINIMAL_LOADING_SCREEN_DELAY = 1f;

        [Header("Generals")]
        [SerializeField] private StellarAmbianceManager stellarAmbianceManager = default;
        [SerializeField] private DifficultyController difficultyController = default;
        [SerializeField] private UIGroupManager startPanel = default;
        [SerializeField] private GenericButton startGameButton = default;
        [SerializeField] private UITranslate globalWarningMessage = default;
        /// <summary>
        /// Every canvas here is switched on each time the "CustomisationInit" state is entered.
        /// </summary>
        [SerializeField] private Canvas[] canvases = default;

        [Header("Officers Page")]
        [SerializeField, FormerlySerializedAs("numberOfofficersNeeded")] private int numberOfOfficersNeeded = 2;
        [SerializeField] private UIGroupManager officerSelectionWindow = default;
        [SerializeField] private RectTransform officerSelectionTitleContainer = default;
        [SerializeField] private TextMeshProUGUI officerSelectionTitleText = default;
        [SerializeField] private OfficerSelectionButton officerSelectedPrefab = default;
        [SerializeField] private Transform officerButtonContainer = default;
        [SerializeField] private Transform specialOfficerButtonContainer = default;
        [SerializeField] private UITranslate warningOfficerSelection = default;
        /// <summary>
        /// The roster offered to the player: the normal officers come from CreateOfficerRoster or
        /// CreateOfficerRosterFromData, which clear it first, and fully grown special officers are
        /// then appended by CreateSpecialOfficerRoster.
        /// </summary>
        [SerializeField] private List<OfficerDefinition> selectableOfficers = new List<OfficerDefinition>();
        /// <summary>
        /// Officers chosen so far, in the order they were picked. SetOfficersToSelected copies it
        /// into the battleship, and SelectBattleship passes it to SetBattleShip.
        /// </summary>
        [SerializeField] private List<OfficerDefinition> selectedOfficers = new List<OfficerDefinition>();
        /// <summary>
        /// Filled again by FillDNAList with one tile per entry of SaveState.UNLOCKABLE_OFFICERS.
        /// The click and hover callbacks walk it to unselect the other tiles.
        /// </summary>
        [SerializeField] private List<OfficerLockableUI> unlockableOfficers = default;
        [SerializeField] private OfficerLockableUI unlockableOfficerPrefab = default;
        [SerializeField] private Transform unlockableOfficersContainer = default;
        [SerializeField] private TextMeshProUGUI unlockableOfficersMessage = default;
        [SerializeField] private GameObject specialOfficerClick = default;
        [SerializeField] private GameObject specialOfficerNone = default;
        [SerializeField] private GameObject specialOfficerNoneUnlock = default;
        [SerializeField] private GameObject specialOfficerNoneUnlockMask = default;

        /// <summary>
        /// Vertical position applied to the battleship list in InitializeInterface: with a Unity
        /// ScrollRect, 1 is the top and 0 the bottom.
        /// </summary>
        private float normalizedScrollPosition = 1f;
        /// <summary>
        /// Every officer button that got selection callbacks: pre-placed normal buttons and
        /// instantiated special ones. UpdateStartStatus and the tile callbacks scan it, and
        /// OnDestroy unsubscribes through it.
        /// </summary>
        private List<OfficerSelectionButton> officersButtons = new List<OfficerSelectionButton>();

        [Header("Ship Page")]
        [SerializeField] private UIGroupManager shipSelectionWindow = default;
        [SerializeField] private RectTransform shipSelectionTitleContainer = default;
        [SerializeField] private TextMeshProUGUI shipSelectionTitleText = default;
        [SerializeField] private UnitInfoPopupUI unitInfoPopupUI = default;
        [SerializeField] private TextMeshProUGUI squadronsCountText = default;
        [SerializeField] private TextMeshProUGUI weaponsCountText = default;
        [SerializeField] private TextMeshProUGUI officersCountText = default;
        [SerializeField] private AuxiliarySystemsListUI auxiliarySystemsListUI = default;
        [SerializeField] private Transform squadronsHolder = default;
        [SerializeField] private Transform weaponsHolder = default;
        [SerializeField] private Transform officerHolder = default;
        [SerializeField, FormerlySerializedAs("startinUnitLineSquadronPrefab")] private StartingUnitLineSquadron startingUnitLineSquadronPrefab = default;
        [SerializeField, FormerlySerializedAs("startinUnitLineWeaponPrefab")] private StartingUnitLineWeapon startingUnitLineWeaponPrefab = default;
        [SerializeField] private StartingUnitLineOfficer startingUnitLIneOfficerPrefab = default;
        [SerializeField] private GameObject unselectedMessage = default;
        [SerializeField] private GameObject changeOfficerButton = default;
        [SerializeField] private GameObject chooseOfficerButtonContainer = default;
        [SerializeField] private GenericButton chooseOfficerButton = default;

        [SerializeField] private RectTransform battleshipPreview = default;
        [SerializeField] private RectTransform battleshipPreviewHolder = default;
        [SerializeField] private ScrollRect battleshipSrollView = default;

        [Header("Upgrades List")]
        [SerializeField] private UpgradeListUI upgradeListUI = default;
        [SerializeField] private List<BattleshipButtonUI> battleshipsList = default;

        [Header("Initial Status")]
        [SerializeField] private TextMeshProUGUI neoNInfo = default;
        [SerializeField] private TextMeshProUGUI commandoInfo = default;
        [SerializeField] private TextMeshProUGUI scrapInfo = default;

        /// <summary>
        /// Created in InitializeCustomization as a child of the run's randomizer. Every random
        /// roster pick, procedural seed and the roster shuffle draw from it.
        /// </summary>
        private SeededRandomizer randomizer;

        /// <summary>
        /// Holds the single running page transition. Each transition method clears the previous one
        /// through CleanWindowChangeSequence before it builds a new one.
        /// </summary>
        private Sequence windowChangeSequence;
        /// <summary>
        /// Tween for the special-officer hover message. It is restarted on every hover change.
        /// </summary>
        private Sequence officerHoverSequence;

        /// <summary>
        /// Counts include units that were merged into another line's count, so they can be larger
        /// than the number of lines shown.
        /// </summary>
        private int squadronsCount;
        private int weaponsCount;

        /// <summary>
        /// The first recently unlocked officer, taken from the save in InitializeCustomization.
        /// FillDNAList uses it to flag that officer's tile as new.
        /// </summary>
        private string newOfficerId;

        /// <summary>
        /// Read through GameState on every access, so it always reflects the battleship most
        /// recently stored by SetBattleShip.
        /// </summary>
        public BattleshipState CurrentBattleshipState { get { return GameState.CurrentRunState.PlayerState.Battleship; } }

        // -- MONOBEHAVIOURS

        protected override void Awake()
        {
            base.Awake();

            DebugShortcuts.InitDebug();

            // Registers this scene as the current one in GameState before any state-machine
            // callback runs.
            GameState.SetCurrentScene(SceneName.RunCustomization, true);
        }

        private void Start()
        {
            // Time.timeScale is global in Unity and stays as it was across scene loads, so it is
            // set back to normal speed here.
            Time.timeScale = 1f;
        }

        /// <summary>
        /// Entry point of the screen. It enables the canvases, then takes one of three paths:
        /// confined mode builds the screen without launching, an existing battleship launches at
        /// once, and otherwise the screen is built for selection.
        /// </summary>
        [FsmListenerMethod("CustomisationInit", FsmListenerPhase.OnEntered)]
        private void OnRunCustomizationInitEnter(FsmListenerPhase _phase, string _state, string _fromState)
        {
            foreach (Canvas c in canvases)
            {
                c.gameObject.SetActive(true);
            }

            if (RootScene.GameInConfinedMode)
            {
                InitializeCustomization(null);
            }
            else if (GameState.HasBattleship)
            {
                // A battleship already exists in the game state, so selection is skipped.
                // LaunchRun(false) hides the panels instantly and keeps the player position and
                // officer growth.
                LaunchRun(false);
            }
            else
            {
                // Passes the first configured starting battleship. The ship that actually gets
                // selected is chosen inside, from LastSelectedBattleship and the list order.
                InitializeCustomization(GameConfig.Configuration.StartingBattleshipIds[0]);
            }

            // The difficulty is refreshed before the handler is attached. OnDestroy removes the
            // handler.
            difficultyController.RefreshDifficulty();
            difficultyController.OnDifficultyChanged += OnDifficultyChangedCb;
        }

        /// <summary>
        /// Selects the current ship again so that SetBattleShip runs once more and the new
        /// difficulty's extra hull upgrades and starting scrap are applied. It then refreshes the
        /// hull bars on the matching list button and on the preview copy. It does nothing when no
        /// battleship exists yet.
        /// </summary>
        private void OnDifficultyChangedCb()
        {
            if (GameState.CurrentRunState.PlayerState.Battleship != null)
            {
                string selectedBattleship = GameState.CurrentRunState.PlayerState.Battleship.BattleShipId;
                SelectBattleship(selectedBattleship);
                foreach (BattleshipButtonUI battleshipUI in battleshipsList)
                {
                    if (battleshipUI.StartingBattleshipId == selectedBattleship)
                    {
                        battleshipUI.RefreshHullBars();
                    }
                }
                battleshipPreview.GetComponentInChildren<BattleshipButtonUI>(true).RefreshHullBars();
            }
        }

        /// <summary>
        /// Hovering the start button while it is disabled makes the choose-officer button glow as a
        /// hint. Any other hover change, including leaving the button, turns the glow off.
        /// </summary>
        private void OnStartGameButtonHovered(bool _hoverered)
        {
            if (_hoverered && !startGameButton.IsInteractable())
            {
                chooseOfficerButton.SetGlowActive(true);
            }
            else
            {
                chooseOfficerButton.SetGlowActive(false);
            }
        }

        /// <summary>
        /// Returns true the first time an id is found in the save's recently unlocked list, and
        /// removes it there, so the "new" flag is shown only once. Returning right after Remove
        /// means the foreach never advances over the list it just changed.
        /// </summary>
        private bool IsNewBattleship(string _bsId)
        {
            if (GameState.CurrentSaveState.recentlyUnlockedBattleshipIds.Count > 0)
            {
                foreach (string newBSId in GameState.CurrentSaveState.recentlyUnlockedBattleshipIds)
                {
                    if (newBSId == _bsId)
                    {
                        GameState.CurrentSaveState.recentlyUnlockedBattleshipIds.Remove(newBSId);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the whole screen. It hides every panel, consumes one new-officer notice, builds
        /// the officer rosters, sets up each battleship button and selects one, syncs the start
        /// status, and finally reveals the interface, either right away or after the black screen
        /// fades out.
        /// </summary>
        private void InitializeCustomization(string _battleshipId)
        {
            // The child randomizer must exist before CreateAndFillRosters, which draws from it.
            randomizer = GameState.CurrentRunState.currentRunRandomizer.CreateChild(1);

            stellarAmbianceManager.TryApplyDefaultAmbiance();

            // Everything starts hidden; InitializeInterface switches the ship page, title, start
            // panel and warning back on with their fade-in.
            officerSelectionWindow.gameObject.SetActive(false);
            shipSelectionWindow.gameObject.SetActive(false);
            startPanel.gameObject.SetActive(false);
            globalWarningMessage.gameObject.SetActive(false);

            shipSelectionTitleContainer.gameObject.SetActive(false);
            battleshipPreview.GetComponent<CanvasGroup>().alpha = 0f;
            battleshipPreview.gameObject.SetActive(false);

            // Removing the handler before adding it keeps exactly one subscription if this method
            // runs more than once; the same pattern is used for the battleship buttons and the
            // tiles.
            startGameButton.onPointerHovered -= OnStartGameButtonHovered;
            startGameButton.onPointerHovered += OnStartGameButtonHovered;

            newOfficerId = null;
            // Only the first recently unlocked officer is consumed per initialization. Any others
            // stay in the save list for later visits to this screen.
            if (GameState.CurrentSaveState.recentlyUnlockedOfficerIds.Count > 0)
            {
                newOfficerId = GameState.CurrentSaveState.recentlyUnlockedOfficerIds[0];
                GameState.CurrentSaveState.ForceSpecialOfficerGrowth(newOfficerId, -1);
                GameState.CurrentSaveState.recentlyUnlockedOfficerIds.RemoveAt(0);
            }

            CreateAndFillRosters();

            // i is the button's index in battleshipsList and is only used to choose the scroll
            // position.
            int i = 0;
            foreach (BattleshipButtonUI battleshipUI in battleshipsList)
            {
                bool isNew = IsNewBattleship(battleshipUI.StartingBattleshipId);
                // When no ship was remembered, the first button takes this branch and
                // SelectBattleship stores its id. Every later button then fails this test,
                // compares against that id in the else-if, and is set up unselected, so only the
                // first ship is selected.
                if (string.IsNullOrEmpty(GameState.LastSelectedBattleship))
                {
                    normalizedScrollPosition = 1f;
                    SelectBattleship(battleshipUI.StartingBattleshipId);
                    battleshipUI.Init(true, _isPreview: false, _isNew: isNew);
                    UpadteBattleshipPreview(battleshipUI);
                }
                else if (GameState.LastSelectedBattleship == battleshipUI.StartingBattleshipId)
                {
                    // A remembered ship at index 3 or later scrolls the list to the bottom (0). An
                    // earlier one keeps the current value, which is 1 (the top) by default.
                    if (i >= 3)
                    {
                        normalizedScrollPosition = 0f;
                    }
                    SelectBattleship(battleshipUI.StartingBattleshipId);
                    battleshipUI.Init(true, _isPreview: false, _isNew: isNew);
                    UpadteBattleshipPreview(battleshipUI);
                }
                else
                {
                    battleshipUI.Init(false, _isPreview: false, isNew);
                }
                battleshipUI.OnBattleshipButtonClicked -= OnButtonClickedCb;
                battleshipUI.OnBattleshipButtonClicked += OnButtonClickedCb;
                i++;
            }

            // Runs after a battleship exists, so the start button state and the ship's officer
            // list match selectedOfficers from the start.
            UpdateStartStatus();

            // In confined mode there is no black screen to wait for. Otherwise the reveal runs as
            // the callback of HideBlackScreen, once the fade is done.
            if (RootScene.GameInConfinedMode)
            {
                InitializeInterface();
            }
            else
            {
                RootScene.HideBlackScreen(InitializeInterface);
            }
        }

        /// <summary>
        /// Rebuilds the preview panel as a copy of the given list button. The old preview's state
        /// sequence is stopped before its object is destroyed, then the copy is created without
        /// sound, set as a selected preview with no "new" flag, forced visible at full alpha and
        /// given its own size.
        /// </summary>
        private void UpadteBattleshipPreview(BattleshipButtonUI _battleShip)
        {
            BattleshipButtonUI currentBattleshipPreview = battleshipPreview.GetComponentInChildren<BattleshipButtonUI>(true);
            if (currentBattleshipPreview != null)
            {
                currentBattleshipPreview.CleanStateSequence();
            }

            battleshipPreviewHolder.DestroyChildren();
            BattleshipButtonUI battlePreview = Instantiate(_battleShip, battleshipPreviewHolder);
            battlePreview.playSound = false;
            battlePreview.transform.localScale = Vector3.one;
            battlePreview.Init(select: true, _isPreview: true, _isNew: false);
            battlePreview.gameObject.SetActive(true);
            battlePreview.GetComponent<CanvasGroup>().alpha = 1;
            // Keeps the copy's width and sets its height to 140, whatever size the list button
            // had.
            battlePreview.GetComponent<RectTransform>().sizeDelta = battlePreview.GetComponent<RectTransform>().sizeDelta.EWithY(140);
        }

        /// <summary>
        /// With a non-empty id it stores it as the last selection, creates the run's battleship
        /// with the current officer selection, and adds the difficulty's extra upgrades. For
        /// example, difficulty values of 2 and 1 apply two HullBar upgrades and one Hull upgrade.
        /// With a null or empty id it only refreshes the displays from whatever battleship is
        /// current.
        /// </summary>
        private void SelectBattleship(string _battleshipId)
        {
            if (!string.IsNullOrEmpty(_battleshipId))
            {
                GameState.LastSelectedBattleship = _battleshipId;
                GameState.CurrentRunState.SetBattleShip(_battleshipId, selectedOfficers);

                DifficultyConfiguration currentDifficulty = GameState.CurrentRunState.CurrentDifficultyConfiguration;

                for (int i = 0; i < currentDifficulty.AdditionaPlayerHullBarUpgrade; i++)
                {
                    GameState.CurrentRunState.PlayerState.Battleship.UpgradeModel.ApplyOneUpgrade(UpgradeType.HullBar);
                }

                for (int i = 0; i < currentDifficulty.AdditionaPlayerHullLifeUpgrade; i++)
                {
                    GameState.CurrentRunState.PlayerState.Battleship.UpgradeModel.ApplyOneUpgrade(UpgradeType.Hull);
                }
            }

            // The displays are refreshed after the state changes, so they show the upgraded ship.
            RefreshInitialStatus();
            LoadBattleshipData();
            auxiliarySystemsListUI.Init(GameState.CurrentRunState.PlayerState.Battleship);
        }

        /// <summary>
        /// Deselects every other list button and rebuilds the preview from the clicked one, then
        /// selects the ship. The clicked button itself is not touched here.
        /// </summary>
        private void OnButtonClickedCb(string _battleshipId)
        {
            foreach (BattleshipButtonUI battleshipUI in battleshipsList)
            {
                if (battleshipUI.StartingBattleshipId != _battleshipId)
                {
                    battleshipUI.Deselect();
                }
                else
                {
                    UpadteBattleshipPreview(battleshipUI);
                }
            }

            SelectBattleship(_battleshipId);
        }

        /// <summary>
        /// Keeps at most one special officer in play. For an available, unlocked tile it deselects
        /// and hides every other special officer's button, then shows the clicked one's button and
        /// selects it only if it is still selectable. If the maximum is already reached, the button
        /// is shown but left unselected. A locked or unavailable tile only plays the "impossible"
        /// sound.
        /// </summary>
        private void OnOfficerLockableClickedCb(OfficerLockableUI _officer)
        {
            if (_officer.IsAvailable && _officer.IsUnlocked)
            {
                foreach (OfficerSelectionButton officerButton in officersButtons)
                {
                    if (officerButton.OfficerDefinition.IsUnlockable && officerButton.OfficerDefinition.Id != _officer.OfficerId)
                    {
                        if (officerButton.ButtonState == OfficerSelectionState.selected)
                        {
                            officerButton.Deselect(true);
                        }
                        officerButton.gameObject.SetActive(false);
                    }
                }

                foreach (OfficerSelectionButton officerButton in officersButtons)
                {
                    if (officerButton.OfficerDefinition.Id == _officer.OfficerId)
                    {
                        if (officerButton.ButtonState == OfficerSelectionState.selectable)
                        {
                            officerButton.Select(true);
                            _officer.Select();
                        }
                        officerButton.gameObject.SetActive(true);
                        // Stops at the first button whose id matches the tile.
                        break;
                    }
                }

                foreach (OfficerLockableUI officerUI in unlockableOfficers)
                {
                    if (officerUI != _officer)
                    {
                        officerUI.Unselect();
                    }
                }
                specialOfficerClick.SetActive(false);
            }
            else
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Action_Impossible_Gen);
            }
        }

        /// <summary>
        /// Each hover change kills the previous message fade without completing it, so the new fade
        /// starts from the current alpha. Hovering in fades the message in over 0.15 s and previews
        /// the tile's officer button while hiding the other special ones. Hovering out hides the
        /// tile's button again unless it is selected, and restores any other selected special
        /// button.
        /// </summary>
        private void OnOfficerLockableHoveredCb(bool _hovered, string message, OfficerLockableUI _officer)
        {
            CleanOfficerHoverSequence();
            officerHoverSequence = DOTween.Sequence();

            if (_hovered)
            {
                unlockableOfficersMessage.text = message;
                officerHoverSequence.Append(unlockableOfficersMessage.DOFade(1f, .15f));
                if (_officer.IsAvailable && _officer.IsUnlocked)
                {
                    foreach (OfficerSelectionButton officerButton in officersButtons)
                    {
                        bool isOtherSpecial = officerButton.OfficerDefinition.IsUnlockable && officerButton.OfficerDefinition.Id != _officer.OfficerId;
                        if (officerButton.OfficerDefinition.Id == _officer.OfficerId)
                        {
                            // Triggers the button's own hover state directly, with no pointer
                            // event data.
                            officerButton.OnPointerEnter(null);
                            if (officerButton.ButtonState != OfficerSelectionState.selected) // И не селекчтед
                            {
                                officerButton.Show();
                            }

                            specialOfficerClick.SetActive(false);
                            continue;
                        }

                        if (isOtherSpecial)
                        {
                            officerButton.Hide();
                        }
                    }
                }
            }
            else
            {
                if (_officer.IsAvailable && _officer.IsUnlocked)
                {
                    // Stays true only if no special officer button ends up selected. The "click a
                    // special officer" prompt is shown again only in that case.
                    bool allHidden = true;

                    foreach (OfficerSelectionButton officerButton in officersButtons)
                    {
                        bool isTargetedNonSelected = officerButton.OfficerDefinition.Id == _officer.OfficerId && officerButton.ButtonState != OfficerSelectionState.selected;
                        bool isTartetedSelected = officerButton.OfficerDefinition.Id == _officer.OfficerId && officerButton.ButtonState == OfficerSelectionState.selected;
                        bool isOtherSelected = officerButton.ButtonState == OfficerSelectionState.selected && officerButton.OfficerDefinition.IsUnlockable && officerButton.OfficerDefinition.Id != _officer.OfficerId;

                        if (isTargetedNonSelected)
                        {
                            officerButton.OnPointerExit(null);
                            officerButton.Hide();
                            continue;
                        }

                        if (isOtherSelected)
                        {
                            allHidden = false;
                            officerButton.Show();
                            continue;
                        }

                        if (isTartetedSelected)
                        {
                            allHidden = false;
                            continue;
                        }
                    }

                    specialOfficerClick.SetActive(allHidden);
                }
                officerHoverSequence.Append(unlockableOfficersMessage.DOFade(0f, .15f));
            }
        }

        /// <summary>
        /// Fuel and commandos come from the global configuration, while scrap comes from the
        /// current difficulty, so a difficulty change only alters the scrap figure.
        /// </summary>
        private void RefreshInitialStatus()
        {
            neoNInfo.text = GameConfig.Configuration.FuelStart.ToString();
            commandoInfo.text = GameConfig.Configuration.CommandosStart.ToString();
            scrapInfo.text = GameState.CurrentRunState.CurrentDifficultyConfiguration.StartingScrap.ToString();
        }

        /// <summary>
        /// The upgrade list is refreshed before the unit lists, and the unit refresh also rebuilds
        /// the officer lines.
        /// </summary>
        private void LoadBattleshipData()
        {
            RefreshUpgradeLists();
            RefreshUnitLists();
        }

        private void RefreshUpgradeLists()
        {
            upgradeListUI.RefreshUsingUpgradeState(CurrentBattleshipState.UpgradeModel);
        }

        /// <summary>
        /// Rebuilds the squadron and weapon lines from the current battleship. Each unit either
        /// adds a new line or bumps the count of a matching line through CheckBeforeAdding, while
        /// the total counters include every unit. For example, three squadrons with the same id,
        /// life and wreck state give one line counted three times, and squadronsCount ends at 3.
        /// </summary>
        private void RefreshUnitLists()
        {
            // Only children that carry the line component are removed from the holders.
            squadronsHolder.DestroyChildren<StartingUnitLineSquadron>();
            weaponsHolder.DestroyChildren<StartingUnitLineWeapon>();

            squadronsCount = 0;
            List<StartingUnitLine<SquadronState>> startingSquadronsList = new List<StartingUnitLine<SquadronState>>();
            foreach (SquadronState squadronState in CurrentBattleshipState.Squadrons)
            {
                if (CheckBeforeAdding(startingSquadronsList, squadronState))
                {
                    StartingUnitLineSquadron line = Instantiate(startingUnitLineSquadronPrefab, squadronsHolder);
                    line.SetUnitInfoPanel(unitInfoPopupUI);
                    line.UpdateFromState(squadronState);
                    startingSquadronsList.Add(line);
                }
                squadronsCount++;
            }
            squadronsCountText.text = squadronsCount.ToString();

            weaponsCount = 0;
            List<StartingUnitLine<BattleshipWeaponState>> startingWeaponsList = new List<StartingUnitLine<BattleshipWeaponState>>();
            foreach (BattleshipWeaponState weaponState in CurrentBattleshipState.Weapons)
            {
                if (CheckBeforeAdding(startingWeaponsList, weaponState))
                {
                    StartingUnitLineWeapon line = Instantiate(startingUnitLineWeaponPrefab, weaponsHolder);
                    line.SetUnitInfoPanel(unitInfoPopupUI);
                    line.UpdateFromState(weaponState);
                    startingWeaponsList.Add(line);
                }
                weaponsCount++;
            }
            weaponsCountText.text = weaponsCount.ToString();

            RefreshOfficersUnits();
        }

        /// <summary>
        /// Returns true when the unit needs a new line. When an existing line matches, it
        /// increments that line's count, refreshes it and returns false. For squadrons, a match
        /// needs the same id plus equal Life and Wrecked values, so a damaged squadron of the same
        /// type gets its own line.
        /// </summary>
        private bool CheckBeforeAdding<T>(List<StartingUnitLine<T>> _startingUnits, T _unitState) where T : FleetUnitState
        {
            bool fillPresent = true;
            SquadronState tempSquadS = _unitState as SquadronState;
            bool isSquadState = tempSquadS != null;

            foreach (var startingUnitLineSquadron in _startingUnits)
            {
                bool isSame = false;
                if (isSquadState)
                {
                    isSame = tempSquadS.Life == (startingUnitLineSquadron.Unit as SquadronState).Life && tempSquadS.Wrecked == (startingUnitLineSquadron.Unit as SquadronState).Wrecked;
                }

                if (startingUnitLineSquadron.Unit.Id == _unitState.Id && isSame)
                {
                    startingUnitLineSquadron.count++;
                    startingUnitLineSquadron.Refresh();
                    fillPresent = false;
                    break;
                }
            }

            return fillPresent;
        }

        /// <summary>
        /// Creates one line per officer on the battleship, in list order. SetSiblingIndex(i) places
        /// them at the top of the holder, ahead of any other children.
        /// </summary>
        private void RefreshOfficersUnits()
        {
            officerHolder.DestroyChildren<StartingUnitLineOfficer>();

            int i = 0;
            if (CurrentBattleshipState.Officers.Count > 0)
            {
                foreach (OfficerState officer in CurrentBattleshipState.Officers)
                {
                    StartingUnitLineOfficer line = Instantiate(startingUnitLIneOfficerPrefab, officerHolder);
                    line.SetUnitInfoPanel(unitInfoPopupUI);
                    line.UpdateFromState(officer);
                    line.transform.SetSiblingIndex(i);
                    i++;
                }
            }

            // The count is written even when there are no officers, so it shows 0.
            officersCountText.text = CurrentBattleshipState.Officers.Count.ToString();
        }

        /// <summary>
        /// Button entry point: it plays the start sound and runs the fade-out, which ends by
        /// calling LaunchRun(true) from the loading screen.
        /// </summary>
        public void ButtonClickLaunchRun()
        {
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Run_Start);
            ShowLoadingScreen();
        }

        /// <summary>
        /// Refuses to start in confined mode. With true, after the loading screen, it resets the
        /// player position and the growth of the battleship's initial special officer. With false,
        /// when the state already had a battleship, it hides the panels instantly because no
        /// fade-out ran. Both paths then raise "gameStart".
        /// </summary>
        public void LaunchRun(bool _resetPlayerPosition)
        {
            if (RootScene.GameInConfinedMode)
            {
                Debug.LogWarning("You can't launch game from confined mode :)");
                return;
            }

            if (_resetPlayerPosition)
            {
                GameState.CurrentRunState.ResetPlayerPosition(true);
                GameState.CurrentSaveState.ResetSpecialOfficerGrowth(CurrentBattleshipState.initialSpecialOfficerId);
            }
            else
            {
                startPanel.InstantHide();
                globalWarningMessage.gameObject.SetActive(false);
                battleshipPreview.gameObject.SetActive(false);
                shipSelectionTitleContainer.gameObject.SetActive(false);
                officerSelectionWindow.gameObject.SetActive(false);
            }

            // Set before "gameStart" is raised, so whatever handles the event sees the current
            // story flag.
            GameState.CurrentSaveState.forceExpeditionBeforeMap = GameState.CurrentSaveState.StoryProgression.IsInStoryPremises;
            RootScene.TriggerEvent("gameStart");
        }

        /// <summary>
        /// Reuses the roster saved in the current save state when one exists, so coming back to
        /// this screen shows the same officers. Otherwise it generates a roster and saves it.
        /// Special officers are appended afterwards, and the normal buttons are filled before the
        /// special ones and the tiles.
        /// </summary>
        public void CreateAndFillRosters()
        {
            if (GameState.CurrentSaveState.OfficerStartingRoster.Count > 0)
            {
                CreateOfficerRosterFromData();
            }
            else
            {
                CreateOfficerRoster();
            }
            CreateSpecialOfficerRoster();

            FillOfficerSlots();
            FillSpecialOfficerSlot();
            FillDNAList();
        }

        /// <summary>
        /// Appends a special officer only when its growth level equals the configured maximum
        /// exactly. An unknown key raises a Unity assertion, which only fires in builds with
        /// assertions enabled, and is skipped either way.
        /// </summary>
        private void CreateSpecialOfficerRoster()
        {
            foreach (SerializableOfficerState specialOfficer in GameState.CurrentSaveState.SpecialOfficers)
            {
                OfficerDefinition officerDef = GameConfig.GetDefinition<OfficerDefinition>(DatabaseType.Officers, specialOfficer.officerKey, GameConfig.ProdConfiguration);
                if (officerDef == null)
                {
                    Assert.IsTrue(false, "Found unknown officer in specialofficers : " + specialOfficer.officerKey);
                    continue;
                }
                if (specialOfficer.growingLevel == GameConfig.Configuration.OfficerConfiguration.MaxSpecialOfficerGrowthLevel)
                {
                    selectableOfficers.Add(officerDef);
                }
            }
        }

        /// <summary>
        /// Draws OfficerRosterCount tier-1 non-special officers. Procedural ones are turned into
        /// concrete officers with a fresh seed. Each draw is retried while its ability or skill
        /// identifier is already in the roster, then recorded in both sets and in the save's
        /// starting roster, and the list is shuffled at the end.
        /// </summary>
        private void CreateOfficerRoster()
        {
            // Filling officers roster and ids lists to avoid duplicates
            HashSet<int> idsList = new HashSet<int>();
            HashSet<int> identifierList = new HashSet<int>();

            selectableOfficers.Clear();
            TagFilter normalOfficerFilter = "tier=1 && !special";
            for (int i = 0; i < GameConfig.Configuration.OfficerConfiguration.OfficerRosterCount; i++)
            {
                bool officerAlreadyInRoster;
                OfficerDefinition officerDef;

                int retryCount = 0;
                // The retry cap ends the loop even when duplicates keep appearing.
                int maxRetryCount = 15;

                do
                {
                    retryCount++;
                    officerDef = GameState.CurrentRunState.GetOfficerDefinitionFromFilter(normalOfficerFilter, randomizer, GameConfig.ProdConfiguration);

                    int genericSeed = 0;
                    if (officerDef.IsProcedural())
                    {
                        genericSeed = randomizer.IntValue;
                        officerDef = officerDef.CreateRandomOfficerDefinition(genericSeed);
                    }
                    // The loop repeats only while a duplicate was drawn and fewer than 15 attempts
                    // have been made. For example, on attempt 15, retryCount < maxRetryCount is
                    // false, so that draw is kept even if it duplicates an earlier officer.
                    officerAlreadyInRoster = (idsList.Contains((int)officerDef.OfficerAbillity) || identifierList.Contains(officerDef.GetIdentifierFromSkills())) && retryCount < maxRetryCount;
                }
                while (officerAlreadyInRoster);

                idsList.Add((int)officerDef.OfficerAbillity);
                identifierList.Add(officerDef.GetIdentifierFromSkills());

                // Save roster to current save state (to be able to load if needed)
                GameState.CurrentSaveState.OfficerStartingRoster.Add(new SerializableOfficerState() { officerKey = officerDef.Id, seed = officerDef.GenericSeed });

                selectableOfficers.Add(officerDef);
            }

            selectableOfficers.EShuffle(randomizer);
        }

        /// <summary>
        /// Rebuilds the saved roster, stopping at OfficerRosterCount entries even if more were
        /// saved. Procedural officers are recreated from their saved seed. An unknown key asserts,
        /// then drops everything and generates a whole new roster through CreateOfficerRoster,
        /// which clears selectableOfficers again.
        /// </summary>
        private void CreateOfficerRosterFromData()
        {
            selectableOfficers.Clear();
            for (int i = 0; i < GameState.CurrentSaveState.OfficerStartingRoster.Count && i < GameConfig.Configuration.OfficerConfiguration.OfficerRosterCount; i++)
            {
                SerializableOfficerState officerState = GameState.CurrentSaveState.OfficerStartingRoster[i];
                OfficerDefinition officerDef = GameConfig.GetDefinition<OfficerDefinition>(DatabaseType.Officers, officerState.officerKey, GameConfig.ProdConfiguration);
                if (officerDef == null)
                {
                    Assert.IsTrue(false, "Found unknown officer in starting roster: " + officerState.officerKey);
                    CreateOfficerRoster();
                    return;
                }

                if (officerDef.IsProcedural())
                {
                    officerDef = officerDef.CreateRandomOfficerDefinition(officerState.seed);
                }
                selectableOfficers.Add(officerDef);
            }
        }

        /// <summary>
        /// Instantiates a hidden button for each non-procedural officer in the roster, since the
        /// tiles show these buttons on hover or click. Then it picks the placeholder: with at least
        /// one unlocked special officer, the click prompt if any button was made, or the "none"
        /// message if not; with none unlocked, the unlock message and its mask.
        /// </summary>
        private void FillSpecialOfficerSlot()
        {
            int i = 0;
            foreach (OfficerDefinition officerDefinition in selectableOfficers)
            {
                if (!officerDefinition.IsProcedural())
                {
                    OfficerSelectionButton selectionButton = Object.Instantiate(officerSelectedPrefab, specialOfficerButtonContainer);
                    selectionButton.Init(officerDefinition);
                    selectionButton.OnOfficerDeselected += OnOfficerDeselectedCallback;
                    selectionButton.OnOfficerSelected += OnOfficerSelectedCallBack;
                    selectionButton.gameObject.SetActive(false);
                    officersButtons.Add(selectionButton);
                    i++;
                }
            }

            bool hasUnlockedSpecial = GameState.CurrentSaveState.GetUnlockedOfficerCount() >= 1;
            specialOfficerClick.SetActive(hasUnlockedSpecial && i > 0);
            specialOfficerNone.SetActive(hasUnlockedSpecial && i == 0);
            specialOfficerNoneUnlock.SetActive(!hasUnlockedSpecial);
            specialOfficerNoneUnlockMask.SetActive(!hasUnlockedSpecial);
        }

        /// <summary>
        /// Reuses the buttons already placed in officerButtonContainer, by child index, for each
        /// officer that is not unlockable. The container needs at least that many children, because
        /// GetChild throws when the index is out of range.
        /// </summary>
        private void FillOfficerSlots()
        {
            int i = 0;
            foreach (OfficerDefinition officerDefinition in selectableOfficers)
            {
                if (!officerDefinition.IsUnlockable)
                {
                    OfficerSelectionButton selectionButton = officerButtonContainer.GetChild(i).GetComponent<OfficerSelectionButton>();
                    selectionButton.Init(officerDefinition);
                    selectionButton.OnOfficerDeselected += OnOfficerDeselectedCallback;
                    selectionButton.OnOfficerSelected += OnOfficerSelectedCallBack;
                    officersButtons.Add(selectionButton);
                    i++;
                }
            }
        }

        /// <summary>
        /// Creates one tile per unlockable officer, keyed by the entry with "officer-" removed, and
        /// initializes it with its growth level and whether it is the newly unlocked one. A tile is
        /// marked ready when that officer made it into selectableOfficers, which means fully grown.
        /// </summary>
        private void FillDNAList()
        {
            unlockableOfficers.Clear();
            foreach (string unlockableOfficer in SaveState.UNLOCKABLE_OFFICERS)
            {
                string officerKey = unlockableOfficer.Replace("officer-", "");
                int growthLevel = GameState.CurrentSaveState.GetSpecialOfficerGrowth(officerKey);
                OfficerLockableUI holder = Instantiate(unlockableOfficerPrefab, unlockableOfficersContainer);
                holder.OfficerId = officerKey;
                unlockableOfficers.Add(holder);

                holder.Init(growthLevel, officerKey == newOfficerId);

                bool isSelected = false;
                foreach (OfficerDefinition selectedOfficer in selectableOfficers)
                {
                    if (selectedOfficer.Id == holder.OfficerId)
                    {
                        isSelected = true;
                        break;
                    }
                }
                holder.SetReady(isSelected);

                holder.OnHovered -= OnOfficerLockableHoveredCb;
                holder.OnHovered += OnOfficerLockableHoveredCb;
                holder.OnClicked -= OnOfficerLockableClickedCb;
                holder.OnClicked += OnOfficerLockableClickedCb;
            }
        }

        /// <summary>
        /// For a special officer it lights the matching tile. Every selection is then appended and
        /// the start status is recomputed.
        /// </summary>
        public void OnOfficerSelectedCallBack(OfficerDefinition _offDef)
        {
            if (_offDef.IsUnlockable)
            {
                foreach (OfficerLockableUI officerLockableUI in unlockableOfficers)
                {
                    if (officerLockableUI.Definition.Id == _offDef.Id)
                    {
                        officerLockableUI.Select();
                    }
                }
            }

            selectedOfficers.Add(_offDef);
            UpdateStartStatus();
        }

        /// <summary>
        /// Deselecting a special officer unselects every tile, since at most one can be active.
        /// List.Remove drops only the first matching entry.
        /// </summary>
        public void OnOfficerDeselectedCallback(OfficerDefinition _offDef)
        {
            if (_offDef.IsUnlockable)
            {
                foreach (OfficerLockableUI officerLockableUI in unlockableOfficers)
                {
                    officerLockableUI.Unselect();
                }
            }

            selectedOfficers.Remove(_offDef);
            UpdateStartStatus();
        }

        /// <summary>
        /// Recomputes everything that depends on the selection count. For example, with 2 needed
        /// and 1 selected, remaining is 1, the warnings show 1, the start button is disabled, and
        /// locked buttons become selectable again. At exactly 2, the start button is enabled and
        /// the still-selectable buttons are locked: procedural ones always, special ones only if no
        /// special is among the two. It ends by copying the selection into the battleship.
        /// </summary>
        public void UpdateStartStatus()
        {
            bool hasRightSelectionCount = selectedOfficers.Count == numberOfOfficersNeeded;
            int remaining = numberOfOfficersNeeded - selectedOfficers.Count;

            warningOfficerSelection.Refresh(remaining);
            globalWarningMessage.Refresh(remaining);

            if (hasRightSelectionCount)
            {
                startGameButton.interactable = true;

                // If has selected special, all others are unselectable
                bool hasSpecialSelected = false;
                foreach (OfficerDefinition officerDefinition in selectedOfficers)
                {
                    if (officerDefinition.IsUnlockable)
                    {
                        hasSpecialSelected = true;
                        break;
                    }
                }
                foreach (OfficerSelectionButton officerButton in officersButtons)
                {
                    bool canBeUnselected = officerButton.OfficerDefinition.IsProcedural() || (officerButton.OfficerDefinition.IsUnlockable && !hasSpecialSelected);
                    if (officerButton.ButtonState == OfficerSelectionState.selectable && canBeUnselected)
                    {
                        officerButton.SetUnselectable();
                    }
                }
            }
            else
            {
                startGameButton.interactable = false;

                foreach (OfficerSelectionButton officerButton in officersButtons)
                {
                    if (officerButton.ButtonState == OfficerSelectionState.unselectable)
                    {
                        officerButton.SetSelectable();
                    }
                }
            }

            // This is the only UI reference here that is null-checked; the others must be
            // assigned.
            if (unselectedMessage != null)
            {
                unselectedMessage.SetActive(!hasRightSelectionCount);
            }

            changeOfficerButton.SetActive(hasRightSelectionCount);
            chooseOfficerButtonContainer.SetActive(!hasRightSelectionCount);

            SetOfficersToSelected();
        }

        /// <summary>
        /// Turns raycast blocking on both pages and on the preview on or off. Each transition turns
        /// it off when it starts and back on in its final callback, so clicks during an animation
        /// are ignored.
        /// </summary>
        private void ChangeIteractability(bool _interactive)
        {
            shipSelectionWindow.CanvasGroup.blocksRaycasts = _interactive;
            officerSelectionWindow.CanvasGroup.blocksRaycasts = _interactive;
            battleshipPreview.GetComponent<CanvasGroup>().blocksRaycasts = _interactive;

        }

        /// <summary>
        /// Timeline: from 0 to 0.25 s the ship page fades out and moves down 20 while its title
        /// rises 50. From 0.15 to 0.40 s the officer page fades in, rising 20 from the ship page's
        /// lowered position, and the preview fades and slides in. The title starts typing at 0.25 s
        /// and runs for 1 s.
        /// </summary>
        public void ShowOfficerSelectionWindow()
        {
            CleanWindowChangeSequence();
            windowChangeSequence = DOTween.Sequence();

            ChangeIteractability(false);

            // Fade/Deplace le fond du header doucement
            windowChangeSequence.Insert(0f, shipSelectionWindow.CanvasGroup.DOFade(0f, TRANSITION_DURATION));

            // The start and end positions are read from the current layout, which is why
            // CleanWindowChangeSequence completes any earlier transition before this runs.
            Vector2 endShipPanelPosition = shipSelectionWindow.GetComponent<RectTransform>().anchoredPosition - Vector2.zero.EAddY(20f);
            windowChangeSequence.Insert(0f, shipSelectionWindow.GetComponent<RectTransform>().DOAnchorPos(endShipPanelPosition, TRANSITION_DURATION));

            // Fade/Deplace le title
            Vector2 endShipTitlePosition = shipSelectionTitleContainer.GetComponent<RectTransform>().anchoredPosition;
            windowChangeSequence.Insert(0f, shipSelectionTitleContainer.GetComponent<RectTransform>().DOAnchorPos(endShipTitlePosition + Vector2.zero.EAddY(50f),
                                                       TRANSITION_DURATION, false));

            // fade/Deplace le fond du body
            officerSelectionWindow.gameObject.SetActive(true);
            officerSelectionWindow.CanvasGroup.alpha = 0;
            officerSelectionWindow.GetComponent<RectTransform>().anchoredPosition = endShipPanelPosition;
            windowChangeSequence.Insert(.15f, officerSelectionWindow.GetComponent<RectTransform>().DOAnchorPos(endShipPanelPosition + Vector2.zero.EAddY(20f), TRANSITION_DURATION));
            windowChangeSequence.Insert(.15f, officerSelectionWindow.CanvasGroup.DOFade(1f, TRANSITION_DURATION));

            // AppendCallback places the callback at the sequence's end at the moment it is added,
            // which is 0.40 s here. The title tween inserted later keeps typing until 1.25 s,
            // after interaction is back on.
            windowChangeSequence.AppendCallback(() =>
                                                {
                                                    shipSelectionWindow.gameObject.SetActive(false);
                                                    shipSelectionTitleContainer.gameObject.SetActive(false);

                                                    if (GameState.CurrentSaveState.GetUnlockedOfficerCount() >= 1)
                                                    {
                                                        TutorialController.TryStartTutorial(TutorialKey.special_officer_custo, .5f);
                                                    }
                                                    ChangeIteractability(true);
                                                });

            // Fade/Deplace le title
            string newTitle = "cs.ui.custo.clonning".t();

            officerSelectionTitleText.text = "";

            // The officer title starts where the ship title stood before the ship title moved up.
            officerSelectionTitleContainer.anchoredPosition = endShipTitlePosition;
            officerSelectionTitleContainer.gameObject.SetActive(true);

            // DOTween tweens the string from empty to the translated title over 1 s, revealing it
            // progressively.
            windowChangeSequence.Insert(TRANSITION_DURATION, DOTween.To(() => officerSelectionTitleText.text,
                                                                        (x) => officerSelectionTitleText.text = x,
                                                                        newTitle, 1f));

            // Fade/Slide DOWN battleship preview
            battleshipPreview.gameObject.SetActive(true);
            battleshipPreview.GetComponent<CanvasGroup>().alpha = 0;
            // The hull bars are refreshed while the preview is still transparent, so it appears
            // with current values.
            battleshipPreview.GetComponentInChildren<BattleshipButtonUI>().RefreshHullBars();

            Vector2 endPreviewPosition = battleshipPreview.anchoredPosition;
            // The preview starts offset and slides back to the position it was read from.
            battleshipPreview.anchoredPosition = endPreviewPosition + Vector2.one.EWithX(20f);

            windowChangeSequence.Insert(.15f, battleshipPreview.GetComponent<CanvasGroup>().DOFade(1f, TRANSITION_DURATION));
            windowChangeSequence.Insert(.15f, battleshipPreview.DOAnchorPos(endPreviewPosition, TRANSITION_DURATION));

            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.OfficerSelectionWindow);
        }

        /// <summary>
        /// Mirror of ShowOfficerSelectionWindow with the same 0, 0.15 and 0.25 s timings. It first
        /// copies the selection into the battleship so the ship page shows the chosen officers.
        /// </summary>
        public void ShowShipSelectionWindow()
        {
            SetOfficersToSelected();

            CleanWindowChangeSequence();
            windowChangeSequence = DOTween.Sequence();

            ChangeIteractability(false);

            // Fade/Slide DOWN battleship preview
            Vector2 endPreviewPosition = battleshipPreview.anchoredPosition;
            windowChangeSequence.Insert(0f, battleshipPreview.GetComponent<CanvasGroup>().DOFade(0f, TRANSITION_DURATION));
            windowChangeSequence.Insert(0f, battleshipPreview.DOAnchorPos(endPreviewPosition + Vector2.one.EWithX(20f), TRANSITION_DURATION));

            // Fade/Deplace le fond du header doucement
            windowChangeSequence.Insert(0f, officerSelectionWindow.CanvasGroup.DOFade(0f, TRANSITION_DURATION));

            Vector2 endOffPanelPosition = officerSelectionWindow.GetComponent<RectTransform>().anchoredPosition - Vector2.zero.EAddY(20f);
            windowChangeSequence.Insert(0f, officerSelectionWindow.GetComponent<RectTransform>().DOAnchorPos(endOffPanelPosition, TRANSITION_DURATION));

            // Fade/Deplace le title
            Vector2 endOffPanelTitlePosition = officerSelectionTitleContainer.GetComponent<RectTransform>().anchoredPosition;
            windowChangeSequence.Insert(0f, officerSelectionTitleContainer.GetComponent<RectTransform>().DOAnchorPos(endOffPanelTitlePosition + Vector2.zero.EAddY(50f),
                                                       TRANSITION_DURATION, false));

            // fade/Deplace le fond du body
            shipSelectionWindow.gameObject.SetActive(true);
            shipSelectionWindow.CanvasGroup.alpha = 0;
            shipSelectionWindow.GetComponent<RectTransform>().anchoredPosition = endOffPanelPosition;
            windowChangeSequence.Insert(.15f, shipSelectionWindow.GetComponent<RectTransform>().DOAnchorPos(endOffPanelPosition + Vector2.zero.EAddY(20f), TRANSITION_DURATION));
            windowChangeSequence.Insert(.15f, shipSelectionWindow.CanvasGroup.DOFade(1f, TRANSITION_DURATION));

            windowChangeSequence.AppendCallback(() =>
                                                {
                                                    officerSelectionWindow.gameObject.SetActive(false);
                                                    officerSelectionTitleContainer.gameObject.SetActive(false);

                                                    // On remet le panel "battleship" en place comme s'il n'avais pas bougé.
                                                    battleshipPreview.anchoredPosition = endPreviewPosition;
                                                    battleshipPreview.gameObject.SetActive(false);

                                                    ChangeIteractability(true);
                                                });

            // Fade/Deplace le title
            string newTitle = "cs.ui.custo.omega".t();

            shipSelectionTitleText.text = "";

            shipSelectionTitleContainer.anchoredPosition = endOffPanelTitlePosition;
            shipSelectionTitleContainer.gameObject.SetActive(true);

            windowChangeSequence.Insert(TRANSITION_DURATION, DOTween.To(() => shipSelectionTitleText.text,
                                                                        (x) => shipSelectionTitleText.text = x,
                                                                        newTitle, 1f));
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ShipSelectionWindow);
        }

        /// <summary>
        /// Replaces the battleship's officers with selectedOfficers. initialSpecialOfficerId ends
        /// as the id of the last unlockable officer added, or null if there is none, and
        /// LaunchRun(true) uses it to reset that officer's growth.
        /// </summary>
        public void SetOfficersToSelected()
        {
            CurrentBattleshipState.initialSpecialOfficerId = null;
            while (CurrentBattleshipState.Officers.Count > 0)
            {
                CurrentBattleshipState.Officers.RemoveAt(0);
            }

            foreach (OfficerDefinition officer in selectedOfficers)
            {
                CurrentBattleshipState.AddOfficerState(officer, isInFight: false);
                if (officer.IsUnlockable)
                {
                    CurrentBattleshipState.initialSpecialOfficerId = officer.Id;
                }
            }
            RefreshOfficersUnits();
        }

        /// <summary>
        /// First reveal, lasting 0.75 s. The ship page fades in while rising 20 into place, and the
        /// start panel and warning slide in from 300 to the right to an x of -8. The interaction
        /// callback is appended at 0.75 s, and the title types from 0.75 to 1.75 s.
        /// </summary>
        private void InitializeInterface()
        {
            CleanWindowChangeSequence();
            windowChangeSequence = DOTween.Sequence();

            officerSelectionWindow.gameObject.SetActive(false);
            officerSelectionTitleContainer.gameObject.SetActive(false);

            shipSelectionWindow.CanvasGroup.alpha = 0f;
            startPanel.CanvasGroup.alpha = 0f;

            startPanel.gameObject.SetActive(true);

            globalWarningMessage.GetComponent<CanvasGroup>().alpha = 0;
            globalWarningMessage.gameObject.SetActive(true);

            shipSelectionWindow.gameObject.SetActive(true);
            // Applied after the ship page is activated, using the value chosen in
            // InitializeCustomization.
            battleshipSrollView.normalizedPosition = new Vector2(0f, normalizedScrollPosition);

            string newTitle = "cs.ui.custo.omega".t();

            shipSelectionTitleText.text = "";
            shipSelectionTitleContainer.gameObject.SetActive(true);

            ChangeIteractability(false);

            Vector2 endShipPanelPosition = shipSelectionWindow.GetComponent<RectTransform>().anchoredPosition;
            shipSelectionWindow.GetComponent<RectTransform>().anchoredPosition = endShipPanelPosition - Vector2.zero.EAddY(20f);
            windowChangeSequence.Insert(0f, shipSelectionWindow.CanvasGroup.DOFade(1f, START_TRANSITION_DURATION));
            windowChangeSequence.Insert(0f, shipSelectionWindow.GetComponent<RectTransform>().DOAnchorPosY(endShipPanelPosition.y,  START_TRANSITION_DURATION));

            // deplace le start button
            startPanel.GetComponent<RectTransform>().anchoredPosition = startPanel.GetComponent<RectTransform>().anchoredPosition + Vector2.zero.EAddX(300f);
            // DOAnchorPosX(-8f) is an absolute target, so the panel always ends at x = -8,
            // whatever position it was offset from.
            windowChangeSequence.Insert(0f, startPanel.GetComponent<RectTransform>().DOAnchorPosX(-8f, START_TRANSITION_DURATION));
            windowChangeSequence.Insert(0f, startPanel.CanvasGroup.DOFade(1f, START_TRANSITION_DURATION));

            windowChangeSequence.AppendCallback(() => ChangeIteractability(true));

            // deplace le warning
            globalWarningMessage.GetComponent<RectTransform>().anchoredPosition = globalWarningMessage.GetComponent<RectTransform>().anchoredPosition + Vector2.zero.EAddX(300f);
            windowChangeSequence.Insert(0f, globalWarningMessage.GetComponent<RectTransform>().DOAnchorPosX(-8f, START_TRANSITION_DURATION));
            windowChangeSequence.Insert(0f, globalWarningMessage.GetComponent<CanvasGroup>().DOFade(1f, START_TRANSITION_DURATION));

            // Fade/Deplace le title
            windowChangeSequence.Insert(START_TRANSITION_DURATION, DOTween.To(() => shipSelectionTitleText.text,
                                                                              (x) => shipSelectionTitleText.text = x,
                                                                              newTitle, 1f));
        }

        /// <summary>
        /// Fades out whichever page is showing, plus the start panel and the warning, using
        /// relative moves so nothing depends on stored positions. At 0.25 s two appended callbacks
        /// run in order: one hides every panel, then one opens the loading screen, whose callback
        /// calls LaunchRun(true).
        /// </summary>
        private void ShowLoadingScreen()
        {
            CleanWindowChangeSequence();
            windowChangeSequence = DOTween.Sequence();

            // The officer page being active means the preview is also visible, so that branch
            // fades the preview too.
            if (officerSelectionWindow.gameObject.activeSelf)
            {
                // Fade out preview
                windowChangeSequence.Insert(0f, battleshipPreview.GetComponent<CanvasGroup>().DOFade(0f, TRANSITION_DURATION));
                // SetRelative makes each target an offset from the current position instead of an
                // absolute coordinate.
                windowChangeSequence.Insert(0f, battleshipPreview.DOAnchorPos(Vector2.one.EWithX(20f), TRANSITION_DURATION).SetRelative());

                // Fade out officer selection => Slide DOWN
                windowChangeSequence.Insert(0f, officerSelectionWindow.CanvasGroup.DOFade(0f, TRANSITION_DURATION));
                windowChangeSequence.Insert(0f, officerSelectionWindow.GetComponent<RectTransform>().DOAnchorPosY(-20f, TRANSITION_DURATION).SetRelative());

                // Fade out title
                windowChangeSequence.Insert(0f, officerSelectionTitleContainer.GetComponent<RectTransform>().DOAnchorPosY(50f, TRANSITION_DURATION).SetRelative());
            }
            else
            {
                // Fade/Deplace le fond du header doucement
                windowChangeSequence.Insert(0f, shipSelectionWindow.CanvasGroup.DOFade(0f, TRANSITION_DURATION));

                // Fade/Deplace le fond du body
                windowChangeSequence.Insert(0f, shipSelectionWindow.GetComponent<RectTransform>().DOAnchorPosY(-20f, TRANSITION_DURATION).SetRelative());

                // Fade/Deplace le title
                windowChangeSequence.Insert(0f, shipSelectionTitleContainer.GetComponent<RectTransform>()
                                            .DOAnchorPosY(50f, TRANSITION_DURATION).SetRelative());

            }

            // Fade/Deplace le start button
            windowChangeSequence.Insert(0f, startPanel.GetComponent<RectTransform>().DOAnchorPosX(300f, TRANSITION_DURATION).SetRelative());
            windowChangeSequence.Insert(0f, startPanel.CanvasGroup.DOFade(0f, TRANSITION_DURATION));

            // Fade/Deplace le warning message
            windowChangeSequence.Insert(0f, globalWarningMessage.GetComponent<RectTransform>().DOAnchorPosX(300f, TRANSITION_DURATION).SetRelative());
            windowChangeSequence.Insert(0f, globalWarningMessage.GetComponent<CanvasGroup>().DOFade(0f, TRANSITION_DURATION));

            windowChangeSequence.AppendCallback(() =>
            {
                officerSelectionWindow.gameObject.SetActive(false);
                officerSelectionTitleContainer.gameObject.SetActive(false);
                shipSelectionWindow.gameObject.SetActive(false);
                shipSelectionTitleContainer.gameObject.SetActive(false);
                startPanel.gameObject.SetActive(false);
                globalWarningMessage.gameObject.SetActive(false);
            });

            windowChangeSequence.AppendCallback(() => RootScene.ShowLoading(() => LaunchRun(true)));
        }

        /// <summary>
        /// Unsubscribes from every button and from the difficulty controller. The window sequence
        /// is killed without completing it, so its pending callbacks, which touch this screen's
        /// objects, do not run.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            foreach (OfficerSelectionButton officerSelectionButton in officersButtons)
            {
                officerSelectionButton.OnOfficerDeselected -= OnOfficerDeselectedCallback;
                officerSelectionButton.OnOfficerSelected -= OnOfficerSelectedCallBack;
            }
            CleanWindowChangeSequence(false);
            CleanOfficerHoverSequence();
            difficultyController.OnDifficultyChanged -= OnDifficultyChangedCb;
        }

        /// <summary>
        /// By default, a running transition is completed before it is killed. That snaps its panels
        /// to their final positions and runs its callbacks, so the next transition reads settled
        /// anchored positions. The field is set to null either way.
        /// </summary>
        private void CleanWindowChangeSequence(bool _complete = true)
        {
            if (windowChangeSequence != null && windowChangeSequence.IsActive())
            {
                windowChangeSequence.Kill(_complete);
            }
            windowChangeSequence = null;
        }

        /// <summary>
        /// By default, a running hover fade is stopped where it is, without jumping to its end.
        /// </summary>
        private void CleanOfficerHoverSequence(bool _complete = false)
        {
            if (officerHoverSequence != null && officerHoverSequence.IsActive())
            {
                officerHoverSequence.Kill(_complete);
            }
            officerHoverSequence = null;
        }
    }
}
