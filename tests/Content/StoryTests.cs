using System;
using System.Collections.Generic;
using CryingSuns.PlayerStatus;
using CryingSuns.Tests.NewGame;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Content
{
	// Chapter 1's story on a Hard run started from the main menu, in the command center's whole scene.
	[Collection("Engine")]
	public class StoryTests : IDisposable
	{
		public void Dispose()
		{
			CommandCenterScene.Leave();
			Scenes.Leave();
		}

		[Fact]
		public void TheStorysEventIsMetInItsSectorAndItsEndingBreaksTheCommandCenterAndGivesTheRunsTheHardRunsAndTheEndingsAchievements()
		{
			// No failed assert nor error on the way (the first achievement given checks that their retrieval was heard).
			List<string> errors = new List<string>();
			Application.LogCallback onLog = (_message, _stackTrace, _type) => { if (_type != LogType.Log && _type != LogType.Warning) errors.Add(_message); };
			Application.logMessageReceived += onLog;
			CommandCenterScene.Register();
			Scenes.StartNewRun(Difficulty.Hard);
			CommandCenterScene scene = CommandCenterScene.Current;
			StoryProgression story = GameState.CurrentSaveState.StoryProgression;
			AchievementsModel achievements = GameState.CurrentSaveState.AchievementsModel;
			// The command center begins with the premise's dialog, in the run's first system.
			Assert.True(Scenes.RunUntil(() => scene.StarMap.CurrentStateStr == "Idle"));
			Assert.Equal("awakening-orders_localizer", scene.Dialog.CurrentDialogId);
			Assert.True(scene.ClickDialogThrough(() => !story.IsInStoryPremises));

			// Out of the premises, the first system the player flies to holds the story's event, whose dialog leads to the
			// chapter's ending.
			scene.ClickALinkedSystem();
			Assert.True(scene.ClickDialogThrough(() => story.EndedEventIds.Contains("distress-call_event") && scene.Dialog.DialogIsComplete));
			Assert.Equal("distress-call_event", GameState.PlayerState.CurrentPOI.EventId);
			Assert.True(Scenes.Find<Transform>(scene.Root.transform, "BrokenCC").gameObject.activeInHierarchy);
			Assert.False(scene.Officers.gameObject.activeSelf);
			Assert.True(achievements.IsAchievementUnlocked(GameState.PlayerState.Battleship.BattleshipDef.AchievementRunId));
			Assert.True(achievements.IsAchievementUnlocked("achievement_hard_run"));
			Assert.True(achievements.IsAchievementUnlocked("achievement_story_ending_earth"));
			Application.logMessageReceived -= onLog;
			Assert.True(errors.Count == 0, string.Join("\n", errors));
		}
	}
}
