using System;
using System.Linq;
using CryingSuns.UI;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.NewGame
{
	[Collection("Engine")]
	public class ContinueTests : IDisposable
	{
		public void Dispose() => Scenes.Unregister();

		[Fact]
		public void AfterQuittingContinueRestoresTheSavedRun()
		{
			Scenes.StartNewRun(Difficulty.Easy);
			RunState run = GameState.CurrentRunState;
			int systems = run.CurrentSectorNavigationModel.Graph.Count();

			PlayMakerFSM root = Scenes.Restart();
			GenericButton continueButton = Scenes.Find<GenericButton>(Scenes.Menu, "ContinueButton");
			Assert.True(continueButton.interactable);
			Scenes.ShowMenu();
			Assert.True(Scenes.Events.Click(continueButton.gameObject));
			Assert.True(Scenes.RunUntil(() => root.ActiveStateName == "CommandCenter"));

			RunState restored = GameState.CurrentRunState;
			Assert.NotSame(run, restored);
			Assert.Equal(run.currentRunRandomizer.Seed, restored.currentRunRandomizer.Seed);
			Assert.Equal(Difficulty.Easy, restored.RunDifficulty);
			Assert.Equal("player-empire", restored.PlayerState.Battleship.BattleShipId);
			Assert.Equal(2, restored.PlayerState.Battleship.Officers.Count);
			Assert.Equal(systems, restored.CurrentSectorNavigationModel.Graph.Count());
		}
	}
}
