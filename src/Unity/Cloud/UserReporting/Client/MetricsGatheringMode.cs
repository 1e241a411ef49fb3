/*
 * Metrics gathering: automatic (0), manual (1) or disabled (2).
 */
namespace Unity.Cloud.UserReporting.Client
{
    public enum MetricsGatheringMode
    {
        Automatic = 0,
        Manual = 1,
        Disabled = 2
    }
}
