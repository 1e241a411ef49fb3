// Stand-in for Unity's RuntimeAnimatorController, written from this project's calls.
namespace UnityEngine
{
	// An Animator's controller: the clips its states play (a state plays the clip of its name).
	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}
}
