// Stand-in for Unity's AnimatorStateInfo, written from this project's calls.
namespace UnityEngine
{
	// The state an Animator layer is in: the hashes of its names and how far it has played.
	public struct AnimatorStateInfo
	{
		private readonly int m_FullPath;
		private readonly int m_ShortName;
		private readonly float m_NormalizedTime;
		private readonly float m_Length;
		private readonly float m_Speed;

		internal AnimatorStateInfo(int fullPath, int shortName, float normalizedTime, float length, float speed)
		{
			m_FullPath = fullPath;
			m_ShortName = shortName;
			m_NormalizedTime = normalizedTime;
			m_Length = length;
			m_Speed = speed;
		}

		public int fullPathHash => m_FullPath;
		public int shortNameHash => m_ShortName;
		public float normalizedTime => m_NormalizedTime;
		public float length => m_Length;
		public float speed => m_Speed;

		// True for the state's full path ("Base Layer.Idle") or its short name ("Idle").
		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash != 0 && (hash == m_FullPath || hash == m_ShortName);
		}
	}
}
