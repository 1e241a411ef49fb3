/*
 * Runs the enemy admiral's decision loop. Rebuild builds one situation object per enabled
 * behaviour of the configured AIConfig and schedules ChooseActionAndAct at a fixed interval. Each
 * tick refreshes both Fleet snapshots and expires finished unit actions. It then scores every
 * situation against every member of both fleets and takes the top-priority result, with ties
 * broken by the battlefield's AI randomizer. Last, it picks one of that result's applicable
 * reactions, executes it and logs it. Units given an action through SetActionOnUnit stay tracked
 * until their callback, their removal or a timeout ends the action.
 */
using CryingSuns.Fight.AI.Actions;
using CryingSuns.Fight.AI.Situations;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;

namespace CryingSuns.Fight.AI
{
	public class AIController : AbstractAdmiralController
	{
		#region Configuration
		[Header("Configuration")]

		[SerializeField]
		[GenericDatabaseId(DatabaseType.AiConfigs, true)]
		private string aiConfigId = null;

		private AIConfig aiConfig = null;

		/// <summary>
		/// Resolves the config lazily and fetches it again when the cached asset's Id no longer
		/// matches aiConfigId, so SetConfigId takes effect on the next read; situations built from
		/// the old config remain until Rebuild runs.
		/// </summary>
		public AIConfig AiConfiguration
		{
			get
			{
				// A null or empty id means a passive AI: this asserts confined mode and yields
				// null, and Rebuild then leaves the controller disabled.
				if (aiConfigId == "" || aiConfigId == null)
				{
					Assert.IsTrue(RootScene.GameInConfinedMode, "Passive Ai is only allowed in confined mode.");
					return null;
				}
				if (aiConfig == null || aiConfig.Id != aiConfigId) {
					aiConfig = GameConfig.GetDefinition<AIConfig>(DatabaseType.AiConfigs, aiConfigId);
				}
				return aiConfig;
			}
		}

		private AbstractCombatSituation[] combatSituations;
		#endregion

		public RuntimePauseType PauseType { get; set; }

		private OccurrenceResult occurrenceResultFilter = OccurrenceResult.IsOccurring | OccurrenceResult.ConditionsAreNotMet | OccurrenceResult.HasNoApplicableAction;

		public OccurrenceResult OccurrenceResultFilter { get => occurrenceResultFilter; set => occurrenceResultFilter = value; }

		public override Team Team => Team.enemy;
		public Fleet Fleet { get; private set; }
		public Fleet OppositeFleet { get; private set; }

		/// <summary>
		/// Aggressivity and cautiousness in [-1, 1] are each split into two non-negative halves, of
		/// which at most one is non-zero; e.g. aggressivity -0.6 gives Offensivity 0 and
		/// Defensivity 0.6.
		/// </summary>
		public float Offensivity => Mathf.Max(0, AiConfiguration.Agressivity);
		public float Defensivity => Mathf.Abs(Mathf.Min(0, AiConfiguration.Agressivity));
		public float Cautiousness => Mathf.Max(0, AiConfiguration.Cautiousness);
		public float Recklessness => Mathf.Abs(Mathf.Min(0, AiConfiguration.Cautiousness));

		internal SeededRandomizer Randomizer => Battlefield.Instance.randomizerForAi;

		private List<CombatSituationResult> occurringSituations = new List<CombatSituationResult>();

		public ReadOnlyCollection<CombatSituationResult> OccurringSituations => occurringSituations.AsReadOnly();

		public const float MIN_TIME_BEFORE_NOTICING = 3f;

		public event UnityAction<AIController> OnOccurringSituationsComputed;

		public event UnityAction<AIController, CombatSituationResult, AbstractCombatAction> OnActionTaken;

		public override void Init()
		{
			base.Init();
			Rebuild();
		}

		/// <summary>
		/// Disables the component and cancels the repeating tick; Rebuild calls this first so it
		/// never stacks a second InvokeRepeating.
		/// </summary>
		public void StopThinking()
		{
			enabled = false;
			CancelInvoke(nameof(ChooseActionAndAct));
		}

		public void SetConfigId(string newConfigId)
		{
			aiConfigId = newConfigId;
		}

		public void Rebuild()
		{
			StopThinking();
			Fleet = new Fleet(Team, true);
			OppositeFleet = new Fleet(Team.GetOppositeTeam(), false);
			// Unity's object-to-bool conversion is false for a null config, so a passive AI gets
			// fresh fleets but no situations and no tick.
			if (AiConfiguration)
			{
				// Two passes: the first counts enabled behaviours to size the array exactly, the
				// second instantiates them in order using a separate write index j.
				int enabledSituations = 0;
				foreach (AICombatBehaviour situation in AiConfiguration.CombatBehaviours)
				{
					if (situation.Enabled)
					{
						enabledSituations++;
					}
				}
				combatSituations = new AbstractCombatSituation[enabledSituations];
				for (int i = 0, j = 0; i < AiConfiguration.CombatBehaviours.Length; i++)
				{
					if (AiConfiguration.CombatBehaviours[i].Enabled)
					{
						combatSituations[j++] = AiConfiguration.CombatBehaviours[i].InstantiateCombatSituation(this);
					}
				}
				// The interval is read once here, including the run's adjustment factor, so a
				// later change to that factor only applies after another Rebuild.
				InvokeRepeating(nameof(ChooseActionAndAct), AiConfiguration.IntervalBetweenActions, AiConfiguration.IntervalBetweenActions);
				enabled = true;
			}
		}

		/// <summary>
		/// Returns the snapshot on the member's own side: this controller's Fleet for allies of its
		/// team, otherwise OppositeFleet.
		/// </summary>
		public Fleet GetFleet(IFleetMember member)
		{
			return member.Team.IsAllyOf(Team) ? Fleet : OppositeFleet;
		}

		/// <summary>
		/// Returns the snapshot the member is opposed to; for a member whose team is an enemy of
		/// this controller, that is the controller's own Fleet.
		/// </summary>
		public Fleet GetEnemyFleet(IFleetMember member)
		{
			return member.Team.IsEnemyOf(Team) ? Fleet : OppositeFleet;
		}

		/// <summary>
		/// Sorts in descending order: a higher priority compares as earlier.
		/// </summary>
		private static int CompareSituationsByPriority(CombatSituationResult result1, CombatSituationResult result2)
		{
			if (result1.Priority < result2.Priority)
			{
				return 1;
			}
			if (result1.Priority > result2.Priority)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Collects results for every situation and every member of both fleets into
		/// occurringSituations. Non-occurring results are included with priority -1, so the list is
		/// non-empty whenever a situation exists. Listeners read the list through
		/// OccurringSituations after the event fires.
		/// </summary>
		private CombatSituationResult ComputeTopPrioritySituation()
		{
			if (combatSituations == null)
			{
				return null;
			}
			occurringSituations.Clear();
			ReadOnlyCollection<CombatSituationResult> situationResults;
			foreach (AbstractCombatSituation combatSituation in combatSituations)
			{
				if (combatSituation == null)
				{
					continue;
				}
				situationResults = Fleet.EvaluateSituation(combatSituation);
				occurringSituations.AddRange(situationResults);
				situationResults = OppositeFleet.EvaluateSituation(combatSituation);
				occurringSituations.AddRange(situationResults);
			}
			CombatSituationResult result = null;
			if (occurringSituations.Count > 0)
			{
				// After the descending sort, results approximately equal to the top priority are
				// counted, and the randomizer draws an index within that count; e.g. priorities
				// 0.5, 0.5 and 0.3 give a count of 2. If nothing occurs, the draw falls among the
				// -1 results.
				occurringSituations.Sort(CompareSituationsByPriority);
				result = occurringSituations[0];
				int topPriorityResultsCount = 1;
				for (int i = 1; i < occurringSituations.Count; i++)
				{
					if (Mathf.Approximately(occurringSituations[i].Priority, result.Priority))
					{
						topPriorityResultsCount++;
					}
				}
				if (topPriorityResultsCount > 1)
				{
					result = occurringSituations[Battlefield.Instance.randomizerForAi.Range(0, topPriorityResultsCount)];
				}
			}
			if(OnOccurringSituationsComputed != null)
			{
				OnOccurringSituationsComputed(this);
			}
			return result;
		}

		/// <summary>
		/// Draws a 1-based position among the applicable reactions and walks the priority-sorted
		/// list counting down to it; e.g. with three applicable reactions, a draw of 2 picks the
		/// second one. A non-occurring result has no reactions, and when nothing matches the method
		/// falls back to a NoCombatAction for that situation.
		/// </summary>
		private AbstractCombatAction ComputeBestPossibleAction(CombatSituationResult _situation)
		{
			if (_situation == null)
			{
				return null;
			}
			AbstractCombatAction action = null;
			if (_situation.Reactions != null)
			{
				int numberOfApplicableActions = 0;
				foreach (ReactionResult reaction in _situation.Reactions)
				{
					if(reaction.ApplicabilityResult == ApplicabilityResult.Applicable)
					{
						numberOfApplicableActions++;
					}
				}
				int chosenActionIndex = Battlefield.Instance.randomizerForAi.Range(1, numberOfApplicableActions + 1);
				foreach (ReactionResult reaction in _situation.Reactions)
				{
					if (reaction.ApplicabilityResult == ApplicabilityResult.Applicable)
					{
						chosenActionIndex--;
						if(chosenActionIndex <= 0)
						{
							action = reaction.Action;
							break;
						}
					}
				}
			}
			if (action == null)
			{
				action = NoCombatAction.Instantiate(_situation.Situation);
			}
			return action;
		}

		/// <summary>
		/// Runs extra ticks immediately, outside the scheduled interval.
		/// </summary>
		public void MakeMultipleActionChoices(int _numberOfActions)
		{
			for (int i = 0; i < _numberOfActions; i++)
			{
				ChooseActionAndAct();
			}
		}

		private void ChooseActionAndAct()
		{
			// Fleets are refreshed before evaluation so situations see current members, visibility
			// and docked counts.
			Fleet.UpdateFleet(true);
			OppositeFleet.UpdateFleet(false);
			UpdateUnitActions();
			CombatSituationResult bestSituation = ComputeTopPrioritySituation();
			AbstractCombatAction bestAction = ComputeBestPossibleAction(bestSituation);
			if (bestAction == null)
			{
				return;
			}
			// An action that saves AP is still logged and reported, but it is not executed.
			if (!bestAction.SaveAPForLater)
			{
				bestAction.Execute(bestSituation.RelatedFleetMember);
			}
			CombatLogger.LogAction(bestAction, bestSituation.RelatedFleetMember);
			if(OnActionTaken != null)
			{
				OnActionTaken(this, bestSituation, bestAction);
			}
		}

		#region Units and actions
		/// <summary>
		/// Holds one record per fleet member with an action in progress.
		/// </summary>
		private Dictionary<IFleetMember, UnitAction> actionsInProgress = new Dictionary<IFleetMember, UnitAction>();
		public const float ACTION_TIMEOUT = 15f;

		public void SetActionOnUnit(IFleetMember _fleetMember, EndConditionCheck _actionEndedCb)
		{
			if (UnitHasAction(_fleetMember)) {
				Assert.IsTrue(false, "Trying to set an action on an unit that already have an action in progress");
			}
			// After the assert, this line replaces the entry instead of adding one, so a duplicate
			// overwrites the earlier record.
			actionsInProgress[_fleetMember] = new UnitAction() { member = _fleetMember, actionEndedCb = _actionEndedCb, startedAt = Time.time };
		}

		public bool UnitHasAction(IFleetMember _fleetMember)
		{
			return actionsInProgress.ContainsKey(_fleetMember);
		}

		/// <summary>
		/// Drops a record when its member is being removed, when its end callback reports done, or
		/// after ACTION_TIMEOUT (15 s) of game time. The || short-circuits, so the callback is
		/// skipped for members being removed.
		/// </summary>
		public void UpdateUnitActions()
		{
			// Removals are collected in a pooled list because the dictionary cannot be modified
			// while its values are enumerated; the list goes back to the pool afterwards.
			List<IFleetMember> membersToRemove = PoolList<IFleetMember>.Reserve();
			foreach (UnitAction unitAction in actionsInProgress.Values)
			{
				if (((unitAction.member is HexCellObject) && (unitAction.member as HexCellObject).State == HcoState.beingRemoved) || 
					unitAction.actionEndedCb(unitAction.member) || 
					(Time.time - unitAction.startedAt > ACTION_TIMEOUT))
				{
					membersToRemove.Add(unitAction.member);
				}
			}
			foreach (IFleetMember member in membersToRemove)
			{
				actionsInProgress.Remove(member);
			}
			PoolList<IFleetMember>.Free(membersToRemove);
		}
		#endregion
	}
}
