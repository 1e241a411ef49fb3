// Stand-in for GOG Galaxy's InitParams, written from this project's calls.
namespace Galaxy.Api
{
	public class InitParams
	{
		public InitParams(string clientID, string clientSecret)
		{
			ClientID = clientID;
			ClientSecret = clientSecret;
		}

		public string ClientID { get; }

		public string ClientSecret { get; }
	}
}
