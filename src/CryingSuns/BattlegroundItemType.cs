/*
 * Enumerates battleground item kinds; Nothing is 0, so an unset field holds Nothing.
 */
namespace CryingSuns
{
    public enum BattlegroundItemType
    {
        Nothing,
        AsteroidBig,
        AsteroidField,
        Turret,
        EmpTower
    }
}
