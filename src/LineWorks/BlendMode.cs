/*
 * Blend modes with fixed values, from Opaque at 0 to AdditiveSoft at 4.
 */
namespace LineWorks
{
	public enum BlendMode
	{
		Opaque = 0,
		AlphaTest = 1,
		AlphaBlend = 2,
		UI = 3,
		AdditiveSoft = 4
	}
}
