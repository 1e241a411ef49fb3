/*
 * Gradient handling choice: Vertex or Shader.
 */
namespace LineWorks
{
	public enum GradientsMode
	{
		Vertex,
		Shader
	}
}
