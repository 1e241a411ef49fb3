// Stand-in for Unity's PlayableBehaviour, written from this project's calls.
namespace UnityEngine.Playables
{
	// The script of a ScriptPlayable: told when it is created and at each frame.
	public abstract class PlayableBehaviour : IPlayableBehaviour
	{
		public virtual void OnPlayableCreate(Playable playable) { }
		public virtual void PrepareFrame(Playable playable, FrameData info) { }
	}
}
