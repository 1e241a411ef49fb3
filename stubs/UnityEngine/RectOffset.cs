// Stand-in for Unity's RectOffset (the four insets of a layout's padding), written from this project's calls.
using System;

namespace UnityEngine
{
	[Serializable]
	public class RectOffset
	{
		[SerializeField] private int m_Left;
		[SerializeField] private int m_Right;
		[SerializeField] private int m_Top;
		[SerializeField] private int m_Bottom;

		public RectOffset()
		{
		}

		public RectOffset(int _left, int _right, int _top, int _bottom)
		{
			m_Left = _left;
			m_Right = _right;
			m_Top = _top;
			m_Bottom = _bottom;
		}

		public int left
		{
			get => m_Left;
			set => m_Left = value;
		}

		public int right
		{
			get => m_Right;
			set => m_Right = value;
		}

		public int top
		{
			get => m_Top;
			set => m_Top = value;
		}

		public int bottom
		{
			get => m_Bottom;
			set => m_Bottom = value;
		}

		public int horizontal => m_Left + m_Right;

		public int vertical => m_Top + m_Bottom;
	}
}
