/*
 * Screenshot format: raw data (0) or PNG (1).
 */
namespace Unity.Screenshots
{
    public enum ScreenshotType
    {
        Raw = 0,
        Png = 1,
    }
}
