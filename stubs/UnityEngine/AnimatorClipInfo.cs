// Stand-in for Unity's AnimatorClipInfo, written from this project's calls.
namespace UnityEngine
{
	// A clip playing in an Animator layer.
	public struct AnimatorClipInfo
	{
		private readonly AnimationClip m_Clip;

		internal AnimatorClipInfo(AnimationClip clip) { m_Clip = clip; }

		public AnimationClip clip => m_Clip;
	}
}
