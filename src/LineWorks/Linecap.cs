/*
 * Stroke end cap styles, including a textured variant.
 */
namespace LineWorks
{
	public enum Linecap
	{
		Butt,
		Square,
		Round,
		Texture
	}
}
