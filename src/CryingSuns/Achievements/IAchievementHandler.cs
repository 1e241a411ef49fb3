namespace CryingSuns.Achievements
{
	/// <summary>
	/// This interface describes the minimum needed for a service to be able to perform
	/// achievement handling.
	/// </summary>
	public interface IAchievementHandler
	{
		void UnlockAchievement(AchievementDefinition _definition);
		/// <summary>
		/// Takes a whole list of definitions, unlike the single-definition lock and unlock calls.
		/// </summary>
		void UnlockAchievementsWhenReady(System.Collections.Generic.IList<AchievementDefinition> _definitions);
		void LockAchievement(AchievementDefinition _definition);
	}
}
