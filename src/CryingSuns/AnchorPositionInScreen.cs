/*
 * Defines three horizontal anchors, Left, Middle and Right, valued 0, 1 and 2.
 */
namespace CryingSuns
{
	public enum AnchorPositionInScreen
	{
		Left,
		Middle,
		Right
	}
}
