// Stand-in for Unity's Light, written from this project's calls.
namespace UnityEngine
{
	// A light's settings, held as set; nothing is lit.
	public class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
	}
}
