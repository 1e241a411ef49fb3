using System;
using System.Collections.Generic;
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
		public void SectorNavigationModelWrittenByJsonMapperReadsBackEqual()
		{
			SeededRandomizer randomizer = new SeededRandomizer(42);
			randomizer.Range(0, 100);
			SerializableNavigationModel model = new SerializableNavigationModel
			{
				currentTurn = 3,
				graph = new SerializableNavigationGraph
				{
					randomizer = randomizer.ToSerializableData(),
					systemConnections = new[] { new SerializableNavigationGraph.SystemConnection { fromSystem = 0, toSystem = 1 } },
					systems = new[]
					{
						new SerializableNavigationSystem
						{
							name = "Kaliban \"Prime\"",
							normalizedPosition = new UnityEngine.Vector2(1f, 0.3f),
							hostileFightCompleted = true,
							pointsOfInterest = new[]
							{
								new SerializablePOI
								{
									name = "Derelict",
									shop = new SerializableShop { name = "Trader", shopItems = new[] { new SerializableShopItem { stock = 2, definitionId = "wpn.laser" } } },
									expeditionModel = new SerializableExpeditionModel { expeditionType = "ruins", expeditionModifiers = new List<string> { "ruins", "storm" } }
								},
								new SerializablePOI { name = "Void" }
							}
						}
					}
				}
			};

			string json = JsonMapper.ToJson(model);
			SerializableNavigationModel back = JsonMapper.ToObject<SerializableNavigationModel>(json);
			JsonData data = JsonMapper.ToObject(json);

			Assert.Equal(json, JsonMapper.ToJson(back));
			SerializableNavigationSystem system = back.graph.systems[0];
			Assert.Equal("Kaliban \"Prime\"", system.name);
			Assert.Equal(0.3f, system.normalizedPosition.y);
			Assert.Equal(new List<string> { "ruins", "storm" }, system.pointsOfInterest[0].expeditionModel.expeditionModifiers);
			Assert.Null(system.pointsOfInterest[1].shop);
			Assert.Equal(randomizer.Range(0, 1000000), back.graph.randomizer.ToSeededRandomizer().Range(0, 1000000));

			JsonData systemData = data["graph"]["systems"][0];
			Assert.Equal(1f, Convert.ToSingle((double)systemData["normalizedPosition"]["x"]));
			Assert.Equal(0.3f, JsonMapper.ToObject<SerializableNavigationSystem.Position>(systemData["normalizedPosition"].ToJson()).y);
			Assert.Equal(2, (int)systemData["pointsOfInterest"][0]["shop"]["shopItems"][0]["stock"]);
			Assert.True((bool)systemData["hostileFightCompleted"]);
			Assert.Throws<InvalidCastException>(() => (int)systemData["name"]);
			Assert.True(systemData["pointsOfInterest"][1].ContainsKey("shop"));
			Assert.Null(systemData["pointsOfInterest"][1]["shop"]);
			Assert.Equal(JsonType.Array, systemData["pointsOfInterest"].GetJsonType());
			Assert.Equal(1, (int)data["graph"]["systemConnections"][0]["toSystem"]);
		}
	}
}
