// Stand-in for LineWorks' LW_Stroke (a stroke style: colour, width, line join), written from this project's calls.
using UnityEngine;

namespace LineWorks
{
	public class LW_Stroke : LW_PaintStyle
	{
		public float width = 1f;

		public Linejoin linejoin;

		public static LW_Stroke Create(Color color, float width)
		{
			LW_Stroke stroke = CreateInstance<LW_Stroke>();
			stroke.color = color;
			stroke.width = width;
			return stroke;
		}
	}
}
