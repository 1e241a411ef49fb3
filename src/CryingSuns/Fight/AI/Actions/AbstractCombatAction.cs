/*
 * Base class for a single AI combat action, stored as a ScriptableObject asset and cloned per
 * situation. A situation-bound copy comes from Clone, which sets Situation before InitAfterClone
 * runs. The AIController, battleship and randomizer accessors all go through Situation, so they
 * only work on such copies. ComputeApplicability screens a fleet member, and Execute runs the
 * subclass's Apply and counts successes against an optional cap. GetPriority scores the action by
 * combining the controller's four personality values with the action's per-personality weights.
 */
using System.Collections.Generic;
using CryingSuns.Fight.AI.Situations;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Fight.AI.Actions
{
    public abstract class AbstractCombatAction : ScriptableObject, IDefinitionSubItem
    {
        /// <summary>
        /// Cap on successful executions for this instance; zero or less means unlimited, because
        /// both the check and the counter only act when it is positive.
        /// </summary>
        [Tooltip("Nombre d'exécutions maximum de l'action (0 = pas de limite)")][SerializeField]
        int maxExecutionCount = 0;
        
        /// <summary>
        /// The four weights are clamped to 0..1 in the inspector and are only read by GetPriority.
        /// </summary>
        [Header("Weights")]
        [Tooltip("Poids de l'action sur l'offensivité de l'IA")][Range(0f,1f)][SerializeField]
        float offensiveAIWeight = 0;
        [Tooltip("Poids de l'action sur la défensivité de l'IA")][Range(0f,1f)][SerializeField]
        float defensiveAIWeight = 0;
        [Tooltip("Poids de l'action sur la prudence de l'IA")][Range(0f,1f)][SerializeField]
        float cautiousAIWeight = 0;
        [Tooltip("Poids de l'action sur l'imprudence de l'IA")][Range(0f,1f)][SerializeField]
        float recklessAIWeight = 0;
        
        /// <summary>
        /// Counts successful Apply calls, and only while a cap is set; Execute is the only place
        /// that increments it.
        /// </summary>
        private int executionCount = 0;
        public abstract AICombatActionType ActionType { get; }
        
        /// <summary>
        /// Subclasses return true only when the action actually took effect; Execute uses this to
        /// decide whether the run counts toward the cap.
        /// </summary>
        protected abstract bool Apply(IFleetMember _member);
        /// <summary>
        /// When not null, ComputeApplicability rejects members of any other fleet member type.
        /// </summary>
        public virtual FleetMemberType? EnforcedType { get { return null; } }
        public int MaxExecutionCount { get { return maxExecutionCount; } }
        
        public float OffensiveAIWeight { get { return offensiveAIWeight; } }
        public float DefensiveAIWeight { get { return defensiveAIWeight; } }
        public float CautiousAIWeight { get { return cautiousAIWeight; } }
        public float RecklessAIWeight { get { return recklessAIWeight; } }
        
        /// <summary>
        /// Needs Situation to be set, which Clone does; calling it on the raw asset, where
        /// Situation is null, fails.
        /// </summary>
        public AIController AIController { get { return Situation.AIController; } }
        public BattleshipStateForFight AIBattleshipForFight { get { return AIController.Fleet.Battleship; } }
        public BattleshipState AIBattleshipState { get { return AIBattleshipForFight.BattleshipState; } }
        public SeededRandomizer Randomizer { get { return AIController.Randomizer; } }

        public AbstractCombatSituation Situation { get; protected set; }
        /// <summary>
        /// Default cost of 1; NoCombatAction overrides it to 0.
        /// </summary>
        public virtual int Cost { get { return 1; } }
        public bool SaveAPForLater { get; protected set; }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins: a unit already running an AI
        /// action, then a type mismatch, then the cap. For example, a unit that is busy and also of
        /// the wrong type reports ActionAlreadyInProgress.
        /// </summary>
        public virtual ApplicabilityResult ComputeApplicability(IFleetMember _member)
        {
            ApplicabilityResult res = ApplicabilityResult.Applicable;
            if (AIController.UnitHasAction(_member))
            {
                res = ApplicabilityResult.ActionAlreadyInProgress;
            }
            else if (EnforcedType != null && _member.Type != (FleetMemberType)EnforcedType)
            {
                res = ApplicabilityResult.ConditionNotMet;
            }
            else if (maxExecutionCount > 0 && executionCount >= maxExecutionCount)
            {
                res = ApplicabilityResult.AIMaxExecutionCountReached;
            }

            return res;
        }
        
        /// <summary>
        /// A failed Apply never uses up one of the capped executions.
        /// </summary>
        public void Execute(IFleetMember _member)
        {
            if (Apply(_member)
             && MaxExecutionCount > 0)
            {
                executionCount++;
            }
        }
        
        /// <summary>
        /// Sums each personality value times its weight and halves the total. For example,
        /// Offensivity 1 with weight 0.8 and Defensivity 0.5 with weight 0.4 (the others zero)
        /// gives (0.8 + 0.2) / 2 = 0.5.
        /// </summary>
        public virtual float GetPriority()
        {
            return (AIController.Offensivity * offensiveAIWeight +
                    AIController.Defensivity * defensiveAIWeight +
                    AIController.Cautiousness * cautiousAIWeight +
                    AIController.Recklessness * recklessAIWeight) / 2f;
        }
        
        /// <summary>
        /// Hook for subclasses that need AIController or the fleet; it runs after Situation is
        /// assigned.
        /// </summary>
        protected virtual void InitAfterClone()
        {
        }

        /// <summary>
        /// Copies this asset with Unity's Instantiate, then binds the copy to the situation before
        /// calling InitAfterClone, so the hook can already reach the situation's controller.
        /// </summary>
        public AbstractCombatAction Clone(AbstractCombatSituation _situation)
        { 
            AbstractCombatAction newCombatAction = Instantiate(this);
            newCombatAction.Situation = _situation;
            newCombatAction.InitAfterClone();
            return newCombatAction;
        }

        public override string ToString()
        {
            return ActionType.ToString();
        }

        /// <summary>
        /// Changes the list passed in and returns that same list. It drops every cell whose enemy
        /// skirmish risk is above zero.
        /// </summary>
        protected List<HexCell> RemoveCellsWithSkirmishRisk(List<HexCell> _cellsToFilter)
        {
            _cellsToFilter.RemoveAll(_cell => _cell.GetRiskFor(Team.enemy, CellRiskType.Skirmish) > 0);
            return _cellsToFilter;
        }
    }
}
