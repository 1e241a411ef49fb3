/*
 * Stroke join styles; Texture and Break are added beyond miter, bevel and round.
 */
namespace LineWorks
{
	public enum Linejoin
	{
		Miter,
		Bevel,
		Round,
		Texture,
		Break
	}
}
