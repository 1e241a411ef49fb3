/*
 * Callback that receives a position, source data and weights, and returns a combined object.
 */
namespace LibTessDotNet
{
	public delegate object CombineCallback(Vec3 position, object[] data, float[] weights);
}
