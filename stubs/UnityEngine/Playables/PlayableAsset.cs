// Stand-in for Unity's PlayableAsset, written from this project's calls.
namespace UnityEngine.Playables
{
	// An asset that makes the playable of a timeline clip.
	public abstract class PlayableAsset : ScriptableObject
	{
		public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
	}
}
