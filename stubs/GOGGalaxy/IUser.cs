// Stand-in for GOG Galaxy's IUser, written from this project's calls.
namespace Galaxy.Api
{
	public interface IUser
	{
		void SignInGalaxy();

		bool SignedIn();

		bool IsLoggedOn();

		GalaxyID GetGalaxyID();
	}
}
