// Stand-in for Unity's LayerMask (a bit set of the 32 layers), written from this project's calls.
namespace UnityEngine
{
	public struct LayerMask
	{
		private int m_Mask;

		public int value
		{
			get => m_Mask;
			set => m_Mask = value;
		}

		public static implicit operator int(LayerMask _mask) => _mask.m_Mask;

		public static implicit operator LayerMask(int _value) => new LayerMask { m_Mask = _value };
	}
}
