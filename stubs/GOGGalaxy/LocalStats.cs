// Stand-in for GOG Galaxy's stats service: the signed-in user's achievements, kept in memory; written from this project's calls.
using System;
using System.Collections.Generic;

namespace Galaxy.Api
{
	internal class LocalStats : IStats
	{
		// Achievements stored on the service (kept across sessions) and those of the current session.
		private readonly Dictionary<string, uint> stored = new Dictionary<string, uint>();
		private Dictionary<string, uint> session;

		public void RequestUserStatsAndAchievements()
		{
			GalaxyID userId = GalaxyInstance.User().GetGalaxyID();
			GalaxyInstance.Post(() =>
			{
				session = new Dictionary<string, uint>(stored);
				GalaxyInstance.Broadcast<IUserStatsAndAchievementsRetrieveListener>(listener => listener.OnUserStatsAndAchievementsRetrieveSuccess(userId));
			});
		}

		public void GetAchievement(string name, ref bool unlocked, ref uint unlockTime)
		{
			EnsureRetrieved();
			uint time;
			unlocked = session.TryGetValue(name, out time);
			unlockTime = unlocked ? time : 0;
		}

		public void SetAchievement(string name)
		{
			EnsureRetrieved();
			if (string.IsNullOrEmpty(name))
				throw new GalaxyInstance.Error("Invalid achievement name");
			if (!session.ContainsKey(name))
				session[name] = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		public void ClearAchievement(string name)
		{
			EnsureRetrieved();
			if (string.IsNullOrEmpty(name))
				throw new GalaxyInstance.Error("Invalid achievement name");
			session.Remove(name);
		}

		// The session's achievements become the stored ones at the next ProcessData.
		public void StoreStatsAndAchievements()
		{
			EnsureRetrieved();
			Dictionary<string, uint> toStore = new Dictionary<string, uint>(session);
			GalaxyInstance.Post(() =>
			{
				stored.Clear();
				foreach (KeyValuePair<string, uint> achievement in toStore)
					stored[achievement.Key] = achievement.Value;
				GalaxyInstance.Broadcast<IStatsAndAchievementsStoreListener>(listener => listener.OnUserStatsAndAchievementsStoreSuccess());
			});
		}

		internal void Forget()
		{
			session = null;
		}

		private void EnsureRetrieved()
		{
			GalaxyInstance.EnsureInitialized();
			if (session == null)
				throw new GalaxyInstance.Error("User stats and achievements have not been retrieved");
		}
	}
}
