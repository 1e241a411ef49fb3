// The start: does Unity's part for the game. It builds the persistent root scene in code from the game's own classes
// (RootScene with its FSM and music manager, ConfigurationHolder with the game's Configuration, LoadingController), runs the
// [RuntimeInitializeOnLoadMethod] hooks, then steps frames until the game shows its first screen, the main menu.
using System;
using CryingSuns;
using CryingSuns.UI;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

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
			return reached ? 0 : 1;
		}

		// The root scene as its Unity scene holds it: the game's root with its FSM, configuration and loading screen;
		// the start disclaimer's scene is built when the root FSM loads it. The tests start the game through it too.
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

			root.SetActive(true);
			return fsm;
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

		private static GameObject NewObject(string _name, Transform _parent)
		{
			GameObject child = new GameObject(_name);
			child.AddComponent<RectTransform>();
			child.transform.SetParent(_parent, false);
			return child;
		}
	}
}
