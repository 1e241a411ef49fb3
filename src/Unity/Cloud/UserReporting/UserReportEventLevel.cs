/*
 * Event severity levels, rising from Info at 0 to Error at 3.
 */
namespace Unity.Cloud.UserReporting
{
    public enum UserReportEventLevel
    {
        Info = 0,
        Success = 1,
        Warning = 2,
        Error = 3,
    }
}
