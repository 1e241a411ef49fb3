/*
 * Defines an officer as a Unity asset holding job, gender, skills, ability, life and character
 * prefabs. CreateRandomOfficerDefinition clones a template and fills it from a seeded randomizer,
 * so one seed always rebuilds the same officer. When no ability is set and a faction is given, the
 * ability comes from weighted tables. Those tables drop abilities already on the battleship and,
 * in chapter 1 sector 1, the weaponLongLaster. Procedural officers (tagged procedural) use a
 * generated name, a generic i18n key and no unlock key. They get a randomized look from the stored
 * prefab seed when their prefab is instantiated.
 */
using CryingSuns.Expedition;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;

namespace CryingSuns.Fight
{
    [CreateAssetMenu(fileName = "defaultOfficerDefinition", menuName = "Crying Suns/Definitions/Officer")]
    public class OfficerDefinition : GenericDefinitionWithIcon, IDefinitionI18n, IOfficer
    {
        public event UnityAction<IOfficer, float> OnLifeChanged;
        public const string UNLOCK_TAG = "unlock";

        [SerializeField] private OfficerJob job;
        [SerializeField] private PersonGender gender;
        [SerializeField] private bool damaged;
        [SerializeField] private string description;
        [SerializeField] private string catchPhrase;
        [SerializeField] private string height;
        [SerializeField] private string weight;
        [SerializeField] private string age;
        [SerializeField] private OfficerAbilityType officerAbillity;

        [SerializeField] private CharacterBehaviour officerSkeletonPrefab;
        [SerializeField] private CharacterBehaviour officerSkeletonCanvasPrefab;
        [SerializeField] private List<global::CryingSuns.Expedition.OfficerSkill> skills = new List<OfficerSkill>();
        [SerializeField, GenericDatabaseId(DatabaseType.Achievements)] private string achievementId;


        /// <summary>
        /// Default maximum life. FullLife returns it, and the laserFocus ability lowers it on
        /// randomized copies.
        /// </summary>
        [SerializeField] private float lifeMax = 8;

        /// <summary>
        /// Set only by CreateRandomOfficerDefinition. It holds the name returned for procedural
        /// officers.
        /// </summary>
        private string i18nGenericName;
        /// <summary>
        /// Drawn from the randomizer last and used to rebuild the procedural appearance of every
        /// instantiated prefab.
        /// </summary>
        private int prefabSeed;
        /// <summary>
        /// The seed the copy was created from, kept so the officer can be regenerated.
        /// </summary>
        private int genericSeed;

        public OfficerJob Job { get => job; }
        public PersonGender Gender { get => gender; }
        public bool Damaged { get => damaged; }
        public List<global::CryingSuns.Expedition.OfficerSkill> Skills { get => skills; }
        public string Description { get => description; }
        public string CatchPhrase { get => catchPhrase; }
        public string Height { get => height; }
        public string Weight { get => weight; }
        public string Age { get => age; }
        public OfficerAbilityType OfficerAbillity { get => officerAbillity; }

        /// <summary>
        /// Half of full life. With the default lifeMax of 8 this is 4.
        /// </summary>
        public float HurtLife { get => FullLife / 2; }
        public float FullLife { get => lifeMax; }
        /// <summary>
        /// A definition is never damaged in life terms, so current life always equals FullLife.
        /// </summary>
        public float Life { get => FullLife; }
        public string AchievementId { get => achievementId; }



        /// <summary>
        /// Procedural officers share one generic name key. Others use the definition prefix
        /// followed by their Id.
        /// </summary>
        public string I18nNameKey
        {
            get => IsProcedural() ? "cs.definition.officer._generic-officer" : "cs.definition.officer." + Id;
        }
        public string I18nName
        {
            get => IsProcedural() ? i18nGenericName : i18n.t(I18nNameKey);
        }
        public int GenericSeed { get => genericSeed; }
        public float ActionSpeedFactor { get => 1; }

        /// <summary>
        /// Only non-procedural officers can be unlocked. Their key is "officer-" followed by the
        /// Id.
        /// </summary>
        public string UnlockKey => !IsProcedural() ? "officer-" + Id : null;
        public bool IsUnlockable => UnlockKey != null;

        /// <summary>
        /// Compares the tier tag as a string, so only the exact value "2" counts.
        /// </summary>
        public bool IsSecondTier => GetTagValue(Tag.tier) == "2";
        /// <summary>
        /// Definitions belong to no team. Teams are set on deployed officers.
        /// </summary>
        public Team Team => Team.none;

        public OfficerDefinition GetDefinition()
        {
            return this;
        }

        public GenericDefinition GetGenericDefinition()
        {
            return GetDefinition();
        }

        /// <summary>
        /// Returns a new instance and leaves this template unchanged. The order of draws matters:
        /// each Range, Value and IntValue call advances the same randomizer, so reordering or
        /// adding a draw changes every later value for the same seed. Skills and the name use child
        /// randomizers. The name's child is keyed by iter, the count of steps taken, so the
        /// laserFocus and ability-pick paths change the name seed as well.
        /// </summary>
        public OfficerDefinition CreateRandomOfficerDefinition(
            int _seed,
            FactionName? _factionSpecific = null,
            BattleshipState _battleship = null)
        {
            var iter = 0;
            var _randomizer = new SeededRandomizer(_seed);

            // Instantiate copies the serialized fields of the template. Fields left untouched
            // below, such as the prefabs, achievement and tags, keep the template's values.
            var randomized = Instantiate(this);
            // The job is an index drawn over the OfficerJob values and cast back to the enum.
            randomized.job = (OfficerJob)_randomizer.Range(0, System.Enum.GetValues(typeof(OfficerJob)).Length); iter++;
            // Skills fitting the job come from a child randomizer created with 1, separate from
            // the main sequence.
            randomized.skills = (SkillsAndJobs.PickRandomSkillsForJob(randomized.job, _randomizer.CreateChild(1)));
            iter++;

            // Second-tier templates get one extra skill that differs from those already picked.
            if (IsSecondTier)
            {
                randomized.skills.Add(SkillsAndJobs.GetOtherRandomSkill(_randomizer.CreateChild(2), randomized.skills));
                iter++;
            }

            // Authored texts are cleared because they would not describe a random person.
            randomized.description = null;
            randomized.catchPhrase = null;

            var heightMin = 145;
            var heightMax = 220;
            // Height, weight and age are stored as display strings with their unit appended.
            randomized.height = _randomizer.Range(heightMin, heightMax).ToString() + " cm";
            iter++;

            var weightMin = 50;
            var weightMax = 100;
            randomized.weight = _randomizer.Range(weightMin, weightMax).ToString() + " kg";
            iter++;

            var ageMin = 20;
            var ageMax = 80;
            randomized.age = _randomizer.Range(ageMin, ageMax).ToString() + " years";
            iter++;


            // An ability already set on the template is kept. Only none triggers a draw.
            if (randomized.officerAbillity == OfficerAbilityType.none)
            {
                if (_factionSpecific != null)
                    randomized.officerAbillity = GetOfficerAbilityForFaction(_factionSpecific.Value, _randomizer, _battleship, GameState.CurrentChapterNumber, GameState.CurrentRunState.SectorNumber);
                else
                {
                    // Without a faction, any value from 1 up to the enum length bound can be
                    // drawn, with no weighting.
                    var abilitieslentgh = System.Enum.GetValues(typeof(OfficerAbilityType)).Length;
                    randomized.officerAbillity = (OfficerAbilityType)_randomizer.Range(1, abilitieslentgh);
                }
                iter++;
            }

            // A laserFocus officer trades life for one more skill. The extra skill is drawn from
            // the main randomizer, not from a child randomizer.
            if (randomized.officerAbillity == OfficerAbilityType.laserFocus)
            {
                randomized.skills.Add(SkillsAndJobs.GetOtherRandomSkill(_randomizer, randomized.skills));
                randomized.lifeMax -= GameConfig.Configuration.OfficerConfiguration.FocusLifeToSubstract;
                iter++;
            }               

            // A draw below 0.5 gives a female officer, otherwise a male one, so both are about
            // equally likely.
            var isFemale = _randomizer.Value < .5f; iter++;
            if (isFemale)
                randomized.gender = PersonGender.Female;
            else
                randomized.gender = PersonGender.Male;

            // The name is drawn after the gender is set because the name generator takes the
            // gender.
            randomized.i18nGenericName = NameGenerator.PickRandomPersonName(_randomizer.CreateChild(iter), randomized.gender);

            randomized.prefabSeed = _randomizer.IntValue;
            randomized.genericSeed = _seed;
            return randomized;
        }

        /// <summary>
        /// Picks an ability by weighted random choice. List index i stands for ability value i + 1,
        /// so the list has one weight per ability in enum order starting after value 0. A weight of
        /// 0 rules an ability out, and equal nonzero weights make the allowed ones equally likely.
        /// </summary>
        private OfficerAbilityType GetOfficerAbilityForFaction(
            FactionName _factionName,
            SeededRandomizer _randomizer,
            BattleshipState _battleship,
            int _chapterIndex,
            int _sectorIndex)
        {
            List<float> abilityWeights = null;
            switch (_factionName)
            {
                case FactionName.church:
                    abilityWeights = new List<float>
                    {
                        0,  // proximityDefense,
                        0,  // speedUpCriticalRepair,
                        1,  // repairHull,
                        0,  // weaponCritical,,
                        1,  // squadronRecycler,,
                        0,  // hqInUpperLevel,,
                        0,  // advancedDeployment,
                        0,  // speedUpWeaponCharge,
                        0,  // battleshipShielder,
                        1,  // boostSquadronFire,
                        1,  // boostSquadronSpeed,
                        1,  // squadronHealer,
                        0,  // goldenBoy,
                        0,  // laserFocus,
                        0   // weaponLongLaster
                    };
                    break;
                case FactionName.empire:
                    abilityWeights = new List<float>
                    {
                        1,  // proximityDefense,
                        1,  // speedUpCriticalRepair,
                        1,  // repairHull,
                        1,  // weaponCritical,,
                        1,  // squadronRecycler,,
                        0,  // hqInUpperLevel,,
                        1,  // advancedDeployment,
                        0,  // speedUpWeaponCharge,
                        0,  // battleshipShielder,
                        1,  // boostSquadronFire,
                        0,  // boostSquadronSpeed,
                        1,  // squadronHealer,
                        1,  // goldenBoy,
                        0,  // laserFocus,
                        0   // weaponLongLaster
                    };
                    break;
                case FactionName.houseas:
                    abilityWeights = new List<float>
                    {
                        0,  // proximityDefense,
                        1,  // speedUpCriticalRepair,
                        0,  // repairHull,
                        0,  // weaponCritical,,
                        0,  // squadronRecycler,,
                        0,  // hqInUpperLevel,,
                        0,  // advancedDeployment,
                        0,  // speedUpWeaponCharge,
                        0,  // battleshipShielder,
                        0,  // boostSquadronFire,
                        0,  // boostSquadronSpeed,
                        0,  // squadronHealer,
                        0,  // goldenBoy,
                        0,  // laserFocus,
                        0   // weaponLongLaster
                    };
                    break;
                case FactionName.housekb:
                    abilityWeights = new List<float>
                    {
                        1,  // proximityDefense,
                        1,  // speedUpCriticalRepair,
                        0,  // repairHull,
                        0,  // weaponCritical,,
                        0,  // squadronRecycler,,
                        1,  // hqInUpperLevel,,
                        0,  // advancedDeployment,
                        0,  // speedUpWeaponCharge,
                        0,  // battleshipShielder,
                        1,  // boostSquadronFire,
                        0,  // boostSquadronSpeed,
                        0,  // squadronHealer,
                        0,  // goldenBoy,
                        0,  // laserFocus,
                        0   // weaponLongLaster
                    };
                    break;
                case FactionName.pirate:
                    abilityWeights = new List<float>
                    {
                        1,  // proximityDefense,
                        1,  // speedUpCriticalRepair,
                        1,  // repairHull,
                        1,  // weaponCritical,,
                        1,  // squadronRecycler,,
                        1,  // hqInUpperLevel,,
                        1,  // advancedDeployment,
                        0,  // speedUpWeaponCharge,
                        0,  // battleshipShielder,
                        1,  // boostSquadronFire,
                        1,  // boostSquadronSpeed,
                        1,  // squadronHealer,
                        1,  // goldenBoy,
                        1,  // laserFocus,
                        0   // weaponLongLaster
                    };
                    break;
                case FactionName.scrapper:
                    abilityWeights = new List<float>
                    {
                        0,  // proximityDefense,
                        0,  // speedUpCriticalRepair,
                        0,  // repairHull,
                        1,  // weaponCritical,,
                        0,  // squadronRecycler,,
                        1,  // hqInUpperLevel,,
                        1,  // advancedDeployment,
                        0,  // speedUpWeaponCharge,
                        0,  // battleshipShielder,
                        0,  // boostSquadronFire,
                        0,  // boostSquadronSpeed,
                        0,  // squadronHealer,
                        0,  // goldenBoy,
                        1,  // laserFocus,
                        1   // weaponLongLaster
                    };
                    break;
                default:
                    Assert.IsFalse(true, "Unimplemented GetOfficerAbilityForFaction " + _factionName);
                    abilityWeights = new List<float>
                    {
                        1,  // proximityDefense,
                        1,  // speedUpCriticalRepair,
                        1,  // repairHull,
                        1,  // weaponCritical,,
                        1,  // squadronRecycler,,
                        1,  // hqInUpperLevel,,
                        1,  // advancedDeployment,
                        0,  // speedUpWeaponCharge,
                        0,  // battleshipShielder,
                        1,  // boostSquadronFire,
                        1,  // boostSquadronSpeed,
                        1,  // squadronHealer,
                        1,  // goldenBoy,
                        0,  // laserFocus,
                        0   // weaponLongLaster
                    };
                    break;
            }

            // In chapter 1, sector 1 the weaponLongLaster is always removed from the draw,
            // whatever the faction.
            if (_chapterIndex == 1 && _sectorIndex == 1)
            {
                int restrictedOfficerIndex = 14; // weaponLongLaster
                abilityWeights[restrictedOfficerIndex] = 0;
            }

            // Each ability the battleship already has is zeroed so that officers on one ship do
            // not repeat abilities. ESum is checked before each zeroing. For example, an empire
            // officer for a ship that already has a repairHull officer cannot get index 2, while
            // the other nine empire abilities stay possible.
            if (_battleship != null)
            {
                for (int i = 0; i < abilityWeights.Count; i++)
                {
                    if (abilityWeights[i] > 0)
                    {
                        if (_battleship.CountOfficerWithAbility((OfficerAbilityType)(i + 1)) > 0)
                        {
                            if (abilityWeights.ESum() > 0)
                                abilityWeights[i] = 0;
                            else
                                Assert.IsTrue(false, "Not enough officer abilities allowed for faction " + _factionName + " need at least " + (_battleship.Officers.Count + 1));
                        }
                    }
                }
            }

            // WeightedChoice returns the index of the chosen weight. -1 is treated as the
            // no-choice result.
            var chosenIndex = _randomizer.WeightedChoice(abilityWeights);
            if (chosenIndex == -1)
            {
                Assert.IsFalse(true, "index should not be equal to -1");
                // Falls back to an unweighted index when nothing was chosen.
                chosenIndex = _randomizer.Range(1, abilityWeights.Count);
            }

            // Shifts the list index back to the enum value.
            return (OfficerAbilityType)(chosenIndex + 1);
        }

        /// <summary>
        /// Creates the UI variant of the officer's character. For procedural officers the
        /// GenericOfficerRandomizer on the prefab is fed the gender and prefabSeed, so the same
        /// officer always looks the same.
        /// </summary>
        public CharacterBehaviour InstantiateInCanvas(Transform _transform)
        {
            var instance = Instantiate(officerSkeletonCanvasPrefab, _transform);

            if (IsProcedural())            
                instance.GetComponent<GenericOfficerRandomizer>().RandomizeContent(this.gender, new SeededRandomizer(this.prefabSeed));

            return instance;
        }

        /// <summary>
        /// Same as InstantiateInCanvas but with the in-world prefab. It needs a
        /// GenericOfficerRandomizer on that prefab when the officer is procedural.
        /// </summary>
        public CharacterBehaviour InstantiateIn (Transform _transform)
        {
            var instance = Instantiate(officerSkeletonPrefab, _transform);

            if(IsProcedural())            
                instance.GetComponent<GenericOfficerRandomizer>().RandomizeContent(this.gender, new SeededRandomizer(this.prefabSeed));
            
            return instance;
        }

        /// <summary>
        /// Being procedural depends only on the procedural tag.
        /// </summary>
        public bool IsProcedural()
        {
            return HasTag(Tag.procedural);
        }

        /// <summary>
        /// Adds 2 raised to each skill's enum value. Distinct skills set separate bits, so skills
        /// with values 0 and 3 give 1 + 8 = 9, and that number identifies the skill combination.
        /// </summary>
        public int GetIdentifierFromSkills()
        {
            var config = GameConfig.Configuration.ExpeditionConfiguration;
            var ret = 0;
            foreach(var skill in this.Skills)
            {
                ret += (int)(Mathf.Pow(2, (int)skill));
            }

            return ret;
        }
    }
}
