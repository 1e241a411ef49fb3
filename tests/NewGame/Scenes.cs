/*
 * Drives whole-game tests through the real root scene. Register maps each scene's name to a
 * builder in Engine.SceneBuilders, which the engine calls when the root FSM loads that scene. Each
 * builder makes an inactive canvas, adds the controller and children via Ui, Button and Toggle,
 * sets them into serialized fields through Engine.SetSerialized, then activates the root. Restart
 * resets the engine and in-memory save, registers, builds the root and steps until the menu
 * stands. StartAtMenu first deletes the save files, and StartNewRun clicks through NewRun. Leave
 * undoes all of it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CryingSuns.Customization;
using CryingSuns.Dialogs;
using CryingSuns.GameOver;
using CryingSuns.Host;
using CryingSuns.MainMenu;
using CryingSuns.Space;
using CryingSuns.Tests.Internationalization;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Tutorial;
using CryingSuns.UI;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CryingSuns.Tests.NewGame
{
	// The Menu, RunCustomization and Defeat scenes as their Unity scenes hold them (Unity's part), built when the root FSM loads
	// them once Register() was called: each controller with its FSM, its buttons (their clicks call the controller, as the scene's
	// listeners do) and its panels, over a canvas and an event system; the prefabs they instantiate come from the game's data.
	// StartAtMenu, StartNewRun and Restart drive the game as a player does; other tests may use them to start runs.
	public static class Scenes
	{
		/// <summary>
		/// Each scene root built here adds its own EventSystem; clicks go to whichever Unity holds
		/// as current.
		/// </summary>
		public static EventSystem Events => EventSystem.current;

		/// <summary>
		/// Keys are the SceneName values as strings, the same that Leave removes; calling again
		/// just replaces the entries.
		/// </summary>
		public static void Register()
		{
			Engine.SceneBuilders[SceneName.Menu.ToString()] = BuildMenu;
			Engine.SceneBuilders[SceneName.RunCustomization.ToString()] = BuildRunCustomization;
			Engine.SceneBuilders[SceneName.Defeat.ToString()] = BuildDefeat;
		}

		// After a test: its run is ended as the game ends one, and the scenes' builders and the save are dropped, so that the
		// next tests start as they would without these.
		public static void Leave()
		{
			// The run is ended only if one exists, so Leave after a test that never started one
			// skips this.
			if (GameState.HasCurrentRunState)
			{
				GameState.EndRun(RunState.GameOverType.restart);
			}
			// the program quits: no scene is shown
			GameState.SetCurrentScene(SceneName.none, false);
			// Only these three builders are removed; any other registered builder stays for its
			// own cleanup.
			foreach (SceneName scene in new[] { SceneName.Menu, SceneName.RunCustomization, SceneName.Defeat })
			{
				Engine.SceneBuilders.Remove(scene.ToString());
			}
			CleanSave();
		}

		// The root scene stepped to the main menu, with the menu's scene built, from no save at all.
		public static PlayMakerFSM StartAtMenu()
		{
			// Restart only drops the in-memory save, so the files are deleted here for the restart
			// to find none.
			CleanSave();
			return Restart();
		}

		// No save on disk nor in memory: the game as a new user starts it.
		public static void CleanSave()
		{
			GameState.CleanSaveState();
			// Without the save directory there is nothing to delete, and Directory.GetDirectories
			// would throw on it.
			if (!Directory.Exists(GameState.GetMainSaveDirectory()))
			{
				return;
			}
			// The current, previous and temporary files of both the meta save and the run state;
			// File.Delete does nothing for a file that does not exist.
			foreach (string file in new[] { GameState.GetSaveStatePath(), GameState.PreviousSaveStatePath, GameState.SaveStateTmpPath,
				GameState.GetRunStatePath(), GameState.PreviousRunStatePath, GameState.RunStateTmpPath })
			{
				File.Delete(file);
			}
			// Every backup_ directory is removed with its contents.
			foreach (string backup in Directory.GetDirectories(GameState.GetMainSaveDirectory(), "backup_*"))
			{
				Directory.Delete(backup, true);
			}
		}

		// A new run as a player starts it, from no save: New game, the first starting battleship, the first two officers of the
		// roster, the difficulty chosen, Start; returns the root FSM once it stands in CommandCenter and the run is saved.
		// _seed: the run's seed, as the root scene's seed setting chooses it for testing (random by default).
		public static PlayMakerFSM StartNewRun(Difficulty _difficulty = Difficulty.Normal, int _seed = RunSeedConfig.SPECIFIC_SEED_PROD_VALUE)
		{
			PlayMakerFSM root = StartAtMenu();
			// Set on the root before the clicks, so the run generated on Start uses this seed.
			root.GetComponent<RunSeedConfig>().specificSeed = _seed;
			return NewRun(root, _difficulty);
		}

		// The same from the main menu reached on the save there is (the root FSM standing in Menu); _newGame: the player's clicks
		// that start a new game (New game by default).
		public static PlayMakerFSM NewRun(PlayMakerFSM root, Difficulty _difficulty = Difficulty.Normal, Action _newGame = null)
		{
			// The menu's buttons are shown before the first click.
			ShowMenu();
			(_newGame ?? (() => Events.Click(Find<GenericButton>(Menu, "NewGameButton").gameObject)))();
			RunUntil(() => Customization != null);
			RunCustomizationController customization = Customization;
			Engine.Run(120);
			Events.Click(Find<GenericButton>(customization, "Button").gameObject);
			Engine.Run(120);
			ClickTutorialsThrough();
			Events.Click(Find<OfficerSelectionButton>(customization, "Officer1").gameObject);
			Events.Click(Find<OfficerSelectionButton>(customization, "Officer2").gameObject);
			// The toggle is found by the difficulty's name, so only Easy, Normal and Hard, the
			// three toggles BuildDifficulty makes, can be picked here.
			Events.Click(Find<Toggle>(customization, _difficulty.ToString()).gameObject);
			Events.Click(Find<GenericButton>(customization, "StartButton").gameObject);
			// The result of this wait is not checked; the root is returned whatever state it
			// stands in.
			RunUntil(() => root.ActiveStateName == "CommandCenter");
			Engine.Run(60);
			return root;
		}

		// The program quits and is started again on the same save: the root scene stepped to the main menu.
		public static PlayMakerFSM Restart()
		{
			Engine.Reset();
			// The save files stay on disk, so the root built next loads them as a new program
			// does.
			GameState.CleanSaveState();
			// the name generator as a new program holds it: no shuffled list of names made yet, every draw's index at 0
			foreach (FieldInfo field in typeof(NameGenerator).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
			{
				if (field.Name.StartsWith("shuffled") || field.FieldType == typeof(int))
				{
					field.SetValue(null, field.FieldType == typeof(int) ? 0 : null);
				}
			}
			// in no scene yet, as a new program loading its save
			GameState.SetCurrentScene(SceneName.none, false);
			// Registered before the root is built, so its first scene loads find the builders.
			Register();
			PlayMakerFSM root = Program.BuildRootScene();
			Engine.Start(typeof(RootScene).Assembly);
			// Up to 600 frames are stepped; the root is returned even if the menu never came.
			RunUntil(() => root.ActiveStateName == "Menu" && Menu != null);
			return root;
		}

		// What the menu scene's intro does once the title is shown: the menu's buttons appear.
		public static void ShowMenu()
		{
			// Called directly instead of waiting for the menu's intro.
			Menu.DelayedInitialization();
			// The wait ends when UIControl reports itself shown; NewRun and the tests click only
			// after this.
			RunUntil(() => Find<UIGroupManager>(Menu, "UIControl").State == UIGroupManagerState.shown);
		}

		// The root scene's confirm panel, once shown, answered as the player does: its confirm or its dismiss button clicked.
		public static bool Answer(bool _confirm)
		{
			// The confirm panel lives under the canvas named ConfirmCanvas, found among all
			// canvases.
			ConfirmPanel panel = Find<ConfirmPanel>(Array.Find(UnityEngine.Object.FindObjectsOfType<Canvas>(), _canvas => _canvas.name == "ConfirmCanvas"), "ConfirmPanel");
			// If the panel is not shown within 600 frames, the && skips the click and false is
			// returned; otherwise the click's own result is.
			return RunUntil(() => panel.State == UIGroupManagerState.shown) && Events.Click(Find<Button>(panel, _confirm ? "confirmButton" : "dismissButton").gameObject);
		}

		/// <summary>
		/// FindObjectOfType returns null while no active menu controller exists, which the RunUntil
		/// conditions rely on.
		/// </summary>
		public static MainMenuControllerBehaviour Menu => UnityEngine.Object.FindObjectOfType<MainMenuControllerBehaviour>();

		// The scene's object of that name under the scene's root (active or not).
		public static T Find<T>(Component _root, string _name) where T : Component
		{
			// The root itself is searched too. The first component of that name wins, which
			// matters as names such as Text, Container and Button repeat. Null is returned when
			// none matches.
			return Array.Find(_root.GetComponentsInChildren<T>(true), _found => _found.name == _name);
		}

		// The failed asserts, errors and exceptions the game logs while _act runs.
		public static List<string> ErrorsLoggedDuring(Action _act)
		{
			List<string> errors = new List<string>();
			// Every log type other than Log and Warning is kept: errors, asserts and exceptions.
			// Only the message is kept, not the stack trace.
			Application.LogCallback onLog = (_message, _stackTrace, _type) => { if (_type != LogType.Log && _type != LogType.Warning) errors.Add(_message); };
			Application.logMessageReceived += onLog;
			try
			{
				_act();
			}
			finally
			{
				// Unhooked even when _act throws, for example on a failed Assert, so later code is
				// not collected into this list.
				Application.logMessageReceived -= onLog;
			}
			return errors;
		}

		// The tutorial shown clicked through page by page as a player does, then each one queued behind it, until none shows.
		public static bool ClickTutorialsThrough()
		{
			// Each check clicks the visible tutorial and reports false, so another frame is
			// stepped. The first check with no tutorial visible returns true. The wait allows up
			// to 3000 frames.
			return RunUntil(() =>
			{
				bool shown = TutorialController.Instance != null && TutorialController.Instance.TutorialIsVisible;
				if (shown)
				{
					Events.Click(TutorialController.Instance.gameObject);
				}
				return !shown;
			}, 3000);
		}

		// Steps frames until the condition holds; false if it never did.
		public static bool RunUntil(Func<bool> _condition, int _maxFrames = 600)
		{
			// The condition is checked before each step, so no frame is stepped when it already
			// holds. With the default 600, at most 600 frames are stepped.
			for (int i = 0; i < _maxFrames && !_condition(); i++)
			{
				Engine.Step();
			}
			// A last check after the loop, so a condition met on the final frame still returns
			// true.
			return _condition();
		}

		// A scene's inactive root canvas with its raycaster and event system, woken once its objects are built.
		private static GameObject SceneRoot(string _name)
		{
			// Unity calls no Awake or OnEnable on an inactive object, so the components added
			// below wait until the builder activates the root after every serialized field is set.
			GameObject root = new GameObject(_name);
			root.SetActive(false);
			root.AddComponent<RectTransform>();
			root.AddComponent<Canvas>();
			root.AddComponent<GraphicRaycaster>();
			// The event system sits under the scene's root, so it goes with that scene.
			new GameObject("EventSystem").AddComponent<EventSystem>().transform.SetParent(root.transform, false);
			return root;
		}

		/// <summary>
		/// Each Engine.SetSerialized call names a controller field exactly as the controller spells
		/// it, such as uIControl or ChapterTimeline.
		/// </summary>
		private static void BuildMenu(Scene _scene)
		{
			GameObject menu = SceneRoot("MainMenu");
			menu.AddComponent<PlayMakerFSM>();
			MainMenuControllerBehaviour controller = menu.AddComponent<MainMenuControllerBehaviour>();

			Engine.SetSerialized(controller, "blackScreen", Ui<UIGroupManager>("BlackScreen", menu.transform));
			UIGroupManager uiControl = Ui<UIGroupManager>("UIControl", menu.transform);
			Engine.SetSerialized(controller, "uIControl", uiControl);
			// The buttons' listeners call the controller's methods as a click in the real scene
			// does.
			Button("NewGameButton", uiControl.transform).onClick.AddListener(controller.StartGameButtonClick);
			GenericButton continueButton = Button("ContinueButton", uiControl.transform);
			continueButton.onClick.AddListener(controller.ContinueGameButtonClick);
			Engine.SetSerialized(controller, "continueGameButton", continueButton);
			// Continue's label is a child of the button, which the controller writes into.
			Engine.SetSerialized(controller, "continueText", Ui<TextMeshProUGUI>("Label", continueButton.transform));
			GenericButton chapterButton = Button("ChapterButton", uiControl.transform);
			chapterButton.onClick.AddListener(controller.OnChapterButtonClicked);
			Ui<Tooltip>("Tooltip", chapterButton.transform);
			Engine.SetSerialized(controller, "chapterButton", chapterButton);
			GenericButton introButton = Button("IntroButton", uiControl.transform);
			introButton.onClick.AddListener(controller.CinematicButtonClick);
			Engine.SetSerialized(controller, "introButton", introButton);
			// The version text sits under UIControl, so it is shown and hidden with the buttons.
			Engine.SetSerialized(controller, "versionID", Ui<TextMeshProUGUI>("Version", uiControl.transform));
			Engine.SetSerialized(controller, "title", Ui<RectTransform>("Title", menu.transform).gameObject);
			Engine.SetSerialized(controller, "clickBlocker", Ui<Image>("ClickBlocker", menu.transform));
			Engine.SetSerialized(controller, "achievementAllEasyNormal", Ui<RectTransform>("AchievementAllEasyNormal", menu.transform).gameObject);
			Engine.SetSerialized(controller, "achievementAllHard", Ui<RectTransform>("AchievementAllHard", menu.transform).gameObject);
			Engine.SetSerialized(controller, "musicEvent", Ui<WwiseEventBehaviour>("MenuMusic", menu.transform));
			Engine.SetSerialized(controller, "menuRunStateUI", BuildRunStateUI(uiControl.transform));
			Engine.SetSerialized(controller, "ChapterTimeline", BuildChapterTimeline(uiControl.transform));
			Engine.SetSerialized(controller, "chapterPanel", BuildChapterPanel(menu.transform));
			// The popup is not set on the controller; it only sits under the menu's root.
			BuildUnlockablePopup(menu.transform);

			// Activated last, once every field is set, so the controller wakes fully wired.
			menu.SetActive(true);
		}

		private static MenuRunStateUI BuildRunStateUI(Transform _parent)
		{
			MenuRunStateUI runState = Ui<MenuRunStateUI>("RunState", _parent);
			Engine.SetSerialized(runState, "runStateUIContainer", Ui<CanvasGroup>("Container", runState.transform));
			// Each text object is named after the field it fills.
			foreach (string text in new[] { "chapterText", "factionText", "sectorText", "systemNameText", "difficultyText" })
			{
				Engine.SetSerialized(runState, text, Ui<TextMeshProUGUI>(text, runState.transform));
			}
			return runState;
		}

		private static ChapterTimeline BuildChapterTimeline(Transform _parent)
		{
			ChapterTimeline timeline = Ui<ChapterTimeline>("ChapterTimeline", _parent);
			Engine.SetSerialized(timeline, "chapterTimelineContainer", Ui<CanvasGroup>("Container", timeline.transform));
			// An empty array: the timeline has no chapter entries to show.
			Engine.SetSerialized(timeline, "chapterUIs", new ChapterUI[0]);
			// Two fillers and two lines, each a separate child of the timeline.
			Engine.SetSerialized(timeline, "fillers", new[] { Ui<RectTransform>("FillerStart", timeline.transform).gameObject, Ui<RectTransform>("FillerEnd", timeline.transform).gameObject });
			Engine.SetSerialized(timeline, "lines", new[] { Ui<RectTransform>("LineBefore", timeline.transform).gameObject, Ui<RectTransform>("LineAfter", timeline.transform).gameObject });
			return timeline;
		}

		private static ChapterSelectionUI BuildChapterPanel(Transform _parent)
		{
			ChapterSelectionUI panel = Ui<ChapterSelectionUI>("ChapterPanel", _parent);
			CanvasGroup container = Ui<CanvasGroup>("Container", panel.transform);
			Engine.SetSerialized(panel, "chapterUIContainer", container);
			// The overlay sits inside the container and gets an Image on its object.
			DialogBackgroundBlurManager overlay = Ui<DialogBackgroundBlurManager>("Overlay", container.transform);
			overlay.gameObject.AddComponent<Image>();
			Engine.SetSerialized(panel, "overlay", overlay);
			// Both prefabs come from Resources; Resources.Load returns null for a missing path.
			Engine.SetSerialized(panel, "battleshipBadgeUIPrefab", Resources.Load<BattleshipBadgeUI>("Prefabs/BattleshipBadge"));
			Engine.SetSerialized(panel, "chapterVignetteUIPrefab", Resources.Load<ChapterVignetteUI>("Prefabs/ChapterVignette"));
			Engine.SetSerialized(panel, "badgeContainer", Ui<RectTransform>("Badges", container.transform));
			Engine.SetSerialized(panel, "vignetteContainer", Ui<RectTransform>("Vignettes", container.transform));
			CanvasGroup status = Ui<CanvasGroup>("BadgeStatus", container.transform);
			Engine.SetSerialized(panel, "badgeStatus", Ui<TextMeshProUGUI>("Text", status.transform));
			Button left = Ui<Button>("Left", container.transform);
			// The arrow buttons step the selected chapter back and forth.
			left.onClick.AddListener(panel.SelectPreviousChapter);
			Engine.SetSerialized(panel, "leftButton", left);
			Button right = Ui<Button>("Right", container.transform);
			right.onClick.AddListener(panel.SelectNextChapter);
			Engine.SetSerialized(panel, "rightButton", right);
			GenericButton reset = Button("Reset", container.transform);
			reset.onClick.AddListener(panel.OnResetChapterClickedCb);
			Engine.SetSerialized(panel, "resetButton", reset);
			RectTransform positions = Ui<RectTransform>("Positions", container.transform);
			Engine.SetSerialized(panel, "positionContainer", positions);
			// The position prefab is a scene object under the positions container, not a loaded
			// asset.
			Engine.SetSerialized(panel, "positionPrefab", Ui<Image>("Position", positions));
			return panel;
		}

		private static void BuildUnlockablePopup(Transform _parent)
		{
			UnlockablePopup popup = Ui<UnlockablePopup>("UnlockablePopup", _parent);
			Engine.SetSerialized(popup, "popupCanvas", Ui<CanvasGroup>("Popup", popup.transform));
			Engine.SetSerialized(popup, "unlockWindow", Ui<RectTransform>("Window", popup.transform));
			Engine.SetSerialized(popup, "unlockWindowText", Ui<TextMeshProUGUI>("WindowText", popup.transform));
			Engine.SetSerialized(popup, "messageUnlockWindowText", Ui<TextMeshProUGUI>("MessageText", popup.transform));
			Engine.SetSerialized(popup, "battleshipImageContainer", Ui<Image>("Battleship", popup.transform));
			Engine.SetSerialized(popup, "officerImageContainer", Ui<RectTransform>("Officer", popup.transform));
			Engine.SetSerialized(popup, "chapterImageContainer", Ui<RectTransform>("Chapter", popup.transform));
			Engine.SetSerialized(popup, "skinImageContainer", Ui<Image>("Skin", popup.transform));
		}

		/// <summary>
		/// Null until the root has loaded and built the RunCustomization scene.
		/// </summary>
		public static RunCustomizationController Customization => UnityEngine.Object.FindObjectOfType<RunCustomizationController>();

		// The RunCustomization scene: its controller with its FSM, the ship page (the starting battleships' buttons, the ship's
		// units and upgrades), the officers page (the roster's four buttons, the unlockable officers), the difficulty toggles,
		// the start panel and the tutorial panel; the prefabs it instantiates come from the game's data (Prefabs/).
		private static void BuildRunCustomization(Scene _scene)
		{
			GameObject root = SceneRoot("RunCustomization");
			Canvas canvas = root.GetComponent<Canvas>();
			root.AddComponent<PlayMakerFSM>();
			RunCustomizationController controller = root.AddComponent<RunCustomizationController>();
			// The controller gets one canvas, the scene root's own.
			Engine.SetSerialized(controller, "canvases", new[] { canvas });
			Engine.SetSerialized(controller, "stellarAmbianceManager", Ui<StellarAmbianceManager>("Ambiance", root.transform));
			Engine.SetSerialized(controller, "difficultyController", BuildDifficulty(root.transform));

			UIGroupManager startPanel = Ui<UIGroupManager>("StartPanel", root.transform);
			Engine.SetSerialized(controller, "startPanel", startPanel);
			GenericButton start = Button("StartButton", startPanel.transform);
			// Start launches the run through the controller, which keeps it greyed until the
			// officers are chosen.
			start.onClick.AddListener(controller.ButtonClickLaunchRun);
			Engine.SetSerialized(controller, "startGameButton", start);
			// Both warnings use the remaining-officers key with plural handling; this one hangs
			// off the root, the other off the officers' window.
			Engine.SetSerialized(controller, "globalWarningMessage", Translated("GlobalWarning", root.transform, "cs.ui.custo.officers.remaining"));
			Engine.SetSerialized(controller, "neoNInfo", Ui<TextMeshProUGUI>("Fuel", startPanel.transform));
			Engine.SetSerialized(controller, "commandoInfo", Ui<TextMeshProUGUI>("Commandos", startPanel.transform));
			Engine.SetSerialized(controller, "scrapInfo", Ui<TextMeshProUGUI>("Scrap", startPanel.transform));

			// One popup instance, handed to the controller here and to the auxiliary slots in
			// BuildShipPage.
			UnitInfoPopupUI popup = UnityEngine.Object.Instantiate(Resources.Load<UnitInfoPopupUI>("Prefabs/UnitInfoPopup"), root.transform);
			Engine.SetSerialized(controller, "unitInfoPopupUI", popup);
			BuildShipPage(controller, root.transform, popup);
			BuildOfficersPage(controller, root.transform);
			// the tutorial panel, with the item of the tutorial the officers' page starts
			TutorialTests.BuildTutorialPanel(root.transform, TutorialKey.special_officer_custo);

			root.SetActive(true);
		}

		private static DifficultyController BuildDifficulty(Transform _parent)
		{
			DifficultyController difficulty = Ui<DifficultyController>("Difficulty", _parent);
			// The three toggles share one group, so turning one on turns the others off.
			ToggleGroup group = difficulty.gameObject.AddComponent<ToggleGroup>();
			Toggle easy = Toggle("Easy", difficulty.transform, group);
			// Each handler runs on any change of its toggle, on or off, as _on is not read.
			easy.onValueChanged.AddListener(_on => difficulty.OnEasyToggleChanged());
			Toggle normal = Toggle("Normal", difficulty.transform, group);
			normal.onValueChanged.AddListener(_on => difficulty.OnNormalToggleChanged());
			Toggle hard = Toggle("Hard", difficulty.transform, group);
			hard.onValueChanged.AddListener(_on => difficulty.OnHardToggleChanged());
			// The toggles are also handed to the controller as its own fields.
			Engine.SetSerialized(difficulty, "easyToggle", easy);
			Engine.SetSerialized(difficulty, "normalToggle", normal);
			Engine.SetSerialized(difficulty, "hardToggle", hard);
			return difficulty;
		}

		private static void BuildShipPage(RunCustomizationController _controller, Transform _parent, UnitInfoPopupUI _popup)
		{
			UIGroupManager window = Ui<UIGroupManager>("ShipWindow", _parent);
			Engine.SetSerialized(_controller, "shipSelectionWindow", window);
			RectTransform title = Ui<RectTransform>("ShipTitle", _parent);
			Engine.SetSerialized(_controller, "shipSelectionTitleContainer", title);
			Engine.SetSerialized(_controller, "shipSelectionTitleText", Ui<TextMeshProUGUI>("Text", title));

			ScrollRect scroll = Ui<ScrollRect>("Battleships", window.transform);
			Engine.SetSerialized(_controller, "battleshipSrollView", scroll);
			List<BattleshipButtonUI> buttons = new List<BattleshipButtonUI>();
			BattleshipButtonUI prefab = Resources.Load<BattleshipButtonUI>("Prefabs/BattleshipButton");
			// One button per starting battleship id, in configuration order, named by its id so
			// Find can reach it.
			foreach (string id in GameConfig.Configuration.StartingBattleshipIds)
			{
				BattleshipButtonUI button = UnityEngine.Object.Instantiate(prefab, scroll.transform);
				button.name = id;
				Engine.SetSerialized(button, "startingBattleshipId", id);
				buttons.Add(button);
			}
			// The list keeps the same order as the configuration ids.
			Engine.SetSerialized(_controller, "battleshipsList", buttons);
			RectTransform preview = Ui<RectTransform>("Preview", _parent);
			// The preview gets a CanvasGroup of its own.
			preview.gameObject.AddComponent<CanvasGroup>();
			Engine.SetSerialized(_controller, "battleshipPreview", preview);
			Engine.SetSerialized(_controller, "battleshipPreviewHolder", Ui<RectTransform>("Holder", preview));

			Engine.SetSerialized(_controller, "squadronsCountText", Ui<TextMeshProUGUI>("SquadronsCount", window.transform));
			Engine.SetSerialized(_controller, "weaponsCountText", Ui<TextMeshProUGUI>("WeaponsCount", window.transform));
			Engine.SetSerialized(_controller, "officersCountText", Ui<TextMeshProUGUI>("OfficersCount", window.transform));
			Engine.SetSerialized(_controller, "squadronsHolder", Ui<RectTransform>("Squadrons", window.transform));
			Engine.SetSerialized(_controller, "weaponsHolder", Ui<RectTransform>("Weapons", window.transform));
			Engine.SetSerialized(_controller, "officerHolder", Ui<RectTransform>("Officers", window.transform));
			Engine.SetSerialized(_controller, "startingUnitLineSquadronPrefab", Resources.Load<StartingUnitLineSquadron>("Prefabs/StartingUnitLineSquadron"));
			Engine.SetSerialized(_controller, "startingUnitLineWeaponPrefab", Resources.Load<StartingUnitLineWeapon>("Prefabs/StartingUnitLineWeapon"));
			Engine.SetSerialized(_controller, "startingUnitLIneOfficerPrefab", Resources.Load<StartingUnitLineOfficer>("Prefabs/StartingUnitLineOfficer"));
			Engine.SetSerialized(_controller, "unselectedMessage", Ui<RectTransform>("Unselected", window.transform).gameObject);
			// The change-officers button is set on the controller as a game object, so its
			// listener is added through its path under the controller's root.
			Engine.SetSerialized(_controller, "changeOfficerButton", Button("ChangeOfficers", window.transform).gameObject);
			_controller.transform.Find("ShipWindow/ChangeOfficers").GetComponent<GenericButton>().onClick.AddListener(_controller.ShowOfficerSelectionWindow);
			RectTransform choose = Ui<RectTransform>("ChooseOfficers", window.transform);
			Engine.SetSerialized(_controller, "chooseOfficerButtonContainer", choose.gameObject);
			// This button is what NewRun clicks as Button to open the officers' page.
			GenericButton chooseButton = Button("Button", choose);
			chooseButton.onClick.AddListener(_controller.ShowOfficerSelectionWindow);
			Engine.SetSerialized(_controller, "chooseOfficerButton", chooseButton);

			AuxiliarySystemsListUI auxiliary = Ui<AuxiliarySystemsListUI>("AuxiliarySystems", window.transform);
			// The slots get the shared popup before the list is handed to the controller.
			AuxiliarySlots(auxiliary, _popup);
			Engine.SetSerialized(_controller, "auxiliarySystemsListUI", auxiliary);
			UpgradeListUI upgrades = Ui<UpgradeListUI>("Upgrades", window.transform);
			Engine.SetSerialized(upgrades, "upgradeItemPrefab", Resources.Load<InitialUpgradeItemUI>("Prefabs/InitialUpgradeItem"));
			// Each holder object is named after the field it fills.
			foreach (string holder in new[] { "upgradeSquadronsItemHolder", "upgradeWeaponsItemHolder", "upgradeHullItemHolder", "upgradeSubSystemsItemHolder" })
			{
				Engine.SetSerialized(upgrades, holder, Ui<RectTransform>(holder, upgrades.transform));
			}
			Engine.SetSerialized(upgrades, "upgradeDescriptionField", Ui<TextMeshProUGUI>("Description", upgrades.transform));
			Engine.SetSerialized(upgrades, "upgradeDescriptionLevelField", Ui<TextMeshProUGUI>("DescriptionLevel", upgrades.transform));
			Engine.SetSerialized(upgrades, "descriptionGroup", Ui<UIGroupManager>("DescriptionGroup", upgrades.transform));
			Engine.SetSerialized(_controller, "upgradeListUI", upgrades);
		}

		// An auxiliary systems' list's slots, as many as a battleship holds by default (BattleshipDefinition's maxAuxiliarySystemCount).
		internal static void AuxiliarySlots(AuxiliarySystemsListUI _list, UnitInfoPopupUI _popup)
		{
			// Two slots, named Slot1 and Slot2, each with its own Image plus an Icon image and a
			// Number object.
			AuxiliarySystemUI[] slots = new AuxiliarySystemUI[2];
			for (int i = 0; i < slots.Length; i++)
			{
				slots[i] = Ui<AuxiliarySystemUI>("Slot" + (i + 1), _list.transform);
				slots[i].gameObject.AddComponent<Image>();
				Engine.SetSerialized(slots[i], "icon", Ui<Image>("Icon", slots[i].transform));
				Engine.SetSerialized(slots[i], "number", Ui<RectTransform>("Number", slots[i].transform).gameObject);
			}
			Engine.SetSerialized(_list, "auxiliarySystemsUI", slots);
			// The popup is set on the list itself, beside the slots.
			Engine.SetSerialized(_list, "popupUI", _popup);
		}

		private static void BuildOfficersPage(RunCustomizationController _controller, Transform _parent)
		{
			UIGroupManager window = Ui<UIGroupManager>("OfficerWindow", _parent);
			Engine.SetSerialized(_controller, "officerSelectionWindow", window);
			RectTransform title = Ui<RectTransform>("OfficerTitle", _parent);
			Engine.SetSerialized(_controller, "officerSelectionTitleContainer", title);
			Engine.SetSerialized(_controller, "officerSelectionTitleText", Ui<TextMeshProUGUI>("Text", title));
			OfficerSelectionButton prefab = Resources.Load<OfficerSelectionButton>("Prefabs/OfficerSelectionButton");
			Engine.SetSerialized(_controller, "officerSelectedPrefab", prefab);
			RectTransform roster = Ui<RectTransform>("Roster", window.transform);
			// OfficerRosterCount buttons named Officer1 onward; only their container is set on the
			// controller.
			for (int i = 0; i < GameConfig.Configuration.OfficerConfiguration.OfficerRosterCount; i++)
			{
				OfficerSelectionButton button = UnityEngine.Object.Instantiate(prefab, roster);
				button.name = "Officer" + (i + 1);
				// Each button's click calls that button's own OnClick.
				button.onClick.AddListener(button.OnClick);
			}
			Engine.SetSerialized(_controller, "officerButtonContainer", roster);
			Engine.SetSerialized(_controller, "specialOfficerButtonContainer", Ui<RectTransform>("SpecialOfficer", window.transform));
			Engine.SetSerialized(_controller, "warningOfficerSelection", Translated("Warning", window.transform, "cs.ui.custo.officers.remaining"));
			// The controller starts with an empty list to fill with unlockable officers.
			Engine.SetSerialized(_controller, "unlockableOfficers", new List<OfficerLockableUI>());
			Engine.SetSerialized(_controller, "unlockableOfficerPrefab", Resources.Load<OfficerLockableUI>("Prefabs/OfficerLockable"));
			Engine.SetSerialized(_controller, "unlockableOfficersContainer", Ui<RectTransform>("Unlockables", window.transform));
			Engine.SetSerialized(_controller, "unlockableOfficersMessage", Ui<TextMeshProUGUI>("UnlockablesMessage", window.transform));
			// The four special-officer state objects are named after their fields.
			foreach (string state in new[] { "specialOfficerClick", "specialOfficerNone", "specialOfficerNoneUnlock", "specialOfficerNoneUnlockMask" })
			{
				Engine.SetSerialized(_controller, state, Ui<RectTransform>(state, window.transform).gameObject);
			}
			// BackToShip returns from the officers' page to the ship page.
			Button("BackToShip", window.transform).onClick.AddListener(_controller.ShowShipSelectionWindow);
		}

		public static DefeatController Defeat => UnityEngine.Object.FindObjectOfType<DefeatController>();

		// The Defeat scene: its controller, the defeat panel with its text and its buttons (restart, main menu).
		private static void BuildDefeat(Scene _scene)
		{
			// Unlike the other two scenes, the Defeat root gets no PlayMakerFSM.
			GameObject root = SceneRoot("Defeat");
			DefeatController controller = root.AddComponent<DefeatController>();
			UIGroupManager panel = Ui<UIGroupManager>("DefeatPanel", root.transform);
			Engine.SetSerialized(controller, "defeatPanel", panel);
			Engine.SetSerialized(controller, "defeatFeedbackText", Ui<TextMeshProUGUI>("Text", panel.transform));
			RectTransform buttons = Ui<RectTransform>("Buttons", panel.transform);
			Engine.SetSerialized(controller, "buttonPanel", buttons);
			GenericButton restart = Button("RestartButton", buttons);
			restart.onClick.AddListener(controller.RestartButtonClick);
			// Set as a game object, which is what the tests check for being active.
			Engine.SetSerialized(controller, "restartAfterDefeatButton", restart.gameObject);
			Button("MainMenuButton", buttons).onClick.AddListener(controller.MainMenuClicked);
			// The demo and beta objects are set but left empty.
			Engine.SetSerialized(controller, "demoSpecificContent", Ui<RectTransform>("Demo", panel.transform));
			Engine.SetSerialized(controller, "betaSpecificContent", Ui<RectTransform>("Beta", panel.transform));
			root.SetActive(true);
		}

		/// <summary>
		/// UITranslate gets a CanvasGroup and a TextMeshProUGUI beside it on the same object, and
		/// handles plural forms of its key.
		/// </summary>
		internal static UITranslate Translated(string _name, Transform _parent, string _key)
		{
			UITranslate translate = Ui<UITranslate>(_name, _parent);
			translate.gameObject.AddComponent<CanvasGroup>();
			translate.gameObject.AddComponent<TextMeshProUGUI>();
			Engine.SetSerialized(translate, "translationKey", _key);
			Engine.SetSerialized(translate, "handlePlural", true);
			return translate;
		}

		private static Toggle Toggle(string _name, Transform _parent, ToggleGroup _group)
		{
			Toggle toggle = Ui<Toggle>(_name, _parent);
			// Each toggle gets an Image on its object and joins the given group.
			toggle.gameObject.AddComponent<Image>();
			toggle.group = _group;
			return toggle;
		}

		private static GenericButton Button(string _name, Transform _parent)
		{
			GenericButton button = Ui<GenericButton>(_name, _parent);
			// Each button gets an Image on its own object.
			button.gameObject.AddComponent<Image>();
			return button;
		}

		internal static T Ui<T>(string _name, Transform _parent) where T : Component
		{
			GameObject child = new GameObject(_name);
			// RectTransform replaces the new object's Transform, so UI children lay out under the
			// canvas. The child is parented without keeping its world position.
			child.AddComponent<RectTransform>();
			child.transform.SetParent(_parent, false);
			// GetComponent comes first, so asking for RectTransform returns the one just added
			// instead of adding a second.
			return child.GetComponent<T>() ?? child.AddComponent<T>();
		}
	}
}
