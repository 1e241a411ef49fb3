/*
 * Gradient spread beyond its ends: pad, repeat or reflect, as in SVG.
 */
namespace LineWorks
{
	public enum SpreadMethod
	{
		pad,
		repeat,
		reflect
	}
}
