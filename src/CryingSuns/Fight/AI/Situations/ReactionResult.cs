/*
 * Holds one action's applicability and priority for one member, as produced by
 * AbstractCombatSituation.ComputeActionsPriority; CompareByPriority orders these records highest
 * priority first, which is the order AIController walks when picking a reaction.
 */
using CryingSuns.Fight.AI.Actions;
using UnityEngine;

namespace CryingSuns.Fight.AI.Situations
{
	public struct ReactionResult
	{
		public AbstractCombatAction Action { get; private set; }
		public IFleetMember RelatedFleetMember { get; private set; }
		public ApplicabilityResult ApplicabilityResult { get; private set; }
		public float Priority { get; private set; }

		public ReactionResult(AbstractCombatAction _action, IFleetMember _member, ApplicabilityResult _applicabilityResult, float _priority)
		{
			Action = _action;
			RelatedFleetMember = _member;
			ApplicabilityResult = _applicabilityResult;
			Priority = _priority;
		}

		/// <summary>
		/// Equal priorities compare as 0, so Array.Sort may leave them in any order.
		/// </summary>
		public static int CompareByPriority(ReactionResult _rr1, ReactionResult _rr2)
		{
			if (_rr1.Priority < _rr2.Priority)
			{
				return 1;
			}
			if (_rr1.Priority > _rr2.Priority)
			{
				return -1;
			}
			return 0;
		}
	}
}
