/*
 * Output shape: polygons, connected polygons or boundary contours.
 */
namespace LibTessDotNet
{
    public enum ElementType
    {
        Polygons = 0,
        ConnectedPolygons = 1,
        BoundaryContours = 2
    }
}
