/*
 * Officer abilities: none is 0 and the default, and the fifteen abilities are numbered 1 to 15 in
 * listed order.
 */
namespace CryingSuns
{
    public enum OfficerAbilityType
    {
        none,
        repairHull,
        speedUpCriticalRepair,
        weaponCritical,
        advancedDeployment,
        speedUpWeaponCharge,
        boostSquadronFire,
        boostSquadronSpeed,
        goldenBoy,
        laserFocus,
        proximityDefense,
        weaponLongLaster,
        battleshipShielder,
        squadronHealer,
        mintKiller,
        squadronRecycler
    }
}
