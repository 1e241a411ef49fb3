using System.Collections.Generic;
using System.Linq;
using CryingSuns.Fight;
using CryingSuns.Navigation;
using CryingSuns.PlayerStatus;
using CryingSuns.Tests.Content;
using CryingSuns.Tests.NewGame;
using CryingSuns.UITools;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Fight
{
	[Collection("Engine")]
	public class ChapterTests
	{
		// A point of interest's event played on the command center's dialog controller, its fight shown on the outcome screen then
		// made by the command center once acknowledged (CommandCenterController.OnFightGeneratedCb, ShowFight), run by
		// FightController's FSM and won; its reward is acknowledged on the outcome screen, the fight hidden, and the event's
		// dialog ends. Returns the fight's definition.
		private static FightDefinition PlayEventAndWinItsFight(FightScene _fight, POI _poi)
		{
			CommandCenterScene commandCenter = _fight.CommandCenter;
			commandCenter.Dialog.OverwriteRandomizer(_poi.Randomizer);
			commandCenter.Dialog.StartWithEventId(_poi.EventId);
			Assert.True(Scenes.RunUntil(() =>
			{
				if (commandCenter.Dialog.WaitingForUser)
				{
					commandCenter.Dialog.Continue();
				}
				return commandCenter.Outcome.State == UIGroupManagerState.shown;
			}));
			Scenes.Events.Click(commandCenter.OutcomeContinue.gameObject);
			Assert.True(Scenes.RunUntil(() => _fight.Controller.CurrentStateStr == "Fight", 3000));
			FightDefinition definition = GameState.PlayerState.CurrentFightDescriptor.FightDefinition;
			// the enemy may surrender, but a guardian
			Assert.NotEqual(definition.HasTag("boss"), commandCenter.Dialog.CurrentDialog.CanSurrender);
			// each ship's part has its view on the battlefield
			Assert.Equal(_fight.PlayerShip.BattleshipParts.Count + _fight.EnemyShip.BattleshipParts.Count,
				_fight.BattlefieldUI.GetComponentsInChildren<HcoBattleshipPartViz>().Length);
			_fight.Speed.BUTTON_fastForward();
			FightTests.DestroyEnemy(_fight);
			Assert.True(Scenes.RunUntil(() => _fight.Controller.CurrentStateStr == "Victory", 3000));
			// the reward, shown but at the run's last system, whose guardian's fight ends the chapter
			if (!GameState.CurrentRunState.IsLastSystemOfRun)
			{
				Assert.True(Scenes.RunUntil(() => commandCenter.Outcome.State == UIGroupManagerState.shown));
				Scenes.Events.Click(commandCenter.OutcomeContinue.gameObject);
			}
			Assert.True(Scenes.RunUntil(() => GameState.MainScene == SceneName.Exploration && commandCenter.Outcome.State == UIGroupManagerState.hidden));
			Assert.Null(GameState.PlayerState.CurrentFightDescriptor);
			_fight.Hide();
			Assert.True(Scenes.RunUntil(() => _fight.Controller.CurrentStateStr == "Hidden"));
			// the system view shown again resumes the event's dialog, which ends (SystemViewController.StartOrResumeEventDialog)
			Assert.True(commandCenter.Dialog.WaitingForDeferred);
			commandCenter.Dialog.Continue(true);
			Assert.True(Scenes.RunUntil(() => commandCenter.Dialog.DialogIsComplete));
			return definition;
		}

		[Fact]
		public void AHardRunGoesThroughEverySectorOfTheChapterWinningItsAmbushesAndEachExitsGuardianForItsReward()
		{
			Scenes.StartNewRun(Difficulty.Hard);
			try
			{
				RunState run = GameState.CurrentRunState;
				Assert.Equal(Difficulty.Hard, run.RunDifficulty);
				PlayerState player = GameState.PlayerState;
				FightScene fight = FightScene.Build(true, true);
				fight.CommandCenter.ShowDialogOutcomes();
				run.OnFightGenerated += _data =>
				{
					player.CurrentFightDescriptor = new FightDescriptor(player.CurrentPOI.Randomizer.CreateChild(-1), _data);
					fight.Show();
				};
				List<string> fights = new List<string>();
				for (int sector = 1; sector <= GameConfig.Configuration.MaxSectorNumberForAllPlayMode; sector++)
				{
					Assert.Equal(sector, run.SectorNumber);
					NavigationGraph graph = run.CurrentSectorNavigationModel.Graph;
					// the player goes from anomaly to anomaly of the calm systems, fighting each ambush: two in the first sector,
					// one in the second; the last one's anomalies hold the empire's cryopod for a player who has no officer
					// unlocked (POI.AddEventFromType), which does not ship
					foreach (POI ambush in graph.Where(_system => _system.Type == SystemType.Normal && _system.AlertLevel <= NavigationAlertLevel.Neutral)
						.SelectMany(_system => _system.PointsOfInterest).Where(_poi => _poi.HasPotentialThreat())
						.Where(_poi =>
						{
							player.ChangeCurrentSystem(_poi.ParentSystem);
							player.ChangeCurrentPOI(_poi);
							return _poi.EventId == "ambush_event";
						}).Take(3 - sector).ToList())
					{
						FightDefinition fought = PlayEventAndWinItsFight(fight, ambush);
						Assert.False(fought.HasTag("boss"));
						fights.Add(fought.Id);
					}

					// the exit's guardian, fought for the sector's reward
					player.ChangeCurrentSystem(graph.EndSystem);
					player.ChangeCurrentPOI(graph.EndSystem.Sun);
					int scrap = player.Scrap, fuel = player.Fuel, weapons = player.Battleship.Weapons.Count;
					FightDefinition guardian = PlayEventAndWinItsFight(fight, graph.EndSystem.Sun);
					Assert.True(guardian.HasTag("boss"));
					Assert.Equal(sector.ToString(), guardian.GetTagValue("sector"));
					if (sector == GameConfig.Configuration.MaxSectorNumberForAllPlayMode)
					{
						// the run's last guardian ends the chapter: its reward, drawn with the fight, is not given
						// (FightController.ShowVictoryDialog)
						Assert.True(GameState.IsEndOfChapter);
						Assert.Equal(scrap, player.Scrap);
						break;
					}
					// the sector's reward, its resources adjusted to the run's difficulty
					float factor = run.ResourceAdjustedFactor;
					Assert.InRange(player.Scrap - scrap, Mathf.RoundToInt((20 + 20 * sector) * factor), Mathf.RoundToInt((25 + 25 * sector) * factor));
					Assert.Equal(fuel + Mathf.RoundToInt(2 * factor), player.Fuel);
					Assert.Equal(weapons + 1, player.Battleship.Weapons.Count);
					// the exit's event done, the player jumps to the next sector (SystemViewFsmListener)
					run.NextSector();
				}
				// a new player's first two fights, then the second sector's, drawn from its difficulty's filter
				Assert.Equal(new[] { "tier-0-1", "tier-0-2" }, fights.Take(2));
				Assert.StartsWith("sector-2-", fights[2]);
				Assert.Equal(6, run.fightWonCount);
			}
			finally
			{
				Scenes.Leave();
			}
		}

		// Once a new player's first two fights are won, a fight is drawn through its sector's difficulty filter: the sector's
		// first part, its second once enough points of interest were visited (RunState.IsInSectorFirstPart), each one
		// drawing a fight of its own.
		[Fact]
		public void PastTheFirstTwoFightsEachSectorAndPartDrawsOneOfItsOwnFights()
		{
			Scenes.StartNewRun();
			try
			{
				RunState run = GameState.CurrentRunState;
				PlayerState player = GameState.PlayerState;
				GameState.CurrentSaveState.fightWonCount = 2;
				for (int sector = 1; sector <= GameConfig.Configuration.MaxSectorNumberForAllPlayMode; sector++)
				{
					run.NextSector(sector);
					run.ResetPlayerPosition();
					foreach (int part in new[] { 0, 1 })
					{
						player.totalSectorDifferentPoiVisited = part * 100;
						FightDefinition fight = new FightDescriptor(player.CurrentPOI.Randomizer.CreateChild(part)).FightDefinition;
						Assert.Equal(sector.ToString(), fight.GetTagValue("sector"));
						Assert.Equal(part.ToString(), fight.GetTagValue("part"));
					}
				}
			}
			finally
			{
				Scenes.Leave();
			}
		}
	}
}
