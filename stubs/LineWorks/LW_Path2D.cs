// Stand-in for LineWorks' LW_Path2D (a 2D path through points; finds the point at a percentage of its length), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

namespace LineWorks
{
	public class LW_Path2D : LW_Graphic
	{
		public List<Vector2> points = new List<Vector2>();

		public void Add(Vector2 point)
		{
			points.Add(point);
		}

		public void Clear()
		{
			points.Clear();
		}

		// The point at the given fraction (0..1) of the path's length, measured along its segments.
		public Vector3 FindPointAtPercentage(float percentage)
		{
			if (points.Count == 0)
				return Vector3.zero;
			if (points.Count == 1)
				return points[0];

			float total = 0f;
			for (int i = 1; i < points.Count; i++)
				total += Vector2.Distance(points[i - 1], points[i]);
			if (total <= 0f)
				return points[0];

			float remaining = Mathf.Clamp01(percentage) * total;
			for (int i = 1; i < points.Count; i++)
			{
				float segment = Vector2.Distance(points[i - 1], points[i]);
				if (remaining <= segment && segment > 0f)
					return Vector2.Lerp(points[i - 1], points[i], remaining / segment);
				remaining -= segment;
			}
			return points[points.Count - 1];
		}
	}
}
