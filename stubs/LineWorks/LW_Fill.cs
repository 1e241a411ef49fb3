// Stand-in for LineWorks' LW_Fill (a fill style of one colour), written from this project's calls.
using UnityEngine;

namespace LineWorks
{
	public class LW_Fill : LW_PaintStyle
	{
		public static LW_Fill Create(Color color)
		{
			LW_Fill fill = CreateInstance<LW_Fill>();
			fill.color = color;
			return fill;
		}
	}
}
