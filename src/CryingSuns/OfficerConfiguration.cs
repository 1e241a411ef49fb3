/*
 * Holds the inspector-tuned officer values: roster sizes, per-ability multipliers, durations,
 * icons, database ids for impact prefabs and drop filters, and per-tier recycler tables. Unity
 * serializes the private fields, and each read-only property returns one of them unchanged, a few
 * under a different name. Only the three GetRecycled methods compute anything. Each bounds a tier
 * against a per-tier list, reports an out-of-range tier through a Unity assertion, and then
 * indexes the list with the clamped tier.
 */
using System.Collections.Generic;
using UnityEngine;
using CryingSuns.Fight;
using System;
using UnityEngine.Assertions;

namespace CryingSuns
{
    /// <summary>
    /// [Serializable] lets Unity store this class inline inside whatever asset or component holds
    /// it, instead of as a separate asset.
    /// </summary>
    [Serializable]
    public class OfficerConfiguration : IDefinitionSubItem
    {
        [Header("Initial Roster Config")]
        [SerializeField] int maxSpecialOfficerGrowthLevel=5;
        [SerializeField] int officerRosterCount=4;
        /// <summary>
        /// Neither this field nor the next one has an initializer, so both read as 0 until they are
        /// set in the inspector.
        /// </summary>
        [SerializeField] private int startingPossibleGoodHeroCount;
        [SerializeField] private float startingGoodHeroProbability;
        [SerializeField] int officerHealthLostByCritics = 1;

        [SerializeField] float criticalRepairTime = 10f;
        [Header("Repair Critical Default Icon")]
        [SerializeField] private Sprite criticalRepairIcon;

        [SerializeField] float supportHullLifePerSeconds = 0.5f;
        [Header("Repair Hull")]
        [SerializeField] private Sprite repairHullIcon;

        /// <summary>
        /// Defaults to 1.15, and callers read it through SupportSquadronFiringSpeedFactor rather
        /// than a property of matching name.
        /// </summary>
        [SerializeField] float boostSquadronDpsFactor = 1.15f;
        [Header("Boost Squadron DPS")]
        [SerializeField] private Sprite boostSquadronFireIcon;

        [SerializeField] float boostSquadronSpeedFactor = 1.25f;
        [Header("Boost Squadron Speed")]
        [SerializeField] private Sprite boostSquadronSpeedIcon;

        [SerializeField] float supportWeaponFiringSpeedFactor = 1.5f;
        [Header("Boost Weapons Charge")]
        [SerializeField] private Sprite boostWeaponChargeIcon;

        [Header("Speed Up Battleship Repair")]
        [SerializeField] private Sprite speedUpBattleshipRepairIcon;

        [SerializeField] float specialistOfficerCriticalRepairTimeFactor = 2;
        [Header("Speed Up Critical Repair")]
        [SerializeField] private Sprite speedUpCriticalRepairIcon;

        [SerializeField] float specialistOfficerWeaponHeatFactor = 2f;
        [Header("Weapon critical")]
        [SerializeField] private Sprite weaponCriticalIcon;

        [SerializeField] int specialistOfficerAdditionalDeployZoneSize = 2;
        [Header("Advanced deployment")]
        [SerializeField] private Sprite advancedDeploymentIcon;

        [Header("Golden boy")]
        [SerializeField] int specialistOfficerGoldenBoyPriceFactor=4;
        [SerializeField] Sprite goldenBoyIcon;

        [SerializeField] int focusLifeToSubstract=2;
        [Header("Focus")]
        [SerializeField] Sprite focusIcon;

        [Header("Proximity defense")]
        [SerializeField] float proximityDefenseDPS;
        [SerializeField] Sprite proximityDefenseIcon;
        /// <summary>
        /// The field holds a key, not a prefab reference; the attribute ties it to the Prefabs
        /// database, so the string returned by ProximityDefenseImpactPrefab still has to be
        /// resolved by whoever uses it.
        /// </summary>
        [SerializeField,GenericDatabaseId(DatabaseType.Prefabs, true)] string proximityDefenseImpactPrefab;

        [Header("Long laster")]
        [SerializeField] float specialistOfficerEffectLastingFactor;
        [SerializeField] Sprite effectLastingIcon;

        [Header("Battleship Shielder")]
        [SerializeField] float specialistOfficerBattleshipShielderDelay=15;
        [SerializeField] Sprite shielderIcon;

        [Header("Squadron Healer")]
        [SerializeField] float squadronHealPerSeconds = 1f;
        [SerializeField] Sprite squadronHealerIcon;
        [SerializeField,GenericDatabaseId(DatabaseType.Prefabs, true)] string squadronHealImpactPrefabKey;

        [Header("Mint killer")]
        [SerializeField] float mintKillerFirerateBonus=1.35f;
        [SerializeField] Sprite mintKillerIcon;

        [Header("SquadronRecycler")]
        [SerializeField] float recylerDelay = 15;
        [SerializeField] int recyclingCocoonLife = 20;
        /// <summary>
        /// recylerLifePerTier, recylerCountPerTier and recycledSquadronId are parallel tables
        /// indexed by tier from 0. The GetRecycled methods read entry n for tier n, so each list
        /// needs an entry for every tier in use.
        /// </summary>
        [SerializeField] List<int> recylerLifePerTier;
        [SerializeField] List<int> recylerCountPerTier;
        [SerializeField,GenericDatabaseId(DatabaseType.Squadrons,true)] List<string> recycledSquadronId;
        [SerializeField] Sprite recylerIcon;
       

        [Header("No ability")]
        [SerializeField] private Sprite noAbilityIcon;

        [Header("OfficerDrop")]
        [SerializeField,GenericDatabaseId(DatabaseType.TagFilters,true)] string officerDropFilterId;
        [SerializeField,GenericDatabaseId(DatabaseType.TagFilters,true)] string officerSpecialDropFilterId;
      
               


        public int MaxSpecialOfficerGrowthLevel=>maxSpecialOfficerGrowthLevel; 
        public int OfficerRosterCount => officerRosterCount;

        public int StartingPossibleGoodHeroCount
        {
            get => startingPossibleGoodHeroCount;
        }

        public float StartingGoodHeroProbability
        {
            get => startingGoodHeroProbability;
        }

        public int OfficerHealthLostByCritics => officerHealthLostByCritics;
        public float CriticalRepairTime=>criticalRepairTime;
        public Sprite CriticalRepairIcon => criticalRepairIcon;
        public Sprite RepairHullIcon => repairHullIcon;
        public float SupportHullLifePerSeconds => supportHullLifePerSeconds;
        public Sprite BoostSquadronFireIcon => boostSquadronFireIcon;
        /// <summary>
        /// This returns boostSquadronDpsFactor, and the next speed property likewise returns
        /// boostSquadronSpeedFactor, so the property names and field names differ but refer to the
        /// same serialized values.
        /// </summary>
        public float SupportSquadronFiringSpeedFactor => boostSquadronDpsFactor;
        public Sprite BoostSquadronSpeedIcon => boostSquadronSpeedIcon;
        public float SupportSquadronSpeedFactor => boostSquadronSpeedFactor;
        public Sprite BoostWeaponChargeIcon => boostWeaponChargeIcon;

        public float SupportWeaponFiringSpeedFactor => supportWeaponFiringSpeedFactor;
        public Sprite SpeedUpBattleshipRepairIcon => speedUpBattleshipRepairIcon;
        public Sprite SpeedUpCriticalRepairIcon => speedUpCriticalRepairIcon;
        public float SpecialistOfficerCriticalRepairTimeFactor => specialistOfficerCriticalRepairTimeFactor;
        public Sprite WeaponCriticalIcon => weaponCriticalIcon;
        public float SpecialistOfficerWeaponHeatFactor => specialistOfficerWeaponHeatFactor;
        public Sprite AdvancedDeploymentIcon => advancedDeploymentIcon;
        public int SpecialistOfficerAdditionalDeployZoneSize => specialistOfficerAdditionalDeployZoneSize;
        
        public int SpecialistOfficerGoldenBoyPriceFactor => specialistOfficerGoldenBoyPriceFactor;
        public Sprite GoldenBoyIcon => goldenBoyIcon;
        public Sprite FocusIcon => focusIcon;
        public int FocusLifeToSubstract => focusLifeToSubstract;
        public float ProximityDefenseDPS => proximityDefenseDPS;
        public Sprite ProximityDefenseIcon => proximityDefenseIcon;
        public string ProximityDefenseImpactPrefab => proximityDefenseImpactPrefab;
        public float SpecialistOfficerEffectLastingFactor => specialistOfficerEffectLastingFactor;
        public Sprite EffectLastingIcon => effectLastingIcon;
        public float SpecialistOfficerBattleshipShielderDelay => specialistOfficerBattleshipShielderDelay;
        public Sprite ShielderIcon => shielderIcon;

        public float SquadronHealPerSeconds => squadronHealPerSeconds;
        public Sprite SquadronHealerIcon => squadronHealerIcon;
        public string SquadronHealImpactPrefabKey => squadronHealImpactPrefabKey;

        public float MintKillerFirerateBonus => mintKillerFirerateBonus;
        public Sprite MintKillerIcon => mintKillerIcon;

        public float RecylerDelay => recylerDelay;
        public int RecyclingCocoonLife => recyclingCocoonLife;
        /// <summary>
        /// These getters return the serialized lists themselves, so a caller that adds or removes
        /// entries changes the tables seen by every other reader.
        /// </summary>
        public List<int> RecylerLifePerTier => recylerLifePerTier;
        public List<int> RecylerCountPerTier => recylerCountPerTier;
        public List<string> RecycledSquadronIdPerTier => recycledSquadronId;
        public Sprite RecylerIcon => recylerIcon;
        /// <summary>
        /// Returns the life for a tier. A tier outside 0..Count-1 is clamped to the nearest end
        /// first, so with lives [10, 20, 30] tier 5 yields 30 and tier -1 yields 10. Unity's
        /// Assert.IsTrue only logs by default and is compiled out without UNITY_ASSERTIONS, so
        /// execution continues with the clamped tier.
        /// </summary>
        public int GetRecycledLife(int _tier)
        {
            if(_tier<0 || _tier>=RecylerLifePerTier.Count){
                _tier = Mathf.Clamp(_tier,0,RecylerLifePerTier.Count-1);
                Assert.IsTrue(false,"GetRecycledLife got invalid tier value "+_tier);
            }
            return RecylerLifePerTier[_tier];
        }

        /// <summary>
        /// Uses the same clamp-then-assert pattern as GetRecycledLife, bounded by the squadron id
        /// list; the result is an id in the Squadrons database.
        /// </summary>
        public string GetRecycledSquadronId(int _tier)
        {
            if(_tier<0 || _tier>=RecycledSquadronIdPerTier.Count){
                _tier = Mathf.Clamp(_tier,0,RecycledSquadronIdPerTier.Count-1);
                Assert.IsTrue(false,"GetRecycledSquadronId got invalid tier value "+_tier);
            }
            return RecycledSquadronIdPerTier[_tier];

        }

        /// <summary>
        /// The range check uses the length of the life list, while the value comes from the count
        /// list, so both lists need the same number of entries for a clamped tier to land inside
        /// the count list.
        /// </summary>
        public int GetRecycledCount(int _tier)
        {
            if(_tier<0 || _tier>=RecylerLifePerTier.Count){
                _tier = Mathf.Clamp(_tier,0,RecylerLifePerTier.Count-1);
                Assert.IsTrue(false,"GetRecycledCount got invalid tier value "+_tier);
            }
            return recylerCountPerTier[_tier];
        }
   
        public Sprite NoAbilityIcon => noAbilityIcon;
        public string OfficerDropFilterId => officerDropFilterId;
        public string OfficerSpecialDropFilterId => officerSpecialDropFilterId;

    }
}
