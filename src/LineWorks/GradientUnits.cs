/*
 * Gradient coordinate units: user space, or the object's bounding box.
 */
namespace LineWorks
{
	public enum GradientUnits
	{
		userSpaceOnUse,
		objectBoundingBox
	}
}
