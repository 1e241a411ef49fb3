/*
 * Placement choice: spaced evenly, at fixed lengths, or at every point.
 */
namespace LineWorks
{
    public enum PlacementMode
    {
        SpaceEvenly,
        AtFixedLengths,
        AtEveryPoint
    }
}
