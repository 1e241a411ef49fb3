// Stand-in for the list of styles of a LineWorks graphic, written from this project's calls.
using System.Collections.Generic;

namespace LineWorks
{
	public class LW_Styles
	{
		public List<LW_Style> list = new List<LW_Style>();

		public void Add(LW_Style style)
		{
			list.Add(style);
		}
	}
}
