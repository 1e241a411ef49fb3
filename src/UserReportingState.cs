/// <summary>
/// Four user report states in listed order; Idle is 0 and the default.
/// </summary>
public enum UserReportingState
{
    Idle,
    CreatingUserReport,
    ShowingForm,
    SubmittingForm
}
