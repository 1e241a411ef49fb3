/*
 * Two officers added to a fresh ship are handed to a player controller, which deploys one into the
 * hull's support dock and records the deploy. Docks that are occupied or locked for critical
 * recovery are refused without a record. After ten seconds of the ship's update, the controller
 * undeploys and the dock takes the other officer.
 */
using CryingSuns.Fight;
using CryingSuns.PlayerStatus;
using CryingSuns.Tests.Ships;
using CryingSuns.Tools;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Fight
{
	[Collection("Engine")]
	public class ActionDescriptorTests
	{
		[Fact]
		public void ThePlayerControllerDeploysAndUndeploysAnOfficerThroughItsDock()
		{
			Engine.Reset();
			BattleshipState ship = BattleshipState.CreateFromDefinition(BattleshipStateTests.BuildConfiguration(), Team.player, new SeededRandomizer(1));
			ship.AddOfficerState(GameConfig.GetDefinition<OfficerDefinition>(DatabaseType.Officers, "officer.ada"));
			ship.AddOfficerState(GameConfig.GetDefinition<OfficerDefinition>(DatabaseType.Officers, "officer.bo"));
			DeployableOfficer ada = ship.DeployableOfficers[0];
			DeployableOfficer bo = ship.DeployableOfficers[1];
			Dock hullDock = ship.GetSupportDocksOfRoom(BattleshipRoom.Hull)[0];
			Dock weaponsDock = ship.GetSupportDocksOfRoom(BattleshipRoom.Weapons)[0];
			PlayerController controller = new GameObject("player").AddComponent<PlayerController>();

			Assert.True(controller.TryDeployFromDock(ada, hullDock));
			Assert.Same(ada, hullDock.CurrentDeployable);
			Assert.Equal(DockState.deploying, hullDock.State);
			ActionDescriptor deploy = Assert.Single(controller.ActionHistory);
			Assert.Equal(CombatActionType.Deploy, deploy.ActionType);
			Assert.Same(hullDock, deploy.SourceDock);
			// no engine step runs between the call and this check, so the stamp is this frame's
			// time
			Assert.Equal(Time.time, deploy.ExecutedAt);

			// an occupied dock, or one of a room recovering from a critical, takes no one
			Assert.False(controller.TryDeployFromDock(bo, hullDock));
			ship.LockDockForCriticalRecovery(BattleshipRoom.Weapons);
			Assert.False(controller.TryDeployFromDock(bo, weaponsDock));
			Assert.Null(weaponsDock.CurrentDeployable);
			// refused calls add nothing: the history still holds the one deploy
			Assert.Single(controller.ActionHistory);

			// ten seconds of updates take the hull dock from deploying to deployed
			ship.Update(10f);
			Assert.Equal(DockState.deployed, hullDock.State);
			Assert.True(controller.TryUndeploy(hullDock));
			Assert.Equal(CombatActionType.UnDeploy, System.Linq.Enumerable.Last(controller.ActionHistory).ActionType);
			ship.Update(10f);
			Assert.Equal(DockState.undeployed, hullDock.State);
			// once undeployed, the dock takes the second officer
			Assert.True(controller.TryDeployFromDock(bo, hullDock));
		}
	}
}
