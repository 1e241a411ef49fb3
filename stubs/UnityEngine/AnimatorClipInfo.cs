// Stand-in for Unity's AnimatorClipInfo, written from this project's calls.
namespace UnityEngine
{
	// A clip playing in an Animator layer, and its weight.
	public struct AnimatorClipInfo
	{
		private readonly AnimationClip m_Clip;
		private readonly float m_Weight;

		internal AnimatorClipInfo(AnimationClip clip, float weight)
		{
			m_Clip = clip;
			m_Weight = weight;
		}

		public AnimationClip clip => m_Clip;
		public float weight => m_Weight;
	}
}
