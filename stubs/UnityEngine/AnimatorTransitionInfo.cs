// Stand-in for Unity's AnimatorTransitionInfo, written from this project's calls.
namespace UnityEngine
{
	// The transition an Animator layer is in; the stand-in's Animator has no transitions, so it is always
	// the default value: no name.
	public struct AnimatorTransitionInfo
	{
		private readonly int m_Name;

		public int nameHash => m_Name;

		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash != 0 && hash == m_Name;
		}
	}
}
