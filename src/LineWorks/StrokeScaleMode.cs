/*
 * Stroke width scaling: scaled, unscaled or in screen space.
 */
namespace LineWorks
{
	public enum StrokeScaleMode
	{
		Scaled,
		Unscaled,
		ScreenSpace
	}
}
