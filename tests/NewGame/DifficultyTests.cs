/*
 * Compares two fresh runs of different difficulty through the scrap, the hull upgrade level and
 * the resource factor each one begins with.
 */
using System;
using CryingSuns.PlayerStatus;
using Xunit;

namespace CryingSuns.Tests.NewGame
{
	[Collection("Engine")]
	public class DifficultyTests : IDisposable
	{
		public void Dispose() => Scenes.Leave();

		/// <summary>
		/// Each call goes through StartNewRun, which deletes the save first, so the second run does
		/// not share anything with the first.
		/// </summary>
		private static (int scrap, int hullUpgrade, float resources) StartRun(Difficulty _difficulty)
		{
			Scenes.StartNewRun(_difficulty);
			RunState run = GameState.CurrentRunState;
			Assert.Equal(_difficulty, run.RunDifficulty);
			return (GameState.PlayerState.Scrap, GameState.PlayerState.Battleship.UpgradeModel.GetUpgradeItem(UpgradeType.Hull).CurrentLevel,
				run.ResourceAdjustedFactor);
		}

		[Fact]
		public void AnEasyRunStartsWithMoreScrapAHullUpgradeAndRicherRewardsThanAHardOne()
		{
			var easy = StartRun(Difficulty.Easy);
			var hard = StartRun(Difficulty.Hard);

			Assert.True(easy.scrap > hard.scrap);
			Assert.Equal(1, easy.hullUpgrade);
			Assert.Equal(0, hard.hullUpgrade);
			// ResourceAdjustedFactor is the run's reward scale; easy must be strictly larger.
			Assert.True(easy.resources > hard.resources);
		}
	}
}
