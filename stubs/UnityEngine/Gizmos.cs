// Stand-in for Unity's Gizmos, written from this project's calls.
namespace UnityEngine
{
	// Editor drawing aids: the colour and matrix are held, nothing is drawn.
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		// For Engine.Reset.
		internal static void Reset()
		{
			color = Color.white;
			matrix = Matrix4x4.identity;
		}

		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
	}
}
