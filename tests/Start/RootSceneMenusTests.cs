/*
 * Drives the whole game through its root scene in the engine shared by the "Engine" collection,
 * which xUnit runs one test at a time. The tests cover the data disclaimer shown once across
 * restarts, the Escape game menu during a run, and that menu staying off on the main menu or while
 * loading. They also cover restart from that menu, chapter rewards, the scrapper unlock and
 * options kept through PlayerPrefs over a quit. Each test starts a run or menu with the Scenes
 * helpers, sends keys or clicks, and steps frames until a condition holds. It then asserts on the
 * root FSM's active state, UI group states and globals such as Time.timeScale. Teardown sits in
 * finally blocks so scene builders, registered scenes and prefs do not carry into the next test.
 */
using CryingSuns.Customization;
using CryingSuns.PlayerStatus;
using CryingSuns.Tests.Content;
using CryingSuns.Tests.NewGame;
using CryingSuns.UI;
using CryingSuns.UITools;
using Galaxy.Api;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace CryingSuns.Tests.Start
{
	// The root scene's game menu, options menu and data disclaimer, as the host builds them, reached from the game's scenes.
	[Collection("Engine")]
	public class RootSceneMenusTests
	{
		/// <summary>
		/// Finds a component of type T by object name under RootScene.Instance, where the menus and
		/// overlays these tests check are looked up.
		/// </summary>
		private static T Root<T>(string _name) where T : Component
		{
			return Scenes.Find<T>(RootScene.Instance, _name);
		}

		// A new run started from the main menu over the command center's whole scene, stepped until its loading is over (the sector's
		// overlay gone, the command center on the star map); returns the root FSM.
		private static PlayMakerFSM StartNewRunToTheStarMap()
		{
			// Callers pair this registration with CommandCenterScene.Leave in their finally
			// blocks.
			CommandCenterScene.Register();
			PlayMakerFSM root = Scenes.StartNewRun();
			// Both conditions matter: a hidden sector overlay marks the end of loading, and
			// MainScene being Navigation puts the command center on the star map. The assert fails
			// if RunUntil reports that they never came to hold.
			Assert.True(Scenes.RunUntil(() => Root<UIGroupManager>("nextSectorOverlay").State == UIGroupManagerState.hidden && GameState.MainScene == SceneName.Navigation));
			return root;
		}

		[Fact]
		public void TheMainMenuShowsTheDataDisclaimerOnceThenNeverAgainEvenAfterARestart()
		{
			// Resets the engine and deletes the disclaimer-seen key, saved at once, so the
			// disclaimer is due on this first menu whatever earlier tests stored.
			Engine.Reset();
			PlayerPrefs.DeleteKey(PlayerPrefsTools.PLAYER_PREFS_DISCLAIMER_SEEN);
			PlayerPrefs.Save();
			try
			{
				Scenes.StartAtMenu();
				Scenes.ShowMenu();
				UIGroupManager disclaimer = Root<UIGroupManager>("DataDisclaimer");
				Assert.True(Scenes.RunUntil(() => disclaimer.State == UIGroupManagerState.shown));
				// The close button dismisses the disclaimer; the restart below checks that this
				// dismissal lasts.
				Scenes.Events.Click(Root<Button>("closeButton").gameObject);
				Assert.True(Scenes.RunUntil(() => disclaimer.State == UIGroupManagerState.hidden));

				Scenes.Restart();
				Scenes.ShowMenu();
				// After the restart, 60 frames give the disclaimer time to show if it were going
				// to; it must still be hidden.
				Engine.Run(60);
				Assert.Equal(UIGroupManagerState.hidden, Root<UIGroupManager>("DataDisclaimer").State);
			}
			finally
			{
				Scenes.Leave();
			}
		}

		[Fact]
		public void EscapeOpensTheGameMenuDuringARunItsMainMenuKeyReturnsToTheMainMenuWhereTheGameMenuIsOff()
		{
			try
			{
				PlayMakerFSM root = StartNewRunToTheStarMap();
				// Leaving for the main menu may pass through the reloading screen, so this builder
				// supplies one made of just a ReloadingScreenController; the finally block removes
				// it.
				Engine.SceneBuilders[SceneName.ReloadingScreen.ToString()] = _scene => new GameObject("ReloadingScreen").AddComponent<ReloadingScreenController>();
				Input.TapKey(KeyCode.Escape);
				Engine.Run(40);
				Assert.True(RootScene.MenuIsOpen());
				// An open game menu pauses the game with timeScale 0.
				Assert.Equal(0f, Time.timeScale);

				// M is the game menu's main-menu key. The root FSM reaching "Menu" with the menu
				// built, the game menu closed and the command center scene unloaded together show
				// that the run was left.
				Input.TapKey(KeyCode.M);
				Assert.True(Scenes.RunUntil(() => root.ActiveStateName == "Menu" && Scenes.Menu != null));
				Assert.False(RootScene.MenuIsOpen());
				Assert.False(SceneManager.GetSceneByName(SceneName.CommandCenter.ToString()).isLoaded);

				// the run continued, then left from the defeat screen for the main menu: there the game menu is off too
				Scenes.ShowMenu();
				// Continue resumes the run into the command center, so the defeat below ends a
				// live run and sends it back to the main menu.
				Scenes.Events.Click(Scenes.Find<Button>(Scenes.Menu, "ContinueButton").gameObject);
				Assert.True(Scenes.RunUntil(() => root.ActiveStateName == "CommandCenter"));
				RootScene.EndRunAndMainMenu(RunState.GameOverType.defeat);
				Assert.True(Scenes.RunUntil(() => root.ActiveStateName == "Menu" && Scenes.Menu != null));
				// On the main menu, Escape must leave the game menu closed.
				Input.TapKey(KeyCode.Escape);
				Engine.Run(40);
				Assert.False(RootScene.MenuIsOpen());
			}
			finally
			{
				Engine.SceneBuilders.Remove(SceneName.ReloadingScreen.ToString());
				CommandCenterScene.Leave();
				Scenes.Leave();
			}
		}

		// Escape then M while the loading screen of a new run is up: the game menu does not answer; once the command center has
		// started, Escape opens it.
		[Fact]
		public void TheGameMenuAnswersOnlyOnceTheLoadingIsOver()
		{
			try
			{
				CommandCenterScene.Register();
				Scenes.StartNewRun();
				// (the loading screen gives way to the sector's overlay, still up)
				UIGroupManager overlay = Root<UIGroupManager>("nextSectorOverlay");
				Assert.NotEqual(UIGroupManagerState.hidden, overlay.State);
				// Escape during loading must not open the menu. M is pressed as well, and the run
				// still reaching the star map afterwards shows it did not leave for the main menu.
				Input.TapKey(KeyCode.Escape);
				Engine.Run(40);
				Assert.False(RootScene.MenuIsOpen());
				Input.TapKey(KeyCode.M);
				Assert.True(Scenes.RunUntil(() => overlay.State == UIGroupManagerState.hidden && GameState.MainScene == SceneName.Navigation));

				Input.TapKey(KeyCode.Escape);
				Engine.Run(40);
				Assert.True(RootScene.MenuIsOpen());
			}
			finally
			{
				CommandCenterScene.Leave();
				Scenes.Leave();
			}
		}

		[Fact]
		public void AChapterWonOnHardGivesItsBadgeForTheRunsBattleshipUpToGalaxy()
		{
			try
			{
				// Hard difficulty, so the badge recorded for the chapter must be at level Hard.
				Scenes.StartNewRun(Difficulty.Hard);
				string battleship = GameState.PlayerState.Battleship.BattleShipId;

				RootScene.EndCurrentChapter(true);
				Engine.Run(60);

				AchievementsModel achievements = GameState.CurrentSaveState.AchievementsModel;
				Assert.Equal(Difficulty.Hard, achievements.GetChapterBadgeCompletionLevel(1, battleship));
				// Winning chapter 1 moves the save on to chapter 2.
				Assert.Equal(2, GameState.CurrentSaveState.ChapterNumber);
				bool onGalaxy = false;
				uint unlockTime = 0;
				// The Galaxy achievement id drops the battleship id's first seven characters; for
				// example, "player-scrapper" gives "achievement_win_chapter_1_scrapper_hard".
				GalaxyInstance.Stats().GetAchievement("achievement_win_chapter_1_" + battleship.Substring(7) + "_hard", ref onGalaxy, ref unlockTime);
				Assert.True(onGalaxy);
			}
			finally
			{
				Scenes.Leave();
			}
		}

		[Fact]
		public void TheGameMenusRestartAsksThenEndsTheRunAndStartsANewOne()
		{
			try
			{
				PlayMakerFSM root = StartNewRunToTheStarMap();
				RunState run = GameState.CurrentRunState;
				Engine.SceneBuilders[SceneName.ReloadingScreen.ToString()] = _scene => new GameObject("ReloadingScreen").AddComponent<ReloadingScreenController>();
				Input.TapKey(KeyCode.Escape);
				Engine.Run(40);
				Scenes.Events.Click(Root<GenericButton>("restartButton").gameObject);

				// Restart asks for confirmation; Scenes.Answer(true) accepts it and must succeed.
				Assert.True(Scenes.Answer(true));
				Assert.True(Scenes.RunUntil(() => root.ActiveStateName == "RunCustomization" && Scenes.Customization != null));
				// A different RunState and a timeScale back at 1 show that the old run ended and
				// the game menu's pause was lifted.
				Assert.NotSame(run, GameState.CurrentRunState);
				Assert.Equal(1f, Time.timeScale);
			}
			finally
			{
				Engine.SceneBuilders.Remove(SceneName.ReloadingScreen.ToString());
				CommandCenterScene.Leave();
				Scenes.Leave();
			}
		}

		[Fact]
		public void AWonFirstChapterUnlocksTheScrapperInTheRunCustomization()
		{
			try
			{
				Scenes.StartNewRun();
				RootScene.EndCurrentChapter(true);
				// Stepping 60 frames lets the chapter win settle before the restart that checks
				// its unlock.
				Engine.Run(60);

				PlayMakerFSM root = Scenes.Restart();
				Scenes.ShowMenu();
				Scenes.Events.Click(Scenes.Find<GenericButton>(Scenes.Menu, "NewGameButton").gameObject);
				Assert.True(Scenes.Answer(true));
				Assert.True(Scenes.RunUntil(() => root.ActiveStateName == "RunCustomization" && Scenes.Customization != null));
				// The customization screen gets 120 frames before its scrapper button is clicked.
				Engine.Run(120);
				Scenes.Events.Click(Scenes.Find<BattleshipButtonUI>(Scenes.Customization, "player-scrapper").gameObject);
				// The click only changes the player's battleship if the scrapper is unlocked.
				Assert.Equal("player-scrapper", GameState.PlayerState.Battleship.BattleShipId);
			}
			finally
			{
				Scenes.Leave();
			}
		}

		[Fact]
		public void VolumesResolutionAndFrameLimitSetInTheOptionsAreKeptWhenTheGameQuitsAndAppliedWhenItStartsAgain()
		{
			Engine.Reset();
			// Clears the UX prefs so the options start from defaults; the finally block clears
			// them again so none of these values remain.
			PlayerPrefsTools.DeleteUXRelatedPrefs();
			PlayerPrefs.Save();
			try
			{
				Scenes.StartAtMenu();
				Scenes.Menu.OnOptionsButtonClicked();
				Root<Slider>("musicSlider").value = 0.25f;
				Root<Slider>("soundSlider").value = 0.5f;
				Root<Toggle>("soundToggle").isOn = false;
				TMP_Dropdown resolutions = Root<TMP_Dropdown>("resolutionDropdown");
				// Selects the option labelled "1600 x 900"; FindIndex gives -1 if no option has
				// that label.
				resolutions.value = resolutions.options.FindIndex(_option => _option.text == "1600 x 900");
				// The frame limiter's option indexes follow
				// PlayerPrefsTools.fpsLimiterAcceptableValues, so the index of 30 selects a 30 fps
				// limit.
				Root<TMP_Dropdown>("fpsLimiterDropdown").value = System.Array.IndexOf(PlayerPrefsTools.fpsLimiterAcceptableValues, 30);
				Engine.Run(40);
				Input.TapKey(KeyCode.Escape);
				Engine.Run(2);
				Scenes.Menu.OnQuitButtonClicked();
				Assert.True(Scenes.RunUntil(() => Application.QuitRequested));

				// a new process: the sound engine and the window start at their defaults
				AkSoundEngine.SetRTPCValue("Music_Volume", 1f);
				AkSoundEngine.SetRTPCValue("SFX_Volume", 1f);
				// Resolution and frame rate are set away from the chosen values, so the asserts
				// below pass only if the restart applies the saved ones.
				Screen.SetResolution(3840, 2160, true);
				Application.targetFrameRate = -1;
				Scenes.Restart();

				Assert.Equal(0.25f, AkSoundEngine.RTPCValues["Music_Volume"]);
				// SFX volume is 0 rather than the slider's 0.5 because the sound toggle was turned
				// off.
				Assert.Equal(0f, AkSoundEngine.RTPCValues["SFX_Volume"]);
				Assert.Equal(1600, Screen.width);
				Assert.Equal(900, Screen.height);
				Assert.Equal(30, Application.targetFrameRate);
			}
			finally
			{
				PlayerPrefsTools.DeleteUXRelatedPrefs();
				PlayerPrefs.Save();
				Scenes.Leave();
			}
		}
	}
}
