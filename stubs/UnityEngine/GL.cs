// Stand-in for Unity's GL, written from this project's calls.
namespace UnityEngine
{
	// Low-level drawing: nothing is drawn.
	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
	}
}
