/*
 * Strokes are drawn either in 2D or in 3D.
 */
namespace LineWorks
{
    public enum StrokeDrawMode
    {
        Draw2D,
        Draw3D
    }
}
