// Stand-in for Unity's MeshRenderer, written from this project's calls.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
		// The mesh is not held; a quad of one unit is what the game's mesh renderers draw.
		protected override Bounds LocalBounds => new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));
	}
}
