/*
 * Collider shape choice: a filled polygon or an edge.
 */
namespace LineWorks
{
	public enum ColliderType
	{
		Polygon,
		Edge
	}
}
