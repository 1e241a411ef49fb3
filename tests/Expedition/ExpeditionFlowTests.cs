using System;
using System.Linq;
using CryingSuns.Exploration;
using CryingSuns.Expedition;
using CryingSuns.Navigation;
using CryingSuns.Tests.Content;
using CryingSuns.Tests.NewGame;
using CryingSuns.UI;
using DG.Tweening;
using CryingSuns.Tutorial;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static CryingSuns.Tests.NewGame.Scenes;

namespace CryingSuns.Tests.Expedition
{
	[Collection("Engine")]
	public class ExpeditionFlowTests : IDisposable
	{
		private readonly ITestOutputHelper output;
		public ExpeditionFlowTests(ITestOutputHelper _output) { output = _output; }

		public void Dispose()
		{
			ExpeditionScene.Leave();
			Scenes.Leave();
		}

		[Fact]
		public void Explore()
		{
			Scenes.StartNewRun();
			UnityEngine.Assertions.Assert.raiseExceptions = true;
			var player = GameState.PlayerState;
			output.WriteLine("system " + player.CurrentSystem?.Type + " poiinit " + player.CurrentPOIInitialized + " mainscene " + GameState.MainScene);
			foreach (POI poi in player.CurrentSystem.PointsOfInterest) output.WriteLine(poi.Category + " exp " + poi.HasExpedition);
			POI expedition = GameState.CurrentRunState.CurrentSectorNavigationModel.Graph.SelectMany(_system => _system.PointsOfInterest).First(_poi => _poi.HasExpedition);
			player.ChangeCurrentSystem(expedition.ParentSystem);
			output.WriteLine("pois " + expedition.ParentSystem.POICount);
			ExpeditionScene.Register();
			CryingSuns.Tests.Fight.FightScene.BuildStellarSystem();
			CommandCenterScene cc = CryingSuns.Tests.Fight.FightScene.BuildCommandCenter();
			SystemViewController system = ExpeditionScene.BuildSystemView(cc);
			player.ChangeCurrentPOI(expedition);
			PlayMakerFSM fsm = system.GetComponentInParent<PlayMakerFSM>();
			Engine.Run(2);
			foreach (string e in new[] { "DisplaySystemView", "POITransitionDone", "WaitForPOISelection" }) fsm.SendEvent(e);
			output.WriteLine("fsm " + fsm.ActiveStateName);
			system.StartOfficerSelectionClickCb();
			Assert.True(RunUntil(() => ExpeditionScene.Controller != null));
			Engine.Run(60);
			PlayMakerFSM exp = ExpeditionScene.Controller.GetComponentInParent<PlayMakerFSM>();
			output.WriteLine("fsm " + fsm.ActiveStateName + " exp " + exp.ActiveStateName);
			ExpeditionOfficerChoiceScreen choice = Find<ExpeditionOfficerChoiceScreen>(ExpeditionScene.Controller, "officerChoicePanel");
			Scenes.Events.Click(Find<GenericButton>(choice, "scanButton").gameObject);
			Assert.True(RunUntil(() => Find<GenericButton>(choice, "launchExpeditionButton").gameObject.activeSelf, 3000));
			TutorialController tutorial = cc.Root.GetComponentInChildren<TutorialController>();
			for (int i = 0; i < 100 && (tutorial.TutorialIsVisible || i < 10); i++) { Engine.Run(30); if (tutorial.TutorialIsVisible) Scenes.Events.Click(tutorial.gameObject); }
			output.WriteLine("tuto visible " + tutorial.TutorialIsVisible);
			Find<ExpeditionSceneView>(ExpeditionScene.Controller, "expeditionSceneView").OnOfficerChosenCb(player.Battleship.Officers.Last());
			Assert.True(RunUntil(() => cc.Dialog.WaitingForUser));
			cc.Dialog.Continue();
			for (int i = 0; i < 20; i++) { Engine.Run(60); output.WriteLine("exp " + exp.ActiveStateName); }
		}
	}
}
