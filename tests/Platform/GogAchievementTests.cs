/*
 * Checks that an achievement unlocked while the GOG stats may not yet be ready is still reported
 * as unlocked by the Galaxy stats after the connector is destroyed and a new one is made.
 * NewConnector sets the client fields while its GameObject is inactive, so they are in place
 * before the component wakes.
 */
using System;
using CryingSuns.Achievements;
using CryingSuns.PlatformConnectors;
using Galaxy.Api;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Platform
{
	[Collection("Engine")]
	public class GogAchievementTests
	{
		[Fact]
		public void AchievementUnlockedBeforeTheStatsAreReadyIsStoredOnceTheyAre()
		{
			Engine.Reset();
			GameObject go = NewConnector();
			GOGAchievementHandler handler = new GOGAchievementHandler();
			AchievementDefinition definition = ScriptableObject.CreateInstance<AchievementDefinition>();
			string gogId = "ACH_" + Guid.NewGuid().ToString("N");
			Engine.SetSerialized(definition, "gogId", gogId);

			handler.UnlockAchievement(definition);
			Engine.Run(60);

			// The first connector is destroyed and a frame stepped before the second is made, so
			// the check reads what the stats kept, not the first connector's state.
			UnityEngine.Object.Destroy(go);
			Engine.Step();
			NewConnector();
			Engine.Run(2);
			bool unlocked = false;
			uint unlockTime = 0;
			GalaxyInstance.Stats().GetAchievement(gogId, ref unlocked, ref unlockTime);
			Assert.True(unlocked);
		}

		private static GameObject NewConnector()
		{
			GameObject go = new GameObject("GOG");
			go.SetActive(false);
			GOGGalaxyConnector connector = go.AddComponent<GOGGalaxyConnector>();
			Engine.SetSerialized(connector, "clientID", "client");
			Engine.SetSerialized(connector, "clientSecret", "secret");
			go.SetActive(true);
			return go;
		}
	}
}
