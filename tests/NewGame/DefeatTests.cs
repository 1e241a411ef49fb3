/*
 * Drives the defeat screen from a started run. The root's defeat event loads the Defeat scene,
 * which ends the run, deletes its file and unlocks the first-death achievement. Its restart button
 * is hidden while firstGameOver is unset and shown once it is set. Main menu sends the root to
 * ReloadingScreen to return to the menu, and restart sends it there to skip the intro.
 */
using System;
using CryingSuns.UI;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.NewGame
{
	[Collection("Engine")]
	public class DefeatTests : IDisposable
	{
		public void Dispose() => Scenes.Leave();

		[Fact]
		public void TheDefeatScreenEndsTheRunAndGoesBackToTheMenu()
		{
			PlayMakerFSM root = Scenes.StartNewRun();
			RootScene.TriggerEvent("defeat");
			// The Defeat scene exists only once the root has loaded it through Scenes' builder.
			Assert.True(Scenes.RunUntil(() => Scenes.Defeat != null));
			Engine.Run(120);

			Assert.False(GameState.HasCurrentRunState);
			Assert.False(GameState.RunStateFileExists);
			Assert.True(GameState.CurrentSaveState.AchievementsModel.IsAchievementUnlocked(GameConfig.ProdDefinitions.Achievements.FirstDeathAchievementId));
			Assert.False(Scenes.Find<GenericButton>(Scenes.Defeat, "RestartButton").gameObject.activeSelf);

			Scenes.Events.Click(Scenes.Find<GenericButton>(Scenes.Defeat, "MainMenuButton").gameObject);
			Assert.True(Scenes.RunUntil(() => root.ActiveStateName == "ReloadingScreen"));
			Assert.Equal(ReloadingStrategy.ReturnToMenu, ReloadingScreenController.reloadingStrategy);
			// The restart stands in for the reload; the menu it reaches must find no run to
			// continue.
			Scenes.Restart();
			Assert.False(Scenes.Find<GenericButton>(Scenes.Menu, "ContinueButton").interactable);
		}

		[Fact]
		public void AfterAFirstDefeatTheDefeatScreenOffersToRestartARun()
		{
			PlayMakerFSM root = Scenes.StartNewRun();
			// Set before the defeat event, so the screen shown after it already sees the flag.
			GameState.CurrentSaveState.firstGameOver = true;
			RootScene.TriggerEvent("defeat");
			Assert.True(Scenes.RunUntil(() => Scenes.Defeat != null));
			Engine.Run(120);

			GenericButton restart = Scenes.Find<GenericButton>(Scenes.Defeat, "RestartButton");
			Assert.True(restart.gameObject.activeSelf);
			Scenes.Events.Click(restart.gameObject);
			Assert.True(Scenes.RunUntil(() => root.ActiveStateName == "ReloadingScreen"));
			Assert.Equal(ReloadingStrategy.SkipIntro, ReloadingScreenController.reloadingStrategy);
		}
	}
}
