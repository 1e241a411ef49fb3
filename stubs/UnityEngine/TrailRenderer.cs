// Stand-in for Unity's TrailRenderer, written from this project's calls.
namespace UnityEngine
{
	// A trail behind a moving object: its settings, and Clear to drop what it has drawn (nothing here).
	public class TrailRenderer : Renderer
	{
		public float widthMultiplier { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;

		public void Clear() { }
	}
}
