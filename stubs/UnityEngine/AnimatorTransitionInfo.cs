// Stand-in for Unity's AnimatorTransitionInfo, written from this project's calls.
namespace UnityEngine
{
	// The transition an Animator layer is in; the default value means none.
	public struct AnimatorTransitionInfo
	{
		private readonly int m_FullPath;
		private readonly int m_Name;
		private readonly float m_NormalizedTime;

		internal AnimatorTransitionInfo(int fullPath, int name, float normalizedTime)
		{
			m_FullPath = fullPath;
			m_Name = name;
			m_NormalizedTime = normalizedTime;
		}

		public int fullPathHash => m_FullPath;
		public int nameHash => m_Name;
		public float normalizedTime => m_NormalizedTime;

		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash != 0 && (hash == m_Name || hash == m_FullPath);
		}
	}
}
