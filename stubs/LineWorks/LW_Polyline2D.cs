// Stand-in for LineWorks' LW_Polyline2D (a 2D polyline, open or closed), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

namespace LineWorks
{
	public class LW_Polyline2D : LW_Graphic
	{
		public List<Vector2> points = new List<Vector2>();

		public bool isClosed;

		public static LW_Polyline2D Create(Vector2[] points, bool isClosed)
		{
			LW_Polyline2D polyline = CreateInstance<LW_Polyline2D>();
			polyline.Set(points, isClosed);
			return polyline;
		}

		public void Set(Vector2[] points, bool isClosed)
		{
			this.points = points == null ? new List<Vector2>() : new List<Vector2>(points);
			this.isClosed = isClosed;
		}
	}
}
