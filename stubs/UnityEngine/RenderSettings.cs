// Stand-in for Unity's RenderSettings, written from this project's calls.
namespace UnityEngine
{
	// The scene's render settings, held as set.
	public static class RenderSettings
	{
		public static Material skybox { get; set; }
		public static Color ambientLight { get; set; } = DefaultAmbientLight;

		private static Color DefaultAmbientLight => new Color(0.2f, 0.2f, 0.2f, 1f);

		// For Engine.Reset.
		internal static void Reset()
		{
			skybox = null;
			ambientLight = DefaultAmbientLight;
		}
	}
}
