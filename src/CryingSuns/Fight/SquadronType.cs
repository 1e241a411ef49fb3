/*
 * unknown is 0, so an unset squadron type reads unknown.
 */
namespace CryingSuns.Fight
{
    public enum SquadronType
    {
        unknown,
        cruiser,
        fighter,
        drone,
        frigate,
        turret
    }
}
