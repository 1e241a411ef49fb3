using System;
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Battleships;
using CryingSuns.Dialogs;
using CryingSuns.Exploration;
using CryingSuns.Fight;
using CryingSuns.Navigation;
using CryingSuns.PlayerStatus;
using CryingSuns.Tests.Content;
using CryingSuns.Tests.Expedition;
using CryingSuns.Tests.NewGame;
using CryingSuns.Tutorial;
using CryingSuns.UI;
using CryingSuns.UITools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace CryingSuns.Tests.Fight
{
	[Collection("Engine")]
	public class ChapterTests : IDisposable
	{
		/// <summary>
		/// Each scene builder this class registers is removed and each scene left, so the next test
		/// of the Engine collection starts without them.
		/// </summary>
		public void Dispose()
		{
			Engine.SceneBuilders.Remove(SceneName.EndDisclaimer.ToString());
			Engine.SceneBuilders.Remove(SceneName.ReloadingScreen.ToString());
			ExpeditionScene.Leave();
			CommandCenterScene.Leave();
			Scenes.Leave();
		}

		private FightScene fight;
		private RunState run;
		private readonly List<FightDefinition> fights = new List<FightDefinition>();
		// the fights the player still seeks in each sector's anomalies: two in the first, one in the second; in the last, the
		// anomalies hold the empire's cryopod for a player with no officer unlocked (POI.AddEventFromType), sought until met
		private readonly int[] anomalies = { 0, 2, 1, 0 };
		private int scrap, fuel, weapons, sold;
		private DialogChoiceView chosen;
		private FightDescriptor fought;

		// The player, on what the game waits for: clicks the tutorial shown on; acknowledges the outcome shown; fights; clicks the
		// dialog's first choice, or the dialog on (as its click listener does); sells a prop too many at the shop that opens for it,
		// then closes it; drops the first prop of the drop panel; in the system view, plays the first expedition once there, else
		// goes to the system's next anomaly if it still seeks one, else opens the star map; on the star map, once no dialog is on,
		// flies to the next system on the way to the nearest anomaly it seeks, else to the sector's exit.
		private void Act()
		{
			CommandCenterScene scene = fight.CommandCenter;
			PlayerState player = GameState.PlayerState;
			if (TutorialController.Instance.TutorialIsVisible)
			{
				Scenes.Events.Click(TutorialController.Instance.gameObject);
			}
			else if (scene.Outcome.State == UIGroupManagerState.shown)
			{
				Scenes.Events.Click(scene.OutcomeContinue.gameObject);
			}
			else if (fight.Controller.CurrentStateStr == "Fight" && Battlefield.HasInstance && Battlefield.Instance.CurrentFightState == Battlefield.FightState.InProgress)
			{
				Fight();
			}
			else if (scene.Choices.GetComponentsInChildren<DialogChoiceView>().FirstOrDefault() is DialogChoiceView choice)
			{
				// A choice's view is clicked once only: while the same view stays on, the frame
				// waits. It counts as chosen only if the click went through.
				if (choice != chosen && Scenes.Events.Click(choice.gameObject))
				{
					chosen = choice;
				}
			}
			else if (scene.Dialog.WaitingForUser)
			{
				scene.Dialog.Continue();
			}
			else if (scene.SystemView.ShopOrDropLock && scene.Shop.GetComponentsInChildren<RectTransform>().FirstOrDefault(_warning => _warning.name == "Warning") is RectTransform warning)
			{
				// a prop too many at a shop, which opens to sell one: the first one of the list whose title warns of it sold
				Scenes.Events.Click(warning.parent.parent.GetComponentInChildren<ShopItemUI>().gameObject);
				// Counted once per click, so the test can tell a prop was sold.
				sold++;
			}
			else if (scene.Shop.GetComponent<UIGroupManager>().State == UIGroupManagerState.shown && !scene.SystemView.ShopOrDropLock)
			{
				Scenes.Events.Click(Scenes.Find<GenericButton>(scene.Shop, "CloseButton").gameObject);
			}
			else if (scene.SystemView.ShopOrDropLock && scene.SystemView.GetComponentInChildren<ItemSelectionPanel>(true).GetComponentInChildren<ListItemButtonUI>() is ListItemButtonUI drop)
			{
				// a prop too many: the first one dropped
				Scenes.Events.Click(drop.gameObject);
			}
			else if (GameState.MainScene == SceneName.Exploration && scene.SystemView.explorationControllerBehaviour.CurrentStateStr == "AwaitingAction")
			{
				// The first point sought, in the system's order.
				POI anomaly = player.CurrentSystem.PointsOfInterest.FirstOrDefault(Sought);
				if (anomaly != null && anomaly == player.CurrentPOI)
				{
					// the first expedition, reached, played through
					ExpeditionTests.Launch(scene);
					ExpeditionTests.PlayUntilEnd(scene, false);
					ExpeditionTests.Acknowledge(scene);
				}
				else if (anomaly != null)
				{
					// its button, of the system's points' buttons laid in their order (SystemViz), shown once the player opens the
					// points' navigation
					int index = player.CurrentSystem.PointsOfInterest.IndexOf(anomaly);
					SystemPOIButton[] buttons = Scenes.Find<RectTransform>(scene.SystemView, "PoiButtons").GetComponentsInChildren<SystemPOIButton>(true);
					// A button not shown yet takes no click. The points' navigation is opened
					// instead, and the button is clicked on a later frame.
					if (!Scenes.Events.Click(buttons[index].gameObject))
					{
						Scenes.Events.Click(Scenes.Find<GenericButton>(scene.SystemView, "NavigateButton").gameObject);
					}
				}
				else if (player.CurrentSystem.Type != SystemType.Exit)
				{
					Scenes.Events.Click(scene.StarMapToggle.gameObject);
				}
			}
			else if (GameState.MainScene == SceneName.Navigation && scene.StarMap.CurrentStateStr == "Idle" && !scene.Dialog.DialogIsActive)
			{
				NavigationSystem next = NextSystem();
				Scenes.Events.Click(scene.StarMap.GetComponentsInChildren<NavigationSystemViz>(true).First(_viz => _viz.SystemModel == next).gameObject);
			}
		}

		// A run started from the main menu on the save there is, over the command center's scene with the fight's and the
		// expedition's; _seed: the run's; _newGame: how the player asks for it (New game, by default).
		private PlayMakerFSM NewRun(int _seed, Difficulty _difficulty = Difficulty.Hard, Action _newGame = null)
		{
			FightScene.Register();
			ExpeditionScene.Register();
			PlayMakerFSM root = Scenes.Restart();
			// The seed is set before the new run, so the run draws from it.
			root.GetComponent<RunSeedConfig>().specificSeed = _seed;
			Scenes.NewRun(root, _difficulty, _newGame);
			fight = FightScene.Current;
			run = GameState.CurrentRunState;
			return root;
		}

		// The frames as a slow machine runs them, twenty a second, the player acting on each, until _until holds.
		private bool Play(Func<bool> _until)
		{
			// At most 6000 frames, five minutes of play at twenty a second. The caller asserts
			// what Play returns, so a way that stalls fails with its message rather than running
			// on.
			for (int i = 0; i < 6000 && !_until(); i++)
			{
				Act();
				Engine.Step(1f / 20f);
			}
			return _until();
		}

		// The first expedition, which the game asks of a new player before the star map (CommandCenterController.RefreshToggleStarMap).
		private static bool FirstExpedition => GameState.CurrentSaveState.forceExpeditionBeforeMap && !GameState.CurrentSaveState.hasDoneFirstExpedition;

		// A planet's expedition not done yet while the first one waits; else an anomaly not visited yet of a calm system, where an
		// ambush may wait, while the sector's player seeks one.
		private bool Sought(POI _poi)
		{
			if (FirstExpedition)
			{
				return _poi.HasExpedition && !_poi.ExpeditionIsDone;
			}
			// In the last sector, the seeking rests on the officers unlocked, not on the count in
			// anomalies.
			bool seeking = run.SectorNumber == 3 ? GameState.CurrentSaveState.GetUnlockedOfficerCount() == 0 : anomalies[run.SectorNumber] > 0;
			return seeking && _poi.ParentSystem.Type == SystemType.Normal && _poi.ParentSystem.AlertLevel <= NavigationAlertLevel.Neutral
				&& _poi.HasPotentialThreat() && !_poi.visited;
		}

		// The linked system on the shortest way to the nearest system holding an anomaly sought, or to the exit.
		private NavigationSystem NextSystem()
		{
			NavigationSystem current = GameState.PlayerState.CurrentSystem;
			// A breadth-first search: each system reached maps to the one it was reached from, and
			// the current one maps to null, so the first target found is among the nearest.
			Dictionary<NavigationSystem, NavigationSystem> from = new Dictionary<NavigationSystem, NavigationSystem> { { current, null } };
			Queue<NavigationSystem> queue = new Queue<NavigationSystem>(new[] { current });
			NavigationSystem target = null;
			while (target == null && queue.Count > 0)
			{
				NavigationSystem system = queue.Dequeue();
				// The current system is never the target. The exit is a target only once no system
				// of the sector's graph holds a sought anomaly.
				if (system != current && (system.PointsOfInterest.Any(Sought) || system.Type == SystemType.Exit && !run.CurrentSectorNavigationModel.Graph.Any(_system => _system.PointsOfInterest.Any(Sought))))
				{
					target = system;
				}
				foreach (NavigationSystem linked in system.ConnectedSystems.Where(_linked => !from.ContainsKey(_linked)))
				{
					from[linked] = system;
					queue.Enqueue(linked);
				}
			}
			// Walked back from the target until the system whose predecessor is the current one,
			// the first step of the way. A target linked to the current system is returned as it
			// is.
			while (from[target] != current)
			{
				target = from[target];
			}
			return target;
		}

		// The fight fast-forwarded, the player's weapons deployed and one fired at the enemy's hull whenever one is ready; on its
		// start, the fight drawn is kept with the player's resources, and each ship's part has its view on the battlefield.
		private void Fight()
		{
			// A new descriptor, compared by reference, marks a new fight, so the steps below run
			// once per fight.
			if (GameState.PlayerState.CurrentFightDescriptor != fought)
			{
				fought = GameState.PlayerState.CurrentFightDescriptor;
				FightDefinition definition = fought.FightDefinition;
				fights.Add(definition);
				PlayerState player = GameState.PlayerState;
				scrap = player.Scrap;
				fuel = player.Fuel;
				weapons = player.Battleship.Weapons.Count;
				if (!definition.HasTag("boss"))
				{
					// A guardian's fight is not one the sector's anomalies seek.
					anomalies[run.SectorNumber]--;
				}
				// past a new player's first two fights, each is drawn for its sector
				if (fights.Count > 2)
				{
					Assert.Equal(run.SectorNumber.ToString(), definition.GetTagValue("sector"));
				}
				Assert.Equal(fight.PlayerShip.BattleshipParts.Count + fight.EnemyShip.BattleshipParts.Count,
					fight.BattlefieldUI.GetComponentsInChildren<HcoBattleshipPartViz>().Length);
			}
			// (and again once a tutorial shown during the fight, which pauses it, is clicked away)
			if (!Battlefield.IsFastForward)
			{
				fight.Speed.BUTTON_fastForward();
			}
			// the weapons deployed when the fight starts them undeployed (the player taken by surprise)
			foreach (Dock dock in fight.PlayerShip.WeaponDocks.Where(_dock => _dock.State == DockState.undeployed && _dock.CurrentDeployable != null && _dock.CanDeploy()))
			{
				fight.Player.DeployOnDock(dock, dock.CurrentDeployable);
			}
			// One weapon fired per frame at most: the first the player may fire.
			DeployableWeapon weapon = fight.PlayerShip.DeployableWeapons.FirstOrDefault(_weapon => fight.Player.CanFireWeapon(_weapon) == ApplicabilityResult.Applicable);
			if (weapon != null)
			{
				Assert.True(fight.Player.TryFireWeaponAt(weapon, fight.EnemyShip.BattleshipParts[0].MainCell));
			}
		}

		// A player who has played chapter 1's story in an earlier run (its premise, and its event at the last sector's exit, in the
		// guardian's place) starts a Hard run from the main menu over the command center's scene with the fight's,
		// and plays it through to the chapter's end.
		[Fact]
		public void AHardRunGoesThroughEverySectorOfTheChapterWinningItsAmbushesAndEachExitsGuardianForItsReward()
		{
			Scenes.StartAtMenu();
			StoryProgression story = GameState.CurrentSaveState.StoryProgression;
			foreach (string played in new[] { "awakening-orders_event", "distress-call_event" })
			{
				// Both started and ended, so the story counts each as played.
				story.EventStarted(played);
				story.EventEnded(played);
			}
			// Saved now: NewRun restarts the game (Scenes.Restart), which reads the save.
			GameState.ImmediateSave();
			// The run's seed stays fixed, so that each run of the test plays one way; no way tried stops before the chapter's end
			// (the seeds from 1 to 31, 42, 99, 123, 777, 2024: 20 and 42 stopped at a shop opened to sell a prop too many, now sold).
			NewRun(3);
			Assert.Equal(Difficulty.Hard, run.RunDifficulty);
			PlayerState player = GameState.PlayerState;
			for (int sector = 1; sector <= GameConfig.Configuration.MaxSectorNumberForAllPlayMode; sector++)
			{
				Assert.Equal(sector, run.SectorNumber);
				// the sector's anomalies and its exit's guardian, whose fight's victory hands the sector's reward once acknowledged,
				// and the exit's event done, the next sector (SystemViewFsmListener)
				Assert.True(Play(() =>
				{
					// The sector's guardian fought, the fight's FSM back in Hidden, and the run
					// past the sector or at the chapter's end.
					return fights.Count(_fight => _fight.HasTag("boss")) == sector && fight.Controller.CurrentStateStr == "Hidden"
						&& (run.SectorNumber > sector || GameState.IsEndOfChapter);
				}), "sector " + sector + ": " + string.Join(", ", fights.Select(_fight => _fight.Id)));
				// Play stops once the sector's guardian is counted, so the last fight drawn is it.
				FightDefinition guardian = fights.Last();
				Assert.Equal(sector.ToString(), guardian.GetTagValue("sector"));
				if (sector == GameConfig.Configuration.MaxSectorNumberForAllPlayMode)
				{
					// the run's last guardian ends the chapter: its victory hands no reward (FightController.ShowVictoryDialog)
					Assert.Equal(scrap, player.Scrap);
					break;
				}
				// the sector's reward, its resources adjusted to the run's difficulty
				float factor = run.ResourceAdjustedFactor;
				// The bounds are scaled by the factor, then rounded. In sector 1 with a factor of
				// 1, from 40 to 50; with 0.8, from 32 to 40.
				Assert.InRange(player.Scrap - scrap, Mathf.RoundToInt((20 + 20 * sector) * factor), Mathf.RoundToInt((25 + 25 * sector) * factor));
				// Two fuel scaled and rounded: 2 with a factor of 1, RoundToInt(1.6) = 2 with 0.8,
				// and 1 with 0.7.
				Assert.Equal(fuel + Mathf.RoundToInt(2 * factor), player.Fuel);
				Assert.Equal(weapons + 1, player.Battleship.Weapons.Count);
			}
			// in the last sector, a special officer unlocked: the cryopod's sleeper, or an officer drawn before it meets one, drawn
			// from the special drop (OutcomeDefinition, RunState.ApplyOutcome)
			Assert.True(GameState.CurrentSaveState.GetUnlockedOfficerCount() > 0);
			// a new player's first two fights, then one more at least besides the guardians
			Assert.Equal(new[] { "tier-0-1", "tier-0-2" }, fights.Take(2).Select(_fight => _fight.Id));
			Assert.True(fights.Count >= 6);
			// Every fight drawn was won.
			Assert.Equal(fights.Count, run.fightWonCount);
		}

		// A player who has finished the game once starts a chapter-2 run from the main menu's chapter panel, over the command
		// center's scene with the fight's, and plays it through every sector, each exit's guardian fighting for the chapter's
		// main faction (Configuration.GetMainFaction), to the chapter's end, which saves the next chapter (RootScene.EndCurrentChapter).
		[Fact]
		public void AChapterTwoRunFromTheChapterPanelGoesThroughEverySectorAndItsGuardiansToTheChaptersEnd()
		{
			StartChapterRun(2);
			for (int sector = 1; sector <= GameConfig.Configuration.MaxSectorNumberForAllPlayMode; sector++)
			{
				// In the last sector the sector number does not grow, so the chapter's number
				// passing to 3 ends it.
				Assert.True(Play(() => run.SectorNumber > sector || GameState.CurrentSaveState.ChapterNumber == 3),
					"sector " + sector + ": " + string.Join(", ", fights.Select(_fight => _fight.Id)));
			}
			Assert.Equal(new[] { "boss-sector-1-church", "boss-sector-2-church", "boss-sector-3-church" },
				fights.Where(_fight => _fight.HasTag("boss")).Select(_fight => _fight.Id));
			Assert.Equal(3, GameState.CurrentSaveState.ChapterNumber);
		}

		// In the last chapter's run, passed to its third sector as the game passes to a sector (RunState.NextSector, then the
		// sector's sun reached), the exit's guardian is the first of the chapter's special ones (RunState.GetBossFilter), and its
		// victory ends the game (GameState.IsEndGame): the chapter's badge won, the system view loads the end disclaimer, whose
		// button ends the run as a victory and returns to the main menu.
		[Fact]
		public void TheLastChaptersThirdSectorDrawsItsSpecialGuardianWhoseVictoryLeadsToTheEndDisclaimer()
		{
			// The two scenes the game's end loads are built here. Dispose removes their builders.
			Engine.SceneBuilders[SceneName.EndDisclaimer.ToString()] = BuildEndDisclaimer;
			Engine.SceneBuilders[SceneName.ReloadingScreen.ToString()] = _scene => new GameObject("ReloadingScreen").AddComponent<ReloadingScreenController>();
			PlayMakerFSM root = StartChapterRun(6);
			SystemViewFsmListener systemView = fight.CommandCenter.SystemView.explorationControllerBehaviour;
			// The run waits in its first system before it is moved to the third sector.
			Assert.True(Play(() => systemView.CurrentStateStr == "AwaitingAction"));
			run.NextSector(3);
			systemView.GoToPOI(run.CurrentSectorNavigationModel.Graph.RootSystem.Sun);
			Assert.True(Play(() => UnityEngine.Object.FindObjectOfType<EndDisclaimerController>() != null), string.Join(", ", fights.Select(_fight => _fight.Id)));
			Assert.Equal("sector-3-chapter-6-boss-1", fights.Last().Id);
			Assert.Equal(1, run.sector4BossKilledCount);
			Assert.True(GameState.IsEndGame);
			Assert.True(GameState.CurrentSaveState.AchievementsModel.IsAchievementUnlocked("achievement_win_chapter_6_empire_normal"));
			// its button, once its black screen is hidden, ends the run as a victory behind the reloading screen, which unloads it
			// and returns to the main menu
			EndDisclaimerController disclaimer = UnityEngine.Object.FindObjectOfType<EndDisclaimerController>();
			Button back = Scenes.Find<Button>(disclaimer, "ReturnButton");
			// The click waits until the black screen is hidden and the button takes clicks.
			// RunUntil returns whether that came.
			Assert.True(Scenes.RunUntil(() => Scenes.Find<UIGroupManager>(disclaimer, "BlackScreen").State == UIGroupManagerState.hidden && back.interactable));
			Scenes.Events.Click(back.gameObject);
			Assert.True(Scenes.RunUntil(() => root.ActiveStateName == "Menu" && Scenes.Menu != null));
			Assert.Equal(RunState.GameOverType.victory, GameState.gameOverType);
			Assert.False(GameState.HasCurrentRunState);
			Assert.False(SceneManager.GetSceneByName(SceneName.EndDisclaimer.ToString()).isLoaded);
		}

		// The EndDisclaimer scene: its controller over its black screen, with the beta and demo versions' marks.
		private static void BuildEndDisclaimer(Scene _scene)
		{
			GameObject root = new GameObject("EndDisclaimer");
			// The root is kept inactive while its fields are set, so the controller's Awake and
			// OnEnable run on them filled once it is activated.
			root.SetActive(false);
			EndDisclaimerController controller = root.AddComponent<EndDisclaimerController>();
			Engine.SetSerialized(controller, "blackScreen", Scenes.Ui<CanvasGroup>("BlackScreen", root.transform).gameObject.AddComponent<UIGroupManager>());
			Engine.SetSerialized(controller, "betaVersion", Scenes.Ui<RectTransform>("BetaVersion", root.transform));
			Engine.SetSerialized(controller, "demoVersion", Scenes.Ui<RectTransform>("DemoVersion", root.transform));
			Scenes.Ui<Button>("ReturnButton", root.transform).onClick.AddListener(controller.OnReturnToMenuClick);
			root.SetActive(true);
		}

		// A player who has finished the game once starts a run of the chapter from the main menu's chapter panel, over the
		// command center's scene with the fight's.
		private PlayMakerFSM StartChapterRun(int _chapter)
		{
			Scenes.StartAtMenu();
			GameState.CurrentSaveState.AchievementsModel.Achieve("achievement_story_ending_earth");
			GameState.ImmediateSave();
			// The run's seed stays fixed, as the chapter-1 run's does, so that its way is the same on every run.
			PlayMakerFSM root = NewRun(3, Difficulty.Normal, () => StartChapter(_chapter));
			Assert.Equal(_chapter, run.ChapterNumber);
			return root;
		}

		// The main menu's chapter panel opened, the chapter reached with its right arrow and its vignette clicked.
		private static void StartChapter(int _chapter)
		{
			Scenes.Events.Click(Scenes.Find<GenericButton>(Scenes.Menu, "ChapterButton").gameObject);
			ChapterSelectionUI panel = Scenes.Find<ChapterSelectionUI>(Scenes.Menu, "ChapterPanel");
			// Each click on the right arrow is followed by 30 engine steps before the panel's
			// chapter is read again.
			while (panel.CurrentChapterNumber < _chapter)
			{
				Scenes.Events.Click(Scenes.Find<Button>(panel, "Right").gameObject);
				Engine.Run(30);
			}
			Scenes.Events.Click(panel.GetComponentsInChildren<ChapterVignetteUI>().First(_vignette => _vignette.ChapterNumber == _chapter).gameObject);
		}

		// A new player (no story played) starts a Hard run from the main menu over the command center's scene with the fight's and
		// the expedition's: the premise's dialog in the run's first system, the first expedition before the star map, a prop too
		// many sold at the shop that opens for it, and the chapter played to the last sector's exit, where the story's event ends
		// it: its ending breaks the command center and gives the run's, the Hard run's and the ending's achievements, and chapter 2
		// is saved. Each tutorial the run starts shows, and is clicked away before the next: the first fight's four, in the
		// fight's Tutorial state, and the first expedition's.
		[Fact]
		public void ANewPlayersRunMeetsThePremiseTheFirstExpeditionAndTheStorysEndingAtTheLastExitWhichSavesTheNextChapter()
		{
			Scenes.StartAtMenu();
			CommandCenterScene scene = null;
			// each tutorial shown, with the fight's state then, and each ended
			List<string> tutorials = new List<string>();
			// The errors logged during the run are kept and checked once it is over.
			List<string> errors = Scenes.ErrorsLoggedDuring(() =>
			{
				// The run's seed stays fixed: its way meets a prop too many at a shop (a station's event bringing an officer), which
				// most ways do not.
				NewRun(42);
				scene = fight.CommandCenter;
				// Hooked before the run goes on, so the first tutorials are caught.
				TutorialController.Instance.OnTutorialStarted += _key => tutorials.Add(_key + " shown, the fight " + fight.Controller.CurrentStateStr);
				TutorialController.Instance.OnTutorialEnded += _key => tutorials.Add(_key + " ended");
				Assert.True(Scenes.RunUntil(() => scene.StarMap.CurrentStateStr == "Idle"));
				Assert.Equal("awakening-orders_localizer", scene.Dialog.CurrentDialogId);
				// the first expedition, on the premise's system's planet, next to the run's first system
				Assert.True(Play(() => GameState.CurrentSaveState.hasDoneFirstExpedition));
				Assert.Contains(GameState.PlayerState.CurrentSystem, run.CurrentSectorNavigationModel.Graph.RootSystem.ConnectedSystems);
				Assert.Equal(new[] { "xpcommando", "xpartefact", "xpthreat", "xpretreat", "xpofficer_survival", "xpresource", "xpcommando_survival" },
					tutorials.Where(_line => _line.StartsWith("xp") && _line.Contains(" shown")).Select(_line => _line.Split(' ')[0]));
				for (int sector = 1; sector <= GameConfig.Configuration.MaxSectorNumberForAllPlayMode; sector++)
				{
					// ChapterNumber passing to 2 ends the last sector, where the sector number
					// does not grow.
					Assert.True(Play(() => run.SectorNumber > sector || GameState.CurrentSaveState.ChapterNumber == 2), "sector " + sector + ": " + string.Join(", ", fights.Select(_fight => _fight.Id)));
				}
			});
			Assert.DoesNotContain(errors, _error => _error.Contains("Tutorial could not be shown"));
			PlayerState player = GameState.PlayerState;
			AchievementsModel achievements = GameState.CurrentSaveState.AchievementsModel;
			Assert.True(sold > 0);
			// (a tutorial seen is told ended again each time it is asked for again, as the star map's is on each arrival)
			string[] first = { "officer_deploy", "squadron_deploy", "weapon_deploy", "pause" };
			// The first eight lines of these four keys: each shown during the Tutorial state and
			// ended before the next one shows.
			Assert.Equal(first.SelectMany(_key => new[] { _key + " shown, the fight Tutorial", _key + " ended" }),
				tutorials.Where(_line => first.Contains(_line.Split(' ')[0])).Take(first.Length * 2));
			// the story's event met at the last sector's exit, in its guardian's place
			Assert.Equal(GameConfig.Configuration.MaxSectorNumberForAllPlayMode, run.SectorNumber);
			Assert.Equal(SystemType.Exit, player.CurrentSystem.Type);
			Assert.Equal("distress-call_event", player.CurrentPOI.EventId);
			// No guardian of the last sector was fought, since the story's event took its place.
			Assert.DoesNotContain(fights, _fight => _fight.HasTag("boss") && _fight.GetTagValue("sector") == run.SectorNumber.ToString());
			Assert.True(Scenes.Find<Transform>(scene.Root.transform, "BrokenCC").gameObject.activeInHierarchy);
			Assert.False(scene.Officers.gameObject.activeSelf);
			Assert.True(achievements.IsAchievementUnlocked(player.Battleship.BattleshipDef.AchievementRunId));
			Assert.True(achievements.IsAchievementUnlocked("achievement_hard_run"));
			Assert.True(achievements.IsAchievementUnlocked("achievement_story_ending_earth"));
			// chapter 2, saved: the program started again finds it
			Scenes.Restart();
			Assert.Equal(2, GameState.CurrentSaveState.ChapterNumber);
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
				// Two fights counted won, so the next is drawn through the sector's filter, not as
				// a new player's first ones.
				GameState.CurrentSaveState.fightWonCount = 2;
				for (int sector = 1; sector <= GameConfig.Configuration.MaxSectorNumberForAllPlayMode; sector++)
				{
					run.NextSector(sector);
					run.ResetPlayerPosition();
					foreach (int part in new[] { 0, 1 })
					{
						// 0 visited keeps the sector's first part; 100 is taken as enough for its
						// second.
						player.totalSectorDifferentPoiVisited = part * 100;
						// A child randomizer per part, so each part's draw is its own.
						FightDefinition fight = new FightDescriptor(player.CurrentPOI.Randomizer.CreateChild(part)).FightDefinition;
						Assert.Equal(sector.ToString(), fight.GetTagValue("sector"));
						Assert.Equal(part.ToString(), fight.GetTagValue("part"));
					}
				}
			}
			finally
			{
				// Left even when an assertion fails, so the next test starts without this run.
				Scenes.Leave();
			}
		}
	}
}
