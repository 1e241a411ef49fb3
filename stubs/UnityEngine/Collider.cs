// Stand-in for Unity's Collider and Collider2D, written from this project's calls.
namespace UnityEngine
{
	// A 3D collider: only whether it is enabled (there is no physics world).
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	// A 2D collider: only whether it is enabled (there is no physics world).
	public class Collider2D : Behaviour
	{
	}
}
