// Stand-in for Unity's SystemInfo (a machine without a graphics device of its own), written from this project's calls.
namespace UnityEngine
{
	public static class SystemInfo
	{
		public static bool supportsComputeShaders => false;

		public static string graphicsDeviceName => "Null Device";

		public static int maxTextureSize => 16384;
	}
}
