// Stand-in for Unity's LensFlare, written from this project's calls.
namespace UnityEngine
{
	// A lens flare's settings, held as set.
	public class LensFlare : Behaviour
	{
		public float brightness { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
	}
}
