/*
 * Paint as a solid colour, or as a linear or radial gradient.
 */
namespace LineWorks 
{
    public enum PaintMode
    {
        Solid,
        LinearGradient,
        RadialGradient
    }
}
