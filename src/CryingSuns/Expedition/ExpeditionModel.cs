/*
 * Builds a seeded expedition: a main artefact plus optional predicament and artefact modifiers,
 * and from them a shuffled list of danger, predicament, treasure and artefact situations that ends
 * with a Final situation. One parent randomizer is split into child streams (0 treasure skill, 1
 * danger skill, 2 situations, -1 modifier picks), so a given seed and modifier list rebuild the
 * same situations, which lets CreateFromData restore a model from its main key, randomizer state
 * and modifier keys. FindRiskAndRewardFor and DiesLast read the situations to estimate reward,
 * survival and hero death for an officer and commando count, and SetSafeStops flags some
 * situations as safe stops.
 */
namespace CryingSuns.Expedition {
using Serialization.Expedition;
using PlayerStatus;
using Tools;

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

    public class ExpeditionModel
    {
        public const float REWARD_RATE_DISPERSION_MIN = 0.2f;
        public const float REWARD_RATE_DISPERSION_MAX = 0.5f;
        public const float REWARD_RATE_DISPERSION_BEFORE = 0.2f;
        /// <summary>
        /// Each predicament situation consumes three injury draws from the danger distribution, one
        /// per step.
        /// </summary>
        public const int PREDICAMENT_STEP_COUNT = 3;
        
        private int MinRequiredCommandos { get; set; }
        public string MainArtefactModifierKey { get; private set; }
        private List<string> predicamentIds = new List<string>();
        private List<string> artefactIds = new List<string>();
        private List<string> modifierKeys = new List<string>();
        public OfficerSkill MainSkillForTreasures { get; private set; }
        public OfficerSkill MainSkillForDangers { get; private set; }
        /// <summary>
        /// Child stream 2 of Randomizer; CreateSituationList resets it before each build, and
        /// SetSafeStops keeps drawing from it afterwards.
        /// </summary>
        CryingSuns.Tools.SeededRandomizer situationRandomizer;
        /// <summary>
        /// Reward filter shared by every free treasure and danger situation; artefact situations
        /// take their filter from the modifier definition and predicaments use null.
        /// </summary>
        public string ExpeditionPathRewardFilter { get { return "@expedition-treasure";} }
        public CryingSuns.Tools.SeededRandomizer Randomizer { get; private set; }
        public List<ExpeditionSituation> ExpeditionsSituations { get; private set; }

        public int PredicamentCount { get { return predicamentIds.Count; } }
        public int ArtefactCount { get { return artefactIds.Count; } }
        public List<string> ModifierKeys { get { return modifierKeys; } }

        /// <summary>
        /// Taken once at construction and combined with an officer's skill identifier in DiesLast,
        /// so each officer gets a fixed answer for this expedition.
        /// </summary>
        int diesLastSeed;
        public bool isSimplified;

        /// <summary>
        /// Cache for SetSafeStops: flags are redrawn only on the first call or when the
        /// upgrade-driven count differs from safeStopCountCurrent.
        /// </summary>
        bool safeStopConputed;
        int safeStopCountCurrent;

        public bool hadSandwormSaynette;
        public bool hadKoshMechSaynette;

        /// <summary>
        /// Rebuild path used by CreateFromData: the saved modifier keys are replayed in order
        /// instead of being rolled.
        /// </summary>
        public ExpeditionModel(int _minRequiredCommandos, CryingSuns.Tools.SeededRandomizer _randomizer, string _mainArtefactModifierKey, List<string> _modifierList)
        {
            MainArtefactModifierKey = _mainArtefactModifierKey;
            MinRequiredCommandos = _minRequiredCommandos;
            Randomizer = _randomizer;
            MainSkillForTreasures = SkillsAndJobs.GetRandomSkill(Randomizer.CreateChild(0));
            MainSkillForDangers = SkillsAndJobs.GetOtherRandomSkill(Randomizer.CreateChild(1));
            situationRandomizer = Randomizer.CreateChild(2);
            diesLastSeed = Randomizer.IntValue;

            foreach (string modifierKey in _modifierList)
            {
                // A null randomizer is enough because every key is given; keys whose definition is
                // neither Artefact nor Predicament are dropped.
                AddModifier(null, modifierKey);
            }

            Randomizer.FastForward(1);
            InitializeSituations();
        }
        /// <param name="_forcedArtefactCount">If 0 or positive, will force the constructor to use this number of artefacts</param>
        public ExpeditionModel(int _minRequiredCommandos, CryingSuns.Tools.SeededRandomizer _randomizer, string _mainArtefactModifierKey, int _forcedArtefactCount = -1)
        {
            MainArtefactModifierKey = _mainArtefactModifierKey;
            MinRequiredCommandos = _minRequiredCommandos;
            Randomizer = _randomizer;
            // Same child indices in the same order as the rebuild constructor, keeping main skills
            // and the situation stream aligned between both paths.
            MainSkillForTreasures = SkillsAndJobs.GetRandomSkill(Randomizer.CreateChild(0));
            MainSkillForDangers = SkillsAndJobs.GetOtherRandomSkill(Randomizer.CreateChild(1));
            situationRandomizer = Randomizer.CreateChild(2);
            diesLastSeed = Randomizer.IntValue;
            InitializeModifiers(_forcedArtefactCount, Randomizer.CreateChild(-1));
            InitializeSituations();
        }

        /// <summary>
        /// Replaces the generated situations with the given list as is; the reference is stored,
        /// not copied, and the safe stop cache is not reset.
        /// </summary>
        public void SetSituationsList(List<ExpeditionSituation> _situations)
        {
            InitializeSituations(_situations);
        }
        /// <summary>
        /// The seed mixes diesLastSeed with the officer's skill identifier, and the chance grows
        /// linearly with skill count, e.g. 10 percent per skill and 3 skills gives a 30 percent
        /// test. A simplified expedition returns true whatever the roll.
        /// </summary>
        public bool DiesLast(OfficerState _officer)
        {
            ExpeditionConfiguration expeditionConfig = GameConfig.Configuration.ExpeditionConfiguration;
            var heroDiesLastRandomizer = new CryingSuns.Tools.SeededRandomizer(diesLastSeed + _officer.GetIdentifierFromSkills(), 0);
            bool d = heroDiesLastRandomizer.TestPercent(expeditionConfig.HeroDiesLastPercentBySkill * _officer.Skills.Count);
            return isSimplified || d;
        }
        /// <summary>
        /// Sums worst-case injuries, skill benefit and possible points over all situations for this
        /// officer, then turns them into reward and survival ranges.
        /// </summary>
        public void FindRiskAndRewardFor(int _commandoCount, OfficerState _officer, out float _survivalRateBest, out float _survivalRateWorst, out bool _heroCanDie, out float _rewardRateBest, out float _rewardRateWorst, out int minCommandoKilled,out int maxCommandoKilled)
        {
            ExpeditionConfiguration expeditionConfig = GameConfig.Configuration.ExpeditionConfiguration;
            int actualMaxInjuriesceTaken = 0;
            int actualSkillenefit = 0;
            int totalPossiblePoints = 0;
            foreach (ExpeditionSituation situation in ExpeditionsSituations)
            {
                // Each situation adds its contribution to the three running totals through the ref
                // arguments.
                situation.UpdateOutput(_officer, ref actualMaxInjuriesceTaken, ref actualSkillenefit, ref totalPossiblePoints);
            }

            // Reward rate is the benefit earned as a share of all points the officer could score,
            // e.g. 6 of 10 gives 0.6.
            float expectedRewardRate = (float)actualSkillenefit / (float)totalPossiblePoints;

            // Seeded by the officer's skill identifier (0 with no officer), so the same officer
            // sees the same reward band on any expedition.
            var jobAdequationRandomizer = new CryingSuns.Tools.SeededRandomizer(_officer != null ? _officer.GetIdentifierFromSkills() : 0, 0);
            // The band width is drawn in [0.2, 0.5] and split randomly below and above the
            // expected rate: rate 0.3 and randomMin 0.1 turn an expected 0.6 into worst 0.5 and
            // best 0.8, both clamped to [0, 1].
            float rate = jobAdequationRandomizer.Range(REWARD_RATE_DISPERSION_MIN, REWARD_RATE_DISPERSION_MAX);
            float randomMin = jobAdequationRandomizer.Range(0, rate);
            float randomMax = rate - randomMin;

            _rewardRateWorst = Mathf.Clamp01(expectedRewardRate - randomMin);
            _rewardRateBest = Mathf.Clamp01(expectedRewardRate + randomMax);

            // Two injuries count as one commando, so the worst case is half the injuries rounded
            // down, capped by the team: 7 injuries with 2 commandos gives 2.
            maxCommandoKilled = Mathf.FloorToInt(Mathf.Clamp(actualMaxInjuriesceTaken / 2, 0, _commandoCount));
            
            // When the hero dies last, commandos absorb injuries first: with 7 injuries, Life 3
            // and 2 commandos, 7 - 2*2 = 3 reaches Life so the hero can die, requiredInjuriesToDie
            // is 7 - 2 = 5 and minCommandoKilled is clamp(5 - 2, 0, 2) = 2.
            if (DiesLast(_officer))
            {
                _heroCanDie = actualMaxInjuriesceTaken - maxCommandoKilled * 2 >= _officer.Life;
                int requiredInjuriesToDie = actualMaxInjuriesceTaken - Mathf.FloorToInt(_officer.Life - 1f);
                minCommandoKilled = Mathf.Clamp(requiredInjuriesToDie - _commandoCount, 0, _commandoCount);
            }
            else
            {
                // Otherwise the hero takes injuries directly, so no commando loss is guaranteed
                // and any total reaching Life can kill.
                _heroCanDie = actualMaxInjuriesceTaken >= _officer.Life;
                minCommandoKilled = 0;
            }
            // Survival is the share of commandos left; the fewest kills give the best rate, the
            // most kills the worst.
            _survivalRateBest = 1 - (minCommandoKilled / (float)_commandoCount);
            _survivalRateWorst = 1 - (maxCommandoKilled / (float)_commandoCount);

            Assert.IsTrue(_survivalRateWorst <= _survivalRateBest, "min(" + _survivalRateWorst + ") must be inferior to max(" + _survivalRateBest + ")");
        }

        /// <summary>
        /// A forced count of 0 or more yields exactly that many copies of the main artefact and no
        /// predicament; otherwise the main artefact is added, then possibly one random predicament
        /// and, only with it, one extra random artefact.
        /// </summary>
        void InitializeModifiers(int _forcedArtefactCount, CryingSuns.Tools.SeededRandomizer _randomizer)
        {
            if (_forcedArtefactCount > -1)
            {
                for (int i = 0; i < _forcedArtefactCount; i++)
                {
                    AddArtefactModifier(_randomizer, MainArtefactModifierKey);
                }
            }
            else
            {
                var config = GameConfig.Configuration.ExpeditionConfiguration;
                AddArtefactModifier(_randomizer, MainArtefactModifierKey);

                //Adding a predicament to the mix of modifiers
                if ((GameState.CurrentRunState.SectorNumber > 1 || RootScene.GameInConfinedMode)
                    && _randomizer.TestPercent(config.FirstPredicamentChances))
                {
                    AddPredicamentModifier(_randomizer);
                    if (_randomizer.TestPercent(config.FirstPredicamentArtefactChances))
                    {
                        AddArtefactModifier(_randomizer);
                    }
                }
            }
        }
        /// <summary>
        /// Files a known key into the matching list by its definition type; any other type is
        /// ignored and never reaches modifierKeys.
        /// </summary>
        void AddModifier(CryingSuns.Tools.SeededRandomizer _randomizer, string _modifierId)
        {
            var definition = GameConfig.GetDefinition<ExpeditionModifierDefinition>(DatabaseType.ExpeditionModifiers, _modifierId);
            switch (definition.ExpeditionModifierType)
            {
                case ExpeditionModifierType.Artefact:
                    AddArtefactModifier(_randomizer, _modifierId);
                    break;
                case ExpeditionModifierType.Predicament:
                    AddPredicamentModifier(_randomizer, _modifierId);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// With no id a predicament is picked from a child of the given randomizer; the key goes to
        /// modifierKeys, which is serialized, and to predicamentIds, which drives situation
        /// building.
        /// </summary>
        void AddPredicamentModifier(CryingSuns.Tools.SeededRandomizer _randomizer, string _predicamentModifierId = null)
        {
            if (_predicamentModifierId == null)
            {
                _predicamentModifierId = ExpeditionConfiguration.GetExpeditionPredicamentModifierId(_randomizer.CreateChild(-1));
            }
            modifierKeys.Add(_predicamentModifierId);
            predicamentIds.Add(_predicamentModifierId);
        }
        /// <summary>
        /// Randomly picked artefacts may repeat, except that when the main artefact is
        /// "artefact-officer" the draw repeats until it yields a different key.
        /// </summary>
        void AddArtefactModifier(CryingSuns.Tools.SeededRandomizer _randomizer, string _artefactModifierId = null)
        {
            if (_artefactModifierId == null)
            {
                bool officerDrop = MainArtefactModifierKey != null && MainArtefactModifierKey == "artefact-officer";
                _artefactModifierId = ExpeditionConfiguration.GetExpeditionArtefactModifierId(_randomizer);
                if (officerDrop)
                    while (MainArtefactModifierKey == _artefactModifierId)
                        _artefactModifierId = ExpeditionConfiguration.GetExpeditionArtefactModifierId(_randomizer);
            }
            // Each artefact key adds one artefact situation and removes one free treasure
            // situation when the list is built.
            modifierKeys.Add(_artefactModifierId);
            artefactIds.Add(_artefactModifierId);
        }

        /// <summary>
        /// Null builds a fresh list from the current modifiers; otherwise the caller's list is used
        /// directly.
        /// </summary>
        void InitializeSituations(List<ExpeditionSituation> _overridingSituations = null)
        {
            if (_overridingSituations == null)
            {
                ExpeditionsSituations = CreateSituationList();
            }
            else
            {
                ExpeditionsSituations = _overridingSituations;
            }
        }

        #region accessors
        /// <summary>
        /// Team size is the configured default plus extra shuttle capacity, limited by the
        /// commandos the player owns: default 4, plus 1, with 3 owned gives 3.
        /// </summary>
        public int GetCommandoCountToEmbark(int _additionalshuttlesize = 0)
        {
            return Math.Min(GetMaxCommandos(_additionalshuttlesize), GameState.PlayerState.Commandos);
        }
        public int GetMaxCommandos(int _additionalshuttlesize = 0)
        {
            return GameConfig.Configuration.ExpeditionConfiguration.DefaultExpeditionTeamSize + _additionalshuttlesize;
        }
        public int GetMinCommandos()
        {
            return MinRequiredCommandos;
        }
        /// <summary>
        /// Returns Nonexistent whatever officer and job are passed.
        /// </summary>
        public JobAdequation GetJobAdequation(OfficerState _officerState, OfficerJob _officerJob)
        {
            return JobAdequation.Nonexistent;
        }
        #endregion
        /// <summary>
        /// Needs at least two skills and one artefact: keeps only the first artefact, drops every
        /// predicament, rebuilds situations with the new main skills and sets isSimplified, which
        /// makes DiesLast return true for every officer.
        /// </summary>
        public void SimplifyExpeditionFor(List<OfficerSkill> _skills)
        {
            MainSkillForTreasures = _skills[0];
            MainSkillForDangers = _skills[1];

            modifierKeys.Clear();
            string artid = artefactIds[0];
            artefactIds.Clear();
            modifierKeys.Add(artid);
            artefactIds.Add(artid);
            predicamentIds.Clear();
            ExpeditionsSituations = CreateSituationList();
            isSimplified = true;
        }
        
        private List<ExpeditionSituation> CreateSituationList()
        {
            var situationsList = new List<ExpeditionSituation>();
            // Reset makes every build replay the same draws, so rebuilding with unchanged
            // modifiers and main skills reproduces the same list.
            situationRandomizer.Reset();
            // Dangers are drawn before treasures from the shared stream; swapping the order
            // changes every situation produced.
            AddDangersAndPredicaments(situationsList);
            AddTreasuresAndArtefact(situationsList);
            situationsList.EShuffle(situationRandomizer);
            // Final is appended after shuffling so it stays the last situation; SetSafeStops
            // excludes the last two indices.
            var empty = new ExpeditionSituation(null, ExpeditionSituationType.Final);
            situationsList.Add(empty);

            return situationsList;
        }
        void AddTreasuresAndArtefact(List<ExpeditionSituation> _situationsList)
        {
            var expeditionConfig = GameConfig.Configuration.ExpeditionConfiguration;
            // Each artefact replaces one base treasure: base 4 with 1 artefact leaves 3 free
            // treasures.
            int freeTreasureSituationCount = expeditionConfig.BaseTreasureSituationCount - artefactIds.Count;

            int totalTreasureDrawCount = freeTreasureSituationCount + 1;
            // The main-skill share is computed on one extra draw: with 3 free treasures and 50
            // percent, floor(4 * 0.5) = 2 of the 3 receive MainSkillForTreasures.
            int treasuresWithMainSkillCount = Mathf.FloorToInt(totalTreasureDrawCount * expeditionConfig.MainSkillTreasurePercent);

            // Spreads that count as 0 or 1 values over the free treasures, seeded from the
            // situation stream.
            CryingSuns.Tools.RandomDistributor mainSkillInTreasureRandomizer = CryingSuns.Tools.RandomDistributor.Request(freeTreasureSituationCount, treasuresWithMainSkillCount, 0, 1, situationRandomizer.IntValue);
            for (int t = 0; t < freeTreasureSituationCount; t++)
            {
                var s = new ExpeditionSituation(ExpeditionPathRewardFilter, ExpeditionSituationType.Treasure);
                for (int j = 0; j < expeditionConfig.SkillsByTreasure; j++)
                {
                    OfficerSkill otherSkill = SkillsAndJobs.GetOtherRandomSkill(situationRandomizer, s.ExpectedOfficerSkills);
                    s.AddSkills(otherSkill);
                }

                if (mainSkillInTreasureRandomizer.GenerateBool())
                {
                    s.AddSkills(MainSkillForTreasures);
                }
                _situationsList.Add(s);
            }
            // Called once every draw of this distribution has been consumed.
            mainSkillInTreasureRandomizer.EnsureDistributionEnded();

            foreach (string artefactKey in artefactIds)
            {
                // Artefact situations take their reward filter from the modifier definition and
                // need ArtifactStepCount times ArtifactSkillByStep skills, e.g. 3 steps of 2 give
                // 6.
                var s = new ExpeditionSituation(GameConfig.GetDefinition<ExpeditionModifierDefinition>(DatabaseType.ExpeditionModifiers, artefactKey).ArtefactRewardFilter, ExpeditionSituationType.Artefact);
                for (int j = 0, count = expeditionConfig.ArtifactStepCount * expeditionConfig.ArtifactSkillByStep;
                        j < count;
                        j++)
                {
                    OfficerSkill otherSkill = SkillsAndJobs.GetOtherRandomSkill(situationRandomizer, s.ExpectedOfficerSkills);
                    s.AddSkills(otherSkill);
                }
                s.SetModifierId(artefactKey);
                _situationsList.Add(s);
            }
        }
        void AddDangersAndPredicaments(List<ExpeditionSituation> _situationsList)
        {
            var expeditionConfig = GameConfig.Configuration.ExpeditionConfiguration;
            // Each predicament replaces one base danger but takes three injury draws: base 5 with
            // 1 predicament gives 4 free dangers and 4 + 3 = 7 draws.
            int freeDangerSituationCount = expeditionConfig.BaseDangerSituationCount - predicamentIds.Count;

            int totalDangersDrawCount = freeDangerSituationCount + predicamentIds.Count * PREDICAMENT_STEP_COUNT;
            int minInjuriesesByRiskyStep = Mathf.Max(0, expeditionConfig.MinInjuriesByRiskyStep);
            int maxInjuriesByRiskyStep = expeditionConfig.MaxInjuriesByRiskyStep;
            // The configured per-step average times the draw count gives a total to spread: 1.5
            // over 7 draws gives floor(10.5) = 10 injuries, each draw kept between the configured
            // min, never below 0, and max.
            int averageInjuriesByRiskyStep = Mathf.FloorToInt(expeditionConfig.AverageInjuriesByRiskyStep * totalDangersDrawCount);
            CryingSuns.Tools.RandomDistributor dangerInjuriesRandomizer = CryingSuns.Tools.RandomDistributor.Request(totalDangersDrawCount, averageInjuriesByRiskyStep, minInjuriesesByRiskyStep, maxInjuriesByRiskyStep, situationRandomizer.IntValue);

            // As for treasures, the main-skill count uses one extra draw: 4 free dangers at 50
            // percent give floor(5 * 0.5) = 2.
            int dangersWithMainSkillCount = Mathf.FloorToInt((freeDangerSituationCount + 1) * expeditionConfig.MainSkillDangerPercent);
            CryingSuns.Tools.RandomDistributor mainSkillInDangerRandomizer = CryingSuns.Tools.RandomDistributor.Request(freeDangerSituationCount, dangersWithMainSkillCount, 0, 1, situationRandomizer.IntValue);

            for (int d = 0; d < freeDangerSituationCount; d++)
            {
                var officerSkill = SkillsAndJobs.GetRandomSkill(situationRandomizer);
                // One random skill per danger, plus MainSkillForDangers when the distributor
                // selects it, and one injury value.
                var s = new ExpeditionSituation(ExpeditionPathRewardFilter, ExpeditionSituationType.Danger, officerSkill);
                if (mainSkillInDangerRandomizer.GenerateBool())
                {
                    s.AddSkills(MainSkillForDangers);
                }
                s.SetPotentialInjuries(dangerInjuriesRandomizer.GenerateInt());
                _situationsList.Add(s);
            }
            mainSkillInDangerRandomizer.EnsureDistributionEnded();

            for (int p = 0; p < predicamentIds.Count; p++)
            {
                var officerSkill = SkillsAndJobs.GetRandomSkill(situationRandomizer);
                var otherOfficerSkillOne = SkillsAndJobs.GetOtherRandomSkill(situationRandomizer, officerSkill);
                var otherOfficerSkillTwo = SkillsAndJobs.GetOtherRandomSkill(situationRandomizer, officerSkill, otherOfficerSkillOne);
                // Three skills and three injury values per predicament, no reward filter, tagged
                // with its modifier id.
                var s = new ExpeditionSituation(null, ExpeditionSituationType.Predicament, officerSkill, otherOfficerSkillOne, otherOfficerSkillTwo);
                s.SetPotentialInjuries(dangerInjuriesRandomizer.GenerateInt(), dangerInjuriesRandomizer.GenerateInt(), dangerInjuriesRandomizer.GenerateInt());
                s.SetModifierId(predicamentIds[p]);
                _situationsList.Add(s);
            }
            // Checked only here because predicaments consume the last draws of the shared injury
            // distribution.
            dangerInjuriesRandomizer.EnsureDistributionEnded();
        }

        /// <summary>
        /// Marks safeStopCount distinct situations as safe stops; since the situation stream is not
        /// reset here, the picks depend on what was drawn before.
        /// </summary>
        public void SetSafeStops()
        {
            var expeditionConfig = GameConfig.Configuration.ExpeditionConfiguration;
            var upgradeConfig = GameConfig.ProdConfiguration.UpgradeConfiguration;

            int upgradeLevel = GameState.PlayerState.Battleship.UpgradeModel.GetUpgradeCurrentLevel(UpgradeType.ExpeditionImprovedRetreat);

            int safeStopCount = upgradeConfig.GetExpeditionSafeStopCount(upgradeLevel);
            bool hasAnotherSafeStopCount = safeStopCount != safeStopCountCurrent;

            if (!safeStopConputed || hasAnotherSafeStopCount)
            {
                safeStopCountCurrent = safeStopCount;
                safeStopConputed = true;
                
                var situationsPossibleSafeStop = CryingSuns.Tools.PoolList<int>.Reserve();
                // Candidates skip the first situation and the last two, Final included: 8
                // situations give indices 1 to 5.
                for (int i = 1; i < ExpeditionsSituations.Count - 2; ++i)
                {
                    situationsPossibleSafeStop.Add(i);
                }

                // All flags are cleared first so a changed count replaces earlier picks instead of
                // adding to them.
                foreach (var situation in ExpeditionsSituations)
                {
                    situation.isSafeStop = false;
                }

                for (int i = 0; i < safeStopCount; ++i)
                {
                    var situationIndex = situationRandomizer.PickFrom(situationsPossibleSafeStop);
                    ExpeditionsSituations[situationIndex].isSafeStop = true;
                    // Removing the pick keeps every safe stop on a different situation.
                    situationsPossibleSafeStop.Remove(situationIndex);
                }
                // Returns the pooled list; it must not be used after this.
                CryingSuns.Tools.PoolList<int>.Free(situationsPossibleSafeStop);
            }
        }

        public override string ToString()
        {
            return MainArtefactModifierKey + "(" + MinRequiredCommandos +")";
        }
        /// <summary>
        /// Only the main key, randomizer state and a copy of the modifier keys are written;
        /// situations are regenerated from these on load through CreateFromData.
        /// </summary>
        public SerializableExpeditionModel ToSerializableData()
        {
            return new SerializableExpeditionModel()
            {
                expeditionType = this.MainArtefactModifierKey,
                randomizer = Randomizer.ToSerializableData(true),
                expeditionModifiers  = new List<string>(modifierKeys)
            };
        }

        /// <summary>
        /// Takes the minimum team size from the current configuration and replays the saved
        /// modifiers through the rebuild constructor.
        /// </summary>
        public static ExpeditionModel CreateFromData(SerializableExpeditionModel _serializedModel)
        {
            var randomizer = _serializedModel.randomizer.ToSeededRandomizer();
            return new ExpeditionModel(GameConfig.Configuration.ExpeditionConfiguration.MinExpeditionTeamSize, randomizer, _serializedModel.expeditionType, _serializedModel.expeditionModifiers);
        }
    }
}
