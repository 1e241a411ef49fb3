using CryingSuns.Battleships;
using CryingSuns.Fight;
using CryingSuns.PlayerStatus;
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
		private static FightScene StartFight()
		{
			Engine.Reset();
			Scenes.StartNewRun();
			GameState.PlayerState.CurrentFightDescriptor = new FightDescriptor(GameState.PlayerState.CurrentPOI.Randomizer.CreateChild(-1));
			return FightScene.Build();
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
		public void TheAiDeploysItsWeaponAndItsShotsHitThePlayerUntilTheFightIsLost()
		{
			FightScene fight = StartFight();
			try
			{
				BattleshipLife playerLife = fight.PlayerShip.BattleshipState.BattleshipLife;
				float fullLife = playerLife.GetTotalHullLife();

				BattleshipLife enemyLife = fight.EnemyShip.BattleshipState.BattleshipLife;
				bool defeated = false;
				Battlefield.Instance.OnPlayerDefeat += () => defeated = true;

				Assert.True(RunUntil(() => playerLife.GetTotalHullLife() < fullLife));
				Assert.Contains(fight.Ai.ActionHistory, action => action.ActionType == CombatActionType.Deploy);
				Assert.Contains(fight.Ai.ActionHistory, action => action.ActionType == CombatActionType.FireWeapon);

				// left undefended, the player's hull goes down shot after shot until the fight is lost
				Assert.True(Scenes.RunUntil(() => defeated, 6000));
				Assert.False(playerLife.IsAlive());
				Assert.True(enemyLife.IsAlive());
				Assert.False(Battlefield.HasInstance);
			}
			finally
			{
				Scenes.Leave();
			}
		}

		[Fact]
		public void ASquadronLaunchesMovesOnTheGridOnlyAndTheEnemysIsDestroyedByTheBattleshipWeapon()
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

				DeployableWeapon weapon = fight.PlayerShip.DeployableWeapons[0];
				while (enemy.Life > 0f)
				{
					float life = enemy.Life;
					Assert.True(RunUntil(() => fight.Player.CanFireWeaponAt(weapon, enemy.MainCell) == ApplicabilityResult.Applicable));
					Assert.True(fight.Player.TryFireWeaponAt(weapon, enemy.MainCell));
					Assert.True(RunUntil(() => enemy.Life < life));
				}
				Assert.True(RunUntil(() => Battlefield.Instance.GetCount<HcoSquadron>(Team.enemy) == 0));
				Assert.Equal(HcoState.beingRemoved, enemy.State);
				Assert.True(fight.EnemyShip.BattleshipState.BattleshipLife.IsAlive());
			}
			finally
			{
				Scenes.Leave();
			}
		}

		[Fact]
		public void DestroyingTheEnemyHullEndsTheFightInVictory()
		{
			FightScene fight = StartFight();
			try
			{
				bool? perfect = null;
				Battlefield.Instance.OnPlayerVictory += _perfect => perfect = _perfect;
				DeployableWeapon weapon = fight.PlayerShip.DeployableWeapons[0];
				BattleshipLife enemyLife = fight.EnemyShip.BattleshipState.BattleshipLife;
				BattleshipLife playerLife = fight.PlayerShip.BattleshipState.BattleshipLife;
				while (enemyLife.IsAlive())
				{
					Assert.True(RunUntil(() => fight.Player.CanFireWeapon(weapon) == ApplicabilityResult.Applicable));
					float life = enemyLife.GetTotalHullLife();
					Assert.True(fight.Player.TryFireWeaponAt(weapon, fight.EnemyShip.BattleshipParts[0].MainCell));
					Assert.True(RunUntil(() => enemyLife.GetTotalHullLife() < life));
				}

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
	}
}
