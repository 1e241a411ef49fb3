// Stand-in for Unity's AnimatorTransitionInfo, written from this project's calls.
namespace UnityEngine
{
	// The transition an Animator layer is taking. The stand-in's transitions take no time: one has a name only while
	// the states it joins are told of it (OnStateEnter, OnStateExit); otherwise it is the default value, no name.
	public struct AnimatorTransitionInfo
	{
		private readonly int m_Name;

		internal AnimatorTransitionInfo(int name) { m_Name = name; }

		public int nameHash => m_Name;

		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash != 0 && hash == m_Name;
		}
	}
}
