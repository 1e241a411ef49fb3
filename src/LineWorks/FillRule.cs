/*
 * Fill rules whose names and implicit values, 0 to 4, match WindingRule.
 */
namespace LineWorks
{
	public enum FillRule
	{
		EvenOdd,
		NonZero,
		Positive,
		Negative,
		AbsGeqTwo
	}
}
