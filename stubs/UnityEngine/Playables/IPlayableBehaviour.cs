// Stand-in for Unity's IPlayableBehaviour, written from this project's calls.
namespace UnityEngine.Playables
{
	public interface IPlayableBehaviour
	{
		void OnPlayableCreate(Playable playable);
		void PrepareFrame(Playable playable, FrameData info);
	}
}
