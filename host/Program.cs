// The start: does Unity's part for the game. It builds the persistent root scene in code from the game's own classes
// (RootScene with its FSM and music manager, ConfigurationHolder with the game's Configuration, LoadingController, the game
// and options menus, the data disclaimer, the GOG Galaxy connector, the confirm panel), runs the [RuntimeInitializeOnLoadMethod] hooks, then
// steps frames until the game shows its first screen, the main menu, and quits.
using System;
using CryingSuns;
using CryingSuns.PlatformConnectors;
using CryingSuns.UI;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CryingSuns.Host
{
	public static class Program
	{
		private const int MAX_FRAMES = 60 * 30;
		private const string FIRST_SCREEN = "Menu";

		public static int Main()
		{
			PlayMakerFSM rootFsm = BuildRootScene();
			Engine.Start(typeof(RootScene).Assembly);

			int frame = 0;
			string state = null;
			while (frame < MAX_FRAMES && !(rootFsm.ActiveStateName == FIRST_SCREEN && SceneManager.GetSceneByName(FIRST_SCREEN).isLoaded))
			{
				Engine.Step();
				frame++;
				if (rootFsm.ActiveStateName != state)
				{
					state = rootFsm.ActiveStateName;
					Console.WriteLine("frame " + frame + ": root scene's state " + state);
				}
			}

			bool reached = rootFsm.ActiveStateName == FIRST_SCREEN;
			Console.WriteLine(reached
				? "The game reached its first screen (" + FIRST_SCREEN + ") after " + frame + " frames."
				: "The game did not reach its first screen in " + frame + " frames; it stands in " + rootFsm.ActiveStateName + ".");
			Application.Quit();
			return reached ? 0 : 1;
		}

		// The root scene as its Unity scene holds it: the game's root with its FSM, configuration, loading screen, menus, data
		// disclaimer and GOG Galaxy connector, and the confirm panel's canvas; the start disclaimer's scene is built when the root FSM loads it. The tests
		// start the game through it too.
		public static PlayMakerFSM BuildRootScene()
		{
			Engine.SceneBuilders[SceneName.StartDisclaimer.ToString()] = BuildStartDisclaimer;
			GameObject root = new GameObject("RootScene");
			root.SetActive(false);

			ConfigurationHolder configurationHolder = root.AddComponent<ConfigurationHolder>();
			Engine.SetSerialized(configurationHolder, "gameConfig", Resources.Load<Configuration>("Configuration"));
			PlayMakerFSM fsm = root.AddComponent<PlayMakerFSM>();
			root.AddComponent<RunSeedConfig>();
			root.AddComponent<MusicManagerBehaviour>();
			RootScene rootScene = root.AddComponent<RootScene>();
			Engine.SetSerialized(rootScene, "loadingController", BuildLoadingController(root.transform));
			Engine.SetSerialized(rootScene, "gameMenu", BuildGameMenu(root.transform));
			Engine.SetSerialized(rootScene, "gameOptionsMenu", BuildGameOptionsMenu(root.transform));
			Engine.SetSerialized(rootScene, "dataDisclaimer", BuildDataDisclaimer(root.transform));
			NewObject("GOGGalaxyConnector", root.transform).AddComponent<GOGGalaxyConnector>();
			BuildConfirmPanel();

			root.SetActive(true);
			return fsm;
		}

		// The confirm panel under its own canvas, hidden until asked: its title, message and icon, and its two buttons that answer it.
		private static void BuildConfirmPanel()
		{
			GameObject canvas = NewObject("ConfirmCanvas", null);
			canvas.SetActive(false);
			canvas.AddComponent<Canvas>();
			canvas.AddComponent<GraphicRaycaster>();
			ConfirmPanel panel = NewObject("ConfirmPanel", canvas.transform).AddComponent<ConfirmPanel>();
			Part<TextMeshProUGUI>(panel, "titleText");
			Part<TextMeshProUGUI>(panel, "panelText");
			Part<Image>(panel, "confirmImage");
			Button confirm = NewObject("confirmButton", panel.transform).AddComponent<Button>();
			confirm.onClick.AddListener(() => panel.ButtonCallbackAnswered(true));
			Engine.SetSerialized(panel, "confirmButtonText", NewObject("confirmButtonText", confirm.transform).AddComponent<TextMeshProUGUI>());
			Button dismiss = Part<Button>(panel, "dismissButton");
			dismiss.onClick.AddListener(() => panel.ButtonCallbackAnswered(false));
			Engine.SetSerialized(panel, "dismissButtonText", NewObject("dismissButtonText", dismiss.transform).AddComponent<TextMeshProUGUI>());
			canvas.SetActive(true);
		}

		private static LoadingController BuildLoadingController(Transform _parent)
		{
			GameObject loading = NewObject("LoadingController", _parent);
			LoadingController controller = loading.AddComponent<LoadingController>();
			foreach (string group in new[] { "endChapterOverlay", "endChapterTexts", "buttonsPanel", "nextSectorOverlay", "nextSectorTexts", "loadingGroupManager" })
			{
				Engine.SetSerialized(controller, group, NewObject(group, loading.transform).AddComponent<UIGroupManager>());
			}
			foreach (string text in new[] { "endChapterText", "nextSectorText", "chapterText", "chapterTitle", "loadingMessage" })
			{
				GameObject textObject = NewObject(text, loading.transform);
				textObject.AddComponent<CanvasGroup>();
				Engine.SetSerialized(controller, text, textObject.AddComponent<TextMeshProUGUI>());
			}
			Engine.SetSerialized(controller, "loadingImage", NewObject("loadingImage", loading.transform).AddComponent<UnityEngine.UI.RawImage>());
			return controller;
		}

		// The in-game menu: its panel with its restart button, the menu button that opens it, the run's summary, the texts it fills.
		private static GameMenu BuildGameMenu(Transform _parent)
		{
			GameMenu menu = NewObject("GameMenu", _parent).AddComponent<GameMenu>();
			Part<UIGroupManager>(menu, "panelMenu").gameObject.SetActive(false);
			Part<UIGroupManager>(menu, "buttonsPanel");
			Part<GenericButton>(menu, "restartButton").onClick.AddListener(menu.Restart);
			Part<TextMeshProUGUI>(menu, "difficultyText");
			Part<TextMeshProUGUI>(menu, "versionID");
			MenuButtonController menuButton = Part<MenuButtonController>(menu, "menuButton");
			menuButton.gameObject.AddComponent<Image>();
			Button button = Part<Button>(menuButton, "menuButton");
			button.gameObject.AddComponent<Image>();
			button.onClick.AddListener(menu.Show);
			foreach (string anchor in new[] { "hiddenAnchor", "shownAnchor" })
			{
				Engine.SetSerialized(menuButton, anchor, NewObject(anchor, menuButton.transform).transform);
			}
			MenuRunStateUI runState = Part<MenuRunStateUI>(menu, "menuRunStateUI");
			Part<CanvasGroup>(runState, "runStateUIContainer");
			foreach (string text in new[] { "chapterText", "factionText", "sectorText", "systemNameText", "difficultyText" })
			{
				Part<TextMeshProUGUI>(runState, text);
			}
			return menu;
		}

		// The options menu: its panel and overlay, and each control wired to the menu's handler of its changes.
		private static GameOptionsMenu BuildGameOptionsMenu(Transform _parent)
		{
			GameOptionsMenu options = NewObject("GameOptionsMenu", _parent).AddComponent<GameOptionsMenu>();
			Part<UIGroupManager>(options, "panelMenu");
			Part<Image>(options, "overlayImage");
			Part<Button>(options, "optoutButton");
			Part<GenericButton>(options, "resetAllData").onClick.AddListener(options.OnResetPlayerSaveButtonClicked);
			foreach (string container in new[] { "extraTextContainer", "idahoEmperorSkinContainer" })
			{
				Engine.SetSerialized(options, container, NewObject(container, options.transform));
			}
			Engine.SetSerialized(options, "extraSectionItems", new GameObject[0]);
			foreach ((string toggle, UnityAction<bool> changed) in new (string, UnityAction<bool>)[] {
				("hideExtraTextsToggle", options.OnHideExtraTextsToggle), ("idahoEmperorSkin", options.OnSkinIdahoEmperorToggle),
				("fullscreenToggle", options.ToggleFullscreenMode), ("rimToggle", options.ToggleRim), ("soundToggle", options.ToggleSound),
				("musicToggle", options.ToggleMusic), ("typewritingToggle", options.ToggleTypewriting) })
			{
				Part<Toggle>(options, toggle).onValueChanged.AddListener(changed);
			}
			Part<Slider>(options, "soundSlider").onValueChanged.AddListener(options.OnSoundVolumeChanged);
			Part<Slider>(options, "musicSlider").onValueChanged.AddListener(options.OnMusicVolumeChanged);
			foreach ((string dropdown, UnityAction<int> changed) in new (string, UnityAction<int>)[] {
				("languageDropdown", options.OnLanguageChangedCB), ("fpsLimiterDropdown", options.OnFPSLimiterDropdownValueChanged),
				("aspectRatioDropdown", options.OnAspectRatioDropdownValueChanged), ("resolutionDropdown", options.OnResolutionDropdownValueChanged) })
			{
				Part<TMP_Dropdown>(options, dropdown).onValueChanged.AddListener(changed);
			}
			return options;
		}

		// The data disclaimer, hidden until shown, with the button that closes it.
		private static UIGroupManager BuildDataDisclaimer(Transform _parent)
		{
			GameObject disclaimer = NewObject("DataDisclaimer", _parent);
			UIGroupManager group = disclaimer.AddComponent<UIGroupManager>();
			NewObject("closeButton", disclaimer.transform).AddComponent<Button>().onClick.AddListener(() => group.Hide());
			disclaimer.SetActive(false);
			return group;
		}

		// The start disclaimer's scene: its controller over a black screen and the disclaimer's text.
		private static void BuildStartDisclaimer(Scene _scene)
		{
			GameObject disclaimer = new GameObject("StartDisclaimer");
			disclaimer.SetActive(false);
			StartDisclaimerController controller = disclaimer.AddComponent<StartDisclaimerController>();
			Engine.SetSerialized(controller, "blackScreen", NewObject("blackScreen", disclaimer.transform).AddComponent<UIGroupManager>());
			Engine.SetSerialized(controller, "disclaimerText", NewObject("disclaimerText", disclaimer.transform).AddComponent<TextMeshProUGUI>());
			disclaimer.SetActive(true);
		}

		// A part of a controller: a child object holding the component, set on the controller's field of that name.
		private static T Part<T>(Component _owner, string _field) where T : Component
		{
			T part = NewObject(_field, _owner.transform).AddComponent<T>();
			Engine.SetSerialized(_owner, _field, part);
			return part;
		}

		private static GameObject NewObject(string _name, Transform _parent)
		{
			GameObject child = new GameObject(_name);
			child.AddComponent<RectTransform>();
			child.transform.SetParent(_parent, false);
			return child;
		}
	}
}
