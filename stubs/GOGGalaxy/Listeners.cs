// Stand-in for GOG Galaxy's listener classes (a Global... listener registers itself on creation, Dispose unregisters it), written from this project's calls.
using System;

namespace Galaxy.Api
{
	public abstract class GalaxyListener : IDisposable
	{
		protected GalaxyListener()
		{
			// Every listener registers itself when it is created here, not only the Global ones;
			// in the GOG Galaxy SDK only the Global listeners register themselves on creation.
			GalaxyInstance.Register(this);
		}

		public virtual void Dispose()
		{
			GalaxyInstance.Unregister(this);
		}
	}

	public abstract class IAuthListener : GalaxyListener
	{
		public enum FailureReason
		{
			FAILURE_REASON_UNDEFINED,
			FAILURE_REASON_CONNECTION_FAILURE
		}

		public abstract void OnAuthSuccess();

		public abstract void OnAuthFailure(FailureReason failureReason);

		public abstract void OnAuthLost();
	}

	public abstract class GlobalAuthListener : IAuthListener
	{
	}

	public abstract class IUserStatsAndAchievementsRetrieveListener : GalaxyListener
	{
		public enum FailureReason
		{
			FAILURE_REASON_UNDEFINED,
			FAILURE_REASON_CONNECTION_FAILURE
		}

		public abstract void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID);

		public abstract void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason);
	}

	public abstract class GlobalUserStatsAndAchievementsRetrieveListener : IUserStatsAndAchievementsRetrieveListener
	{
	}

	public abstract class IStatsAndAchievementsStoreListener : GalaxyListener
	{
		public enum FailureReason
		{
			FAILURE_REASON_UNDEFINED,
			FAILURE_REASON_CONNECTION_FAILURE
		}

		public abstract void OnUserStatsAndAchievementsStoreSuccess();

		public abstract void OnUserStatsAndAchievementsStoreFailure(FailureReason failureReason);
	}

	public abstract class GlobalStatsAndAchievementsStoreListener : IStatsAndAchievementsStoreListener
	{
	}
}
