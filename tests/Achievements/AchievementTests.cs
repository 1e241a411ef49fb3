/*
 * Checks that achievement unlocks asked for by game id reach GOG Galaxy under the Galaxy id that
 * each definition carries. The test builds a chain of assets: the database sits in Definitions,
 * Definitions in a Configuration, and the Configuration in a ConfigurationHolder. That holder sits
 * beside a GOGGalaxyConnector on one root object, which stays inactive until every serialized
 * field is set. The outcome is then read back from Galaxy's stats API.
 */
using System.Collections.Generic;
using CryingSuns.Achievements;
using CryingSuns.PlatformConnectors;
using Galaxy.Api;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Achievements
{
	/// <summary>
	/// xUnit runs the tests of one collection one after another, never in parallel, so tests
	/// sharing the static Engine and AkSoundEngine state never overlap.
	/// </summary>
	[Collection("Engine")]
	public class AchievementTests
	{
		/// <summary>
		/// Builds a definition with game id _id and sets its private serialized gogId, the id that
		/// IsUnlockedOnGalaxy later asks Galaxy about.
		/// </summary>
		private static AchievementDefinition Achievement(string _id, string _gogId)
		{
			AchievementDefinition definition = ScriptableObject.CreateInstance<AchievementDefinition>();
			definition.Init(_id);
			Engine.SetSerialized(definition, "gogId", _gogId);
			return definition;
		}

		/// <summary>
		/// Only the unlocked flag is returned; the unlock time filled in by the same call is
		/// ignored.
		/// </summary>
		private static bool IsUnlockedOnGalaxy(string _gogId)
		{
			bool unlocked = false;
			uint unlockTime = 0;
			GalaxyInstance.Stats().GetAchievement(_gogId, ref unlocked, ref unlockTime);
			return unlocked;
		}

		[Fact]
		public void AchievementsUnlockedByTheGameReachGalaxyOnceItHasSignedIn()
		{
			Engine.Reset();
			AchievementDatabase achievements = ScriptableObject.CreateInstance<AchievementDatabase>();
			Engine.SetSerialized(achievements, "entries", new List<AchievementDefinition> { Achievement("ach.first.death", "FIRST_DEATH"), Achievement("ach.robot", "ROBOT"), Achievement("ach.hard", "HARD_RUN") });
			Definitions definitions = ScriptableObject.CreateInstance<Definitions>();
			Engine.SetSerialized(definitions, "achievements", achievements);
			Configuration configuration = ScriptableObject.CreateInstance<Configuration>();
			Engine.SetSerialized(configuration, "definitions", definitions);
			GameObject root = new GameObject("root");
			// Unity doesn't wake components added to an inactive object, so the holder and
			// connector see their serialized fields before they start; activating the root below
			// starts them.
			root.SetActive(false);
			Engine.SetSerialized(root.AddComponent<ConfigurationHolder>(), "gameConfig", configuration);
			GOGGalaxyConnector galaxy = root.AddComponent<GOGGalaxyConnector>();
			Engine.SetSerialized(galaxy, "clientID", "crying-suns");
			Engine.SetSerialized(galaxy, "clientSecret", "secret");
			root.SetActive(true);

			// asked before Galaxy has answered the sign-in: given once the achievements are retrieved
			AchievementManager.UnlockAchievementsWhenReady(new List<string> { "ach.first.death", "ach.unknown", "ach.robot" });
			// Within these 60 engine runs the two known ids must reach Galaxy; ach.unknown matches
			// no definition and must not stop the others.
			Engine.Run(60);

			Assert.True(IsUnlockedOnGalaxy("FIRST_DEATH"));
			Assert.True(IsUnlockedOnGalaxy("ROBOT"));
			// HARD_RUN is defined but was not asked for, so it stays locked.
			Assert.False(IsUnlockedOnGalaxy("HARD_RUN"));

			// Once Galaxy is signed in, a direct unlock reaches it with no engine run in between.
			AchievementManager.UnlockAchievement("ach.hard");
			Assert.True(IsUnlockedOnGalaxy("HARD_RUN"));
		}
	}
}
