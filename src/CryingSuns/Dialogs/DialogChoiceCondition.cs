/*
 * Decides whether a dialog choice is available, from a serialized condition type plus a list of
 * string parameters. IsFullfilled dispatches on the type. Resource conditions lazily generate an
 * outcome result with the randomizer given through SetRandomizer, then ask the player state
 * whether it can absorb that outcome along with the squadron-wreck and officer-hurt quantities.
 * Skill and upgrade conditions convert their parameters through GetParam, and seen conditions look
 * up the first parameter in a trigger list. The generated result and its outcome definitions are
 * cached on the instance, so later checks reuse the same roll.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using CryingSuns.Expedition;
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;

namespace CryingSuns.Dialogs
{
    [System.Serializable]
    public class DialogChoiceCondition : IDefinitionSubItem
    {
        /// <summary>
        /// Supplied through SetRandomizer and used by the generation that the first read of
        /// GeneratedOutcomeResult or ConditionOutcomeDefinitions triggers, so it has to be set
        /// before either is read.
        /// </summary>
        SeededRandomizer randomizer;

        [SerializeField]
        DialogChoiceConditionType conditionType;
        public DialogChoiceConditionType ConditionType => conditionType;

        [SerializeField]
        List<string> parameters;
        public List<string> Parameters => parameters;

        /// <summary>
        /// Stays null until first requested; the nullable wrapper lets the getter tell "not
        /// generated yet" apart from a generated struct value.
        /// </summary>
        OutcomeResult? generatedOutcomeResult;
        public OutcomeResult GeneratedOutcomeResult {
            get {
                if (generatedOutcomeResult == null) {
                    generatedOutcomeResult = GenerateOutcomeResult();
                }
                return generatedOutcomeResult.Value;
            }
            private set => generatedOutcomeResult = value;
        }

        /// <summary>
        /// Filled only by the filter branch of GenerateOutcomeResult; for an "@" id it stays null,
        /// and the getter hands back an empty list instead.
        /// </summary>
        List<OutcomeDefinition> conditionOutcomeDefinitions;
        /// <summary>
        /// Forces generation first because that is what fills the list, then replaces null with an
        /// empty list so callers can always iterate it.
        /// </summary>
        public List<OutcomeDefinition> ConditionOutcomeDefinitions {
            get {
                if (generatedOutcomeResult == null) {
                    generatedOutcomeResult = GenerateOutcomeResult();
                }
                if (conditionOutcomeDefinitions == null) {
                    conditionOutcomeDefinitions = new List<OutcomeDefinition>();
                }
                return conditionOutcomeDefinitions;
            }
        }

        /// <summary>
        /// Returns the Max of the first WreckSquadron item found across the condition's outcome
        /// definitions, or -1 when there is none. Every "@" condition returns -1, since its
        /// definition list is empty.
        /// </summary>
        public int GetWreckedConditionQty()
        {
            int nbWreck = -1;
            foreach (OutcomeDefinition conditionOutcomeDefinition in ConditionOutcomeDefinitions) {
                foreach (OutcomeItemGenerator itemG in conditionOutcomeDefinition.OutcomeItems) {
                    if (itemG.Type == OutcomeItemType.WreckSquadron) {
                        return itemG.Max;
                    }
                }
            }
            return nbWreck;
        }

        /// <summary>
        /// Same scan as GetWreckedConditionQty but for HurtOfficer items; -1 means no such item was
        /// found.
        /// </summary>
        public int GetHurtConditionQty()
        {
            int nbHurt = -1;
            foreach (OutcomeDefinition conditionOutcomeDefinition in ConditionOutcomeDefinitions) {
                foreach (OutcomeItemGenerator itemG in conditionOutcomeDefinition.OutcomeItems) {
                    if (itemG.Type == OutcomeItemType.HurtOfficer) {
                        return itemG.Max;
                    }
                }
            }
            return nbHurt;
        }

        /// <summary>
        /// Joins the type and the parameters with '|': type Upgrade with parameters ["A", "2"]
        /// gives "Upgrade|A|2".
        /// </summary>
        public override string ToString()
        {
            return this.ConditionType.ToString() + "|" + string.Join("|", parameters.ToArray());
        }

        public DialogChoiceCondition(DialogChoiceConditionType _conditionType, List<string> _parameters)
        {
            conditionType = _conditionType;
            parameters = _parameters;
        }

        public void SetRandomizer(SeededRandomizer _randomizer)
        {
            randomizer = _randomizer;
        }

        /// <summary>
        /// Reads only the first parameter, which must be non-empty because its first character is
        /// inspected.
        /// </summary>
        OutcomeResult GenerateOutcomeResult()
        {
            string outcomeParam = Parameters[0];

            OutcomeResult generatedOutcomeResult;

            // "@" means that the value of parameters[0] is the id of an outcome to compute directly
            if (outcomeParam[0] == '@') {
                string id = outcomeParam.Substring(1);
                OutcomeDefinition definition = GameConfig.GetDefinitionFromFilterId<OutcomeDefinition>(DatabaseType.Outcomes, id, randomizer, GameConfig.ProdConfiguration);
                generatedOutcomeResult = definition.ComputeResult(randomizer, OutcomeContext.EventOutcome);
            }
            // Otherwise, the value generates an outcome result using filter matching
            else {
                // Kept so that GetWreckedConditionQty and GetHurtConditionQty can read the item
                // ranges behind the generated result.
                conditionOutcomeDefinitions = GameConfig.GetOutcomeDefinitions(outcomeParam);
                generatedOutcomeResult = GameConfig.GenerateOutcome(outcomeParam, randomizer, OutcomeContext.EventOutcome);
            }
            return generatedOutcomeResult;
        }

        /// <summary>
        /// Converts one parameter to T: enums go through StringTools.ToEnum and ints through
        /// int.Parse, which throws on text that is not a number. Any other type returns null.
        /// </summary>
        public T? GetParam<T>(int _index=0) where T : struct
        {
            T? convertedValue = null;
            if (typeof(T).IsEnum) {
                convertedValue = StringTools.ToEnum<T>(Parameters[_index]);
            }
            if (typeof(T) == typeof(int)) {
                convertedValue = (T)(object)int.Parse(Parameters[_index]);
            }
            if (typeof(T) == typeof(string)) {
                convertedValue = (T)(object)Parameters[_index];
            }
            return convertedValue;
        }

        public string GetParam(int _index=0)
        {
            return Parameters[_index];
        }

        /// <summary>
        /// _seenTriggers matters only for Seen conditions; an unknown type fails the assertion and
        /// counts as not fulfilled.
        /// </summary>
        public bool IsFullfilled(RunState _runstate, List<string> _seenTriggers = null)
        {
            bool fullfilled = false;

            switch (conditionType) {
                case DialogChoiceConditionType.Resources:
                    fullfilled = CheckResourcesCondition(_runstate);
                    break;
                case DialogChoiceConditionType.Skill:
                    fullfilled = CheckSkillCondition(_runstate);
                    break;
                case DialogChoiceConditionType.Upgrade:
                    fullfilled = CheckUpgradeCondition(_runstate);
                    break;
                case DialogChoiceConditionType.Seen:
                    fullfilled = CheckSeenCondition(_seenTriggers);
                    break;
                default:
                    Assert.IsTrue(false, "unknown choice condition '" + this.conditionType + "'");
                    break;
            }

            return fullfilled;
        }

        bool CheckResourcesCondition(RunState _runstate)
        {
            // Passes the cached outcome together with the wreck and hurt quantities, which are -1
            // when absent, to the player state's willingness test.
            return _runstate.PlayerState.CanWillinglyApplyOutcome(this.GeneratedOutcomeResult, this.GetWreckedConditionQty(), this.GetHurtConditionQty());
        }

        bool CheckSeenCondition(List<string> _seenTriggers)
        {
            // Parameter 0 is the trigger value to look for; a null trigger list means nothing has
            // been seen, so the condition fails.
            return _seenTriggers != null && _seenTriggers.Contains(Parameters[0]);
        }

        bool CheckSkillCondition(RunState _runstate)
        {
            // Parameter 0 names an OfficerSkill enum value.
            OfficerSkill? skillParam = this.GetParam<OfficerSkill>();
            Assert.IsTrue(
                skillParam != null,
                string.Format("Officer Skill {0} doesn't exist", this.parameters[0])
            );
            return skillParam.HasValue && _runstate.PlayerState.HasOfficerWithSkill(skillParam.Value);
        }

        /// <summary>
        /// Parameter 0 is the upgrade type and parameter 1 the minimum level: with level "2", a
        /// current level of 2 or 3 passes and 1 fails.
        /// </summary>
        bool CheckUpgradeCondition(RunState _runstate)
        {
            UpgradeType? upgradeType = this.GetParam<UpgradeType>();
            int? upgradeLevel = this.GetParam<int>(1);
            Assert.IsTrue(
                upgradeType != null, 
                string.Format("Upgrade Type {0} doesn't exist", this.parameters[0])
            );
            Assert.IsTrue(
                upgradeLevel != null, 
                string.Format("Upgrade Level {0} is malformed or undefined", this.parameters[1])
            );
            // The HasValue checks make the method return false rather than throw when assertions
            // are disabled and a parameter did not convert.
            return
                upgradeType.HasValue  && 
                upgradeLevel.HasValue && 
                _runstate.PlayerState.Battleship.UpgradeModel.GetUpgradeCurrentLevel(upgradeType.Value) >= upgradeLevel.Value;
        }

        bool CheckUnitCondition(RunState _runstate)
        {
            return false;
        }
    }
}
