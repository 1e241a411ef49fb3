/*
 * Checks that a run state survives a round trip through JSON. It is written by ToJson, read back
 * by SerializableRunState.DeserializeFromJson, and must write out the same text again. NewRunState
 * fills a run with lists, a shop whose name holds quotes, an expedition and a one-system star map,
 * all sharing one randomizer. This covers nested objects, arrays, a null shop and escaped
 * characters. A save written by JsonMapper with a later version is refused with a logged error.
 */
using System.Collections.Generic;
using CryingSuns.Serialization;
using CryingSuns.Serialization.Exploration;
using CryingSuns.Serialization.Expedition;
using CryingSuns.Serialization.Navigation;
using CryingSuns.Tools;
using LitJson;
using Xunit;

namespace CryingSuns.Tests.Json
{
	public class SaveJsonTests
	{
		[Fact]
		public void RunStateWrittenByJsonMapperReadsBackEqualThroughTheGameLoader()
		{
			SerializableRunState run = NewRunState();

			string json = run.ToJson();
			SerializableRunState back = SerializableRunState.DeserializeFromJson(json);

			Assert.Empty(back.LoggedErrors);
			Assert.Equal(SerializableStateCondition.Complete, back.Condition);
			// The read-back state writes the same text as the original, so no written field is
			// lost or changed on the way.
			Assert.Equal(json, back.ToJson());
			SerializableNavigationSystem system = back.sectorNavigationModel.graph.systems[0];
			// 0.3 is compared exactly, so the float must come back unchanged.
			Assert.Equal(0.3f, system.normalizedPosition.y);
			// The second point of interest had no shop, and it comes back as null rather than an
			// empty shop.
			Assert.Null(system.pointsOfInterest[1].shop);
			// Both sides rebuild a SeededRandomizer and draw once from 0 to 1000000; equal draws
			// show the randomizer's state came back intact.
			Assert.Equal(run.runRandomizer.ToSeededRandomizer().Range(0, 1000000), back.runRandomizer.ToSeededRandomizer().Range(0, 1000000));
		}

		[Fact]
		public void RunStateOfALaterVersionIsRefused()
		{
			SerializableRunState run = NewRunState();
			// With 9.0.0 as the save version, the loader logs IncompatibleLaterVersion as its
			// first error.
			run.saveVersion = "9.0.0";

			SerializableRunState back = SerializableRunState.DeserializeFromJson(JsonMapper.ToJson(run));

			Assert.True(back.HasErrors);
			Assert.Equal(SerializationErrorType.IncompatibleLaterVersion, back.LoggedErrors[0].errorType);
		}

		private static SerializableRunState NewRunState()
		{
			// One randomizer, seeded with 42 and 3, is reused for every randomizer field below.
			SerializableSeededRandomizer randomizer = new SeededRandomizer(42, 3).ToSerializableData();
			SerializableRunState run = new SerializableRunState(SerializableRunState.CURRENT_VERSION, null);
			run.runRandomizer = randomizer;
			run.sectorRandomizer = randomizer;
			run.sectorNumber = 2;
			run.difficulty = Difficulty.Hard;
			run.battleshipId = "bs.kaliban";
			run.squadrons = new List<SerializableSquadronState> { new SerializableSquadronState { squadronKey = "sq.drone", dockIndex = 1, isWrecked = true } };
			run.weapons = new List<SerializableWeaponState> { new SerializableWeaponState { weaponKey = "wpn.laser", dockIndex = 2 } };
			run.officers = new List<SerializableOfficerState> { new SerializableOfficerState { officerKey = "off.ada", seed = 9 } };
			run.upgrades = new SerializableUpgradeState { items = new List<SerializableUpgradeItemState>() };
			run.auxiliarySystems = new List<SerializableAuxSysState>();
			run.questsInProgress = new List<string> { "quest.1" };
			run.lastShopsSeen = new List<string>();
			SerializablePOI derelict = new SerializablePOI
			{
				name = "Derelict",
				randomizer = randomizer,
				foregroundRandomizer = randomizer,
				shop = new SerializableShop { name = "Trader \"Zed\"", shopItems = new[] { new SerializableShopItem { stock = 2, definitionId = "wpn.laser" } } },
				expeditionModel = new SerializableExpeditionModel { expeditionType = "ruins", randomizer = randomizer, expeditionModifiers = new List<string> { "ruins", "storm" } }
			};
			SerializablePOI empty = new SerializablePOI { name = "Void", randomizer = randomizer, foregroundRandomizer = randomizer };
			SerializableNavigationSystem system = new SerializableNavigationSystem
			{
				name = "Kaliban",
				normalizedPosition = new UnityEngine.Vector2(1f, 0.3f),
				hostileFightCompleted = true,
				pointsOfInterest = new[] { derelict, empty },
				randomizer = randomizer,
				systemVisualizationRandomizer = randomizer,
				localNavigationSystemVisualizationRandomizer = randomizer
			};
			run.sectorNavigationModel = new SerializableNavigationModel
			{
				currentTurn = 3,
				graph = new SerializableNavigationGraph
				{
					randomizer = randomizer,
					systems = new[] { system },
					systemConnections = new[] { new SerializableNavigationGraph.SystemConnection { fromSystem = 0, toSystem = 1 } }
				}
			};
			return run;
		}
	}
}
