using CryingSuns.Host;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace CryingSuns.Tests.Start
{
	// The root scene's menus, data disclaimer and options, as the host builds them.
	[Collection("Engine")]
	public class RootSceneMenusTests
	{
		private static PlayMakerFSM StartTheGame()
		{
			Engine.Reset();
			GameState.CleanSaveState();
			PlayMakerFSM fsm = Program.BuildRootScene();
			Engine.Start(typeof(RootScene).Assembly);
			Engine.Run(5);
			return fsm;
		}

		// A part of the root scene, by its object's name.
		private static T Find<T>(string _name) where T : Component
		{
			return System.Array.Find(RootScene.Instance.GetComponentsInChildren<T>(true), _part => _part.name == _name);
		}

		[Fact]
		public void TheDataDisclaimerShowsOnceThenNeverAgainEvenAfterARestart()
		{
			Engine.Reset();
			PlayerPrefs.DeleteKey(PlayerPrefsTools.PLAYER_PREFS_DISCLAIMER_SEEN);
			PlayerPrefs.Save();
			StartTheGame();
			UIGroupManager disclaimer = Find<UIGroupManager>("DataDisclaimer");

			RootScene.TryShowDataDisclaimer();
			Engine.Run(40);
			Assert.Equal(UIGroupManagerState.shown, disclaimer.State);
			Find<Button>("closeButton").onClick.Invoke();
			Engine.Run(40);
			RootScene.TryShowDataDisclaimer();
			Assert.Equal(UIGroupManagerState.hidden, disclaimer.State);

			StartTheGame();
			RootScene.TryShowDataDisclaimer();
			Assert.Equal(UIGroupManagerState.hidden, Find<UIGroupManager>("DataDisclaimer").State);
		}

		[Fact]
		public void EscapeOpensTheGameMenuOnlyDuringARunAndItsMainMenuKeyReturnsToTheMainMenu()
		{
			PlayMakerFSM fsm = StartTheGame();
			Engine.SceneBuilders[SceneName.ReloadingScreen.ToString()] = _scene => new GameObject("ReloadingScreen").AddComponent<ReloadingScreenController>();
			try
			{
				Input.TapKey(KeyCode.Escape);
				Engine.Run(2);
				Assert.False(RootScene.MenuIsOpen());

				RootScene.ContinueRunAndLoadScenes();
				Engine.Step();
				Input.TapKey(KeyCode.Escape);
				Engine.Run(40);
				Assert.True(RootScene.MenuIsOpen());
				Assert.Equal(0f, Time.timeScale);

				Input.TapKey(KeyCode.M);
				Engine.Run(120);
				Assert.False(RootScene.MenuIsOpen());
				Assert.Equal("Menu", fsm.ActiveStateName);
				Assert.False(SceneManager.GetSceneByName(SceneName.CommandCenter.ToString()).isLoaded);

				// back in the main menu from the defeat screen: the game menu is off too
				RootScene.ContinueRunAndLoadScenes();
				Engine.Step();
				RootScene.EndRunAndMainMenu(RunState.GameOverType.defeat);
				Engine.Run(5);
				Assert.Equal("Menu", fsm.ActiveStateName);
				Input.TapKey(KeyCode.Escape);
				Engine.Run(2);
				Assert.False(RootScene.MenuIsOpen());
			}
			finally
			{
				Engine.SceneBuilders.Remove(SceneName.ReloadingScreen.ToString());
			}
		}

		[Fact]
		public void VolumesAndResolutionSetInTheOptionsAndQuitAreAppliedWhenTheGameStartsAgain()
		{
			Engine.Reset();
			PlayerPrefsTools.DeleteUXRelatedPrefs();
			PlayerPrefs.Save();
			StartTheGame();

			RootScene.OpenOptionsMenu();
			Find<Slider>("musicSlider").value = 0.25f;
			Find<Slider>("soundSlider").value = 0.5f;
			Find<Toggle>("soundToggle").isOn = false;
			TMP_Dropdown resolutions = Find<TMP_Dropdown>("resolutionDropdown");
			resolutions.value = resolutions.options.FindIndex(_option => _option.text == "1600 x 900");
			Application.Quit();

			// a new process: the sound engine and the window start at their defaults
			AkSoundEngine.SetRTPCValue("Music_Volume", 1f);
			AkSoundEngine.SetRTPCValue("SFX_Volume", 1f);
			Screen.SetResolution(3840, 2160, true);
			StartTheGame();

			Assert.Equal(0.25f, AkSoundEngine.RTPCValues["Music_Volume"]);
			Assert.Equal(0f, AkSoundEngine.RTPCValues["SFX_Volume"]);
			Assert.Equal(1600, Screen.width);
			Assert.Equal(900, Screen.height);
		}
	}
}
