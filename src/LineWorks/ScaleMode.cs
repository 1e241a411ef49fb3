/*
 * Scaling choices, from native size through fit, fill and stretch to nine-slice.
 */
namespace LineWorks
{
	public enum ScaleMode
	{
		NativeSize,
		ScaleToFit,
		ScaleToFill,
		StretchToFill,
		NineSlice
	}
}
