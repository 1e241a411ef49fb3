/*
 * Checks that the expeditions of a new run's sector come back identical after quitting and
 * continuing from the menu, and that the run's and sector's randomizers resume at the same draw
 * count. Expeditions reduces each expedition to one string, so a single list comparison covers
 * save data, randomizer position, situations and officer outcomes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Expedition;
using CryingSuns.Navigation;
using CryingSuns.Tests.NewGame;
using CryingSuns.UI;
using LitJson;
using Xunit;

namespace CryingSuns.Tests.Randomizer
{
	[Collection("Engine")]
	public class ExpeditionSaveTests : IDisposable
	{
		/// <summary>
		/// Leaves the scenes after each test so a run started here does not carry into the next
		/// test.
		/// </summary>
		public void Dispose()
		{
			Scenes.Leave();
		}

		// Each expedition of the run's sector: its save form, its randomizer's place, its situations and whom it lets die last.
		private static List<string> Expeditions(RunState _run)
		{
			List<string> expeditions = new List<string>();
			foreach (NavigationSystem system in _run.CurrentSectorNavigationModel.Graph)
			{
				foreach (ExpeditionModel expedition in system.PointsOfInterest.Where(poi => poi.Expedition != null).Select(poi => poi.Expedition))
				{
					expeditions.Add(JsonMapper.ToJson(expedition.ToSerializableData()) + " at " + expedition.Randomizer.GenerationCount
						+ " " + string.Join(",", expedition.ExpeditionsSituations.Select(situation => situation.type + ":" + string.Join("/", situation.ExpectedOfficerSkills)))
						+ " " + string.Join(",", _run.PlayerState.Battleship.Officers.Select(officer => expedition.DiesLast(officer))));
				}
			}
			return expeditions;
		}

		[Fact]
		public void ASavedExpeditionIsTheSameAfterALoadWhileTheRunsRandomizersGoOn()
		{
			Scenes.StartNewRun();
			RunState run = GameState.CurrentRunState;
			List<string> beforeQuit = Expeditions(run);

			PlayMakerFSM root = Scenes.Restart();
			Scenes.ShowMenu();
			Scenes.Events.Click(Scenes.Find<GenericButton>(Scenes.Menu, "ContinueButton").gameObject);
			// Waits for the root state machine to reach CommandCenter, where the restored run is
			// in place.
			Assert.True(Scenes.RunUntil(() => root.ActiveStateName == "CommandCenter"));
			RunState restored = GameState.CurrentRunState;

			Assert.NotEmpty(beforeQuit);
			Assert.Equal(beforeQuit, Expeditions(restored));
			// Without this, two counts of zero would match even if nothing had been drawn from the
			// sector randomizer.
			Assert.NotEqual(0, run.CurrentSectorRandomizer.GenerationCount);
			Assert.Equal(run.currentRunRandomizer.GenerationCount, restored.currentRunRandomizer.GenerationCount);
			Assert.Equal(run.CurrentSectorRandomizer.GenerationCount, restored.CurrentSectorRandomizer.GenerationCount);
		}
	}
}
