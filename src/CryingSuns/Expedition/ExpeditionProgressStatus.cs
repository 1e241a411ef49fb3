/*
 * InProgress is 0 and the default; the five other statuses follow in order.
 */
namespace CryingSuns.Expedition
{
    public enum ExpeditionProgressStatus
    {
        InProgress,
        Defeat,
        RetreatWithoutScrap,
        RetreatWithoutInjured,
        Retreat,
        Victory
    }
}
