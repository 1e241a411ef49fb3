/*
 * Fires the player's first deployable weapon at the enemy's first part, in a fight scene built
 * from a fresh run. Shots are counted through the weapon's OnProjectileCreated event. The scene is
 * left in finally, so a failed assertion still leaves it before the next test in the Engine
 * collection.
 */
using CryingSuns.Fight;
using CryingSuns.PlayerStatus;
using CryingSuns.Tests.Fight;
using CryingSuns.Tests.NewGame;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Animation
{
	[Collection("Engine")]
	public class WeaponVizTests
	{
		// The player's weapon viz in a fight built from the shipped data: its shot leaves when its firing animation ends
		// (StateMachineWeaponFireExit), not before; a firing canceled meanwhile ends the animation at once, with no shot.
		[Fact]
		public void AWeaponShootsAtTheEndOfItsFiringAnimationAndNotOnceCanceled()
		{
			Engine.Reset();
			Scenes.StartNewRun();
			// The fight's descriptor is built from a child of the current point of interest's
			// randomizer.
			GameState.PlayerState.CurrentFightDescriptor = new FightDescriptor(GameState.PlayerState.CurrentPOI.Randomizer.CreateChild(-1));
			FightScene fight = FightScene.Build();
			try
			{
				DeployableWeapon weapon = fight.PlayerShip.DeployableWeapons[0];
				HexCell target = fight.EnemyShip.BattleshipParts[0].MainCell;
				WeaponViz viz = fight.PlayerViz.WeaponsDoors[0].WeaponViz;
				Animator animator = viz.GetComponent<Animator>();
				int shots = 0;
				weapon.Weapon.OnProjectileCreated += (_weapon, _projectile) => shots++;

				// Waits, bounded at 3000 steps, until the weapon can fire.
				Assert.True(Scenes.RunUntil(() => fight.Player.CanFireWeapon(weapon) == ApplicabilityResult.Applicable, 3000));
				Assert.True(fight.Player.TryFireWeaponAt(weapon, target));
				// Over 90% through the Firing state no shot has left yet; the shot must follow
				// within 10 steps, with the viz back in Deployed.
				Assert.True(Scenes.RunUntil(() => animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.9f));
				Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Firing"));
				Assert.Equal(0, shots);
				Assert.True(Scenes.RunUntil(() => shots == 1, 10));
				Assert.Equal("Deployed", viz.CurrentStateStr);

				Assert.True(Scenes.RunUntil(() => fight.Player.CanFireWeapon(weapon) == ApplicabilityResult.Applicable, 3000));
				Assert.True(fight.Player.TryFireWeaponAt(weapon, target));
				// Canceled one step after firing; a step later the viz and its animator are back
				// in Deployed, and 60 more steps leave the count at the first shot's 1.
				Engine.Step();
				weapon.Weapon.CancelFiring();
				Engine.Step();
				Assert.Equal("Deployed", viz.CurrentStateStr);
				Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Deployed"));
				Engine.Run(60);
				Assert.Equal(1, shots);
			}
			finally
			{
				Scenes.Leave();
			}
		}
	}
}
