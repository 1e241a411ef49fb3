// Stand-in for Unity's Physics2D and RaycastHit2D, written from this project's calls.
namespace UnityEngine
{
	// What a 2D ray met; the default value (no collider) means nothing.
	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
	}

	// There is no physics world: a ray meets nothing.
	public static class Physics2D
	{
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => default;
	}
}
