// Stand-in for GOG Galaxy's IStats (the achievements part), written from this project's calls.
namespace Galaxy.Api
{
	public interface IStats
	{
		void RequestUserStatsAndAchievements();

		void GetAchievement(string name, ref bool unlocked, ref uint unlockTime);

		void SetAchievement(string name);

		void ClearAchievement(string name);

		void StoreStatsAndAchievements();
	}
}
