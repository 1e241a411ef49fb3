/*
 * Tracks one run through an expedition's ordered situations: it embarks a commando team under a
 * leading officer, resolves situations one step at a time and accumulates what the run yields or
 * costs. AdvanceExpedition asks the next situation to resolve a step with the seeded randomizer.
 * It then merges that step's outcome into outcomeToApply, spreads its injuries over commandos and
 * officer by a weighted random draw, and moves forward once the situation resolves. The run ends
 * in Victory after the final situation, in Defeat when the officer is out of combat, or in one of
 * three retreats.
 */
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Expedition
{
    public class ExpeditionProgress
    {
        /// <summary>
        /// Officer who can be picked as an injury target; once a step reports him out of combat,
        /// the run ends in Defeat.
        /// </summary>
        private OfficerState leadingOfficer;
        private List<ExpeditionSituation> expeditionSituations;
        private ExpeditionModel expedition;

        /// <summary>
        /// Running total of loot and losses: each step's outcome is merged in, commando deaths are
        /// subtracted, and retreats trim it.
        /// </summary>
        private OutcomeResult outcomeToApply;
        /// <summary>
        /// Holds the officer's hurt or kill item; while either is present, a later knockout is not
        /// recorded again.
        /// </summary>
        private OutcomeResult outcomeAlreadyApplied;

        public OfficerState LeadingOfficer => leadingOfficer;
        /// <summary>
        /// Roster fixed when the team is built; members stay in it after dying, so its length minus
        /// LiveCommandos gives the dead count.
        /// </summary>
        public CommandoMember[] CommandosInExpedition { get; private set; }
        /// <summary>
        /// Rebuilt by UpdateLivingCommandos; holds every member not out of combat, injured ones
        /// included.
        /// </summary>
        public List<CommandoMember> LiveCommandos { get; private set; }
        public int DeadCommandoCount => CommandosInExpedition.Length - LiveCommandos.Count;
        /// <summary>
        /// Recounted on each UpdateLivingCommandos; a commando going from injured to out of combat
        /// lowers it.
        /// </summary>
        public int WoundedCommandoCount { get; private set; }
        public List<ExpeditionSituation> Situations => expeditionSituations;

        // Expedition status
        public int SituationCount => expeditionSituations.Count;
        public int SuccessfulSituationCount
        {
            get
            {
                int number = 0;
                foreach (var situation in expeditionSituations)
                {
                    if (situation.WasOvercome)
                        number++;
                }
                return number;
            }
        }
        /// <summary>
        /// Counts every situation in the list, played or not, so any situation whose WasOvercome is
        /// false adds one.
        /// </summary>
        public int FailedSituationCount
        {
            get
            {
                int number = 0;
                foreach (var situation in expeditionSituations)
                {
                    if (!situation.WasOvercome)
                        number++;
                }
                return number;
            }
        }

        /// <summary>
        /// Counts Danger and Predicament situations across the whole list, regardless of progress.
        /// </summary>
        public int DangerousSituationCount
        {
            get
            {
                int number = 0;
                foreach (var situation in expeditionSituations)
                {
                    if (situation.type == ExpeditionSituationType.Danger
                        || situation.type == ExpeditionSituationType.Predicament)
                        number++;
                }
                return number;
            }
        }


        // progress status
        public int CurrentSituationStep { get; private set; }
        /// <summary>
        /// Starts at 0, moves up by one each time a situation resolves, and equals SituationCount
        /// once the last one resolves.
        /// </summary>
        public int NextSituationIndex { get; private set; }
        /// <summary>
        /// With three situations, this is true while NextSituationIndex is 2.
        /// </summary>
        public bool NextSituationIsLast => NextSituationIndex == SituationCount - 1;

        public ExpeditionModel ExpeditionModel => expedition;

        public ExpeditionProgressStatus ProgressStatus { get; private set; }

        public OutcomeResult OutcomeToApply => outcomeToApply;

        public OutcomeResult OutcomeAlreadyApplied => outcomeAlreadyApplied;

        public SeededRandomizer Randomizer { get; private set; }

        /// <summary>
        /// Derived from Randomizer, so it must be created after it.
        /// </summary>
        public SeededRandomizer RandomizerViz { get; private set; }

        public ExpeditionSituation NextSituation
        {
            get
            {
                if (NextSituationIndex < 0) // initial situation has not been revealed yet
                    return null;

                Assert.IsTrue(NextSituationIndex < expeditionSituations.Count,
                    "NextSituationIndex should fit the expedition situations array");
                return expeditionSituations[NextSituationIndex];
            }
        }

        /// <summary>
        /// Mid-situation it returns the situation being played; otherwise it returns the one just
        /// resolved. After situation 0 resolves, the index is 1 and the step is 0, so situations[0]
        /// comes back. After victory the index equals Count, which the assert allows.
        /// </summary>
        public ExpeditionSituation LastSituationComputed
        {
            get
            {
                if (CurrentSituationStep > 0) // the situation is still computing
                    return NextSituation;

                if (NextSituationIndex < 1) // we are still at the initial situation
                    return null;

                Assert.IsTrue(NextSituationIndex < (expeditionSituations.Count+1),
                    "NextSituationIndex should fit the expedition situations array");
                return expeditionSituations[NextSituationIndex-1];
            }
        }

        public bool LastSituationFullyResolved => LastSituationComputed != null
            && LastSituationComputed.IsFullyResolved;

        /// <summary>
        /// Null when no situation has been computed or it has no step results yet.
        /// </summary>
        public ExpeditionSituationStepResult LastSituationStepResult
        {
            get
            {
                if(LastSituationComputed != null && 
                        LastSituationComputed.situationResults.Count > 0)
                {
                    return LastSituationComputed.situationResults.ELastElement();
                }
                return null;
            }
        }

        /// <summary>
        /// True while the fuel gathered in outcomeToApply stays below the configured per-expedition
        /// maximum; it is passed to every ResolveStep call.
        /// </summary>
        public bool AllowFuelDrop => outcomeToApply.GetAmount(OutcomeItemType.Fuel) < GameConfig.Configuration.ExpeditionConfiguration.MaxFuelByExpedition;

        public ExpeditionProgress(OfficerState _officer, ExpeditionModel _expedition)
        {
            expedition = _expedition;
            expeditionSituations = _expedition.ExpeditionsSituations;
            ProgressStatus = ExpeditionProgressStatus.InProgress;

            // Randomizer
            Randomizer = _expedition.Randomizer.CreateChild(-1);
            RandomizerViz = Randomizer.CreateChild(-1);

            // Must follow the randomizer setup, because building the team draws each commando name
            // from Randomizer.
            SetLeadingOfficer(_officer);
        }

        /// <summary>
        /// Keeps the same CommandoMember objects when GetCommandoCountToEmbark(0) matches the
        /// current roster size, so switching officer does not rename or heal them.
        /// </summary>
        public void SetLeadingOfficer(OfficerState _officer)
        {
            leadingOfficer = _officer;
            if (expedition != null)
            {
                BuildCommandoTeam(expedition.GetCommandoCountToEmbark(0));
            }
        }

        /// <summary>
        /// Returns whether this step resolved the situation. Calls must stop once ProgressStatus
        /// leaves InProgress, because the assert rejects any further call.
        /// </summary>
        public bool AdvanceExpedition()
        {
            string assertMessage = "Before reaching the last situation, the expedition should remain in progress but was " + ProgressStatus;
            Assert.IsTrue(ProgressStatus == ExpeditionProgressStatus.InProgress, assertMessage);

            // Captured before the index moves, so the rest of the method works on the situation
            // just played.
            var toPlay = NextSituation;
            var situationStepResult = toPlay.ResolveStep(LeadingOfficer,
                Randomizer,
                this.CurrentSituationStep,
                this.AllowFuelDrop);

            // Resolving moves to the next situation and resets the step count; otherwise the same
            // situation gets one more step. Victory set here can still be replaced by Defeat in
            // the officer check below.
            if (situationStepResult.HasResolvedSituation)
            {
                CurrentSituationStep = 0;
                NextSituationIndex++;

                if (NextSituationIndex == expeditionSituations.Count)
                {
                    ProgressStatus = ExpeditionProgressStatus.Victory;
                }
            }
            else
            {
                CurrentSituationStep++;
            }

            // Runs only on the situation's first step, before its injuries are applied, so the
            // saved commando states are those it started from.
            if (toPlay.situationResults.Count == 0)
            {
                toPlay.RememberCommandoStates(this);
            }

            // Must precede storing the result, because the injury pass writes deaths and wounds
            // into this step result.
            this.ApplySituationResultOutcomes(situationStepResult);
            toPlay.situationResults.Add(situationStepResult);

            // Runs after the result is added, so the situation sees all its steps, this one
            // included.
            if (situationStepResult.HasResolvedSituation)
            {
                toPlay.UpdatesSituationDeathAndInjuries(this);
            }

            // Uses the death count filled in by the injury pass, so commandos killed this step
            // become negative Commando items in the loot total.
            outcomeToApply.Add(OutcomeItemType.Commando, -situationStepResult.DiedCommandoAmount);

            bool expertAlreadyDefeated = outcomeAlreadyApplied.Contains(OutcomeItemType.HurtOfficer)
                || outcomeAlreadyApplied.Contains(OutcomeItemType.KillOfficer);
            if (situationStepResult.OfficerIsOutOfCombat && !expertAlreadyDefeated)
            {
                // HasDied chooses between a kill item and a hurt item; either one sets Defeat.
                var expertOutcome = (LeadingOfficer.HasDied) ? OutcomeItemType.KillOfficer
                    : OutcomeItemType.HurtOfficer;
                outcomeAlreadyApplied.Add(new OutcomeItem(expertOutcome, 1, LeadingOfficer.Id, LeadingOfficer.GetDefinition().GenericSeed.ToString()));
                ProgressStatus = ExpeditionProgressStatus.Defeat;
            }

            return situationStepResult.HasResolvedSituation;
        }

        /// <summary>
        /// Replaces the roster only when it is missing, empty or a different size. Each new member
        /// starts Healthy with a seeded name. A size of zero rebuilds empty collections on every
        /// call.
        /// </summary>
        private void BuildCommandoTeam(int _numberOfCommandos)
        {
            if (CommandosInExpedition == null || CommandosInExpedition.Length == 0
            || CommandosInExpedition.Length != _numberOfCommandos)
            {
                LiveCommandos = new List<CommandoMember>();
                CommandosInExpedition = new CommandoMember[_numberOfCommandos];

                // Instanciate Commandos
                for (int i = 0; i < CommandosInExpedition.Length;i++)
                {
                    string name = NameGenerator.PickRandomCommandoName(Randomizer);
                    CommandosInExpedition[i] = new CommandoMember(name, HurtableStatus.Healthy);
                }
                UpdateLivingCommandos();
            }
        }

        #region Applying situation results
        /// <summary>
        /// Merges first; the injury pass then adds officer, death and wound entries to the same
        /// step result.
        /// </summary>
        private void ApplySituationResultOutcomes(ExpeditionSituationStepResult _outcome)
        {
            outcomeToApply = OutcomeResult.Merge(outcomeToApply, _outcome.OutcomeResult);

            ApplyOutcomeInjuriesSituation(_outcome);
        }


        /// <summary>
        /// This modifies _outcome
        /// </summary>
        private void ApplyOutcomeInjuriesSituation(ExpeditionSituationStepResult _outcome)
        {
            // Snapshots taken before any injury, so the differences afterwards give this step's
            // new deaths and wounds.
            int deadCommandoCountBefore = DeadCommandoCount;
            int woundedCommandoCountBefore = WoundedCommandoCount;
            var config = GameConfig.Configuration.ExpeditionConfiguration;

            int heroDamagedCount = 0;
            for (int i = 0; i < _outcome.InjuriesAmount; i++)
            {
                // The officer stays a valid target only until HeroMaxDamagesBySituation hits have
                // landed on him in this step.
                bool acceptHeroWounding = heroDamagedCount < config.HeroMaxDamagesBySituation;
                var ihurtable = InflictOneInjury(acceptHeroWounding);
                if (ihurtable == LeadingOfficer)
                {
                    heroDamagedCount++;
                    // Reaching zero Life breaks the loop, so the step's remaining injuries are
                    // dropped.
                    if (ihurtable.Life == 0)
                    {
                        _outcome.AddOfficerOutOfCombat();
                        // HeroDies amount will be computed afterwards
                        break;
                    }
                    else
                    {
                        _outcome.AddOfficerInjury();
                    }
                }

                // Updates the number of living commandos when a commando dies or is wounded
                UpdateLivingCommandos();
            }

            // Adds dead commando to result
            for (int i = 0; i < (DeadCommandoCount - deadCommandoCountBefore); i++)
            {
                // Deltas are net. If a healthy commando becomes injured and an injured one dies,
                // wounded goes up one and down one, so only the death is recorded. A negative
                // wounded delta skips the next loop.
                _outcome.AddCommandoDeath();
            }

            for (int i = 0; i < (WoundedCommandoCount - woundedCommandoCountBefore); i++)
            {
                _outcome.AddCommandoInjury();
            }
        }

        /// <summary>
        /// Recomputes both the live list and the wounded count from the whole roster; it must
        /// follow any damage so counts and injury weights stay current.
        /// </summary>
        private void UpdateLivingCommandos()
        {
            LiveCommandos.Clear();
            WoundedCommandoCount = 0;
            foreach (var commando in CommandosInExpedition)
            {
                if (commando.Status != HurtableStatus.OutOfCombat)
                {
                    LiveCommandos.Add(commando);
                }

                if (commando.Status == HurtableStatus.Injured)
                {
                    WoundedCommandoCount++;
                }
            }
        }
        #endregion

        /// <summary>
        /// Select one of the living things to inflict damages and updates the living commandos
        /// </summary>
        /// <param name="canInjureHero">Pass false is the Officer should not be the one receiving injury</param>
        private IHurtable InflictOneInjury(bool canInjureHero)
        {
            // Each live commando at Life 1 weighs 1 and any other weighs
            // InjuriesHealthyCommandoWeight; the officer adds InjuriesOnHeroWeight when allowed.
            var config = GameConfig.Configuration.ExpeditionConfiguration;
            float totalPotential = 0;
            foreach (var commando in LiveCommandos)
            {
                if (commando.Life == 1)
                {
                    totalPotential += 1;
                }
                else
                {
                    totalPotential += config.InjuriesHealthyCommandoWeight;
                }
            }

            // Adds hero weight to potential
            if (canInjureHero)
                totalPotential += config.InjuriesOnHeroWeight;

            // Picks a random in the total potential
            float chosenInjury = Randomizer.Range(0, totalPotential);

            // Selects the resulting ihurtable to inflict the pain
            int commandoIndex = 0;
            // The index advances only while the remainder stays non-negative, so the commando that
            // drives it below zero is picked. With weights 1 and 2 and an officer weight of 3
            // (total 6), a draw of 2.5 goes to 1.5 then -0.5 and hits the second commando. A draw
            // of 4 goes to 3 then 1 and runs past the commandos.
            while (chosenInjury > 0 && commandoIndex < LiveCommandos.Count)
            {
                if (LiveCommandos[commandoIndex].Life == 1)
                {
                    chosenInjury--;
                }
                else
                {
                    chosenInjury -= config.InjuriesHealthyCommandoWeight;
                }

                if (chosenInjury >= 0)
                {
                    commandoIndex++;
                }
            }
            // The hero was not in the losing part of the percents so he gets wounded
            IHurtable ihurtable = null;
            // A remainder that never went negative, including a draw of exactly 0 or one landing
            // on a boundary, selects the officer.
            if (chosenInjury >= 0)
            {
                var heroIsAlive = LeadingOfficer.Life == 1;
                var existsCommandos = LiveCommandos.Count > 0;
                // When the model says this officer dies last, he is at Life 1 and commandos
                // remain, the draw is redone without the officer weight.
                if (heroIsAlive && expedition.DiesLast(LeadingOfficer) && existsCommandos)
                {
                    // Hero would be dying but can't dies until the commandos died too
                    return InflictOneInjury(false);
                }
                ihurtable = LeadingOfficer;
            }
            else
            {
                // With no live commandos and no officer selected, nobody is hurt and null is
                // returned.
                if (LiveCommandos.Count > 0)
                {
                    ihurtable = LiveCommandos[commandoIndex];
                }
                else
                {
                    // there are no one to hurt so nothing happens
                }
            }

            // Actually hurt
            if (ihurtable != null)
            {
                // Updating here keeps LiveCommandos current for the next draw, since its weights
                // depend on it.
                ihurtable.DealDamages(1);
                UpdateLivingCommandos();
            }

            return ihurtable;
        }

        public void RetreatFromExpedition(RetreatChoiceType _retreatChoice)
        {
            // The upgrade level is read from the player's battleship and scales both retreat
            // penalties.
            int retreatUpgradeLevel = GameState.PlayerState.Battleship.UpgradeModel.GetUpgradeCurrentLevel(UpgradeType.ExpeditionImprovedRetreat);
            switch (_retreatChoice)
            {
                case RetreatChoiceType.normal:
                    this.ProgressStatus = ExpeditionProgressStatus.Retreat;
                    break;
                case RetreatChoiceType.withoutInjured:
                    this.AbortAndAbandonInjured(retreatUpgradeLevel);
                    this.ProgressStatus = ExpeditionProgressStatus.RetreatWithoutInjured;
                    break;
                case RetreatChoiceType.withoutScrap:
                    this.AbortAndAbandonResources(retreatUpgradeLevel);
                    this.ProgressStatus = ExpeditionProgressStatus.RetreatWithoutScrap;
                    break;
                // An unrecognized choice asserts, then is recorded as RetreatWithoutInjured
                // without abandoning anyone.
                default:
                    Assert.IsTrue(false, "RetreatChoiceType not recognized " + _retreatChoice);
                    this.ProgressStatus = ExpeditionProgressStatus.RetreatWithoutInjured;
                    break;
            }
        }

        /// <summary>
        /// Rounds down: a percent of 0.5 with 3 injured commandos gives 1.5, floored to 1.
        /// </summary>
        public int GetInjuredCommandosToKillOnRetreatCount(int _expeditionRetreatUpgradeLevel)
        {
            return (int)System.Math.Floor(GameConfig.ProdConfiguration.UpgradeConfiguration.GetExpeditionRetreatPercent(_expeditionRetreatUpgradeLevel) * GetInjuredCommandosCount());
        }

        public int GetInjuredCommandosCount()
        {
            int injuredCount = 0;
            foreach (CommandoMember c in LiveCommandos)
            {
                if (c.Status == HurtableStatus.Injured)
                {
                    injuredCount++;
                }
            }

            return injuredCount;
        }

        public void AbortAndAbandonInjured(int _expeditionRetreatUpgradeLevel)
        {
            // Abandoning the injured is allowed only right after a situation marked as a safe
            // stop.
            Assert.IsTrue(LastSituationComputed.isSafeStop, "Trying to stop on an unsafe situation which is forbidden");

            int injuredCommandosToKill = GetInjuredCommandosToKillOnRetreatCount(_expeditionRetreatUpgradeLevel);
            int injuredCommandosKilled = 0;
            // Kills the first injured members in list order until the quota is met, each costing
            // one Commando item. The list is refreshed only after the loop, because
            // UpdateLivingCommandos clears the list being enumerated.
            foreach (var commando in this.LiveCommandos)
            {
                if (injuredCommandosKilled >= injuredCommandosToKill)
                    break; // we already killed enough commandos

                if (commando.Status == HurtableStatus.Injured)
                {
                    commando.DealDamages(1);
                    outcomeToApply.Add(OutcomeItemType.Commando, -1);
                    injuredCommandosKilled++;
                }
            }
            this.UpdateLivingCommandos();
        }

        public int GetCurrentTotalLootValue()
        {
            return outcomeToApply.PositiveOnlyEquivalentScrapValue();
        }

        // Calculates the value of scrap to save upon retreat
        public int GetScrapToSaveOnRetreat(int _expeditionRetreatUpgradeLevel)
        {
            // The percent is the share lost: 120 loot at 0.25 keeps 90, and a percent of 1 or more
            // keeps nothing. Math.Round rounds halves to the nearest even integer by default.
            float retreatPercent = GameConfig.ProdConfiguration.UpgradeConfiguration.GetExpeditionRetreatPercent(_expeditionRetreatUpgradeLevel);
            int lootValueToSave = 0;

            if (retreatPercent < 1f)
            {
                lootValueToSave = (int)Math.Round(GetCurrentTotalLootValue() * (1-retreatPercent));
            }
            return lootValueToSave;
        }

        public void AbortAndAbandonResources(int _expeditionRetreatUpgradeLevel)
        {
            // Computed before the wipe because it is based on the current loot total.
            int scrapValue = GetScrapToSaveOnRetreat(_expeditionRetreatUpgradeLevel);
            // Commando losses survive. Every other item is replaced by one Scrap item worth the
            // saved value, which is added only when it is positive.
            outcomeToApply.RemoveAllBut(OutcomeItemType.Commando);
            
            if (scrapValue > 0)
                outcomeToApply.Add(new OutcomeItem(OutcomeItemType.Scrap, scrapValue));
        }
    }
}
