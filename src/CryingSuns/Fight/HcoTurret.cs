/*
 * Fixed, attackable, blocking turret on the all team whose skirmish weapon has FireWhenPossible
 * turned off.
 */
namespace CryingSuns.Fight
{
    [System.Serializable]
    public class HcoTurret : HcoSquadron
    {
        public HcoTurret(string _name = "") : base(_name, PlayerStatus.Team.all, "turret", false)
        {
            canBeAttacked = true;
            canMove = false;
            isTakingSpace = true;
            isBlocking = true;
            absorbDamages = false;

            SkirmishWeapon.FireWhenPossible = false;
        }
    }
}
