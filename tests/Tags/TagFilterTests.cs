/*
 * Checks the tag filter language against a small configuration of four tagged prefab definitions
 * and one named filter, installed through a ConfigurationHolder so that GameConfig lookups see
 * them. Picked draws through GameConfig with 200 seeds and returns the sorted distinct ids, so
 * each expectation is the set a filter can yield, with "none" when nothing matches. The filters
 * exercised use tag and tag=value leaves, !, &&, ||, parentheses, #id references to one
 * definition, @id references to a named filter, and [n] weights.
 */
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Tools;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Tags
{
	[Collection("Engine")]
	public class TagFilterTests
	{
		/// <summary>
		/// Static so the weights test can hand the same database straight to a filter;
		/// BuildConfiguration replaces it on each call.
		/// </summary>
		private static PrefabDatabase prefabs;

		private static T Definition<T>(string _id, params Tag[] _tags) where T : GenericDefinition
		{
			T definition = ScriptableObject.CreateInstance<T>();
			definition.Init(_id, _tags);
			return definition;
		}

		// The game's configuration, as a scene holds it: prefabs with tags, and a named filter "filter.empire".
		private static void BuildConfiguration()
		{
			prefabs = ScriptableObject.CreateInstance<PrefabDatabase>();
			Engine.SetSerialized(prefabs, "entries", new List<PrefabDefinition>
			{
				Definition<PrefabDefinition>("ship.boss", "boss", "faction=empire"),
				Definition<PrefabDefinition>("ship.rebel", "faction=rebels"),
				Definition<PrefabDefinition>("ship.empire", "faction=empire"),
				Definition<PrefabDefinition>("ship.cargo", "civil"),
			});
			TagFilterDefinition empire = Definition<TagFilterDefinition>("filter.empire");
			Engine.SetSerialized(empire, "filter", "faction=empire");
			Engine.SetSerialized(empire, "databaseType", DatabaseType.Prefabs);
			TagFilterDatabase filters = ScriptableObject.CreateInstance<TagFilterDatabase>();
			Engine.SetSerialized(filters, "entries", new List<TagFilterDefinition> { empire });
			Definitions definitions = ScriptableObject.CreateInstance<Definitions>();
			Engine.SetSerialized(definitions, "prefabs", prefabs);
			Engine.SetSerialized(definitions, "tagFilters", filters);
			Configuration configuration = ScriptableObject.CreateInstance<Configuration>();
			Engine.SetSerialized(configuration, "definitions", definitions);
			GameObject root = new GameObject("root");
			// The holder is added to an inactive object so its serialized configuration is set
			// before Unity runs its Awake on activation.
			root.SetActive(false);
			Engine.SetSerialized(root.AddComponent<ConfigurationHolder>(), "gameConfig", configuration);
			root.SetActive(true);
		}

		private static string[] Picked(string _filter)
		{
			HashSet<string> picked = new HashSet<string>();
			// 200 seeds are taken as enough to reach every match of these small filters.
			for (int seed = 0; seed < 200; seed++)
			{
				PrefabDefinition definition = GameConfig.GetDefinitionFromFilter<PrefabDefinition>(DatabaseType.Prefabs, TagFilterParser.Parse(_filter), new SeededRandomizer(seed));
				// A null result, when the filter matches nothing, is recorded as "none".
				picked.Add(definition == null ? "none" : definition.Id);
			}
			// Sorted so the result compares against the ordered expected arrays.
			return picked.OrderBy(id => id).ToArray();
		}

		[Fact]
		public void AParsedFilterPicksExactlyTheDefinitionsItsLeavesAndOperatorsAllow()
		{
			Engine.Reset();
			BuildConfiguration();

			Assert.Equal(new[] { "ship.boss", "ship.empire" }, Picked("faction=empire"));
			// A bare tag name matches any value of that tag, so all three faction ships qualify
			// and the cargo ship does not.
			Assert.Equal(new[] { "ship.boss", "ship.empire", "ship.rebel" }, Picked("faction"));
			Assert.Equal(new[] { "ship.empire", "ship.rebel" }, Picked("faction && !boss"));
			Assert.Equal(new[] { "ship.boss", "ship.rebel" }, Picked("#ship.rebel || boss"));
			// @filter.empire reuses the named filter, and #ship.boss then removes that one
			// definition by id.
			Assert.Equal(new[] { "ship.empire" }, Picked("@filter.empire && !#ship.boss"));
			Assert.Equal(new[] { "ship.cargo", "ship.rebel" }, Picked("!@filter.empire"));
			Assert.Equal(new[] { "ship.cargo", "ship.empire" }, Picked("(civil || faction=empire) && !boss"));
			Assert.Equal(new[] { "none" }, Picked("boss && civil"));
		}

		[Fact]
		public void AFilterIdPicksAsItsWeightsSay()
		{
			Engine.Reset();
			BuildConfiguration();
			TagFilterDefinition weighted = Definition<TagFilterDefinition>("filter.mostly.rebels");
			Engine.SetSerialized(weighted, "filter", "[3]faction=rebels || [1]faction=empire");
			// Replaces the filter database's entries, so "filter.mostly.rebels" is the only named
			// filter GameConfig can find.
			Engine.SetSerialized(GameConfig.Definitions.TagFilters, "entries", new List<TagFilterDefinition> { weighted });

			List<float> weights = new List<float>();
			weighted.Filter.Filter(prefabs, weights);
			// Weights follow entry order: boss, rebel, empire, cargo. The total weight is 4, so
			// rebel gets 3/4 = 0.75, the [1] branch's 1/4 is split over the two empire ships at
			// 0.125 each, and cargo gets 0.
			Assert.Equal(new[] { 0.125f, 0.75f, 0.125f, 0f }, weights.Select(weight => (float)System.Math.Round(weight, 3)));

			int rebels = 0;
			for (int seed = 0; seed < 400; seed++)
			{
				if (GameConfig.GetDefinitionFromFilterId<PrefabDefinition>(DatabaseType.Prefabs, "filter.mostly.rebels", new SeededRandomizer(seed)).Id == "ship.rebel")
				{
					rebels++;
				}
			}
			// At 0.75, 400 draws expect about 300 rebels; the range 260 to 340 allows for sampling
			// spread.
			Assert.InRange(rebels, 260, 340);
		}
	}
}
