/*
 * Justification choice: left, center or right, named in lowercase.
 */
namespace LineWorks
{
	public enum Justification
	{
		left,
		center,
		right
	}
}
