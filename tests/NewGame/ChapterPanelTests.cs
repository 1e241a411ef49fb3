/*
 * Plays a finished game through the meta save. With no achievement, the menu's chapter button is
 * greyed out. Once the story ending and a chapter win are achieved, saved to disk and the program
 * restarted, the button works. Clicking it shows the chapter panel fully opaque, with one badge
 * per starting battleship in configuration order.
 */
using System;
using System.Linq;
using CryingSuns.UI;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.NewGame
{
	[Collection("Engine")]
	public class ChapterPanelTests : IDisposable
	{
		public void Dispose() => Scenes.Leave();

		[Fact]
		public void OnceTheGameIsFinishedTheChapterPanelShowsTheStartingBattleshipsAndTheirBadges()
		{
			Scenes.StartAtMenu();
			Assert.False(Scenes.Find<GenericButton>(Scenes.Menu, "ChapterButton").interactable);
			GameState.CurrentSaveState.AchievementsModel.Achieve("achievement_story_ending_earth");
			GameState.CurrentSaveState.AchievementsModel.Achieve("achievement_win_chapter_1_empire_normal");
			GameState.ImmediateSave();

			// Restart drops the in-memory save, so the achievements reach the new menu only
			// through the file written just before.
			Scenes.Restart();
			GenericButton chapterButton = Scenes.Find<GenericButton>(Scenes.Menu, "ChapterButton");
			Assert.True(chapterButton.interactable);
			Scenes.ShowMenu();
			Scenes.Events.Click(chapterButton.gameObject);
			Engine.Run(30);

			ChapterSelectionUI panel = Scenes.Find<ChapterSelectionUI>(Scenes.Menu, "ChapterPanel");
			Assert.Equal(1f, panel.GetComponentInChildren<CanvasGroup>(true).alpha);
			BattleshipBadgeUI[] badges = panel.GetComponentsInChildren<BattleshipBadgeUI>(true);
			Assert.Equal(GameConfig.Configuration.StartingBattleshipIds, badges.Select(_badge => _badge.BattleshipID));
			// Only the first badge carries a level, Normal, matching the one win achieved on
			// normal; every other badge is None.
			Assert.Equal(Difficulty.Normal, badges[0].Level);
			Assert.All(badges.Skip(1), _badge => Assert.Equal(Difficulty.None, _badge.Level));
		}
	}
}
