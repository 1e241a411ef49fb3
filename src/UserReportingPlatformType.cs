/// <summary>
/// Two user reporting platform types: Default at 0 and Async at 1.
/// </summary>
[System.Serializable]
public enum UserReportingPlatformType
{
    Default,
    Async
}
