// Stand-in for Unity's Cursor (holds the cursor image that is set), written from this project's calls.
namespace UnityEngine
{
	public enum CursorMode
	{
		Auto = 0,
		ForceSoftware = 1,
	}

	public static class Cursor
	{
		public static Texture2D texture { get; private set; }

		public static Vector2 hotspot { get; private set; }

		public static void SetCursor(Texture2D _texture, Vector2 _hotspot, CursorMode _cursorMode)
		{
			texture = _texture;
			hotspot = _hotspot;
		}
	}
}
