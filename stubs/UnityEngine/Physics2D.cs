// Stand-in for Unity's Physics2D and RaycastHit2D, written from this project's calls.
namespace UnityEngine
{
	// What a 2D ray met; the default value (no collider) means nothing, and it reads as false.
	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform => collider != null ? collider.transform : null;

		public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
	}

	// There is no physics world: a ray meets nothing.
	public static class Physics2D
	{
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => default;
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => default;
	}
}
