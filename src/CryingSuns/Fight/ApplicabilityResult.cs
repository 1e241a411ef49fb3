/*
 * Applicable is 0 and the default; the thirteen other values each name a distinct reason.
 */
using UnityEngine;

namespace CryingSuns.Fight
{
	public enum ApplicabilityResult
	{
		Applicable,
		WeaponDamaged,
		DockDamaged,
		WeaponUndeployed,
		NoSuitableSquadron,
		NoSuitableWeapon,
		NoSuitableTarget,
		ConditionNotMet,
		NoCritical,
		AIMaxExecutionCountReached,
		AICostInefficient,
		FrequencyCriteriaNotMatched,
		ActionNotReadyYet,
		ActionAlreadyInProgress
	}
}
