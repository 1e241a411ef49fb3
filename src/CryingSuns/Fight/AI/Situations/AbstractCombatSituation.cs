/*
 * Base for a situation the AI checks per fleet member. IsOccurring runs the applicability check,
 * then the subclass's HasRequiredConditions, then a check that any cloned action applies, and
 * stops at the first failure. For occurring results, GetPrority scores the situation from the
 * controller's traits and ComputeActionsPriority ranks the actions for that member.
 */
using CryingSuns.Fight.AI.Actions;
using System;

namespace CryingSuns.Fight.AI.Situations
{
	public abstract class AbstractCombatSituation : IDefinitionSubItem
	{
		protected AbstractCombatAction[] actions;
		public AICombatBehaviour Parameters { get; private set; }
		public AIController AIController { get; private set; }

		public AbstractCombatSituation(AIController _aiController, AICombatBehaviour _situationParams) {
			AIController = _aiController;
			Parameters = _situationParams;
			actions = new AbstractCombatAction[Parameters.Actions.Length];
			for (int i = 0; i < actions.Length; i++)
			{
				// Clone binds each action to this situation instance.
				actions[i] = Parameters.Actions[i].Clone(this);
			}
		}

		protected bool IsApplicableToBattleObject(IFleetMember _member)
		{
			bool isApplicable = false;
			if (_member != null)
			{
				// The member's side must match AppliesToSelfObjects and its type must match
				// FleetMemberType; e.g. AppliesToSelfObjects false with a player squadron gives
				// false == false, which passes.
				bool byTeamAndType = Parameters.AppliesToSelfObjects == _member.Team.Equals(AIController.Team) && Parameters.FleetMemberType == _member.Type;
				bool bySquadronType = true;
				if(byTeamAndType && _member.Type.Equals(FleetMemberType.Squadron))
					if(Parameters.SquadronType != SquadronType.unknown && Parameters.SquadronType != SquadronType.turret)
					{
						HcoSquadron squadron = _member as HcoSquadron;
						// A squadron-type member that is not an HcoSquadron passes this filter.
						bySquadronType = squadron == null || squadron.Definition.Type == Parameters.SquadronType;
					}
				isApplicable = byTeamAndType && bySquadronType;
			}
			return isApplicable;
		}

		protected abstract bool HasRequiredConditions(IFleetMember _member);

		private bool HasApplicableAction(IFleetMember _member)
		{
			foreach (AbstractCombatAction action in actions)
			{
				if (action.ComputeApplicability(_member) == ApplicabilityResult.Applicable)
				{
					return true;
				}
			}
			return false;
		}

		public OccurrenceResult IsOccurring(IFleetMember _member)
		{
			// Null members fail here, so HasRequiredConditions implementations receive a non-null
			// member.
			if (!IsApplicableToBattleObject(_member))
			{
				return OccurrenceResult.NotApplicableToFleetMember;
			}
			if (!HasRequiredConditions(_member))
			{
				return OccurrenceResult.ConditionsAreNotMet;
			}
			if (!HasApplicableAction(_member))
			{
				return OccurrenceResult.HasNoApplicableAction;
			}
			return OccurrenceResult.IsOccurring;
		}

		public virtual float GetPrority()
		{
			// Each trait pair has at most one non-zero half, so with weights in [0, 1] the sum is
			// at most 2 and the result at most 1. For example, aggressivity 0.8, cautiousness
			// -0.4, an offensive weight of 1 and a reckless weight of 0.5 give (0.8 + 0.2) / 2 =
			// 0.5.
			return (AIController.Offensivity * Parameters.OffensiveAIWeight +
						AIController.Defensivity * Parameters.DefensiveAIWeight +
						AIController.Cautiousness * Parameters.CautiousAIWeight +
						AIController.Recklessness * Parameters.RecklessAIWeight) / 2;
		}

		public ReactionResult[] ComputeActionsPriority(IFleetMember _member)
		{
			ReactionResult[] results = new ReactionResult[actions.Length];
			for (int i = 0; i < actions.Length; i++)
			{
				AbstractCombatAction action = actions[i];
				ApplicabilityResult result = action.ComputeApplicability(_member);
				// A priority of -1 marks actions that are not applicable; the array is then sorted
				// highest priority first.
				float priority = -1;
				if (result == ApplicabilityResult.Applicable)
				{
					priority = action.GetPriority();
				}
				results[i] = new ReactionResult(action, _member, result, priority);
			}
			Array.Sort(results, ReactionResult.CompareByPriority);
			return results;
		}

		public virtual void CheckConsistency(GenericDefinition _definition, string _fieldName)
		{
		}
	}
}
