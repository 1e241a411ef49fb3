/*
 * Tests the star map loaded from save data: the fewest-jump path between systems, and pairs of
 * neighbouring systems an alert does not spread between. LoadGraph builds a game configuration
 * with an empty story configuration and ambiance database, then creates a new save. It turns six
 * systems with fixed alert levels and five links into a NavigationGraph. Each test resets the
 * engine and loads its own graph.
 */
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Navigation;
using CryingSuns.Serialization.Navigation;
using CryingSuns.Space;
using CryingSuns.Tools;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Navigation
{
	[Collection("Engine")]
	public class StarMapTests
	{
		/// <summary>
		/// Alert level by system index: 0 neutral, 1 and 2 hostile, 3 allied, 4 suspicious, 5
		/// neutral.
		/// </summary>
		private static readonly NavigationAlertLevel[] ALERT_LEVELS =
		{
			NavigationAlertLevel.Neutral, NavigationAlertLevel.Hostile, NavigationAlertLevel.Hostile,
			NavigationAlertLevel.Allied, NavigationAlertLevel.Suspicious, NavigationAlertLevel.Neutral,
		};

		// A sector's star map as a save holds it: systems 0-1-2-3 in a row, 0 also linked to 3 through 4, 5 on its own.
		private static NavigationGraph LoadGraph()
		{
			GameObject root = new GameObject("RootScene");
			root.SetActive(false);
			Configuration configuration = Resources.Load<Configuration>("Configuration");
			Engine.SetSerialized(configuration, "normalStoryConfiguration", ScriptableObject.CreateInstance<StoryConfiguration>());
			Definitions definitions = ScriptableObject.CreateInstance<Definitions>();
			Engine.SetSerialized(definitions, "systemAmbiances", ScriptableObject.CreateInstance<SystemAmbianceDatabase>());
			Engine.SetSerialized(configuration, "definitions", definitions);
			Engine.SetSerialized(root.AddComponent<ConfigurationHolder>(), "gameConfig", configuration);
			// The root scene is activated only after its configuration holder is set, and the save
			// is created after that.
			root.SetActive(true);
			GameState.NewSaveState();
			SerializableNavigationGraph data = new SerializableNavigationGraph();
			data.systems = new SerializableNavigationSystem[6];
			for (int i = 0; i < data.systems.Length; i++)
			{
				// Systems sit on one line at y 0.5, with x = i / 6; system 3, for example, is at
				// 0.5.
				data.systems[i] = new SerializableNavigationSystem
				{
					name = "System " + i,
					alertLevel = (int)ALERT_LEVELS[i],
					systemAmbianceDefinitionId = "nebula",
					normalizedPosition = new Vector2(i / 6f, 0.5f),
					pointsOfInterest = new SerializablePOI[0],
					randomizer = new SerializableSeededRandomizer(),
					systemVisualizationRandomizer = new SerializableSeededRandomizer(),
					localNavigationSystemVisualizationRandomizer = new SerializableSeededRandomizer(),
				};
			}
			// From 0, system 3 is three jumps away through 1 and 2, or two jumps through 4. No
			// link reaches system 5.
			data.systemConnections = new[]
			{
				new SerializableNavigationGraph.SystemConnection { fromSystem = 0, toSystem = 1 },
				new SerializableNavigationGraph.SystemConnection { fromSystem = 1, toSystem = 2 },
				new SerializableNavigationGraph.SystemConnection { fromSystem = 2, toSystem = 3 },
				new SerializableNavigationGraph.SystemConnection { fromSystem = 0, toSystem = 4 },
				new SerializableNavigationGraph.SystemConnection { fromSystem = 4, toSystem = 3 },
			};
			data.randomizer = new SerializableSeededRandomizer();
			return NavigationGraph.CreateFromData(data, new Vector2(600f, 300f));
		}

		[Fact]
		public void ThePathBetweenTwoSystemsTakesTheFewestJumpsAndThereIsNoneToAnUnlinkedSystem()
		{
			Engine.Reset();
			NavigationGraph graph = LoadGraph();
			List<IPathItem> path = new List<IPathItem>();

			// The route through 4 is chosen because it takes two jumps against three. The path
			// lists both ends, 0 and 3.
			Pathfinder.FillWithPath(path, graph.GetSystemByIndex(0), graph.GetSystemByIndex(3));
			// (Systems are compared by index: as sequences of their points of interest, empty systems would all be equal.)
			Assert.Equal(new[] { 0, 4, 3 }, path.Select(_system => graph.GetSystemIndex((NavigationSystem)_system)));

			// The same list is reused and comes back empty, so FillWithPath clears what the
			// previous path left.
			Pathfinder.FillWithPath(path, graph.GetSystemByIndex(1), graph.GetSystemByIndex(5));
			Assert.Empty(path);
		}

		[Fact]
		public void NoAlertSpreadsUpwardsToAnAlliedOrEqualSystemOrFromASuspiciousOne()
		{
			Engine.Reset();
			NavigationGraph graph = LoadGraph();
			// (Where it does spread, the link reads the player's system: a run state this test cannot build.)
			NavigationSystem neutral = graph.GetSystemByIndex(0);
			NavigationSystem hostile = graph.GetSystemByIndex(1);
			NavigationSystem allied = graph.GetSystemByIndex(3);
			NavigationSystem suspicious = graph.GetSystemByIndex(4);

			// Four pairs, each with false as the third argument, must not spread an alert: neutral
			// into hostile, hostile into allied, hostile into another hostile system, and
			// suspicious into neutral.
			Assert.False(NavigationSystemLinkViz.WillPropagateBetween(neutral, hostile, false));
			Assert.False(NavigationSystemLinkViz.WillPropagateBetween(hostile, allied, false));
			Assert.False(NavigationSystemLinkViz.WillPropagateBetween(hostile, graph.GetSystemByIndex(2), false));
			Assert.False(NavigationSystemLinkViz.WillPropagateBetween(suspicious, neutral, false));
		}
	}
}
