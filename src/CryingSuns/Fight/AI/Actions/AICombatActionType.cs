/*
 * Lists AI combat actions with explicit values grouped by kind, not numbered in listed order.
 */
namespace CryingSuns.Fight.AI.Actions
{
	public enum AICombatActionType
	{
		NoCombatAction = 0,

		SquadronMoveAlongStaticPath = 1,
		RepairCritical = 2,
		SendBackup = 3,
		SetDefenseWall = 4,
		SquadronAttackBattleship = 5,
		SquadronAttackSquadron = 6,
		SquadronSmartRanged = 7,
		/// <summary>
		/// Values 18 to 20 sit among 1 to 7, and 8 is unused, so the numbers are not contiguous; a
		/// new member needs a free value.
		/// </summary>
		DeploySupportOfficer = 18,
		MoveSupportOfficerForCriticRepair = 19,
		UnDeploySupportOfficer = 20,

		SquadronDeploy = 9,
		SquadronMove = 10,
		SquadronMoveToCorner = 11,
		SquadronMoveToAvoidBattleshipProjectile = 17,
		SquadronUndeploy = 12,

		WeaponDeploy = 13,
		WeaponFireAtBattleship = 14,
		WeaponFireAtSquadron = 15,
		WeaponUndeploy = 16
	}
}
