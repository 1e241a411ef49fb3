/*
 * Models one encounter of an expedition and resolves it step by step against an officer's skills.
 * ResolveStep turns the situation type, the expected skill list and the per-step injury values
 * into an ExpeditionSituationStepResult, and it records the final result type once a step resolves
 * the situation. The step results held in situationResults feed the summary properties such as
 * WasOvercome, HasOutcome and IsFullyResolved. RememberCommandoStates and
 * UpdatesSituationDeathAndInjuries go on either side of a resolution and count injuries and deaths
 * by comparing commando statuses before and after. UpdateOutput replays the steps from zero until
 * resolution and adds injuries and rewards into the caller's counters.
 */
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Expedition
{
    public class ExpeditionSituation
    {
        /// <summary>
        /// Chooses the branch ResolveStep takes, picks the railroad icon and is the base of
        /// ToString and of the fallback translation key.
        /// </summary>
        public ExpeditionSituationType type;
        /// <summary>
        /// Written only by a step that resolves the situation, so the intermediate steps of an
        /// Artefact or Predicament leave it untouched; until then it keeps its default value.
        /// </summary>
        public SituationResultType situationResultType;
        /// <summary>
        /// Order matters: Danger and Treasure accept any listed skill, Predicament tests one skill
        /// per step by index, and Artefact tests windows of ArtifactSkillByStep skills per step.
        /// </summary>
        private List<OfficerSkill> expectedOfficerSkills = new List<OfficerSkill>();
        private string rewardFilter;
        private string associatedModifierId;
        private ExpeditionModifierDefinition associatedModifier;
        /// <summary>
        /// Read by step index when a Danger or Predicament step fails, so a Predicament needs at
        /// least one entry per expected skill.
        /// </summary>
        private List<int> potentialInjuriesInSituationByStep = new List<int>();
        /// <summary>
        /// Snapshot of commando statuses, matched to commandos by position in
        /// CommandosInExpedition.
        /// </summary>
        private List<HurtableStatus> commandoStateBefore = new List<HurtableStatus>();
        /// <summary>
        /// In the code shown here it only adds a "*" to ToString.
        /// </summary>
        public bool isSafeStop;


        /// <summary>
        /// Also decides whether step results carry a tested skill or null.
        /// </summary>
        public bool HasSkillToResolve {
            get {
                return expectedOfficerSkills.Count > 0;
            }
        }

        /// <summary>
        /// Skills may be omitted and added later through AddSkills. The result list and damage
        /// totals start empty.
        /// </summary>
        public ExpeditionSituation(
            string _situationRewardFilter,
            ExpeditionSituationType _type,
            params OfficerSkill[] _skills)
        {
            type = _type;
            rewardFilter = _situationRewardFilter;
            situationResults = new List<ExpeditionSituationStepResult>();
            isSafeStop = false;
            AddSkills(_skills);
            TotalCommandoDamages = 0;
            TotalOfficerDamages = 0;
        }

        /// <summary>
        /// Call before the situation is resolved. Clearing first keeps index i aligned with
        /// commando i for the later comparison.
        /// </summary>
        public void RememberCommandoStates(ExpeditionProgress _progress)
        {
            commandoStateBefore.Clear();
            foreach (CommandoMember commando in _progress.CommandosInExpedition) {
                commandoStateBefore.Add(commando.Status);
            }
        }

        /// <summary>
        /// Compares each commando with its snapshot at the same index. For example, Healthy to
        /// Injured adds one injury, Healthy or Injured to OutOfCombat adds one death, and Injured
        /// to Injured adds nothing. Requires a snapshot taken on the same commando array.
        /// </summary>
        public void UpdatesSituationDeathAndInjuries(ExpeditionProgress _progress)
        {
            for (int commandoIndex = 0; commandoIndex < _progress.CommandosInExpedition.Length; commandoIndex++) {
                HurtableStatus commandoBeforeStatus = commandoStateBefore[commandoIndex];
                CommandoMember commandoAfter = _progress.CommandosInExpedition[commandoIndex];
                // The else-if counts a commando at most once per comparison, so Healthy straight
                // to OutOfCombat is a death and not also an injury.
                if (commandoBeforeStatus == HurtableStatus.Healthy && commandoAfter.Status == HurtableStatus.Injured) {
                    TotalInjuries++;
                }else if (commandoBeforeStatus != HurtableStatus.OutOfCombat && commandoAfter.Status == HurtableStatus.OutOfCombat) {
                    TotalDeathCount++;
                }
                commandoStateBefore.Add(commandoAfter.Status);
            }
            // Adds the step results' commando and officer injury counters onto the existing
            // totals.
            foreach(ExpeditionSituationStepResult result in situationResults) {
                TotalCommandoDamages += result.InjuredCommandoAmount;
                TotalOfficerDamages += result.OfficerInjuriesAmount;
            }
        }

        public override string ToString()
        {
            return type + (isSafeStop ? "*" : "");
        }

        /// <summary>
        /// Appends to the list, so the call order defines which step tests which skill.
        /// </summary>
        public void AddSkills(params OfficerSkill[] _skills)
        {
            expectedOfficerSkills.AddRange(_skills);
        }

        public void SetModifierId(string _modifierId)
        {
            associatedModifierId = _modifierId;
        }

        /// <summary>
        /// Runs the whole situation from step 0 until a step reports resolution and adds to the
        /// caller's running counters. Example: an Artefact with ArtifactStepCount 3 whose skills
        /// the officer holds resolves at step 2, adding one possible reward and one collected
        /// reward when the drawn outcome is not empty. A failure at step 1 resolves there, adding
        /// one possible reward and none collected, because no outcome is drawn.
        /// </summary>
        public void UpdateOutput(
            OfficerState _officerState,
            ref int _totalInjuries,
            ref int _rewardCollected,
            ref int _totalPossibleReward)
        {
            int stepIndex = 0;
            bool situationResolved = false;
            while (!situationResolved) {
                // Uses a fixed-seed randomizer so outcome draws here repeat the same way.
                ExpeditionSituationStepResult stepResult =
                    ResolveStep(_officerState, new SeededRandomizer(-1, 0), stepIndex, true);
                
                stepIndex++;
                _totalInjuries += stepResult.InjuriesAmount;
                // Counted only on the resolving step, so each Artefact or Treasure adds at most
                // one possible reward.
                if (
                    (type == ExpeditionSituationType.Artefact || type == ExpeditionSituationType.Treasure)
                    && stepResult.HasResolvedSituation) {
                    _totalPossibleReward++;
                    if (!stepResult.OutcomeResult.Empty) {
                        _rewardCollected++;
                    }
                }
                situationResolved = stepResult.HasResolvedSituation;
            }
        }

        /// <summary>
        /// Appends, so the values line up with steps in call order.
        /// </summary>
        public void SetPotentialInjuries(params int[] _potentialInjuriesByStep)
        {
            potentialInjuriesInSituationByStep.AddRange(_potentialInjuriesByStep);
        }

        /// <summary>
        /// Scans the skills in order and reports the first one the officer holds. On a miss it
        /// reports the first expected skill, and with no skills it returns false with Piloting as a
        /// placeholder.
        /// </summary>
        private bool HasAtLeastOneSkillAndGetIt(OfficerState _officerState, out OfficerSkill _skillTested)
        {
            bool hasSkill = false;
            if (HasSkillToResolve) {
                _skillTested = expectedOfficerSkills[0];
                foreach (OfficerSkill skillToTest in expectedOfficerSkills) {
                    if (_officerState.HasSkill(skillToTest)) {
                        hasSkill = true;
                        _skillTested = skillToTest;
                        break;
                    }
                }
            } else {
                _skillTested = OfficerSkill.Piloting;
            }
            return hasSkill;
        }

        /// <summary>
        /// One skill per step. An index past the list raises an assertion and reports a failed test
        /// with a placeholder skill.
        /// </summary>
        private bool HasSkillAtStepAndGetIt(OfficerState _officerState, int _stepIndex, out OfficerSkill _skillTested)
        {
            if (_stepIndex < expectedOfficerSkills.Count) {
                _skillTested = expectedOfficerSkills[_stepIndex];
                return _officerState.HasSkill(_skillTested);
            } else {
                Assert.IsTrue(
                    false,
                    "Called HasSkill with an index too high: " + _stepIndex + ", only " + expectedOfficerSkills.Count + " skills present in situation");
                _skillTested = OfficerSkill.Piloting;
                return false;
            }
        }

        /// <summary>
        /// Tests the window of _skillByStep skills for this step. Example: step 1 with 2 skills per
        /// step checks indices 2 and 3. The first held skill wins, and on a miss the last checked
        /// skill is reported. The list needs at least (step + 1) * _skillByStep entries.
        /// </summary>
        public bool HasSkillAtStepAndGetIt(
            OfficerState _officerState,
            int _stepIndex,
            int _skillByStep,
            out OfficerSkill _skillTested)
        {
            int startIndex = _stepIndex * _skillByStep;
            bool hasAtLeastOneSkill = false;
            if (HasSkillToResolve) {
                _skillTested = expectedOfficerSkills[0];
                for (int skillIndex = startIndex; skillIndex < startIndex + _skillByStep; skillIndex++) {
                    OfficerSkill skill = expectedOfficerSkills[skillIndex];
                    _skillTested = skill;
                    if (_officerState.HasSkill(skill)) {
                        hasAtLeastOneSkill = true;
                        break;
                    }
                }
            } else {
                _skillTested = OfficerSkill.Piloting;
            }
            return hasAtLeastOneSkill;
        }

        /// <summary>
        /// Computes a single step's result without adding it to situationResults. Only the step
        /// result and the situationResultType field change.
        /// </summary>
        public ExpeditionSituationStepResult ResolveStep(
            OfficerState _officerState,
            SeededRandomizer _randomizer,
            int _stepIndex = 0,
            bool _allowFuelDrop = true)
        {
            OutcomeResult outcomeResult = new OutcomeResult();
            SituationResultType situationResultType;
            bool situationResolved;
            int injuriesAmount;
            bool overcomosSituation;
            OfficerSkill testedSkill;
            ExpeditionConfiguration config = GameConfig.Configuration.ExpeditionConfiguration;
            // Step thinking :
            // Predicament type has as much step as skill amount to throw
            // Artefact is an exception cause it has a custom step amount and skill by step
            switch (type) {
                // Single step. Any listed skill avoids harm, and a failure costs the injuries set
                // for this step index.
                case ExpeditionSituationType.Danger:
                    overcomosSituation = this.HasAtLeastOneSkillAndGetIt(_officerState, out testedSkill);
                    situationResultType = overcomosSituation ? SituationResultType.Neutral : SituationResultType.Failure;
                    injuriesAmount = overcomosSituation ? 0 : this.potentialInjuriesInSituationByStep[_stepIndex];
                    situationResolved = true;
                    break;
                // Single step. Any listed skill draws a reward, and a failure is neutral with no
                // injuries.
                case ExpeditionSituationType.Treasure:
                    overcomosSituation = this.HasAtLeastOneSkillAndGetIt(_officerState, out testedSkill);
                    situationResultType = overcomosSituation ? SituationResultType.Success : SituationResultType.Neutral;
                    injuriesAmount = 0;
                    situationResolved = true;

                    if (overcomosSituation) {
                        // When fuel drops are disallowed, " && !type=fuel" is appended so fuel
                        // outcomes are excluded from the draw.
                        outcomeResult = GameState.CurrentRunState.GetOutcomeResultFromFilter(
                            _allowFuelDrop ? (TagFilter)rewardFilter : (TagFilter)(rewardFilter + " && !type=fuel"),
                            _randomizer,
                            OutcomeContext.ExpeditionSuccess,
                            GameConfig.Configuration);
                    }
                    break;
                // Multi-step. A failed step ends the situation with nothing, and only success on
                // the last step draws the reward.
                case ExpeditionSituationType.Artefact:
                    overcomosSituation =
                        this.HasSkillAtStepAndGetIt(
                            _officerState,
                            _stepIndex,
                            config.ArtifactSkillByStep,
                            out testedSkill);
                    situationResultType = overcomosSituation ? SituationResultType.Success : SituationResultType.Neutral;
                    injuriesAmount = 0;
                    // Example with ArtifactStepCount 3: success at steps 0 and 1 continues,
                    // success at step 2 resolves with a reward, and a failure at any step resolves
                    // at once.
                    situationResolved = !overcomosSituation || _stepIndex == config.ArtifactStepCount - 1;

                    if (overcomosSituation && situationResolved) {
                        outcomeResult = GameState.CurrentRunState.GetOutcomeResultFromFilter(
                            rewardFilter,
                            _randomizer,
                            OutcomeContext.ExpeditionSuccess,
                            GameConfig.Configuration);
                    }
                    break;
                // Each step tests the skill at its own index. A failure injures but does not stop
                // the sequence, which resolves only at the last skill index.
                case ExpeditionSituationType.Predicament:
                    overcomosSituation = this.HasSkillAtStepAndGetIt(_officerState, _stepIndex, out testedSkill);
                    situationResultType = overcomosSituation ? SituationResultType.Neutral : SituationResultType.Failure;
                    injuriesAmount = overcomosSituation ? 0 : this.potentialInjuriesInSituationByStep[_stepIndex];
                    situationResolved = _stepIndex == (this.expectedOfficerSkills.Count - 1);
                    break;
                // Needs no test and resolves at once as neutral.
                case ExpeditionSituationType.Final:
                    overcomosSituation = true;
                    injuriesAmount = 0;
                    situationResolved = true;
                    situationResultType = SituationResultType.Neutral;
                    testedSkill=OfficerSkill.Piloting;
                    break;
                default:
                    Assert.IsFalse(true, "Unimplemented ExpeditionSituationType " + type);
                    overcomosSituation = false;
                    situationResolved = true;
                    injuriesAmount = 0;
                    situationResultType =  SituationResultType.Neutral;
                    testedSkill = OfficerSkill.Piloting;
                    break;
            }

            // Only the resolving step updates the field, so displays read the final result and not
            // an intermediate one.
            if (situationResolved) {
                this.situationResultType = situationResultType;
            }
            // The tested skill becomes null when there are no expected skills, so no skill icon is
            // drawn for the step.
            return new ExpeditionSituationStepResult(
                this,
                HasSkillToResolve ? testedSkill : (OfficerSkill?)null,
                situationResolved,
                situationResultType,
                injuriesAmount,
                outcomeResult,
                overcomosSituation);
        }


        /// <summary>
        /// Step results in order. The last entry carries the resolution flag and any reward.
        /// </summary>
        public List<ExpeditionSituationStepResult> situationResults { get; private set; }
        public List<OfficerSkill> ExpectedOfficerSkills
        {
            get
            {
                return expectedOfficerSkills;
            }
        }

        /// <summary>
        /// False for an empty list, and false if any step was not overcome.
        /// </summary>
        public bool WasOvercome
        {
            get
            {
                bool overcome = true;
                foreach (ExpeditionSituationStepResult stepResult in situationResults) {
                    if (!stepResult.WasOvercome) {
                        return false;
                    }
                }
                return overcome && situationResults.Count > 0;
            }
        }

        public string RewarFilter
        {
            get
            {
                return rewardFilter;
            }
        }

        /// <summary>
        /// Looks up the definition once and caches it while an id is set. Without an id it returns
        /// null.
        /// </summary>
        public ExpeditionModifierDefinition AssociatedModifier
        {
            get
            {
                if (associatedModifierId != null) {
                    if (associatedModifier == null) {
                        associatedModifier = GameConfig.GetDefinition<ExpeditionModifierDefinition>(
                            DatabaseType.ExpeditionModifiers,
                            associatedModifierId);
                    }
                } else {
                    associatedModifier = null;
                }
                return associatedModifier;
            }
        }

        public bool IsFinalSituation
        {
            get
            {
                return type == ExpeditionSituationType.Final;
            }
        }

        /// <summary>
        /// True once the last recorded step reports that it resolved the situation.
        /// </summary>
        public bool IsFullyResolved
        {
            get
            {
                return situationResults.Count > 0
                    && situationResults[situationResults.Count - 1].HasResolvedSituation;
            }
        }

        /// <summary>
        /// The modifier's name takes priority, and otherwise the translation key is built from the
        /// type.
        /// </summary>
        public string I18nName
        {
            get
            {
                return AssociatedModifier != null ? AssociatedModifier.I18nName
                    : i18n.t("expedition.situation.name." + type);
            }
        }

        /// <summary>
        /// Only the last step can carry a reward, so only its outcome is checked.
        /// </summary>
        public bool HasOutcome
        {
            get
            {
                if (situationResults.Count > 0) {
                    return !situationResults[situationResults.Count-1].OutcomeResult.Empty;
                } else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the first item of the last step's outcome. Call it only when HasOutcome is true,
        /// because otherwise it asserts and returns an empty item.
        /// </summary>
        public OutcomeItem MainOutcome
        {
            get
            {
                OutcomeItem item = new OutcomeItem();
                if (HasOutcome) {
                    return situationResults[situationResults.Count - 1].OutcomeResult.OutcomeItems[0];
                } else {
                    Assert.IsFalse(true, "You should not call MainOutcome when HasOutcome is false");
                    return item;
                }
            }
        }
        /// <summary>
        /// Filled by UpdatesSituationDeathAndInjuries and shown by the railroad item when greater
        /// than zero.
        /// </summary>
        public int TotalInjuries { get; private set; }
        public int TotalDeathCount { get; private set; }
        public int TotalCommandoDamages { get; private set; }
        public int TotalOfficerDamages { get; private set; }
    }
}
