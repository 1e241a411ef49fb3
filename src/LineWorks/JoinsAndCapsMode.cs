/*
 * Joins and caps handling choice: Vertex or Shader, as for gradients.
 */
namespace LineWorks
{
	public enum JoinsAndCapsMode
	{
		Vertex,
		Shader
	}
}
