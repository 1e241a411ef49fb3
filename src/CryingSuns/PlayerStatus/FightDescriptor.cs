/*
 * Describes one upcoming fight and resolves its parts lazily: fight definition, enemy battleship,
 * its cosmetics, battleground, environment and rewards. Each part draws from its own child of the
 * seeded randomizer given to a constructor, and each lazy getter caches its result on first read.
 * A fight-data string of '/'-separated tags is parsed, validated and applied before the
 * environment roll. The roll reads FightDefinition and BattlegroundDefinition, and those in turn
 * read the forced cosmetic, difficulty and battleground. The enemy faction comes from a forced
 * cosmetic name or from the battleship in the current point of interest, and it narrows the
 * lookups for both fight definition and battleship.
 */
using System.Collections.Generic;
using CryingSuns.Fight;
using CryingSuns.Navigation;
using CryingSuns.Outcomes;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.PlayerStatus
{
    public class FightDescriptor
    {
        /// <summary>
        /// Splits a fight-data string into parameters in StringToTagList.
        /// </summary>
        private const char FIGHT_DATA_SEPARATOR = '/';
        /// <summary>
        /// Used only to pick the fight definition. It is kept apart from the others so that each
        /// concern has its own child stream.
        /// </summary>
        private SeededRandomizer fightDefRandomizer;
        public SeededRandomizer FightRandomizer { get; private set; }
        private SeededRandomizer rewardRandomizer;
        private SeededRandomizer environmentRandomizer;
        private SeededRandomizer enemyBattleshipRandomizer;
        private SeededRandomizer enemyCosmeticRandomizer;
        private SeededRandomizer battlefieldRandomizer;
        private FightDefinition fightDefinition;
        private FightDefinition fightDefinitionOverride;
        /// <summary>
        /// Holds only the id. EnemyBattleshipDefinition looks the definition up on each read, and a
        /// null id means it still has to be picked.
        /// </summary>
        private string enemyBattleshipDefinitionId;
        /// <summary>
        /// Faction-style name, possibly with a "-damaged" or "-boss" suffix. When it is set, it
        /// takes priority over the point-of-interest battleship in GetConstrainedEnemyCosmeticName.
        /// </summary>
        private string forcedEnemyCosmeticName;
        private BattleshipCosmeticsDefinition enemyCosmetics;
        /// <summary>
        /// Stored already prefixed with "battleground-". It is resolved into
        /// forcedBattlegroundDefinition only when first read.
        /// </summary>
        private string forcedBattlegroundFilterId;
        private BattlegroundDefinition forcedBattlegroundDefinition;
        private BattlegroundDefinition battlegroundDefinition;
        /// <summary>
        /// Left at the enum default unless a "difficulty" tag sets it. It is passed as an int to
        /// the filtered fight-definition lookup.
        /// </summary>
        private FightRelativeDifficulty relativeDifficulty;

        public bool PlayerIsReady { get; private set; }
        public bool EnemyIsReady { get; private set; }
        public EnvironmentType EnvironmentType { get; private set; }
        /// <summary>
        /// Resolved in this order: the override, then the cached value, then a faction-filtered
        /// lookup at relativeDifficulty, then an unfiltered lookup at difficulty 0.
        /// </summary>
        public FightDefinition FightDefinition
        {
            get
            {
                // While an override is set it replaces the cached value on every read. Clearing
                // the override afterwards leaves that value cached.
                if (FightDefinitionOverride != null)
                {
                    fightDefinition = FightDefinitionOverride;
                }
                else if (fightDefinition == null)
                {
                    // Reading this also reads forcedEnemyCosmeticName and relativeDifficulty, so
                    // they must be set before the first read. AdaptFromFightData runs before
                    // RollEnvironment for this reason.
                    fightDefinition = GameState.CurrentRunState.GetFightDefinitionFromFilter(BuildFactionFilterForFight(), fightDefRandomizer, GameConfig.ProdConfiguration, (int)relativeDifficulty);
                    //If no Fight Definition found, try with a more generic filter.
                    if (fightDefinition == null)
                    {
                        // The empty filter applies no faction constraint, and difficulty is reset
                        // to 0 here.
                        fightDefinition = GameState.CurrentRunState.GetFightDefinitionFromFilter((TagFilter)"", fightDefRandomizer, GameConfig.ProdConfiguration, 0);
                    }
                }
                return fightDefinition;
            }
        }
        public FightDefinition FightDefinitionOverride
        {
            get => fightDefinitionOverride;
            set
            {
                // Overrides are only accepted in confined mode. The assertion does not stop the
                // assignment.
                Assert.IsTrue(RootScene.GameInConfinedMode, "Should not try to overridFightDefinition if not in confined mode");
                fightDefinitionOverride = value;
            }
        }
        public BattleshipDefinition EnemyBattleshipDefinition
        {
            get
            {
                // The battleship id is picked once. A second attempt with a null faction covers
                // fight definitions that have no battleship for the constrained faction.
                if (enemyBattleshipDefinitionId == null)
                {
                    Assert.IsNotNull(FightDefinition, "FightDefinition must not be null");
                    enemyBattleshipDefinitionId = FightDefinition.GetBattleshipDefinitionIdFromFaction(enemyBattleshipRandomizer, GetConstrainedFactionName());
                    if (enemyBattleshipDefinitionId == null)
                    {
                        enemyBattleshipDefinitionId = FightDefinition.GetBattleshipDefinitionIdFromFaction(enemyBattleshipRandomizer, null);
                    }
                }
                return GameConfig.GetDefinition<BattleshipDefinition>(DatabaseType.Battleships, enemyBattleshipDefinitionId, FightDefinition);
            }
            // Assigning null clears the id, so the next read picks a battleship again from the
            // fight definition.
            set => enemyBattleshipDefinitionId = value == null ? null : value.Id;
        }
        public BattleshipCosmeticsDefinition EnemyCosmetics
        {
            get
            {
                if (enemyCosmetics == null)
                {
                    // Computed once from whatever battleship is current at the first read. Later
                    // changes to EnemyBattleshipDefinition do not recompute it.
                    enemyCosmetics = EnemyBattleshipDefinition.GetCosmeticFromFaction(enemyCosmeticRandomizer, GetConstrainedFactionName());
                }
                return enemyCosmetics;
            }
        }

        public BattlegroundDefinition ForcedBattlegroundDefinition
        {
            get
            {
                // An empty filter id means no battleground was forced, and the getter returns
                // null. A filter that matches nothing also yields null, and the lookup is then
                // retried on the next read.
                if (forcedBattlegroundDefinition == null
                    && !string.IsNullOrEmpty(forcedBattlegroundFilterId))
                {
                    forcedBattlegroundDefinition = GameConfig.GetDefinitionFromFilterId<BattlegroundDefinition>(
                        DatabaseType.Battlegrounds,
                        forcedBattlegroundFilterId,
                        battlefieldRandomizer);
                }
                return forcedBattlegroundDefinition;
            }
        }
        public BattlegroundDefinition BattlegroundDefinition
        {
            get
            {
                // Priority is the forced battleground, then the fight definition's own
                // battleground, then any match of the generic "battleground" filter. The winner is
                // cached.
                if (battlegroundDefinition == null)
                {
                    if (ForcedBattlegroundDefinition != null)
                    {
                        battlegroundDefinition = ForcedBattlegroundDefinition;
                    }
                    else
                    {
                        battlegroundDefinition = FightDefinition.BattlegroundDefinition;
                    }

                    if (battlegroundDefinition == null)
                    {
                        battlegroundDefinition = GameState.CurrentRunState.GetBattlegroundDefinitionFromFilterId("battleground", battlefieldRandomizer, GameConfig.ProdConfiguration);
                    }
                }
                return battlegroundDefinition;
            }
        }
        /// <summary>
        /// Critical effects the player starts the fight with. "player-critical" tags add to this
        /// list, and the second constructor may replace it.
        /// </summary>
        public List<CriticalEffectType> startingCriticalsEffectsForPlayer = new List<CriticalEffectType>();
        public List<CriticalEffectType> startingCriticalsEffectsForEnemy = new List<CriticalEffectType>();
        /// <summary>
        /// Builds the descriptor from a raw fight-data string. The steps run in order: randomizers,
        /// parsing, cosmetic extraction, validation, applying tags, and the environment roll only
        /// when no env tag was given.
        /// </summary>
        public FightDescriptor(SeededRandomizer _randomizer, string _fightData = null)
        {
            InitializeRandomizers(_randomizer);

            // Invalid parameters are already dropped here, so the validity assertion below checks
            // a list that has been filtered.
            var fightDataAsList = StringToTagList(_fightData);
            forcedEnemyCosmeticName = ExtractFactionNameFromFightData(fightDataAsList);  // Extract this value from the total FightData as it could be assigned to multiple Params (cosmetic and opponentFaction). We use multiple names because one rewards makes the player face enemies, while another must interact with allies.
            Assert.IsTrue(FightDataAreValid(fightDataAsList), "FightData are invalid : " + fightDataAsList.ToString());
            AdaptFromFightData(fightDataAsList);

            bool envForced = false;
            // Any env tag skips the roll, because AdaptFromFightData has already applied a valid
            // env value.
            foreach (Tag tag in fightDataAsList.Tags)
            {
                envForced |= tag.Id == "env";
            }
            if (!envForced)
            {
                RollEnvironment();
            }
        }
        /// <summary>
        /// Builds the descriptor from a known fight definition, such as test data. The cosmetic
        /// name is checked with FactionNameExtensions.IsValid exactly as given, without suffix
        /// stripping. Null critical lists keep the empty defaults, and the environment is always
        /// rolled.
        /// </summary>
        public FightDescriptor(SeededRandomizer _randomizer, FightDefinition _fightDef, string _enemyCosmeticName = null,
                    bool _playerIsReady = false, bool _enemyIsReady = false,
                    List<CriticalEffectType> _criticalsForPlayer = null,
                    List<CriticalEffectType> _criticalsForEnemy = null)
        {
            fightDefinition = _fightDef;
            InitializeRandomizers(_randomizer);

            if (!string.IsNullOrEmpty(_enemyCosmeticName))
            {
                if (FactionNameExtensions.IsValid(_enemyCosmeticName))
                {
                    forcedEnemyCosmeticName = _enemyCosmeticName;
                }
                else
                {
                    // An invalid name only triggers the assertion. forcedEnemyCosmeticName stays
                    // null, so the faction comes from the point of interest instead.
                    Assert.IsFalse(true, "Forced enemy cosmetic name " + _enemyCosmeticName + " is not valid.");
                }
            }

            PlayerIsReady = _playerIsReady;
            EnemyIsReady = _enemyIsReady;

            if (_criticalsForEnemy != null)
                startingCriticalsEffectsForEnemy = _criticalsForEnemy;

            if (_criticalsForPlayer != null)
                startingCriticalsEffectsForPlayer = _criticalsForPlayer;

            RollEnvironment();
        }
        /// <summary>
        /// Calling this again replaces every child stream. Values already cached are not rolled
        /// again.
        /// </summary>
        public void InitializeRandomizers(SeededRandomizer _randomizer)
        {
            FightRandomizer = _randomizer.CreateChild(0);
            environmentRandomizer = _randomizer.CreateChild(1);
            rewardRandomizer = _randomizer.CreateChild(2);
            fightDefRandomizer = _randomizer.CreateChild(3);
            enemyBattleshipRandomizer = _randomizer.CreateChild(4);
            enemyCosmeticRandomizer = _randomizer.CreateChild(5);
            battlefieldRandomizer = _randomizer.CreateChild(6);
        }
        /// <summary>
        /// An environment is picked only when four conditions hold: the fight is not tagged "boss",
        /// the battleground has no "turrets" tag, the battleground is not tagged "env=none", and
        /// the configured chance roll succeeds. Otherwise EnvironmentType keeps its current value.
        /// </summary>
        public void RollEnvironment()
        {
            bool forceNoEnv = FightDefinition.HasTag("boss");
            bool hasNoNaturalCover = BattlegroundDefinition.HasTag("turrets");
            bool battlegroundForcesEnvironment = !BattlegroundDefinition.HasTag("env=none");
            // The chance roll runs before the condition is checked, so environmentRandomizer
            // advances even when a boss or battleground tag already rules an environment out.
            var probaForEnv = GameConfig.Configuration.FightConfiguration.RollHasEnvironment(environmentRandomizer);
            if ((!hasNoNaturalCover && !forceNoEnv && probaForEnv && battlegroundForcesEnvironment))
            {
                // Get a type from TYPES, excluding the None
                var allEnvTypes = System.Enum.GetValues(typeof(EnvironmentType));
                EnvironmentType _forcedType = (EnvironmentType)allEnvTypes.GetValue(environmentRandomizer.Range(1, allEnvTypes.Length)); // exclude 0
                SetEnvironment(_forcedType);
            }
        }
        /// <summary>
        /// Returns the constrained cosmetic name with suffixes stripped, or null when nothing
        /// constrains the faction. For example, "foo-damaged-boss" becomes "foo".
        /// </summary>
        string GetConstrainedFactionName()
        {
            var cosmeticName = GetConstrainedEnemyCosmeticName();
            string factionName = null;
            if (cosmeticName != null)
            {
                factionName = CleanCosmeticSuffixes(cosmeticName);
            }
            return factionName;
        }
        /// <summary>
        /// The point-of-interest branch runs only outside confined mode. There, a battleship prefab
        /// id such as "foreground-battleship-foo-damaged" reduces to "foo".
        /// </summary>
        public string GetConstrainedEnemyCosmeticName()
        {
            //get constrained cosmetic name
            string cosmeticName = null;
            //1. If there's an enemy cosmetic forced by the fight
            if (!string.IsNullOrEmpty(forcedEnemyCosmeticName))
            {
                cosmeticName = forcedEnemyCosmeticName;
            }
            //2. Or if we are on a POI alert
            else if (!RootScene.GameInConfinedMode
                && GameState.PlayerState.CurrentPOI.ForegroundItemIsBattleship)
            {
                string bs_name = GameState.PlayerState.CurrentPOI.ForegroundItemPrefabDef.Id.Replace("foreground-battleship-", string.Empty)
                    .Replace("-damaged", string.Empty);
                cosmeticName = bs_name;
            }

            return cosmeticName;
        }
        private void SetFightersReadyness(bool _playerIsReady, bool _enemyIsReady)
        {
            PlayerIsReady = _playerIsReady;
            EnemyIsReady = _enemyIsReady;
        }
        /// <summary>
        /// The enemy is ready and the player is not.
        /// </summary>
        public void SetPlayerIsAmbushed()
        {
            SetFightersReadyness(false, true);
        }
        public void SetPlayerIsAmbushing()
        {
            SetFightersReadyness(true, false);
        }
        /// <summary>
        /// Both sides start ready.
        /// </summary>
        public void SetQuickDeployFight()
        {
            SetFightersReadyness(true, true);
        }
        public void SetEnvironment(EnvironmentType _type)
        {
            EnvironmentType = _type;
        }
        /// <summary>
        /// With a constrained faction "foo", the filter accepts definitions with no faction tag or
        /// with faction=foo. Without one, the And operator stays empty before simplification.
        /// </summary>
        public TagFilter BuildFactionFilterForFight()
        {
            //Add a filter to force faction if the player is in alert with a battleship
            TagFilterOperator filter = new TagFilterOperator(null, TagFilterOperatorType.And, null);
            string factionName = GetConstrainedFactionName();
            if (!string.IsNullOrEmpty(factionName))
            {
                filter.AddFilter("!faction || faction=" + factionName);
            }
            return filter.ExtractSimplified();
        }
        public OutcomeResult GetFightOutcomeResult()
        {
            var currentSystem = GameState.PlayerState.CurrentSystem;
            OutcomeResult outcomeResult;
            // A hostile system that is not the exit always gives one fuel under its own context,
            // whatever the fight definition says about rewards.
            if (currentSystem.AlertLevel == NavigationAlertLevel.Hostile
                && currentSystem.Type != Navigation.SystemType.Exit)
            {
                // always reward fuel, even without outcome
                outcomeResult = new OutcomeResult(OutcomeContext.FightVictoryInHostilePOI);
                outcomeResult.Add(OutcomeItemType.Fuel, 1);
            }

            else if (!string.IsNullOrEmpty(FightDefinition.ForcedRewardId))
            {
                // A forced reward id takes precedence over the run's generic fight reward, outside
                // that hostile case.
                OutcomeDefinition forcedReward = GameConfig.GetDefinition<OutcomeDefinition>(DatabaseType.Outcomes, FightDefinition.ForcedRewardId);
                outcomeResult = forcedReward.ComputeResult(rewardRandomizer, OutcomeContext.FightVictory);
            }
            else
            {
                outcomeResult = GameState.CurrentRunState.GetFightOutcomeResult(rewardRandomizer, GameConfig.ProdConfiguration);
            }
            return outcomeResult;
        }
        /// <summary>
        /// Uses the same rewardRandomizer as victory rewards.
        /// </summary>
        public OutcomeResult GetSurrenderOutcomeResult()
        {
            return GameState.CurrentRunState.GetSurrenderOutcomeResult(rewardRandomizer, GameConfig.ProdConfiguration);
        }

        /// <summary>
        /// Reuses the player's current descriptor if there is one. Otherwise it builds one from the
        /// test data. Either way the result is stored back on the player state, and the assertion
        /// forces the fight definition to resolve.
        /// </summary>
        static public FightDescriptor GetCurrentFightDescriptor(TestFightData _testFightData)
        {
            FightDescriptor current = null;
            if (GameState.PlayerState.CurrentFightDescriptor != null)
            {

                current = GameState.PlayerState.CurrentFightDescriptor;
            }
            else
            {
                current = new FightDescriptor(new SeededRandomizer(_testFightData.testFightSeed), _testFightData.testFightDefinition, _testFightData.enemyCosmecticName,
                    _testFightData.playerReadyness, _testFightData.enemyReadyness, _testFightData.extraCriticalsForPlayer, _testFightData.extraCriticalsForEnemy);
            }

            GameState.PlayerState.CurrentFightDescriptor = current;

            Assert.IsNotNull(GameState.PlayerState.CurrentFightDescriptor.FightDefinition, "No fight definition found!");
            return current;
        }

        #region DATA_HEADER
        /// <summary>
        /// Null or empty input gives an empty list. For example, "ambushed / / ambushing" yields
        /// two tags: the middle entry trims to empty and is skipped. Entries with unknown ids or
        /// bad values are asserted and then dropped.
        /// </summary>
        static public TagsList StringToTagList(string _fightDataSource)
        {
            List<Tag> tags_temp = new List<Tag>();

            if (string.IsNullOrEmpty(_fightDataSource))
            {
                return new TagsList(tags_temp);
            }

            foreach (string param in _fightDataSource.Split(FIGHT_DATA_SEPARATOR))
            {
                string paramTrimmed = param.Trim();
                if (!string.IsNullOrEmpty(paramTrimmed))
                {
                    Tag paramAsTag = new Tag(paramTrimmed);
                    if (FightDataParamIsValid(paramAsTag))
                    {
                        tags_temp.Add(paramAsTag);
                    }
                }
            }
            return new TagsList(tags_temp);
        }
        /// <summary>
        /// Tags are applied in list order, so for scalar settings a later tag overrides an earlier
        /// one. With "ambushed" then "ambushing", the player ends up ambushing. With several
        /// cosmetic tags, the last one is kept here, while the constructor first stored the first
        /// one.
        /// </summary>
        public void AdaptFromFightData(TagsList _allFightData)
        {
            CriticalEffectType effectParam;

            foreach (Tag tag in _allFightData.Tags)
            {
                string id = tag.Id;
                switch (id)
                {
                    case "ambushed":
                        SetPlayerIsAmbushed();
                        break;
                    case "ambushing":
                        SetPlayerIsAmbushing();
                        break;
                    case "player-critical":
                        // Enum.Parse throws on an unknown name, so this relies on the values
                        // having passed IsDataValid_Critical.
                        effectParam = (CriticalEffectType)System.Enum.Parse(typeof(CriticalEffectType), tag.specifiedValue);
                        startingCriticalsEffectsForPlayer.Add(effectParam);
                        break;
                    case "enemy-critical":
                        effectParam = (CriticalEffectType)System.Enum.Parse(typeof(CriticalEffectType), tag.specifiedValue);
                        startingCriticalsEffectsForEnemy.Add(effectParam);
                        break;
                    case "cosmetic":
                        forcedEnemyCosmeticName = tag.specifiedValue; //using this field, we know if this fight was forced with a fight data param.
                        break;

                    case "difficulty":
                        // When the parse fails, the out value is the enum default, and that value
                        // is still assigned.
                        System.Enum.TryParse(tag.specifiedValue, true, out FightRelativeDifficulty fightRelativeDifficulty);
                        relativeDifficulty = fightRelativeDifficulty;
                        break;
                    case "env":
                        bool foundEnvType = System.Enum.TryParse(tag.specifiedValue, true, out EnvironmentType envtype); // Some fight data param can force env
                        if (foundEnvType)
                        {
                            SetEnvironment(envtype);
                        }

                        break;
                    case "battleground":
                        // Stored with the same prefix that IsDataValid_Battleground checks against
                        // the filter database.
                        forcedBattlegroundFilterId = "battleground-" + tag.specifiedValue;
                        break;
                    default:
                        // Tags reaching here only log a warning. Lists built by StringToTagList
                        // never contain them, but lists passed in from elsewhere can.
                        Debug.LogWarningFormat("Fight Data '{0}' is unknown", tag);
                        break;
                }
            }
        }
        /// <summary>
        /// Unknown ids set haveParamsSuffix to false, so the assertion message leaves out the
        /// value. "ambushed" and "ambushing" take no value and are always valid.
        /// </summary>
        static bool FightDataParamIsValid(Tag _fightDataTag)
        {
            var isValidPerType = true;
            bool haveParamsSuffix = true;
            switch (_fightDataTag.Id)
            {
                case "cosmetic":
                    isValidPerType = IsDataValid_Cosmetics(_fightDataTag.specifiedValue);
                    break;
                case "difficulty":
                    isValidPerType = IsDataValid_Difficulty(_fightDataTag.specifiedValue);
                    break;
                case "battleground":
                    isValidPerType = IsDataValid_Battleground(_fightDataTag.specifiedValue);
                    break;
                case "env":
                    isValidPerType = IsDataValid_Env(_fightDataTag.specifiedValue);
                    break;
                case "player-critical":
                case "enemy-critical":
                    isValidPerType = IsDataValid_Critical(_fightDataTag.specifiedValue);
                    break;
                case "ambushed":
                case "ambushing":
                    isValidPerType = true;
                    break;
                default:
                    isValidPerType = false;
                    haveParamsSuffix = false;
                    break;
            }
            if (!isValidPerType)
            {
                var errorMessage = string.Format("Fight Data of type '{0}' is not Valid. Check 'fightDescriptor' class for valid IDs", (object)_fightDataTag.Id);
                var extraParamsMessage = haveParamsSuffix ? string.Format("\n -> specifiedValue '{0}' is not Valid.", _fightDataTag.specifiedValue) : "";
                Assert.IsFalse(true, errorMessage + extraParamsMessage);
            }
            return isValidPerType;
        }
        static bool IsDataValid_Cosmetics(string _cosmeticTagTagValue)
        {
            // Suffixes are stripped before the faction check, so "foo-boss" is valid when "foo" is
            // a valid faction.
            var cosmeticTagValueCleaned = CleanCosmeticSuffixes(_cosmeticTagTagValue);
            return FactionNameExtensions.IsValid(cosmeticTagValueCleaned);
        }
        public static string CleanCosmeticSuffixes(string _cosmecticWithExtension)
        {
            // Each replace removes every occurrence, not only a trailing one.
            var valueCleaned = _cosmecticWithExtension.Replace("-damaged", string.Empty).Replace("-boss", string.Empty);
            return valueCleaned;
        }
        static bool IsDataValid_Battleground(string _specificTagValue)
        {
            // Valid only if three things hold: a filter with this prefixed id exists, it targets
            // the battleground database, and it currently returns at least one battleground. The
            // lookup uses a throwaway randomizer, so it consumes no fight stream.
            var idFilter = "battleground-" + _specificTagValue;
            TagFilterDefinition battlegroundFilter = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, idFilter);
            Assert.IsNotNull(battlegroundFilter, string.Format("Tag Filter with id '{0}' is not linked to a valid Tag Filter Definition", idFilter));
            BattlegroundDefinition battlegroundDef = GameConfig.GetDefinitionFromFilterId<BattlegroundDefinition>(DatabaseType.Battlegrounds, idFilter, new SeededRandomizer());
            Assert.IsNotNull(battlegroundDef, string.Format("Tag filter with Id: '{0}' does not return any Battleground Definition. Check filter!", idFilter));

            return battlegroundFilter!=null && battlegroundDef != null && battlegroundFilter.DatabaseType == DatabaseType.Battlegrounds;
        }
        static bool IsDataValid_Env(string _specificTagValue)
        {
            // Enum.IsDefined with a string matches names exactly, case included, even though
            // AdaptFromFightData parses env and difficulty ignoring case.
            return System.Enum.IsDefined(typeof(EnvironmentType), _specificTagValue);
        }
        static bool IsDataValid_Critical(string _specificTagValue)
        {
            return System.Enum.IsDefined(typeof(CriticalEffectType), _specificTagValue);
        }
        static bool IsDataValid_Difficulty(string _specificTagValue)
        {
            return System.Enum.IsDefined(typeof(FightRelativeDifficulty), _specificTagValue);
        }
        /// <summary>
        /// Stops at the first invalid tag. An empty list counts as valid.
        /// </summary>
        public static bool FightDataAreValid(TagsList _fightDataList)
        {
            var returned = true;
            foreach (Tag tag in _fightDataList.Tags)
            {
                var idIsValid = FightDataParamIsValid(tag);

                if (!idIsValid)
                {
                    returned = false;
                    break;
                }
            }
            return returned;
        }
        /// <summary>
        /// By default, the fight data from the current event (fight event)  or outcome (happen during fight) is preferred
        /// </summary>
        static public TagsList MergeFightData(TagsList _fightDataFromOutcome, TagsList _fightDataFromEvent, bool _eventHasPriority=true)
        {
            // The lists are filled in priority order: event first by default, or outcome first
            // when _eventHasPriority is false.
            var lists = PoolList<TagsList>.Reserve();
            var tags = PoolList<Tag>.Reserve();
            if (_eventHasPriority)
            {
                lists.Add(_fightDataFromEvent);
                lists.Add(_fightDataFromOutcome);
            }
            else
            {
                lists.Add(_fightDataFromOutcome);
                lists.Add(_fightDataFromEvent);
            }
            // Only the first cosmetic, from the higher-priority list, survives. Other repeated
            // tags are all kept, so for settings like difficulty or env, AdaptFromFightData ends
            // up applying the lower-priority list's value last.
            bool cosmeticReceived = false;
            foreach (var l in lists)
            {
                foreach (var tag in l.Tags)
                {
                    bool toAdd = true;
                    if (tag.Id == "cosmetic") // keep only first cosmetic found
                    {
                        toAdd = !cosmeticReceived;
                        cosmeticReceived = true;
                    }
                    if (toAdd)
                        tags.Add(tag);
                }
            }

            TagsList returned = new TagsList(tags);

            PoolList<TagsList>.Free(lists);
            PoolList<Tag>.Free(tags);

            return returned;
        }
        /// <summary>
        /// Returns the first cosmetic value as written, with suffixes still on, or null when there
        /// is no cosmetic tag.
        /// </summary>
        static public string ExtractFactionNameFromFightData(TagsList _fightData)
        {
            foreach (var t in _fightData.Tags)
            {
                if (t.Id == "cosmetic")
                {
                    return t.specifiedValue;
                }
            }
            return null;
        }
        #endregion
    }
}
