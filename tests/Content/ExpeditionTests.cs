using System;
using System.Linq;
using CryingSuns.Expedition;
using CryingSuns.Navigation;
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Tests.NewGame;
using Xunit;

namespace CryingSuns.Tests.Content
{
	[Collection("Engine")]
	public class ExpeditionTests : IDisposable
	{
		public void Dispose() => Scenes.Leave();

		[Fact]
		public void AnExpeditionOffersItsRetreatRunsToItsResultAndThatResultIsAppliedToTheRun()
		{
			Scenes.StartNewRun();
			PlayerState player = GameState.PlayerState;
			POI poi = GameState.CurrentRunState.CurrentSectorNavigationModel.Graph
				.SelectMany(_system => _system.PointsOfInterest).First(_poi => _poi.HasExpedition);
			player.ChangeCurrentSystem(poi.ParentSystem);
			player.ChangeCurrentPOI(poi);

			// The expedition scene: the first expedition is simplified for the last officer, who leads it.
			OfficerState officer = player.Battleship.Officers.Last();
			ExpeditionModel expedition = poi.Expedition;
			expedition.SimplifyExpeditionFor(officer.Skills);
			expedition.SetSafeStops();
			Assert.True(GameConfig.Configuration.UpgradeConfiguration.GetExpeditionSafeStopCount(0) > 0);

			// After each situation the scene listens to orders: at a safe stop, the retreat is offered.
			ExpeditionProgress progress = new ExpeditionProgress(officer, expedition);
			int retreatsOffered = 0;
			for (int i = 0; i < 50 && progress.ProgressStatus == ExpeditionProgressStatus.InProgress; i++)
			{
				if (progress.AdvanceExpedition() && progress.LastSituationComputed.isSafeStop && !progress.LastSituationComputed.IsFinalSituation)
				{
					retreatsOffered++;
				}
			}
			Assert.NotEqual(ExpeditionProgressStatus.InProgress, progress.ProgressStatus);
			Assert.Equal(GameConfig.Configuration.UpgradeConfiguration.GetExpeditionSafeStopCount(0), retreatsOffered);

			OutcomeResult result = progress.OutcomeToApply;
			int scrap = player.Scrap, fuel = player.Fuel, commandos = player.Commandos;
			GameState.CurrentRunState.ApplyOutcome(result);
			Assert.Equal(scrap + result.ScrapAmount, player.Scrap);
			Assert.Equal(fuel + result.FuelAmount, player.Fuel);
			Assert.Equal(commandos + result.CommandosAmount, player.Commandos);
			Assert.NotEqual((scrap, fuel, commandos), (player.Scrap, player.Fuel, player.Commandos));
		}
	}
}
