/*
 * Declares combat situation kinds and the OccurrenceResult flags.
 */
using System;

namespace CryingSuns.Fight.AI.Situations
{
	public enum CombatSituationType
	{
		Attacked,
		Critical,
		Idle,
		MovingTowardsEnemy,
		NoMoreSquadrons,
		NoSquadronsOut,
		any
	}

    /// <summary>
    /// Each flag is its own bit starting at 1, so no member equals 0 and a default OccurrenceResult
    /// matches no named value.
    /// </summary>
    [Flags]
    public enum OccurrenceResult
    {
        IsOccurring                     = 1 << 0,
        NotApplicableToFleetMember      = 1 << 1,
        ConditionsAreNotMet             = 1 << 2,
        HasNoApplicableAction           = 1 << 3
    }
}
