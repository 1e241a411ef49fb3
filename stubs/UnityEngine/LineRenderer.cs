// Stand-in for Unity's LineRenderer, written from this project's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum LineAlignment { View = 0, Local = 1, TransformZ = 1 }

	// A line through points, held with its widths and colours.
	public class LineRenderer : Renderer
	{
		/// <summary>
		/// A new line here starts with no points; a new LineRenderer in Unity starts with two.
		/// </summary>
		private List<Vector3> m_Positions = new List<Vector3>();

		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public float widthMultiplier { get; set; } = 1f;
		public LineAlignment alignment { get; set; } = LineAlignment.View;

		// Growing adds points at the origin, shrinking drops the last ones.
		public int positionCount
		{
			get => m_Positions.Count;
			set
			{
				if (value < 0) value = 0;
				while (m_Positions.Count > value) m_Positions.RemoveAt(m_Positions.Count - 1);
				while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
			}
		}

		public Vector3 GetPosition(int index) => m_Positions[index];

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_Positions.Count) throw new ArgumentOutOfRangeException(nameof(index));
			m_Positions[index] = position;
		}

		// Sets the first positionCount points from the array.
		public void SetPositions(Vector3[] positions)
		{
			int n = Math.Min(positions.Length, m_Positions.Count);
			for (int i = 0; i < n; i++) m_Positions[i] = positions[i];
		}
	}
}
