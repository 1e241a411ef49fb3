using System;
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Expedition;
using CryingSuns.Navigation;
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Tests.Content;
using CryingSuns.Tests.Fight;
using CryingSuns.Tests.NewGame;
using CryingSuns.Tutorial;
using CryingSuns.UI;
using CryingSuns.UITools;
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
		// A run whose expeditions the tests follow: its first one brings its artefact back, its second one reaches its safe stop
		// with its officer standing.
		private const int SEED = 3;
		// A run whose second expedition is lost: its officer falls.
		private const int LOST_SEED = 6;
		private CommandCenterScene commandCenter;
		private PlayMakerFSM systemView;

		public void Dispose()
		{
			ExpeditionScene.Leave();
			Scenes.Leave();
		}

		[Fact]
		public void AnExpeditionLaunchedFromAPlanetRunsItsSceneToItsEndAndItsResultIsGivenToTheRun()
		{
			StartNewRun(Difficulty.Normal, SEED);
			PlayerState player = GameState.PlayerState;
			ExpeditionProgress progress = Launch();
			Assert.Equal(ExpeditionProgressStatus.Victory, PlayUntilEnd(false));
			// The artefact's treasure, drawn from the expedition's treasures (@expedition-treasure: fuel or scrap), is in the result.
			OutcomeResult result = progress.OutcomeToApply;
			ExpeditionSituation artefact = progress.ExpeditionModel.ExpeditionsSituations.First(_situation => _situation.type == ExpeditionSituationType.Artefact);
			Assert.True(artefact.HasOutcome);
			OutcomeItem treasure = artefact.MainOutcome;
			Assert.Contains(treasure.type, new[] { OutcomeItemType.Fuel, OutcomeItemType.Scrap });
			Assert.Contains(result.OutcomeItems, _item => _item.type == treasure.type);
			int scrap = player.Scrap, fuel = player.Fuel, commandos = player.Commandos;
			Acknowledge();
			Assert.Equal(scrap + result.ScrapAmount, player.Scrap);
			Assert.Equal(fuel + result.FuelAmount, player.Fuel);
			Assert.Equal(commandos + result.CommandosAmount, player.Commandos);
			Assert.True(GameState.CurrentSaveState.hasDoneFirstExpedition);
			Assert.True(player.CurrentPOI.ExpeditionIsDone);
		}

		[Fact]
		public void ASecondExpeditionRetreatsAtItsSafeStopLeavingItsLoot()
		{
			StartNewRun(Difficulty.Normal, SEED);
			Launch();
			PlayUntilEnd(false);
			Acknowledge();

			ExpeditionProgress progress = Launch();
			Assert.Equal(ExpeditionProgressStatus.RetreatWithoutScrap, PlayUntilEnd(true));
			Assert.True(progress.LastSituationComputed.isSafeStop);
			Assert.False(progress.LastSituationComputed.IsFinalSituation);
			Assert.Equal(0, progress.OutcomeToApply.ScrapAmount);
			Acknowledge();
		}

		[Fact]
		public void ALostExpeditionBringsBackOnlyItsLossesAndItsFallenOfficer()
		{
			StartNewRun(Difficulty.Normal, LOST_SEED);
			PlayerState player = GameState.PlayerState;
			Launch();
			PlayUntilEnd(false);
			Acknowledge();

			ExpeditionProgress progress = Launch();
			Assert.Equal(ExpeditionProgressStatus.Defeat, PlayUntilEnd(false));
			Assert.All(progress.OutcomeToApply.OutcomeItems, _item => Assert.Equal(OutcomeItemType.Commando, _item.type));
			Assert.Contains(progress.OutcomeAlreadyApplied.OutcomeItems, _item => _item.type == OutcomeItemType.HurtOfficer || _item.type == OutcomeItemType.KillOfficer);
			int scrap = player.Scrap, fuel = player.Fuel;
			Acknowledge();
			Assert.Equal(scrap, player.Scrap);
			Assert.Equal(fuel, player.Fuel);
		}

		// The ship at a planet of the sector with an expedition (as the star map's jump and the system map's move lead it there),
		// the command center's scene with its system view waiting for the player's action, and the expedition panel's button
		// clicked: the system view's FSM loads the Expedition scene, whose FSM shows the officer choice; the player scans the
		// planet and sends the last officer, who leads the first expedition.
		private ExpeditionProgress Launch()
		{
			PlayerState player = GameState.PlayerState;
			POI poi = GameState.CurrentRunState.CurrentSectorNavigationModel.Graph.SelectMany(_system => _system.PointsOfInterest)
				.First(_poi => _poi.HasExpedition && !_poi.ExpeditionIsDone);
			player.ChangeCurrentSystem(poi.ParentSystem);
			player.ChangeCurrentPOI(poi);
			if (commandCenter == null)
			{
				ExpeditionScene.Register();
				CommandCenterScene.BuildStellarSystem().gameObject.SetActive(true);
				commandCenter = FightScene.BuildCommandCenter();
				systemView = ExpeditionScene.BuildSystemView(commandCenter).GetComponentInParent<PlayMakerFSM>();
				Engine.Run(2);
				// (the system view's way from its start to the player's action, which its listener runs once the command center
				// starts: issue 28)
				foreach (string step in new[] { "DisplaySystemView", "POITransitionDone", "WaitForPOISelection" })
				{
					systemView.SendEvent(step);
				}
			}
			Assert.Equal("AwaitingAction", systemView.ActiveStateName);

			Scenes.Events.Click(Find<GenericButton>(systemView, "LaunchExpedition").gameObject);
			Assert.True(RunUntil(() => SceneManager.GetSceneByName("Expedition").isLoaded && ExpeditionScene.Controller != null));
			Assert.Equal("Expedition", systemView.ActiveStateName);
			PlayMakerFSM expedition = ExpeditionScene.Controller.GetComponentInParent<PlayMakerFSM>();
			Assert.True(RunUntil(() => expedition.ActiveStateName == "OfficerSelection"));

			ExpeditionOfficerChoiceScreen choice = Find<ExpeditionOfficerChoiceScreen>(expedition, "officerChoicePanel");
			Scenes.Events.Click(Find<GenericButton>(choice, "scanButton").gameObject);
			Assert.True(RunUntil(() => Find<GenericButton>(choice, "launchExpeditionButton").gameObject.activeSelf, 3000));
			// (the officer's pick in the command center, whose officers' views are issue 28's, then the launch)
			Find<ExpeditionSceneView>(expedition, "expeditionSceneView").OnOfficerChosenCb(player.Battleship.Officers.Last());
			if (!GameState.CurrentSaveState.hasDoneFirstExpedition)
			{
				// the brief of the first expedition, told in the command center's dialog
				Assert.True(RunUntil(() => commandCenter.Dialog.WaitingForUser));
				commandCenter.Dialog.Continue();
			}
			Assert.True(RunUntil(() => expedition.ActiveStateName == "MovingTeam", 3000));
			return ExpeditionScene.Controller.ExpeditionProgress;
		}

		// The expedition played as the player plays it until its end screen: the tutorials clicked away, each artefact's
		// situation closed with its button, and at each safe stop the transmission answered: go on, or retreat leaving the loot.
		private ExpeditionProgressStatus PlayUntilEnd(bool _retreat)
		{
			PlayMakerFSM expedition = ExpeditionScene.Controller.GetComponentInParent<PlayMakerFSM>();
			TransmissionModuleUI transmission = ExpeditionScene.Controller.TransmissionModuleUI;
			TutorialController tutorial = commandCenter.Root.GetComponentInChildren<TutorialController>(true);
			HashSet<ExpeditionSituationViz> views = new HashSet<ExpeditionSituationViz>();
			ExpeditionSituation closed = null;
			for (int i = 0; i < 20000 && expedition.ActiveStateName != "ExpeditionEnd"; i++)
			{
				Engine.Step();
				if (tutorial.TutorialIsVisible)
				{
					Scenes.Events.Click(tutorial.gameObject);
				}
				foreach (ExpeditionSituationViz view in UnityEngine.Object.FindObjectsOfType<ExpeditionSituationViz>())
				{
					Button button = view.GetComponentInChildren<Button>();
					if (views.Add(view))
					{
						// (the prefab's button closes its situation)
						button.onClick.AddListener(view.FinishSituation);
					}
					ExpeditionSituation situation = ExpeditionScene.Controller.ExpeditionProgress.LastSituationComputed;
					if (button.interactable && situation != closed)
					{
						closed = situation;
						Scenes.Events.Click(button.gameObject);
					}
				}
				if (Find<UIGroupManager>(transmission, "buttonZone").State == UIGroupManagerState.shown)
				{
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
			}
			Assert.Equal("ExpeditionEnd", expedition.ActiveStateName);
			Assert.True(RunUntil(() => commandCenter.Outcome.State == UIGroupManagerState.shown));
			return ExpeditionScene.Controller.ExpeditionProgress.ProgressStatus;
		}

		// The end screen's result acknowledged: the Expedition scene is unloaded and the system view shown again.
		private void Acknowledge()
		{
			Scenes.Events.Click(commandCenter.OutcomeContinue.gameObject);
			Assert.True(RunUntil(() => !SceneManager.GetSceneByName("Expedition").isLoaded));
			Assert.Equal("TransitingBetweenPOI", systemView.ActiveStateName);
			Assert.Equal(SceneName.Exploration, GameState.MainScene);
			Assert.True(RunUntil(() => commandCenter.Outcome.State == UIGroupManagerState.hidden));
			systemView.SendEvent("POITransitionDone");
			systemView.SendEvent("WaitForPOISelection");
		}
	}
}
