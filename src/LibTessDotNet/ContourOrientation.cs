/*
 * Contour orientation: keep the original, or force clockwise or counter-clockwise.
 */
namespace LibTessDotNet
{
    public enum ContourOrientation
    {
        Original = 0,
        Clockwise = 1,
        CounterClockwise = 2
    }
}
