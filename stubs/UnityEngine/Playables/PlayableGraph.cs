// Stand-in for Unity's PlayableGraph, written from this project's calls.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
	// A graph of playables, and the table its exposed references resolve through.
	public struct PlayableGraph
	{
		private sealed class Data
		{
			public string name;
			public IExposedPropertyTable resolver;
			public readonly List<Playable> playables = new List<Playable>();
		}

		private Data m_Data;

		public static PlayableGraph Create() => Create(null);

		public static PlayableGraph Create(string name) => new PlayableGraph { m_Data = new Data { name = name } };

		public IExposedPropertyTable GetResolver() => m_Data?.resolver;

		public void SetResolver(IExposedPropertyTable resolver)
		{
			if (m_Data != null) m_Data.resolver = resolver;
		}

		internal void Add(Playable playable) => m_Data?.playables.Add(playable);
	}
}
