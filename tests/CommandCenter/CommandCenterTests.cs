/*
 * Plays the command center hub through its scene helpers. Each test starts a run and clicks
 * through its story dialog, then checks the star map, exploration, upgrade panel, officers or
 * ambiance against game state and translated texts. Every error, assert or exception logged during
 * a test is collected from Application.logMessageReceived, and AssertNoError then fails the test
 * with it. xUnit builds a new instance for each test and disposes it afterwards, which unhooks the
 * handler and leaves both scenes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Navigation;
using CryingSuns.PlayerStatus;
using CryingSuns.Rendering;
using CryingSuns.Space;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Tutorial;
using CryingSuns.UI;
using CryingSuns.UITools;
using CryingSuns.Tests.Content;
using CryingSuns.Tests.NewGame;
using TMPro;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.CommandCenter
{
	// The command center's hub as a player meets it, its scene built as Unity loads it, on a run started from the main menu.
	[Collection("Engine")]
	public class CommandCenterTests : IDisposable
	{
		/// <summary>
		/// Per-test list of logged problems, fresh for each test because each test has its own
		/// instance.
		/// </summary>
		private readonly List<string> errors = new List<string>();

		public CommandCenterTests()
		{
			// Subscribed for this test's lifetime only; Dispose removes it, so later tests don't
			// write here.
			Application.logMessageReceived += OnLog;
		}

		public void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			// The command center is left before the run's scenes, even after a failed test.
			CommandCenterScene.Leave();
			Scenes.Leave();
		}

		private void OnLog(string _message, string _stackTrace, LogType _type)
		{
			// Log and Warning are ignored; Error, Assert and Exception are recorded.
			if (_type != LogType.Log && _type != LogType.Warning)
			{
				// Only stack frames whose path holds /src/ or /stubs/ are kept, so a message
				// points at game or stub code.
				errors.Add(_type + ": " + _message + "\n" + string.Join("\n", Array.FindAll(_stackTrace.Split('\n'), _line => _line.Contains("/src/") || _line.Contains("/stubs/"))));
			}
		}

		// A new run from the main menu; _chapter: of a player who has reached that chapter (past the first one, the run is out of
		// the story's premises, whose first run keeps the star map's button locked until its first expedition). A first run
		// begins with the premise's story dialog, which the player clicks through.
		private CommandCenterScene Start(int _chapter = 1)
		{
			// A null from StartRun skips the dialog; otherwise dialogs are clicked until the save
			// leaves the story premises.
			bool started = CommandCenterScene.StartRun(_chapter) != null
				&& CommandCenterScene.Current.ClickDialogThrough(() => !GameState.CurrentSaveState.StoryProgression.IsInStoryPremises);
			// Logged errors are checked before the start result, so a failed start reports what
			// went wrong rather than just false.
			AssertNoError();
			Assert.True(started);
			return CommandCenterScene.Current;
		}

		private void AssertNoError()
		{
			Assert.True(errors.Count == 0, string.Join("\n", errors));
		}

		private static string Text(Component _root, string _name)
		{
			// The label is the first TMP_Text under the named child, counting inactive ones too.
			return Scenes.Find<Transform>(_root, _name).GetComponentInChildren<TMP_Text>(true).text;
		}

		[Fact]
		public void TheCommandCenterStartsOnTheStarMapWithTheSectorsTextsAndTheRunsResources()
		{
			CommandCenterScene scene = Start();
			PlayerState player = GameState.PlayerState;

			LoadingController loading = UnityEngine.Object.FindObjectOfType<LoadingController>();
			// The chapter title is upper-cased; the sector label fills SECTOR_INDEX with 1 and
			// SECTOR_MAX with the configured maximum.
			Assert.Equal(i18n.t("cs.chapter.one"), Text(loading, "chapterText"));
			Assert.Equal(i18n.t("cs.chapter.one.name").ToUpper(), Text(loading, "chapterTitle"));
			Assert.Equal(i18n.t("cs.exploration.nextSectorOverlay.label", "SECTOR_INDEX", "1", "SECTOR_MAX", GameConfig.Configuration.MaxSectorNumberForAllPlayMode.ToString()),
				Text(loading, "nextSectorText"));
			// Counters are read only once their group reports shown.
			Assert.True(Scenes.RunUntil(() => scene.ResourceCounters.GetComponent<UIGroupManager>().State == UIGroupManagerState.shown));
			Assert.Equal(player.Fuel.ToString(), Text(scene.ResourceCounters, "fuelUI"));
			Assert.Equal(player.Scrap.ToString(), Text(scene.ResourceCounters, "scrapUI"));
			Assert.Equal(player.Commandos.ToString(), Text(scene.ResourceCounters, "commandosUI"));
			Assert.Equal(i18n.t("cs.navigation.systemHover.title", "NAME", player.CurrentSystem.VisibleName), Text(scene.StarMap, "SystemName"));
			// One system viz per system of the sector's graph, inactive ones counted.
			Assert.Equal(GameState.CurrentRunState.CurrentSectorNavigationModel.Graph.SystemCount, scene.StarMap.GetComponentsInChildren<NavigationSystemViz>(true).Length);
			AssertNoError();
		}

		// A system linked to the current one, clicked on the star map: the ship goes there, to its exploration.
		private void TravelToALinkedSystem(CommandCenterScene _scene)
		{
			NavigationSystem destination = _scene.ClickALinkedSystem();
			// Either exploration state is accepted, within a bound of 3000 steps.
			bool reached = Scenes.RunUntil(() => GameState.PlayerState.CurrentSystem == destination && GameState.MainScene == SceneName.Exploration
				&& new[] { "AwaitingAction", "EventInProgress" }.Contains(_scene.SystemView.explorationControllerBehaviour.CurrentStateStr), 3000);
			AssertNoError();
			Assert.True(reached);
		}

		[Fact]
		public void ALinkedSystemClickedOnTheStarMapIsReachedAndExplored()
		{
			CommandCenterScene scene = Start();

			TravelToALinkedSystem(scene);
			Assert.Equal(UIGroupManagerState.shown, scene.SystemView.GetComponent<UIGroupManager>().State);
			Assert.Equal(GameState.PlayerState.CurrentPOI.name, Text(scene.SystemView, "poiNameText"));
			// The star map's graph canvas is faded to alpha 0 while the system is explored.
			Assert.Equal(0f, Scenes.Find<CanvasGroup>(scene.StarMap, "GraphCanvas").alpha);
			AssertNoError();
		}

		// Out of the premises, the star map's button leads to the current system's exploration.
		private CommandCenterScene ExploreTheCurrentSystem()
		{
			CommandCenterScene scene = Start(2);
			// Click returns whether the click reached the button.
			Assert.True(Scenes.Events.Click(scene.StarMapToggle.gameObject));
			Assert.True(Scenes.RunUntil(() => scene.SystemView.explorationControllerBehaviour.CurrentStateStr == "AwaitingAction"
				&& scene.SystemView.GetComponent<UIGroupManager>().State == UIGroupManagerState.shown));
			return scene;
		}

		[Fact]
		public void TheStarMapsButtonLeadsToTheCurrentSystemsExplorationAndBack()
		{
			CommandCenterScene scene = ExploreTheCurrentSystem();
			Assert.Equal(SceneName.Exploration, GameState.MainScene);
			Assert.Equal(GameState.PlayerState.CurrentPOI.name, Text(scene.SystemView, "poiNameText"));

			Assert.True(Scenes.Events.Click(scene.StarMapToggle.gameObject));
			// Idle marks the star map as back; the main scene is then Navigation and the system
			// view is hidden.
			Assert.True(Scenes.RunUntil(() => scene.StarMap.CurrentStateStr == "Idle"));
			Assert.Equal(SceneName.Navigation, GameState.MainScene);
			Assert.Equal(UIGroupManagerState.hidden, scene.SystemView.GetComponent<UIGroupManager>().State);
			// (the star map's tutorial, which the command center starts on the star map shown out of the story's premises)
			TutorialController tutorial = scene.Root.GetComponentInChildren<TutorialController>();
			// The tutorial's first text may show later than the star map, so it is awaited.
			Assert.True(Scenes.RunUntil(() => Text(tutorial, "Text") == i18n.t("cs.tutorial.navigation_all.0")));
			AssertNoError();
		}

		// The panel's upgrades are bought with their buttons at their configured cost: a support dock bought shows in its room of
		// the ship's state panel.
		[Fact]
		public void TheSystemViewsUpgradeButtonOpensTheBattleshipsUpgradePanelWhoseButtonsBuyUpgrades()
		{
			CommandCenterScene scene = ExploreTheCurrentSystem();
			PlayerState player = GameState.PlayerState;

			Assert.True(Scenes.Events.Click(Scenes.Find<GenericButton>(scene.SystemView, "upgradeButton").gameObject));
			Assert.True(Scenes.RunUntil(() => scene.Upgrade.GetComponent<UIGroupManager>().State == UIGroupManagerState.shown));
			// One item UI per upgrade in the ship's model.
			Assert.Equal(player.Battleship.UpgradeModel.Count(), scene.Upgrade.GetComponentsInChildren<UpgradeItemUI>().Length);

			UpgradeItem dock = player.Battleship.UpgradeModel.GetUpgradeItem(UpgradeType.SquadronsSupportDock);
			// Cost of the first level, at index 0.
			int price = GameConfig.Configuration.UpgradeConfiguration.GetCosts(UpgradeType.SquadronsSupportDock)[0];
			// The dock's item is found by its translated title, then its IncreaseLevel button.
			GenericButton increase = Scenes.Find<GenericButton>(scene.Upgrade.GetComponentsInChildren<UpgradeItemUI>()
				.First(_item => Text(_item, "Title") == i18n.t("cs.upgrade.title." + UpgradeType.SquadronsSupportDock)), "IncreaseLevel");
			// With one scrap short the button is disabled. With price + 5, a click buys level 1
			// and leaves 5: a price of 40 sets 39, then 45, and leaves 45 - 40 = 5.
			player.SetScrap(price - 1);
			Assert.False(increase.interactable);
			player.SetScrap(price + 5);
			Assert.True(Scenes.Events.Click(increase.gameObject));
			Assert.Equal(1, dock.CurrentLevel);
			Assert.Equal(5, player.Scrap);
			// The bought dock appears in the SquadronsRoom of the state panel.
			Assert.NotNull(Scenes.Find<RoomUI>(scene.StateUI, "SquadronsRoom").GetComponentInChildren<SupportDockUI>());
			AssertNoError();
		}

		[Fact]
		public void HoveringAnOfficerOfTheCommandCenterShowsItsPanel()
		{
			CommandCenterScene scene = ExploreTheCurrentSystem();
			OfficerState officer = GameState.PlayerState.Battleship.Officers[0];
			// Each officer of the ship has one character in the command center.
			Assert.Equal(GameState.PlayerState.Battleship.Officers.Count, scene.Officers.Characters.Count);

			// Hovering the first officer's speaker visual must show the unit popup, named with
			// that officer's translated name.
			Scenes.Events.Hover(scene.Officers.GetOfficerVizFromState(officer).SpeakerVisual.gameObject);
			Assert.True(Scenes.RunUntil(() => scene.View.UnitInfoPopupUI.GetComponent<UIGroupManager>().State == UIGroupManagerState.shown));
			Assert.Equal(officer.GetDefinition().I18nName, Text(scene.View.UnitInfoPopupUI, "Name"));
			AssertNoError();
		}

		[Fact]
		public void TheSystemsAmbianceLightsSpaceAndTheCommandCenterAndTintsTheSkybox()
		{
			CommandCenterScene scene = Start();
			SystemAmbianceDefinition ambiance = GameState.PlayerState.CurrentSystem.systemAmbiance;
			// The cast throws if the sun's ambiance has another type, failing the test.
			SunAmbianceDefinition sun = (SunAmbianceDefinition)GameState.PlayerState.CurrentSystem.Sun.StellarObjectAmbianceDefinition;

			// Colors are compared through their ToString text.
			Assert.Equal(ambiance.SkyboxTint.ToString(), RenderSettings.skybox.GetColor("_Tint").ToString());
			// SunLight takes the system ambiance's intensity and the sun's rim color, and
			// BackLight the ambiance's back light color; the fake lights take the sun's rim and
			// halo colors.
			Light sunLight = scene.Ambiance.transform.Find("SunLight").GetComponent<Light>();
			Assert.Equal(ambiance.SunLightIntensity, sunLight.intensity);
			Assert.Equal(sun.SunRimColor.ToString(), sunLight.color.ToString());
			Assert.Equal(ambiance.StellarObjectBackLightColor.ToString(), scene.Ambiance.transform.Find("BackLight").GetComponent<Light>().color.ToString());
			Assert.Equal(sun.SunRimColor.ToString(), Scenes.Find<FakeLight>(scene.Lights, "sunRimLight").color.ToString());
			Assert.Equal(sun.SunHaloColor.ToString(), Scenes.Find<FakeLight>(scene.Lights, "sunDiffuseLight").color.ToString());
			AssertNoError();
		}
	}
}
