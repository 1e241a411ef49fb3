using System.Linq;
using CryingSuns.Battleships;
using CryingSuns.Dialogs;
using CryingSuns.Fight;
using CryingSuns.Navigation;
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Space;
using CryingSuns.Tools;
using CryingSuns.UITools;
using CryingSuns.Tests.NewGame;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Fight
{
	[Collection("Engine")]
	public class FightTests
	{
		// A new run started from the main menu, then the fight its current point of interest generates, as the command
		// center does on an event's fight (CommandCenterController.OnFightGeneratedCb), built in the Fight scene.
		// _seed: the run's seed (random by default); _upgrade: an upgrade of the ship bought in the command center before the
		// fight (what the upgrade screen's purchase applies).
		private static FightScene StartFight(bool _views = true, int _seed = RunSeedConfig.SPECIFIC_SEED_PROD_VALUE, UpgradeType? _upgrade = null)
		{
			Engine.Reset();
			Scenes.StartNewRun(Difficulty.Normal, _seed);
			if (_upgrade != null)
			{
				GameState.PlayerState.Battleship.UpgradeModel.ApplyOneUpgrade(_upgrade.Value);
			}
			GameState.PlayerState.CurrentFightDescriptor = new FightDescriptor(GameState.PlayerState.CurrentPOI.Randomizer.CreateChild(-1));
			return FightScene.Build(_views);
		}

		// A new run started from the main menu; the player goes from threatened point of interest to threatened point of interest
		// of the sector's calm systems (where a won fight draws its reward) until one holds an ambush; its dialog played as the dialog controller plays it,
		// whose fight is an outcome applied to the run, and the fight the command center makes of it
		// (CommandCenterController.OnFightGeneratedCb), built in the Fight scene with the command center's scene, and run by
		// FightController's FSM from its first state.
		private static FightScene StartAmbushFight(out PlayMakerFSM _root)
		{
			Engine.Reset();
			_root = Scenes.StartNewRun();
			PlayerState player = GameState.PlayerState;
			POI poi = null;
			foreach (POI threatened in GameState.CurrentRunState.CurrentSectorNavigationModel.Graph
				.Where(_system => _system.Type == SystemType.Normal && _system.AlertLevel <= NavigationAlertLevel.Neutral)
				.SelectMany(_system => _system.PointsOfInterest).Where(_poi => _poi.HasPotentialThreat()))
			{
				player.ChangeCurrentSystem(threatened.ParentSystem);
				player.ChangeCurrentPOI(threatened);
				if (threatened.EventId == "ambush_event")
				{
					poi = threatened;
					break;
				}
			}
			Assert.NotNull(poi);
			GameState.CurrentRunState.OnFightGenerated += _data => player.CurrentFightDescriptor = new FightDescriptor(poi.Randomizer.CreateChild(-1), _data);
			DialogModel dialog = poi.EventDefinition.InstantiateLocalizedDialogModel(poi.Randomizer);
			dialog.OnFightTrigger += _data =>
			{
				OutcomeResult fight = new OutcomeResult();
				fight.Add(OutcomeItemType.Fight, 1, null, _data);
				GameState.CurrentRunState.ApplyOutcome(fight);
			};
			for (int i = 0; i < 10 && player.CurrentFightDescriptor == null; i++)
			{
				dialog.Update(60f);
				dialog.AdvanceToNextEntry();
			}
			return FightScene.Build(true, true).Show();
		}

		// The player's first weapon fired at the enemy's hull each time it is ready, until the enemy is destroyed.
		internal static void DestroyEnemy(FightScene _fight)
		{
			DeployableWeapon weapon = _fight.PlayerShip.DeployableWeapons[0];
			BattleshipLife enemyLife = _fight.EnemyShip.BattleshipState.BattleshipLife;
			while (enemyLife.IsAlive())
			{
				Assert.True(RunUntil(() => _fight.Player.CanFireWeapon(weapon) == ApplicabilityResult.Applicable));
				float life = enemyLife.GetTotalHullLife();
				Assert.True(_fight.Player.TryFireWeaponAt(weapon, _fight.EnemyShip.BattleshipParts[0].MainCell));
				Assert.True(RunUntil(() => enemyLife.GetTotalHullLife() < life));
			}
		}

		private static bool RunUntil(System.Func<bool> _condition) => Scenes.RunUntil(_condition, 3000);

		private static WeaponViz Viz(BattleshipTopViz _ship) => _ship.WeaponsDoors[0].WeaponViz;

		[Fact]
		public void ThePlayersWeaponHitsTheEnemyHullAndIsRefusedWhileItReloads()
		{
			FightScene fight = StartFight();
			try
			{
				DeployableWeapon weapon = fight.PlayerShip.DeployableWeapons[0];
				HexCell target = fight.EnemyShip.BattleshipParts[0].MainCell;
				BattleshipLife enemyLife = fight.EnemyShip.BattleshipState.BattleshipLife;
				float fullLife = enemyLife.GetTotalHullLife();

				Assert.True(RunUntil(() => fight.Player.CanFireWeapon(weapon) == ApplicabilityResult.Applicable));
				Assert.True(fight.Player.TryFireWeaponAt(weapon, target));
				Assert.Equal("Firing", Viz(fight.PlayerViz).CurrentStateStr);

				Assert.True(RunUntil(() => enemyLife.GetTotalHullLife() < fullLife));
				Assert.Equal(fullLife - weapon.WeaponData.ProjectileData.damages, enemyLife.GetTotalHullLife());
				Assert.True(fight.EnemyShip.BattleshipState.GetRoomHeat(BattleshipRoom.Hull) > 0f);
				Assert.Equal("Deployed", Viz(fight.PlayerViz).CurrentStateStr);
				Assert.Equal(ApplicabilityResult.ActionNotReadyYet, fight.Player.CanFireWeapon(weapon));
				Assert.False(fight.Player.TryFireWeaponAt(weapon, target));
				Assert.Single(fight.Player.ActionHistory, action => action.ActionType == CombatActionType.FireWeapon);
			}
			finally
			{
				Scenes.Leave();
			}
		}

		[Fact]
		public void TheAiDeploysItsWeaponAndItsShotsHitThePlayerUntilTheFightIsLostAndItStops()
		{
			FightScene fight = StartFight();
			try
			{
				BattleshipLife playerLife = fight.PlayerShip.BattleshipState.BattleshipLife;
				float fullLife = playerLife.GetTotalHullLife();
				BattleshipLife enemyLife = fight.EnemyShip.BattleshipState.BattleshipLife;
				Battlefield battlefield = Battlefield.Instance;

				Assert.True(RunUntil(() => playerLife.GetTotalHullLife() < fullLife));
				Assert.Contains(fight.Ai.ActionHistory, action => action.ActionType == CombatActionType.Deploy);
				Assert.Contains(fight.Ai.ActionHistory, action => action.ActionType == CombatActionType.FireWeapon);

				// left undefended, the player's hull goes down shot after shot until the fight is lost, and the AI stops
				Assert.True(fight.Ai.enabled);
				Assert.True(Scenes.RunUntil(() => battlefield.CurrentFightState == Battlefield.FightState.EnemyWon, 6000));
				Assert.False(playerLife.IsAlive());
				Assert.True(enemyLife.IsAlive());
				Assert.False(fight.Ai.enabled);
			}
			finally
			{
				Scenes.Leave();
			}
		}

		[Fact]
		public void ASquadronLaunchesMovesOnTheGridOnlyAttacksInSkirmishAndIsDestroyed()
		{
			FightScene fight = StartFight();
			try
			{
				DeployableSquadron squadron = (DeployableSquadron)fight.PlayerShip.SquadronDocks[0].CurrentDeployable;
				HcoSquadron enemy = Battlefield.Instance.Get<HcoSquadron>(0, Team.enemy);
				Assert.True(RunUntil(() => squadron.HasSquadronDeployed));
				HexCell launchCell = squadron.Squadron.MainCell;

				Assert.False(fight.Player.TryMoveSquadron(squadron, Battlefield.Instance.HexGrid.GetCellAt(new Coords(FightDefinition.GRID_WIDTH, 0))));
				HexCell destination = Battlefield.Instance.HexGrid.GetCellAt(new Coords(launchCell.X + 2, launchCell.Y - 2));
				Assert.True(fight.Player.TryMoveSquadron(squadron, destination));
				Assert.True(RunUntil(() => squadron.Squadron.MainCell == destination && squadron.Squadron.IsIdle()));

				// sent after the enemy's, it engages it in skirmish: its close-range weapon fires from its ship's viz and hits, until
				// the enemy's destroys it
				HcoSquadron ours = squadron.Squadron;
				Assert.True(fight.Player.TryChaseHco(squadron, enemy));
				Assert.True(RunUntil(() => ours.EngagedTargetHco == enemy && enemy.Life < enemy.LifeMax));
				Assert.NotNull(ours.SkirmishWeapon.source);
				Assert.Equal(HcoState.skirmish, ours.State);
				Assert.True(RunUntil(() => Battlefield.Instance.GetCount<HcoSquadron>(Team.player) == 0));
				Assert.Equal(HcoState.beingRemoved, ours.State);
				// removed, it no longer counts as heading for its last destination
				Assert.DoesNotContain(Battlefield.Instance.HexGrid.Cells, _cell => _cell.destinationCountForPlayer != 0);
				Assert.True(enemy.Life > 0f && enemy.Life < enemy.LifeMax);
			}
			finally
			{
				Scenes.Leave();
			}
		}

		[Fact]
		public void AMintKillerOfficerInTheSquadronsRoomSpeedsUpTheSkirmishFireOfTheSquadronOut()
		{
			// a run whose first officer chosen has the mint killer ability, with a support dock bought for the squadrons' room
			FightScene fight = StartFight(true, 1, UpgradeType.SquadronsSupportDock);
			try
			{
				DeployableSquadron squadron = (DeployableSquadron)fight.PlayerShip.SquadronDocks[0].CurrentDeployable;
				HcoSquadron enemy = Battlefield.Instance.Get<HcoSquadron>(0, Team.enemy);
				DeployableOfficer officer = fight.PlayerShip.DeployableOfficers[0];
				Assert.Equal(OfficerAbilityType.mintKiller, officer.OfficerAbilityType);
				Assert.True(RunUntil(() => squadron.HasSquadronDeployed));

				// the officer placed in the squadrons' room once the squadron is out; the squadron then sent after the enemy's:
				// engaged with a squadron that is no wreck, its close-range weapon reloads faster by the officer's bonus
				Dock supportDock = fight.PlayerShip.BattleshipState.GetSupportDocksOfRoom(BattleshipRoom.Squadrons)[0];
				Assert.True(fight.Player.TryDeployFromDock(officer, supportDock));
				Assert.True(RunUntil(() => supportDock.State == DockState.deployed));
				Assert.True(fight.Player.TryChaseHco(squadron, enemy));
				Assert.True(RunUntil(() => squadron.Squadron.EngagedTargetHco == enemy));
				Assert.True(squadron.Squadron.HasModifiersFrom(HcoAttributeModifierName.OfficerMintKiller.ToString(), officer));
			}
			finally
			{
				Scenes.Leave();
			}
		}

		[Fact]
		public void AFightShownWithNoFightDescriptorIsBuiltFromTheTestFightDataAndConvertsRotationsThroughItsController()
		{
			Engine.Reset();
			Scenes.StartNewRun();
			try
			{
				// at an event's point of interest that generated no fight: FightBuilder.SetupNewFight makes the descriptor of its
				// test fight data (none set: seed 0 and a fight definition drawn for the run)
				POI poi = GameState.CurrentRunState.CurrentSectorNavigationModel.Graph.Where(_system => _system.Type == SystemType.Normal)
					.SelectMany(_system => _system.PointsOfInterest).First(_poi => _poi.HasPotentialThreat());
				GameState.PlayerState.ChangeCurrentSystem(poi.ParentSystem);
				GameState.PlayerState.ChangeCurrentPOI(poi);
				Assert.NotNull(poi.EventDefinition);
				FightScene fight = FightScene.Build(true, true).Show();
				Assert.True(RunUntil(() => fight.Controller.CurrentStateStr == "Fight"));
				FightDescriptor descriptor = GameState.PlayerState.CurrentFightDescriptor;
				Assert.NotNull(descriptor);
				Assert.Same(descriptor.EnemyBattleshipDefinition, Battlefield.Instance.EnemyBattleship.BattleshipState.BattleshipDef);

				// a rotation in the fight's space is one relative to the controller's transform, and back
				fight.Controller.transform.rotation = Quaternion.Euler(30f, 60f, 0f);
				Transform child = new GameObject("Child").transform;
				child.SetParent(fight.Controller.transform, false);
				child.localRotation = Quaternion.Euler(0f, 0f, 45f);
				Assert.True(Quaternion.Angle(child.rotation, FightController.GetWorldRotation(child.localRotation)) < 0.01f);
				Assert.True(Quaternion.Angle(child.localRotation, FightController.GetFightRotation(child.rotation)) < 0.01f);
			}
			finally
			{
				Scenes.Leave();
			}
		}

		[Fact]
		public void DestroyingTheEnemyHullEndsTheFightInVictory()
		{
			FightScene fight = StartFight(false);
			try
			{
				bool? perfect = null;
				Battlefield.Instance.OnPlayerVictory += _perfect => perfect = _perfect;
				BattleshipLife enemyLife = fight.EnemyShip.BattleshipState.BattleshipLife;
				BattleshipLife playerLife = fight.PlayerShip.BattleshipState.BattleshipLife;
				DestroyEnemy(fight);

				Assert.True(RunUntil(() => perfect != null));
				Assert.True(perfect);
				Assert.False(enemyLife.IsAlive());
				Assert.False(Battlefield.HasInstance);
				Assert.True(playerLife.IsAlive());
			}
			finally
			{
				Scenes.Leave();
			}
		}

		[Fact]
		public void AFightRunByItsControllerFromItsSetupIsWonRewardedRecordedAndGoesBackToExploration()
		{
			FightScene fight = StartAmbushFight(out PlayMakerFSM root);
			try
			{
				int savedWins = GameState.CurrentSaveState.fightWonCount;
				Assert.True(RunUntil(() => fight.Controller.CurrentStateStr == "Fight"));
				Assert.Equal(Battlefield.FightState.InProgress, Battlefield.Instance.CurrentFightState);
				BattleshipTopViz enemyViz = fight.Builder.enemyBattleshipTopViz;
				// the fight is shown paused; the player starts it
				Assert.True(Battlefield.IsPaused);
				fight.Speed.BUTTON_play();
				int scrap = GameState.PlayerState.Scrap;
				DestroyEnemy(fight);

				// the battlefield's victory leads the fight's FSM to its Victory state, which shows the reward drawn at the fight's
				// setup; once acknowledged, the run has it, the run and the save count the fight won, the enemy's wreck is left in
				// the system, and the game goes back to exploration
				Assert.True(RunUntil(() => fight.CommandCenter.Outcome.State == UIGroupManagerState.shown));
				Assert.Equal("Victory", fight.Controller.CurrentStateStr);
				Assert.NotEmpty(fight.CommandCenter.Outcome.GetComponentsInChildren<OutcomeItemUI>());
				Scenes.Events.Click(fight.CommandCenter.OutcomeContinue.gameObject);
				Assert.True(RunUntil(() => root.ActiveStateName == "Exploration"));
				Assert.InRange(GameState.PlayerState.Scrap - scrap, 20, 30);
				Assert.Equal(1, GameState.CurrentRunState.fightWonCount);
				Assert.Equal(savedWins + 1, GameState.CurrentSaveState.fightWonCount);
				Assert.Null(GameState.PlayerState.CurrentFightDescriptor);
				Assert.Same(enemyViz, StellarSystemController.Instance.BattleshipVisual);
				Assert.Equal(SceneName.Exploration, GameState.MainScene);
			}
			finally
			{
				Scenes.Leave();
			}
		}

		[Fact]
		public void AFightLostLoadsTheDefeatSceneWhichEndsTheRun()
		{
			FightScene fight = StartAmbushFight(out PlayMakerFSM root);
			try
			{
				Assert.True(RunUntil(() => fight.Controller.CurrentStateStr == "Fight"));
				fight.Speed.BUTTON_fastForward();

				// left undefended, the battleship is destroyed: the fight's FSM hands its defeat on to the root's, whose Defeat scene
				// ends the run
				Assert.True(Scenes.RunUntil(() => Scenes.Defeat != null, 8000));
				Assert.Equal("Defeat", fight.Controller.CurrentStateStr);
				Assert.Equal("Defeat", root.ActiveStateName);
				Assert.True(Scenes.RunUntil(() => !GameState.HasCurrentRunState));
				Assert.False(GameState.RunStateFileExists);
			}
			finally
			{
				Scenes.Leave();
			}
		}

		[Fact]
		public void ASurrenderDrawsItsOwnRewardAndTheExitSystemsFightTheSectorsReward()
		{
			Scenes.StartNewRun();
			try
			{
				PlayerState player = GameState.PlayerState;
				RunState run = GameState.CurrentRunState;
				SeededRandomizer randomizer = player.CurrentPOI.Randomizer.CreateChild(-1);
				Assert.InRange(run.GetSurrenderOutcomeResult(randomizer).ScrapAmount, 10, 15);

				player.ChangeCurrentSystem(run.CurrentSectorNavigationModel.Graph.EndSystem);
				OutcomeResult reward = run.GetFightOutcomeResult(randomizer);
				Assert.InRange(reward.ScrapAmount, 40, 50);
				Assert.Equal(2, reward.FuelAmount);
			}
			finally
			{
				Scenes.Leave();
			}
		}
	}
}
