using System;
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Dialogs;
using CryingSuns.Expedition;
using CryingSuns.Exploration;
using CryingSuns.Navigation;
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Tests.Content;
using CryingSuns.Tests.NewGame;
using CryingSuns.UI;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static CryingSuns.Tests.NewGame.Scenes;

namespace CryingSuns.Tests.Expedition
{
	[Collection("Engine")]
	public class ExpeditionTests : IDisposable
	{
		// The run's seed stays fixed: what the way to the nearest expedition meets (its events: a fight, an officer beyond the
		// roster, for which the scenes built here have no part) and what the expedition draws (its artefact brought back) are
		// the seed's. A run whose way to its nearest expedition meets neither, whose expedition brings its artefact back and,
		// led by a veteran, reaches its safe stop with its officer standing.
		private const int SEED = 3;
		/// <summary>
		/// This is set by StartRun, once the command center's scene of the run is built.
		/// </summary>
		private CommandCenterScene commandCenter;

		public void Dispose()
		{
			ExpeditionScene.Leave();
			CommandCenterScene.Leave();
			Scenes.Leave();
		}

		[Fact]
		public void AnExpeditionLaunchedFromAPlanetRunsItsSceneToItsEndAndItsResultIsGivenToTheRun()
		{
			StartRun(SEED);
			PlayerState player = GameState.PlayerState;
			ExpeditionProgress progress = Launch();
			// false: the transmission is answered "continue" at every safe stop.
			Assert.Equal(ExpeditionProgressStatus.Victory, PlayUntilEnd(commandCenter, false));
			// The artefact's treasure, drawn from the expedition's treasures (@expedition-treasure: fuel or scrap), is in the result.
			OutcomeResult result = progress.OutcomeToApply;
			ExpeditionSituation artefact = progress.ExpeditionModel.ExpeditionsSituations.First(_situation => _situation.type == ExpeditionSituationType.Artefact);
			Assert.True(artefact.HasOutcome);
			OutcomeItem treasure = artefact.MainOutcome;
			Assert.Contains(treasure.type, new[] { OutcomeItemType.Fuel, OutcomeItemType.Scrap });
			Assert.Contains(result.OutcomeItems, _item => _item.type == treasure.type);
			// The result is applied only on acknowledging, so the totals are read before that.
			int scrap = player.Scrap, fuel = player.Fuel, commandos = player.Commandos;
			Acknowledge(commandCenter);
			Assert.Equal(scrap + result.ScrapAmount, player.Scrap);
			Assert.Equal(fuel + result.FuelAmount, player.Fuel);
			Assert.Equal(commandos + result.CommandosAmount, player.Commandos);
			Assert.True(GameState.CurrentSaveState.hasDoneFirstExpedition);
			Assert.True(player.CurrentPOI.ExpeditionIsDone);
		}

		[Fact]
		public void ASecondExpeditionRetreatsAtItsSafeStopLeavingItsLoot()
		{
			// A veteran's expedition is not briefed, and its team is sent to retreat at its safe
			// stop.
			StartRun(SEED, true);
			ExpeditionProgress progress = Launch();
			Assert.Equal(ExpeditionProgressStatus.RetreatWithoutScrap, PlayUntilEnd(commandCenter, true));
			Assert.True(progress.LastSituationComputed.isSafeStop);
			Assert.False(progress.LastSituationComputed.IsFinalSituation);
			// A retreat without scrap brings back none.
			Assert.Equal(0, progress.OutcomeToApply.ScrapAmount);
			// (the transmission showed the retreats left out of the maximum, none without the retreat's upgrade)
			Assert.Equal("0/0", Find<TMP_Text>(ExpeditionScene.Controller.TransmissionModuleUI, "retreatNumberText").text);
			Acknowledge(commandCenter);
		}

		// A new run from the main menu, over the command center's whole scene, of a player who has reached chapter 2 (a new
		// player's chapter 1 begins with its story's premise, whose system holds the first expedition, played before the star map:
		// see ChapterTests); _veteran: who has led an expedition before.
		private void StartRun(int _seed, bool _veteran = false)
		{
			Scenes.StartAtMenu();
			// The chapter and the flag are saved before Restart, which begins the run from the
			// menu.
			GameState.SetChapter(2);
			GameState.CurrentSaveState.hasDoneFirstExpedition = _veteran;
			GameState.ImmediateSave();
			// Both builders must be registered before any scene is loaded, or the scenes would
			// come up unbuilt.
			CommandCenterScene.Register();
			ExpeditionScene.Register();
			PlayMakerFSM root = Scenes.Restart();
			// The seed is set before NewRun draws the run from it.
			root.GetComponent<RunSeedConfig>().specificSeed = _seed;
			NewRun(root);
			commandCenter = CommandCenterScene.Current;
			Assert.True(RunUntil(() => GameState.MainScene == SceneName.Navigation && commandCenter.StarMap.CurrentStateStr == "Idle"));
			Assert.True(ClickTutorialsThrough());
		}

		private string SystemViewState => commandCenter.SystemView.explorationControllerBehaviour.CurrentStateStr;

		// The player flies on the star map, from system to linked system (each one's event played on arrival, then the tutorials
		// shown read), to the nearest system with an expedition not done yet, and moves there on the system's map to its planet,
		// whose event is played.
		private void ReachAPlanetWithAnExpedition()
		{
			PlayerState player = GameState.PlayerState;
			Func<NavigationSystem, POI> planetOf = _system => _system.PointsOfInterest.FirstOrDefault(_poi => _poi.HasExpedition && !_poi.ExpeditionIsDone);
			// A breadth-first search: from maps each reached system to the one it was reached from
			// (the start to null) and doubles as the visited set. Exit systems are never entered.
			Dictionary<NavigationSystem, NavigationSystem> from = new Dictionary<NavigationSystem, NavigationSystem> { { player.CurrentSystem, null } };
			Queue<NavigationSystem> queue = new Queue<NavigationSystem>(from.Keys);
			NavigationSystem target = null;
			while (target == null)
			{
				NavigationSystem system = queue.Dequeue();
				// Systems are tested as they leave the queue, so the first match is the one fewest
				// jumps away. If none is reachable, Dequeue throws on the empty queue.
				target = planetOf(system) != null ? system : null;
				foreach (NavigationSystem linked in system.ConnectedSystems.Where(_linked => _linked.Type != SystemType.Exit && !from.ContainsKey(_linked)))
				{
					from[linked] = system;
					queue.Enqueue(linked);
				}
			}
			List<NavigationSystem> path = new List<NavigationSystem>();
			// Walking back up to the start, which is left out, reverses the chain: start A, then
			// B, then C gives the path [B, C]. A planet in the start's own system gives an empty
			// path.
			for (NavigationSystem system = target; from[system] != null; system = from[system])
			{
				path.Insert(0, system);
			}
			foreach (NavigationSystem system in path)
			{
				// The star map is opened only from the system view; the first jump starts on the
				// star map already.
				if (GameState.MainScene == SceneName.Exploration)
				{
					Scenes.Events.Click(commandCenter.StarMapToggle.gameObject);
					Assert.True(RunUntil(() => commandCenter.StarMap.CurrentStateStr == "Idle"));
				}
				commandCenter.ClickSystem(system);
				// The budget is 3000 steps for the flight to land in the system view.
				Assert.True(RunUntil(() => player.CurrentSystem == system && GameState.MainScene == SceneName.Exploration, 3000));
				Assert.True(commandCenter.PlayEvent());
				Assert.True(ClickTutorialsThrough());
			}
			POI planet = planetOf(target);
			// The player may already stand at the planet after arriving.
			if (player.CurrentPOI != planet)
			{
				Scenes.Events.Click(Find<GenericButton>(commandCenter.SystemView, "NavigateButton").gameObject);
				// The planet's button is told apart by its title, the planet's name.
				SystemPOIButton button = commandCenter.SystemView.GetComponentsInChildren<SystemPOIButton>().First(_button => Find<TMP_Text>(_button, "title").text == planet.name);
				Assert.True(RunUntil(() => button.GetComponent<UIGroupManager>().State == UIGroupManagerState.shown));
				Scenes.Events.Click(button.gameObject);
				// Arriving at the point is not enough: the transit state must have ended before
				// the event plays.
				Assert.True(RunUntil(() => player.CurrentPOI == planet && SystemViewState != "TransitingBetweenPOI", 3000));
				Assert.True(commandCenter.PlayEvent());
			}
		}

		// The player reaches a planet with an expedition and launches it.
		private ExpeditionProgress Launch()
		{
			ReachAPlanetWithAnExpedition();
			return Launch(commandCenter);
		}

		// At a planet with an expedition, the player clicks the expedition panel's button: the system view's FSM loads the
		// Expedition scene, whose FSM shows the officer choice; the player scans the planet, clicks the officer and launches the
		// expedition (the first one is briefed in the command center's dialog).
		internal static ExpeditionProgress Launch(CommandCenterScene _commandCenter)
		{
			Assert.True(Scenes.Events.Click(Find<GenericButton>(_commandCenter.SystemView, "LaunchExpedition").gameObject));
			Assert.True(RunUntil(() => SceneManager.GetSceneByName("Expedition").isLoaded && ExpeditionScene.Controller != null));
			Assert.Equal("Expedition", _commandCenter.SystemView.explorationControllerBehaviour.CurrentStateStr);
			PlayMakerFSM expedition = ExpeditionScene.Controller.GetComponentInParent<PlayMakerFSM>();
			Assert.True(RunUntil(() => expedition.ActiveStateName == "OfficerSelection"));

			ExpeditionOfficerChoiceScreen choice = Find<ExpeditionOfficerChoiceScreen>(expedition, "officerChoicePanel");
			Scenes.Events.Click(Find<GenericButton>(choice, "scanButton").gameObject);
			GenericButton launch = Find<GenericButton>(choice, "launchExpeditionButton");
			// The launch button appears only once the scan and the map's appearance are over.
			Assert.True(RunUntil(() => launch.gameObject.activeSelf, 3000));
			// (the team's chances simulated, at whose end the expedition's tutorials not seen yet show, read through)
			Assert.True(RunUntil(() => Find<CanvasGroup>(choice, "officerSelectionIndicator").alpha == 1f, 3000));
			Assert.True(Scenes.ClickTutorialsThrough());
			// (the officer the choice screen rates best for the expedition's rewards)
			ExpeditionModel model = GameState.PlayerState.CurrentPOI.Expedition;
			// Ties go to the earlier officer of the roster, since OrderByDescending keeps order.
			// First throws if the ship has no officer.
			OfficerState officer = GameState.PlayerState.Battleship.Officers.OrderByDescending(_officer =>
			{
				model.FindRiskAndRewardFor(model.GetCommandoCountToEmbark(0), _officer, out _, out _, out _, out float reward, out _, out _, out _);
				return reward;
			}).First();
			// (clicked again if it was left selected since the last expedition, which the click deselects)
			GameObject selectable = Find<Transform>(_commandCenter.Officers.GetOfficerVizFromState(officer), "Selectable").gameObject;
			// The loop stops as soon as the officer is selected, with at most two clicks.
			for (int i = 0; i < 2 && !officer.Selected; i++)
			{
				Scenes.Events.Click(selectable);
			}
			Assert.True(officer.Selected);
			// (the officer clicked again is deselected, and the expedition cannot be launched without one; clicked once more, selected)
			Scenes.Events.Click(selectable);
			Assert.False(officer.Selected);
			Assert.False(launch.interactable);
			Scenes.Events.Click(selectable);
			Assert.True(officer.Selected);
			Scenes.Events.Click(launch.gameObject);
			// The dialog is clicked through until the team starts moving; only the first
			// expedition has a brief to show.
			Assert.True(_commandCenter.ClickDialogThrough(() => expedition.ActiveStateName == "MovingTeam"));
			Assert.Same(officer, ExpeditionScene.Controller.ExpeditionProgress.LeadingOfficer);
			return ExpeditionScene.Controller.ExpeditionProgress;
		}

		// The expedition played as the player plays it until its end screen: each artefact's situation closed with its button, and at each safe stop the transmission answered: go on, or retreat leaving the loot.
		internal static ExpeditionProgressStatus PlayUntilEnd(CommandCenterScene _commandCenter, bool _retreat)
		{
			PlayMakerFSM expedition = ExpeditionScene.Controller.GetComponentInParent<PlayMakerFSM>();
			TransmissionModuleUI transmission = ExpeditionScene.Controller.TransmissionModuleUI;
			ExpeditionSituation closed = null;
			ExpeditionProgress progress = ExpeditionScene.Controller.ExpeditionProgress;
			// The cap is 20000 steps; either end state stops the loop.
			for (int i = 0; i < 20000 && expedition.ActiveStateName != "ExpeditionEnd" && expedition.ActiveStateName != "ExitingExpedition"; i++)
			{
				foreach (ExpeditionSituationViz view in UnityEngine.Object.FindObjectsOfType<ExpeditionSituationViz>())
				{
					Button button = view.GetComponentInChildren<Button>();
					ExpeditionSituation situation = progress.LastSituationComputed;
					// closed holds the last situation clicked, so a button still interactable on
					// later steps is not clicked twice for the same situation.
					if (button.interactable && situation != closed)
					{
						closed = situation;
						Scenes.Events.Click(button.gameObject);
					}
				}
				if (Find<UIGroupManager>(transmission, "buttonZone").State == UIGroupManagerState.shown)
				{
					// "Button" is the retreat button built under its holder in BuildTransmission.
					GenericButton retreat = Find<GenericButton>(transmission, "Button"), withoutScrap = Find<GenericButton>(transmission, "WithoutScrap");
					if (!_retreat)
					{
						Scenes.Events.Click(Find<GenericButton>(transmission, "ContinueButton").gameObject);
					}
					else if (withoutScrap.gameObject.activeInHierarchy)
					{
						Scenes.Events.Click(withoutScrap.gameObject);
					}
					else if (retreat.gameObject.activeInHierarchy && Find<UIGroupManager>(transmission, "retreatButton").State == UIGroupManagerState.shown)
					{
						Scenes.Events.Click(retreat.gameObject);
					}
				}
				// One engine step per pass lets the FSM and the animations advance.
				Engine.Step();
			}
			// (an empty result is not shown: the expedition ends at once)
			Assert.True(progress.OutcomeToApply.Empty ? expedition.ActiveStateName == "ExitingExpedition"
				: expedition.ActiveStateName == "ExpeditionEnd" && RunUntil(() => _commandCenter.Outcome.State == UIGroupManagerState.shown));
			return progress.ProgressStatus;
		}

		// The end screen's result acknowledged: the Expedition scene is unloaded and the system view shown again, awaiting the
		// player's action.
		internal static void Acknowledge(CommandCenterScene _commandCenter)
		{
			// The end screen is shown only for a result that is not empty; otherwise there is
			// nothing to click.
			if (_commandCenter.Outcome.State == UIGroupManagerState.shown)
			{
				Scenes.Events.Click(_commandCenter.OutcomeContinue.gameObject);
			}
			Assert.True(RunUntil(() => !SceneManager.GetSceneByName("Expedition").isLoaded));
			Assert.Equal(SceneName.Exploration, GameState.MainScene);
			Assert.True(RunUntil(() => _commandCenter.SystemView.explorationControllerBehaviour.CurrentStateStr == "AwaitingAction"
				&& _commandCenter.Outcome.State == UIGroupManagerState.hidden));
		}
	}
}
