// Stand-in for Unity's AnimationClip, written from this project's calls.
namespace UnityEngine
{
	// An animation's name and length in seconds; no curve is held.
	public class AnimationClip : Object
	{
		public float length { get; set; }
	}
}
