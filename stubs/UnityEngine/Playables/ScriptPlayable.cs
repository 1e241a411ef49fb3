// Stand-in for Unity's ScriptPlayable<T>, written from this project's calls.
namespace UnityEngine.Playables
{
	// A playable run by a script behaviour of type T, made when the playable is created.
	public struct ScriptPlayable<T> where T : class, IPlayableBehaviour, new()
	{
		private Playable m_Playable;

		public static ScriptPlayable<T> Create(PlayableGraph graph) => Create(graph, 0);

		public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount)
		{
			T behaviour = new T();
			Playable playable = new Playable { behaviour = behaviour, graph = graph };
			graph.Add(playable);
			behaviour.OnPlayableCreate(playable);
			return new ScriptPlayable<T> { m_Playable = playable };
		}

		public T GetBehaviour() => m_Playable.behaviour as T;

		public static implicit operator Playable(ScriptPlayable<T> playable) => playable.m_Playable;
	}
}
