/*
 * Five combat action kinds, numbered 0 to 4; MoveSquadron is the default.
 */
namespace CryingSuns.Fight
{
    public enum CombatActionType
    {
        MoveSquadron,
        ChaseSquadron,
        FireWeapon,
        Deploy,
        UnDeploy
    }
}
