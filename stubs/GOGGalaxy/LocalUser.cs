// Stand-in for GOG Galaxy's user service: signs in the local user of this machine, without a network; written from this project's calls.
using System;

namespace Galaxy.Api
{
	internal class LocalUser : IUser
	{
		private bool signedIn;

		// The local user's id, stable for a given user name (FNV-1a hash).
		internal static GalaxyID LocalId
		{
			get
			{
				ulong hash = 14695981039346656037UL;
				foreach (char c in Environment.UserName ?? "player")
				{
					hash ^= c;
					hash *= 1099511628211UL;
				}
				return new GalaxyID(hash == 0 ? 1 : hash);
			}
		}

		// The sign-in succeeds at the next ProcessData, where the auth listeners hear of it.
		public void SignInGalaxy()
		{
			GalaxyInstance.Post(() =>
			{
				signedIn = true;
				GalaxyInstance.Broadcast<IAuthListener>(listener => listener.OnAuthSuccess());
			});
		}

		public bool SignedIn()
		{
			return signedIn;
		}

		public bool IsLoggedOn()
		{
			return signedIn;
		}

		public GalaxyID GetGalaxyID()
		{
			if (!signedIn)
				throw new GalaxyInstance.Error("The user is not signed in");
			return LocalId;
		}

		internal void SignOut()
		{
			signedIn = false;
		}
	}
}
