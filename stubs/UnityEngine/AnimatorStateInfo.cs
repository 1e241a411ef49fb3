// Stand-in for Unity's AnimatorStateInfo, written from this project's calls.
namespace UnityEngine
{
	// The state an Animator layer is in: the hashes of its names, how far it has played and its clip's length.
	public struct AnimatorStateInfo
	{
		private readonly int m_FullPath;
		private readonly int m_ShortName;
		private readonly float m_NormalizedTime;
		private readonly float m_Length;

		internal AnimatorStateInfo(int fullPath, int shortName, float normalizedTime, float length)
		{
			m_FullPath = fullPath;
			m_ShortName = shortName;
			m_NormalizedTime = normalizedTime;
			m_Length = length;
		}

		public int fullPathHash => m_FullPath;
		public int shortNameHash => m_ShortName;
		public float normalizedTime => m_NormalizedTime;
		public float length => m_Length;

		// True for the state's full path ("Base Layer.Idle") or its short name ("Idle").
		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash != 0 && (hash == m_FullPath || hash == m_ShortName);
		}
	}
}
