/*
 * Kinds of notification that can be raised, ranging from attacks and damage to weapons being
 * loaded.
 */
namespace CryingSuns.UI
{
	public enum NotificationType
	{
		BattleshipUnderAttack,
		BossSuperPower,
		FirePropagation,
		HullbarLost,
		HullStateCritical,
		IncomingDanger,
		StealthDetected,
		UnitDestroyed,
		UnitUnderAttack,
		WeaponLoaded,
		WeaponLoadedEnemy
	}
}
