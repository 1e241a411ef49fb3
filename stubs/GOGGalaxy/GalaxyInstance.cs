// Stand-in for GOG Galaxy's GalaxyInstance (a local service: signs in the local user without a network, keeps achievements in memory, calls the listeners from ProcessData), written from this project's calls.
using System;
using System.Collections.Generic;

namespace Galaxy.Api
{
	public static class GalaxyInstance
	{
		public class Error : Exception
		{
			public Error(string message) : base(message)
			{
			}
		}

		private static readonly LocalUser user = new LocalUser();
		private static readonly LocalStats stats = new LocalStats();
		private static readonly List<object> listeners = new List<object>();
		private static readonly Queue<Action> pendingNotifications = new Queue<Action>();

		internal static bool Initialized { get; private set; }

		public static void Init(InitParams initParams)
		{
			if (initParams == null)
				throw new Error("Init parameters are missing");
			Initialized = true;
		}

		public static IUser User()
		{
			EnsureInitialized();
			return user;
		}

		public static IStats Stats()
		{
			EnsureInitialized();
			return stats;
		}

		// Delivers the answers of the requests made since the last call to the registered listeners.
		public static void ProcessData()
		{
			EnsureInitialized();
			int count = pendingNotifications.Count;
			for (int i = 0; i < count; i++)
				pendingNotifications.Dequeue()();
		}

		public static void Shutdown(bool unloadModule)
		{
			Initialized = false;
			pendingNotifications.Clear();
			user.SignOut();
			stats.Forget();
		}

		internal static void EnsureInitialized()
		{
			if (!Initialized)
				throw new Error("Galaxy Peer is not initialized");
		}

		internal static void Register(object listener)
		{
			listeners.Add(listener);
		}

		internal static void Unregister(object listener)
		{
			listeners.Remove(listener);
		}

		// Queues the answer to a request, given at the next ProcessData.
		internal static void Post(Action answer)
		{
			pendingNotifications.Enqueue(answer);
		}

		internal static void Broadcast<TListener>(Action<TListener> call)
		{
			foreach (object listener in listeners.ToArray())
			{
				if (listener is TListener typed)
					call(typed);
			}
		}
	}
}
