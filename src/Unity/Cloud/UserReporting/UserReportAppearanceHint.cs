/*
 * Appearance hints for a user report, valued 0 to 3.
 */
namespace Unity.Cloud.UserReporting
{
    public enum UserReportAppearanceHint
    {
        Normal = 0,
        Landscape = 1,
        Portrait = 2,
        Large = 3,
    }
}
