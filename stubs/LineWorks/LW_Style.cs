// Stand-in for LineWorks' LW_Style and LW_PaintStyle (how a graphic is painted; held, not drawn), written from this project's calls.
using UnityEngine;

namespace LineWorks
{
	public class LW_Style : ScriptableObject
	{
	}

	public class LW_PaintStyle : LW_Style
	{
		public Color color = Color.white;

		public UvMode uvMode;

		public Material material;

		// Counts the changes the renderer would have to redraw.
		public int dirtyCount { get; private set; }

		public void SetElementDirty()
		{
			dirtyCount++;
		}
	}
}
