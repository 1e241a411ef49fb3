// Stand-in for LineWorks' LW_Graphic (an element of a LineWorks canvas with its styles), written from this project's calls.
using UnityEngine;

namespace LineWorks
{
	public class LW_Graphic : ScriptableObject
	{
		public LW_Styles styles = new LW_Styles();

		public bool isVisible = true;
	}
}
