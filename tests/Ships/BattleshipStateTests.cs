/*
 * Checks BattleshipState: a player ship saved into a run comes back with the same docks, hull,
 * officers and upgrades; a critical locks a room's docks for the recovery duration; and an officer
 * beyond the roster count overflows until one is removed. BuildConfiguration installs a hand-made
 * Configuration in a ConfigurationHolder on an active GameObject, from which the tests then look
 * up the two officers through GameConfig.GetDefinition. Upgrade and Officer are small factories
 * for its definition data.
 */
using System.Collections.Generic;
using CryingSuns.Fight;
using CryingSuns.PlayerStatus;
using CryingSuns.Serialization;
using CryingSuns.Serialization.Navigation;
using CryingSuns.Tools;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Ships
{
	[Collection("Engine")]
	public class BattleshipStateTests
	{
		private static SerializableUpgradeItemState Upgrade(UpgradeType _type, int _level, int _max)
		{
			return new SerializableUpgradeItemState { upgradeKey = _type, upgradeLevel = _level, maxUpgradeLevel = _max };
		}

		private static OfficerDefinition Officer(string _id)
		{
			OfficerDefinition officer = ScriptableObject.CreateInstance<OfficerDefinition>();
			officer.Init(_id);
			return officer;
		}

		// A configuration and a player battleship made in code: 2 weapon docks, 1 squadron dock, 2 hull support docks,
		// 1 weapons support dock, 1 hull bar (a second one can be bought).
		internal static BattleshipDefinition BuildConfiguration()
		{
			Configuration configuration = ScriptableObject.CreateInstance<Configuration>();
			UpgradeConfiguration upgrades = configuration.UpgradeConfiguration;
			Engine.SetSerialized(upgrades, "lifeAddedByLifeBar", 0);
			Engine.SetSerialized(upgrades, "costsForHullBar", new List<int> { 10, 10 });
			Engine.SetSerialized(upgrades, "costsForWeaponDock", new List<int> { 10, 10 });
			Engine.SetSerialized(upgrades, "costsForSquadronDock", new List<int> { 10 });
			Engine.SetSerialized(upgrades, "costsForHullSupportDock", new List<int> { 10, 10 });
			Engine.SetSerialized(upgrades, "costsForWeaponsSupportDock", new List<int> { 10 });
			// A heat cap of 100 is what the critical test hits when it adds 150 heat.
			Engine.SetSerialized(upgrades, "maxHeatForHeatCapacitor", new List<int> { 100 });
			Engine.SetSerialized(upgrades, "squadronLockTimePerUpgradeLevel", new List<float> { 5f });
			// These two values set the recovery duration and cooling rate checked in the critical
			// test.
			Engine.SetSerialized(configuration.FightConfiguration, "weaponCriticalRecoveryDuration", 5f);
			Engine.SetSerialized(configuration.FightConfiguration, "roomCoolingBySec", 2f);
			// A roster of 1 is what makes the second officer overflow in the roster test.
			Engine.SetSerialized(configuration.OfficerConfiguration, "officerRosterCount", 1);

			BattleshipDefinition ship = ScriptableObject.CreateInstance<BattleshipDefinition>();
			ship.Init("bs.test", "player");
			Engine.SetSerialized(ship, "structuresLife", 30f);
			Engine.SetSerialized(ship, "upgrades", new SerializableUpgradeState
			{
				items = new List<SerializableUpgradeItemState>
				{
					Upgrade(UpgradeType.WeaponDock, 2, 2), Upgrade(UpgradeType.SquadronDock, 1, 1), Upgrade(UpgradeType.HullSupportDock, 2, 2),
					Upgrade(UpgradeType.WeaponsSupportDock, 1, 1), Upgrade(UpgradeType.HullBar, 0, 2),
				},
			});
			OfficerDatabase officers = ScriptableObject.CreateInstance<OfficerDatabase>();
			Engine.SetSerialized(officers, "entries", new List<OfficerDefinition> { Officer("officer.ada"), Officer("officer.bo") });
			BattleshipDatabase battleships = ScriptableObject.CreateInstance<BattleshipDatabase>();
			Engine.SetSerialized(battleships, "entries", new List<BattleshipDefinition> { ship });
			Definitions definitions = ScriptableObject.CreateInstance<Definitions>();
			Engine.SetSerialized(definitions, "battleships", battleships);
			Engine.SetSerialized(definitions, "officers", officers);
			Engine.SetSerialized(configuration, "definitions", definitions);
			// The holder is configured while its GameObject is inactive, so gameConfig is set
			// before the component wakes on activation.
			GameObject root = new GameObject("root");
			root.SetActive(false);
			Engine.SetSerialized(root.AddComponent<ConfigurationHolder>(), "gameConfig", configuration);
			root.SetActive(true);
			return ship;
		}

		[Fact]
		public void APlayerShipSavedInTheRunComesBackTheSame()
		{
			Engine.Reset();
			BattleshipDefinition ship = BuildConfiguration();
			PlayerState player = new PlayerState();
			player.CreateInitialPlayerBattleship(ship, new SeededRandomizer(1));
			// After one HullBar upgrade and one destroyed part, the ship has 2 hull parts with 1
			// broken, as checked after loading.
			player.Battleship.UpgradeModel.ApplyOneUpgrade(UpgradeType.HullBar);
			player.Battleship.BattleshipLife.DestroyHullPart();
			// ada goes undamaged into hull support dock 1 and bo stays out of any dock but
			// damaged, so loading must restore both the placement and the damage flag.
			player.Battleship.AddOfficerState(GameConfig.GetDefinition<OfficerDefinition>(DatabaseType.Officers, "officer.ada"), false, 1, DockType.supportHull);
			player.Battleship.AddOfficerState(GameConfig.GetDefinition<OfficerDefinition>(DatabaseType.Officers, "officer.bo"), true);

			// The run fields beside the player's are filled by hand with seeded randomizers, an
			// empty navigation graph and empty lists; FillSerialisableData then adds the player's
			// data.
			SerializableRunState saved = new SerializableRunState(SerializableRunState.CURRENT_VERSION, null)
			{
				runRandomizer = new SeededRandomizer(2).ToSerializableData(),
				sectorRandomizer = new SeededRandomizer(3).ToSerializableData(),
				sectorNavigationModel = new SerializableNavigationModel { graph = new SerializableNavigationGraph { systems = new SerializableNavigationSystem[0], systemConnections = new SerializableNavigationGraph.SystemConnection[0], randomizer = new SeededRandomizer(4).ToSerializableData() } },
				questsInProgress = new List<string>(),
				lastShopsSeen = new List<string>(),
				currentSystemIndex = -1,
			};
			player.FillSerialisableData(saved);
			// Going through ToJson and DeserializeFromJson checks the save as text, not the object
			// in memory.
			SerializableRunState loaded = SerializableRunState.DeserializeFromJson(saved.ToJson());
			Assert.False(loaded.HasErrors);
			BattleshipState before = player.Battleship;
			BattleshipState after = PlayerState.CreateFromData(null, loaded).Battleship;

			Assert.Same(ship, after.BattleshipDef);
			Assert.Equal(Team.player, after.Team);
			Assert.Equal(2, after.WeaponDocks.Count);
			Assert.Single(after.SquadronDocks);
			Assert.Equal(2, after.GetSupportDocksCountOfRoom(BattleshipRoom.Hull));
			Assert.Equal(1, after.GetSupportDocksCountOfRoom(BattleshipRoom.Weapons));
			Assert.Equal(0, after.GetSupportDocksCountOfRoom(BattleshipRoom.Squadrons));
			Assert.Equal(2, after.BattleshipLife.GetHullPartCount());
			Assert.Equal(1, after.BattleshipLife.GetBrokenHullPartCount());
			Assert.Equal(new[] { "officer.ada", "officer.bo" }, after.Officers.ConvertAll(officer => officer.Id));
			Assert.False(after.GetOfficer("officer.ada", 0).Damaged);
			Assert.True(after.GetOfficer("officer.bo", 0).Damaged);
			Assert.Null(after.GetSupportDocksOfRoom(BattleshipRoom.Hull)[0].CurrentDeployable);
			Assert.Same(after.GetOfficer("officer.ada", 0), ((DeployableOfficer)after.GetSupportDocksOfRoom(BattleshipRoom.Hull)[1].CurrentDeployable).DeployableState);
			// Each upgrade's level, the bought HullBar included, must match after loading.
			foreach (UpgradeItem upgrade in before.UpgradeModel)
			{
				Assert.Equal(upgrade.CurrentLevel, after.UpgradeModel.GetUpgradeCurrentLevel(upgrade.Type));
			}
		}

		[Fact]
		public void ACriticalLocksTheDocksOfItsRoomUntilItHasRecovered()
		{
			Engine.Reset();
			BattleshipState ship = BattleshipState.CreateFromDefinition(BuildConfiguration(), Team.player, new SeededRandomizer(1));
			List<BattleshipRoom> changes = new List<BattleshipRoom>();
			ship.OnCriticalRecoveryStateChanged += changes.Add;

			// The 150 heat is capped at 100; one second of cooling at 2 per second then leaves 98.
			ship.AddRoomHeat(BattleshipRoom.Weapons, 150f);
			Assert.Equal(100f, ship.GetRoomHeat(BattleshipRoom.Weapons));
			ship.Update(1f);
			Assert.Equal(98f, ship.GetRoomHeat(BattleshipRoom.Weapons));

			// Locking for a critical clears the room's heat and marks both weapon docks and the
			// weapons support dock as recovering, while the hull docks stay free.
			ship.LockDockForCriticalRecovery(BattleshipRoom.Weapons);
			Assert.Equal(0f, ship.GetRoomHeat(BattleshipRoom.Weapons));
			Assert.All(ship.WeaponDocks, dock => Assert.True(dock.IsRecoveringFromCritical));
			Assert.True(ship.GetSupportDocksOfRoom(BattleshipRoom.Weapons)[0].IsRecoveringFromCritical);
			Assert.All(ship.GetSupportDocksOfRoom(BattleshipRoom.Hull), dock => Assert.False(dock.IsRecoveringFromCritical));
			// A dock that is recovering refuses to deploy.
			Assert.False(ship.WeaponDocks[0].CanDeploy());

			// With a 5 second recovery, 4 seconds leave the room locked and 1.5 more, 5.5 in all,
			// end it; the event fires at the lock and again at the end, hence two Weapons entries.
			ship.Update(4f);
			Assert.True(ship.IsRoomRecoveringFromCritical(BattleshipRoom.Weapons));
			ship.Update(1.5f);
			Assert.False(ship.IsRoomRecoveringFromCritical(BattleshipRoom.Weapons));
			Assert.All(ship.WeaponDocks, dock => Assert.False(dock.IsRecoveringFromCritical));
			Assert.Equal(new[] { BattleshipRoom.Weapons, BattleshipRoom.Weapons }, changes);
		}

		[Fact]
		public void AnOfficerOverTheRosterOverflowsUntilOneIsRemovedFromItsDock()
		{
			Engine.Reset();
			BattleshipState ship = BattleshipState.CreateFromDefinition(BuildConfiguration(), Team.player, new SeededRandomizer(1));
			// ada fills the roster of 1 from hull support dock 0; nothing overflows yet, but one
			// more officer would.
			OfficerState ada = ship.AddOfficerState(GameConfig.GetDefinition<OfficerDefinition>(DatabaseType.Officers, "officer.ada"), false, 0, DockType.supportHull);
			Assert.False(ship.HasOverflowingProp());
			Assert.True(ship.PropWillOverFLow(BufferedListType.Officers));

			ship.AddOfficerState(GameConfig.GetDefinition<OfficerDefinition>(DatabaseType.Officers, "officer.bo"));
			Assert.Equal(BufferedListType.Officers, ship.GetFirstOverflowingPropType());

			// Removing ada frees her dock and brings the officers back to the roster count, which
			// clears the overflow.
			ship.RemoveItem(ada);
			Assert.False(ship.HasOverflowingProp());
			Assert.Equal("officer.bo", Assert.Single(ship.Officers).Id);
			Assert.Null(ship.GetSupportDocksOfRoom(BattleshipRoom.Hull)[0].CurrentDeployable);
		}
	}
}
