// Stand-in for LineWorks' LW_Group (a graphic holding other graphics), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

namespace LineWorks
{
	public class LW_Group : LW_Graphic
	{
		public List<LW_Graphic> list = new List<LW_Graphic>();

		public LW_Graphic this[int index] => list[index];

		public void Add(LW_Graphic graphic)
		{
			list.Add(graphic);
		}
	}
}
