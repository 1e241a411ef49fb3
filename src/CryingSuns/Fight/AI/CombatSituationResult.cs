/*
 * Evaluates one situation for one fleet member at construction and keeps the outcome. Only an
 * occurring result gets a computed priority and a sorted reaction list; any other result gets
 * priority -1 and null reactions. AIController relies on this to rank such results low and to fall
 * back to NoCombatAction.
 */
using CryingSuns.Fight.AI.Actions;
using CryingSuns.Fight.AI.Situations;

using UnityEngine.Assertions;

namespace CryingSuns.Fight.AI
{
	public sealed class CombatSituationResult
	{
		public OccurrenceResult OccurrenceResult { get; private set; }
		public AbstractCombatSituation Situation { get; private set; }
		public IFleetMember RelatedFleetMember { get; private set; }
		public float Priority { get; private set; }
		public ReactionResult[] Reactions { get; private set; }

		public CombatSituationResult(AbstractCombatSituation situation, IFleetMember member)
		{
			OccurrenceResult = situation.IsOccurring(member);
			Situation = situation;
			RelatedFleetMember = member;
			if(OccurrenceResult == OccurrenceResult.IsOccurring)
			{
				Priority = Situation.GetPrority();
				Reactions = Situation.ComputeActionsPriority(member);
			}
			else
			{
				Priority = -1;
			}
		}
	}
}
