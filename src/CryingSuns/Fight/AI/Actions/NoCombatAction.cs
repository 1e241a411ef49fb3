/*
 * Explicit "do nothing" action that always succeeds and costs nothing.
 */
using CryingSuns.Fight.AI.Situations;
using UnityEngine;

namespace CryingSuns.Fight.AI.Actions
{
    public class NoCombatAction : AbstractCombatAction
    {
        public override AICombatActionType ActionType { get { return AICombatActionType.NoCombatAction; } }
        /// <summary>
        /// Zero cost, unlike the base default of 1.
        /// </summary>
        public override int Cost { get { return 0; } }

        protected override bool Apply(IFleetMember _member)
        {
            return true; // NO VALIDATION - NO ACTION AT ALL
        }

        /// <summary>
        /// Builds a fresh instance bound to the situation without going through Clone, so
        /// InitAfterClone is not called on it.
        /// </summary>
        public static NoCombatAction Instantiate(AbstractCombatSituation _situation)
        {
            NoCombatAction instance = ScriptableObject.CreateInstance<NoCombatAction>();
            instance.Situation = _situation;
            return instance;
        }
    }
}
