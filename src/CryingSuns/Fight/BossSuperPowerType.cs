/*
 * Boss super powers; None is 0 and the default.
 */
namespace CryingSuns.Fight
{
    public enum BossSuperPowerType
    {
        None,
        ScrapperReinforcement,
        ChurchFreeze,
        AKCriticals,
        KBMissiles,
        EmpireInvicibility
    }
}
