using System.Collections.Generic;
using CryingSuns.Credits;
using CryingSuns.Host;
using CryingSuns.Tests.NewGame;
using CryingSuns.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace CryingSuns.Tests.Start
{
	/// <summary>
	/// Tests in one xUnit collection never run in parallel, which these need because Engine,
	/// GameState and SceneManager state is static and shared.
	/// </summary>
	[Collection("Engine")]
	public class RootSceneTests
	{
		[Fact]
		public void TheGameStartsOnTheDisclaimerThenReachesTheMainMenu()
		{
			Engine.Reset();
			GameState.CleanSaveState();
			PlayMakerFSM fsm = Program.BuildRootScene();
			Engine.Start(typeof(RootScene).Assembly);

			List<string> loaded = new List<string>();
			UnityAction<Scene, LoadSceneMode> onLoaded = (_scene, _mode) => loaded.Add(_scene.name);
			// sceneLoaded is a static event, so the handler is removed in the finally block to
			// keep it from recording loads in later tests.
			SceneManager.sceneLoaded += onLoaded;
			try
			{
				// A single step must already enter the disclaimer state.
				Engine.Step();
				Assert.Equal("StartDisclaimer", fsm.ActiveStateName);
				Engine.Run(5);
			}
			finally
			{
				SceneManager.sceneLoaded -= onLoaded;
			}

			// The order of loads is checked as well as the set: the disclaimer comes first, and
			// the menu is the only other scene loaded.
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
			PlayMakerFSM fsm = Program.BuildRootScene();
			Engine.Run(5);
			Assert.Equal("Menu", fsm.ActiveStateName);

			// With true, the reloading strategy must be SkipIntro, and the game-over type is kept
			// as given.
			RootScene.EndRunAndRestart(RunState.GameOverType.defeat, true);
			Engine.Step();

			Assert.Equal("ReloadingScreen", fsm.ActiveStateName);
			Assert.Equal(ReloadingStrategy.SkipIntro, ReloadingScreenController.reloadingStrategy);
			Assert.Equal(RunState.GameOverType.defeat, GameState.gameOverType);

			// Leave ReloadingScreen first; otherwise the state check after the second call would
			// hold from the first call alone.
			fsm.SendEvent("returnToMenu");
			Engine.Run(3);
			RootScene.EndRunAndMainMenu(RunState.GameOverType.returnToMenu);
			Engine.Step();

			Assert.Equal("ReloadingScreen", fsm.ActiveStateName);
			Assert.Equal(ReloadingStrategy.ReturnToMenu, ReloadingScreenController.reloadingStrategy);
			Assert.Equal(RunState.GameOverType.returnToMenu, GameState.gameOverType);
		}

		[Fact]
		public void AfterTheCreditsAreSkippedOnlyTheMainMenuIsLoaded()
		{
			// Stub scene builders are registered before the menu starts and removed in the finally
			// block, so later tests never see them.
			Engine.SceneBuilders[SceneName.Credits.ToString()] = BuildCredits;
			Engine.SceneBuilders[SceneName.ReloadingScreen.ToString()] = _scene => new GameObject("ReloadingScreen").AddComponent<ReloadingScreenController>();
			try
			{
				PlayMakerFSM fsm = Scenes.StartAtMenu();
				Scenes.ShowMenu();
				Scenes.Menu.OnCreditsButtonClicked();
				Assert.True(Scenes.RunUntil(() => SceneManager.GetSceneByName(SceneName.Credits.ToString()).isLoaded));

				Object.FindObjectOfType<CreditSceneController>().OnSkipCreditsClicked();
				Assert.True(Scenes.RunUntil(() => fsm.ActiveStateName == "Menu" && Scenes.Menu != null));
				// One more frame, so unloads started alongside the menu have run before the loaded
				// scenes are checked.
				Engine.Step();

				Assert.True(SceneManager.GetSceneByName(SceneName.Menu.ToString()).isLoaded);
				Assert.False(SceneManager.GetSceneByName(SceneName.Credits.ToString()).isLoaded);
				// The reloading screen may be used on the way back, but it must not stay loaded.
				Assert.False(SceneManager.GetSceneByName(SceneName.ReloadingScreen.ToString()).isLoaded);
			}
			finally
			{
				Engine.SceneBuilders.Remove(SceneName.Credits.ToString());
				Engine.SceneBuilders.Remove(SceneName.ReloadingScreen.ToString());
				Scenes.Leave();
			}
		}

		// The credits' scene: its controller over the scrolled credits, with the fast-forward and skip buttons.
		private static void BuildCredits(Scene _scene)
		{
			GameObject credits = new GameObject("Credits");
			// The object stays inactive while its fields are set, so the controller's Awake and
			// OnEnable run only once everything is wired.
			credits.SetActive(false);
			CreditSceneController controller = credits.AddComponent<CreditSceneController>();
			ScrollRect scrollView = new GameObject("creditsScrollView").AddComponent<ScrollRect>();
			scrollView.transform.SetParent(credits.transform, false);
			Engine.SetSerialized(controller, "creditsScrollView", scrollView);
			Engine.SetSerialized(controller, "creditsContent", new GameObject("creditsContent").AddComponent<RectTransform>());
			Engine.SetSerialized(controller, "fastForwardbutton", new GameObject("fastForward").AddComponent<GenericButton>());
			credits.SetActive(true);
		}

		[Fact]
		public void WithoutTheRootSceneTheGameRunsConfinedAndItsCallsReturnAtOnce()
		{
			// No root scene is built, so the game runs confined.
			Engine.Reset();
			bool shown = false;
			bool hidden = false;

			Assert.True(RootScene.GameInConfinedMode);
			RootScene.ShowBlackScreen(1f, () => shown = true);
			RootScene.HideBlackScreen(() => hidden = true);
			RootScene.TriggerEvent("gameStart");
			RootScene.TryShowDataDisclaimer();

			// No frame is stepped, so the callbacks must have run synchronously inside the calls.
			Assert.True(shown);
			Assert.True(hidden);
			Assert.False(RootScene.MenuIsOpen());
		}
	}
}
