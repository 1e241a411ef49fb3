// Stand-in for Unity's Playable, written from this project's calls.
namespace UnityEngine.Playables
{
	// A node of a playable graph, carrying its script behaviour if it has one.
	public struct Playable
	{
		internal IPlayableBehaviour behaviour;
		internal PlayableGraph graph;
	}
}
