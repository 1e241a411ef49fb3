/*
 * Checks what a restarted program makes of the saves on disk. A run saved in its second sector is
 * offered by Continue and loaded as a new RunState with the same seed, difficulty, battleship,
 * officers and sector size. A run saved during the premise continues to the star map. An
 * unreadable run file disables Continue but keeps the meta save's achievements. A meta save set
 * past the fifth chapter gains the guide achievement on load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CryingSuns.Tests.Content;
using CryingSuns.UI;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.NewGame
{
	[Collection("Engine")]
	public class ContinueTests : IDisposable
	{
		public void Dispose()
		{
			CommandCenterScene.Leave();
			Scenes.Leave();
		}

		// A run saved in its second sector, whose expeditions may draw a predicament, is restored whole, without an error.
		[Fact]
		public void AfterQuittingContinueRestoresTheSavedRun()
		{
			Scenes.StartNewRun(Difficulty.Easy);
			RunState run = GameState.CurrentRunState;
			run.NextSector(2);
			GameState.ImmediateSave();
			// Counted before the restart, as the restored run's graph is compared against this
			// number.
			int systems = run.CurrentSectorNavigationModel.Graph.Count();

			// Only the restart and the Continue path are watched; an assert failing inside still
			// fails the test, because ErrorsLoggedDuring lets the exception through.
			List<string> errors = Scenes.ErrorsLoggedDuring(() =>
			{
				PlayMakerFSM root = Scenes.Restart();
				GenericButton continueButton = Scenes.Find<GenericButton>(Scenes.Menu, "ContinueButton");
				Assert.True(continueButton.interactable);
				Scenes.ShowMenu();
				Assert.True(Scenes.Events.Click(continueButton.gameObject));
				Assert.True(Scenes.RunUntil(() => root.ActiveStateName == "CommandCenter"));
			});

			RunState restored = GameState.CurrentRunState;
			// A different object holding the same values shows the run was read back from disk
			// rather than kept in memory.
			Assert.NotSame(run, restored);
			Assert.Equal(run.currentRunRandomizer.Seed, restored.currentRunRandomizer.Seed);
			Assert.Equal(Difficulty.Easy, restored.RunDifficulty);
			Assert.Equal("player-empire", restored.PlayerState.Battleship.BattleShipId);
			Assert.Equal(2, restored.PlayerState.Battleship.Officers.Count);
			Assert.Equal(systems, restored.CurrentSectorNavigationModel.Graph.Count());
			// The logged messages become the failure message, so a failing run lists them.
			Assert.True(errors.Count == 0, string.Join("\n", errors));
		}

		// A first run saved during the story's premise, continued after the program restarts: the command center starts the
		// premise's dialog again and goes on to the star map.
		[Fact]
		public void ARunSavedDuringThePremiseAndContinuedInANewProgramStartsTheCommandCenterToTheStarMap()
		{
			// Lets the root scene build the command center, which this test reaches and which
			// Scenes.Register does not cover.
			CommandCenterScene.Register();
			Scenes.StartNewRun();
			Assert.True(GameState.CurrentSaveState.StoryProgression.IsInStoryPremises);

			PlayMakerFSM root = Scenes.Restart();
			Scenes.ShowMenu();
			// no failed assert nor error on the way from the main menu to the star map
			List<string> errors = Scenes.ErrorsLoggedDuring(() =>
			{
				Assert.True(Scenes.Events.Click(Scenes.Find<GenericButton>(Scenes.Menu, "ContinueButton").gameObject));
				Assert.True(Scenes.RunUntil(() => root.ActiveStateName == "Navigation" && GameState.MainScene == SceneName.Navigation));
			});
			// Continuing must leave the story still in its premise.
			Assert.True(GameState.CurrentSaveState.StoryProgression.IsInStoryPremises);
			Assert.True(errors.Count == 0, string.Join("\n", errors));
		}

		[Fact]
		public void AnUnreadableRunIsNotOfferedToContinueAndTheMetaSaveIsKept()
		{
			Scenes.StartNewRun();
			GameState.CurrentSaveState.AchievementsModel.Achieve("achievement_first_death");
			Engine.Run(60);
			GameState.ImmediateSave();
			// Only the run file is spoiled; the meta save written just before stays readable.
			File.WriteAllText(GameState.GetRunStatePath(), "not a run");

			Scenes.Restart();

			Assert.False(GameState.HasCurrentRunState);
			Assert.False(Scenes.Find<GenericButton>(Scenes.Menu, "ContinueButton").interactable);
			Assert.True(GameState.CurrentSaveState.AchievementsModel.IsAchievementUnlocked("achievement_first_death"));
		}

		[Fact]
		public void AMetaSavePastTheFifthChapterIsGivenTheAchievementOfMeetingTheGuide()
		{
			Scenes.StartAtMenu();
			// A fresh meta save set to chapter 6 and saved; the achievement is only expected after
			// the restart loads it.
			GameState.SetChapter(6);
			GameState.ImmediateSave();

			Scenes.Restart();

			Assert.Equal(6, GameState.CurrentChapterNumber);
			Assert.True(GameState.CurrentSaveState.AchievementsModel.IsAchievementUnlocked("achievement_story_meet_okonkwo"));
		}
	}
}
