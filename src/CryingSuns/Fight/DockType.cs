/*
 * Nine dock kinds, numbered 0 to 8; squadron is the default.
 */
namespace CryingSuns.Fight
{
    public enum DockType
    {
        squadron,
        weapon,
        officer,
        supportSquadron,
        supportWeapon,
        supportHull,
        hull,
        radar,
        squadListSinglePermanent
    }
}
