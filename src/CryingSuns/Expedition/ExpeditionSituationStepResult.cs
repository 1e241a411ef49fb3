/*
 * Records the outcome of one ResolveStep call: the situation, the skill tested, whether it
 * resolved the situation, the result type, injuries, the drawn reward and whether the step was
 * overcome. These values are set at construction. The commando and officer counters start at zero
 * and are raised one at a time through the Add methods. ExpeditionSituation sums
 * InjuredCommandoAmount and OfficerInjuriesAmount into its damage totals.
 */
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;

namespace CryingSuns.Expedition
{
    public class ExpeditionSituationStepResult
    {
        public ExpeditionSituationStepResult(
            ExpeditionSituation _situation,
            OfficerSkill? _testedSkill,
            bool _situationResolved,
            SituationResultType _outcomeType,
            int _injuriesAmount,
            OutcomeResult _result,
            bool _wasOvercome)
        {
            SituationResultType = _outcomeType;
            InjuriesAmount = _injuriesAmount;
            OutcomeResult = _result;
            HasResolvedSituation = _situationResolved;
            TestedSkill = _testedSkill;
            ExpeditionSituation = _situation;
            WasOvercome = _wasOvercome;
        }

        public ExpeditionSituation ExpeditionSituation { get; private set; }
        /// <summary>
        /// Null when the situation had no expected skills, and the railroad item skips such steps
        /// when drawing icons.
        /// </summary>
        public OfficerSkill? TestedSkill { get; private set; }
        public SituationResultType SituationResultType { get; private set; }
        public int InjuriesAmount { get; private set; }
        public bool WasOvercome { get; private set; }
        public int InjuredCommandoAmount { get; private set; }
        public int DiedCommandoAmount { get; private set; }
        public bool OfficerIsOutOfCombat { get; private set; }
        public int OfficerInjuriesAmount { get; private set; }
        public OutcomeResult OutcomeResult { get; private set; }
        public bool HasResolvedSituation { get; private set; }

        public void AddCommandoDeath()
        {
            DiedCommandoAmount++;
        }

        public void AddCommandoInjury()
        {
            InjuredCommandoAmount++;
        }

        public void AddOfficerInjury()
        {
            OfficerInjuriesAmount++;
        }

        public void AddOfficerOutOfCombat()
        {
            OfficerIsOutOfCombat = true;
        }
    }
}
