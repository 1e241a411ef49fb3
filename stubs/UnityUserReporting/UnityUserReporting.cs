// Stand-in for Unity user reporting's UnityUserReporting (the current client), written from this project's calls.
using Unity.Cloud.UserReporting.Client;

namespace Unity.Cloud.UserReporting.Plugin
{
	public static class UnityUserReporting
	{
		private static UserReportingClient currentClient;

		public static UserReportingClient CurrentClient
		{
			get
			{
				if (currentClient == null)
					currentClient = new UserReportingClient();
				return currentClient;
			}
		}
	}
}
