using System.Collections.Generic;
using CryingSuns.UI;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

namespace CryingSuns.Tests.Start
{
	[Collection("Engine")]
	public class RootSceneTests
	{
		// The persistent root scene and the start disclaimer's scene, as host/Program.cs builds them.
		private static PlayMakerFSM BuildRootScene()
		{
			Engine.SceneBuilders[SceneName.StartDisclaimer.ToString()] = BuildStartDisclaimer;
			GameObject root = new GameObject("RootScene");
			root.SetActive(false);
			Engine.SetSerialized(root.AddComponent<ConfigurationHolder>(), "gameConfig", Resources.Load<Configuration>("Configuration"));
			PlayMakerFSM fsm = root.AddComponent<PlayMakerFSM>();
			root.AddComponent<RunSeedConfig>();
			RootScene rootScene = root.AddComponent<RootScene>();
			LoadingController loading = NewObject("LoadingController", root.transform).AddComponent<LoadingController>();
			foreach (string group in new[] { "endChapterOverlay", "endChapterTexts", "buttonsPanel", "nextSectorOverlay", "nextSectorTexts", "loadingGroupManager" })
			{
				Engine.SetSerialized(loading, group, NewObject(group, loading.transform).AddComponent<UIGroupManager>());
			}
			foreach (string text in new[] { "endChapterText", "nextSectorText", "chapterText", "chapterTitle", "loadingMessage" })
			{
				GameObject textObject = NewObject(text, loading.transform);
				textObject.AddComponent<CanvasGroup>();
				Engine.SetSerialized(loading, text, textObject.AddComponent<TextMeshProUGUI>());
			}
			Engine.SetSerialized(loading, "loadingImage", NewObject("loadingImage", loading.transform).AddComponent<UnityEngine.UI.RawImage>());
			Engine.SetSerialized(rootScene, "loadingController", loading);
			root.SetActive(true);
			return fsm;
		}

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

		[Fact]
		public void TheGameStartsOnTheDisclaimerThenReachesTheMainMenu()
		{
			Engine.Reset();
			GameState.CleanSaveState();
			PlayMakerFSM fsm = BuildRootScene();
			Engine.Start(typeof(RootScene).Assembly);

			List<string> loaded = new List<string>();
			UnityAction<Scene, LoadSceneMode> onLoaded = (_scene, _mode) => loaded.Add(_scene.name);
			SceneManager.sceneLoaded += onLoaded;
			try
			{
				Engine.Step();
				Assert.Equal("StartDisclaimer", fsm.ActiveStateName);
				Engine.Run(5);
			}
			finally
			{
				SceneManager.sceneLoaded -= onLoaded;
			}

			Assert.Equal(new[] { "StartDisclaimer", "Menu" }, loaded);
			Assert.Equal("Menu", fsm.ActiveStateName);
			Assert.True(SceneManager.GetSceneByName("Menu").isLoaded);
			Assert.False(SceneManager.GetSceneByName("StartDisclaimer").isLoaded);
		}
	

		[Fact]
		public void EndingARunGoesThroughTheReloadingScreenToANewRunOrToTheMainMenu()
		{
			Engine.Reset();
			GameState.CleanSaveState();
			PlayMakerFSM fsm = BuildRootScene();
			Engine.Run(5);
			Assert.Equal("Menu", fsm.ActiveStateName);

			RootScene.EndRunAndRestart(RunState.GameOverType.defeat, true);
			Engine.Step();

			Assert.Equal("ReloadingScreen", fsm.ActiveStateName);
			Assert.Equal(ReloadingStrategy.SkipIntro, ReloadingScreenController.reloadingStrategy);
			Assert.Equal(RunState.GameOverType.defeat, GameState.gameOverType);

			fsm.SendEvent("returnToMenu");
			Engine.Run(3);
			RootScene.EndRunAndMainMenu(RunState.GameOverType.returnToMenu);
			Engine.Step();

			Assert.Equal("ReloadingScreen", fsm.ActiveStateName);
			Assert.Equal(ReloadingStrategy.ReturnToMenu, ReloadingScreenController.reloadingStrategy);
			Assert.Equal(RunState.GameOverType.returnToMenu, GameState.gameOverType);
		}

		[Fact]
		public void WithoutTheRootSceneTheGameRunsConfinedAndItsCallsReturnAtOnce()
		{
			Engine.Reset();
			bool shown = false;
			bool hidden = false;

			Assert.True(RootScene.GameInConfinedMode);
			RootScene.ShowBlackScreen(1f, () => shown = true);
			RootScene.HideBlackScreen(() => hidden = true);
			RootScene.TriggerEvent("gameStart");
			RootScene.TryShowDataDisclaimer();

			Assert.True(shown);
			Assert.True(hidden);
			Assert.False(RootScene.MenuIsOpen());
		}
	}
}
