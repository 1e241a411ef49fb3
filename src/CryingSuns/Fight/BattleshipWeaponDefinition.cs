/*
 * Describes a battleship weapon as a Unity asset. WeaponData holds fire rate, aiming time,
 * projectile count, range and one ProjectileData. That ProjectileData covers damage, hex
 * footprint, speed, visuals, spawned HCO data, flak behaviour and modifiers. The definition
 * derives damage and targeting classifications from this data, builds its localization key from
 * its id, and exposes the Wwise contexts for shots and impacts. ProjectileData can produce a
 * modified copy of itself that describes its sub-projectile.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;


namespace CryingSuns.Fight
{
    //**************************
    #region WeaponDefinition
    //**************************

    [CreateAssetMenu(fileName = "defaultWeaponDefinition", menuName = "Crying Suns/Definitions/Weapon")]
    public class BattleshipWeaponDefinition : GenericDefinitionWithIcon, IDefinitionI18n, IBattleshipWeapon, IBattleshipProp, ITeamed, IWwiseEventHolder
    {
        public const string WEAPON_SHOT_CONTEXT = "weapon";
        public const string WEAPON_IMPACT_CONTEXT = "weapon_impact";
        /// <summary>
        /// A single static array is shared and returned by WwiseContexts for every weapon
        /// definition.
        /// </summary>
        static private string[] contexts = new string[] { WEAPON_SHOT_CONTEXT, WEAPON_IMPACT_CONTEXT };

        [SerializeField] private WeaponData weaponData = new WeaponData();
        [SerializeField] private WeaponViz weaponViz;

        [SerializeField] private bool assetPathOverride;
        [SerializeField] private string assetPath;

        public WeaponData WeaponData => weaponData;
        public WeaponViz WeaponViz => weaponViz;

        public string I18nNameKey => "cs.definition.weapon." + Id;
        public string I18nName => i18n.t(I18nNameKey);

        public GenericDefinition GetGenericDefinition() => GetDefinition();
        public BattleshipWeaponDefinition GetDefinition() => this;
        public string AssetPath => assetPath;
        public bool AssetOverride => assetPathOverride;
        public string[] WwiseContexts => contexts;

        #region COMPUTED VALUES
        /// <summary>
        /// Damage per fire is the per-projectile damage times the projectile count; for example, 10
        /// damage × 3 projectiles gives 30.
        /// </summary>
        public float DamagePerFire => WeaponData.ProjectileData.damages * weaponData.ProjectileCount;
        public float FireBySecond => weaponData.FireBySecond;
        public float BaseFireBySecond => FireBySecond;
        /// <summary>
        /// When flak impact is enabled, its configured cell count replaces the cell count of the
        /// projectile's gabarit.
        /// </summary>
        public int GabaritDamagedCellCount => weaponData.ProjectileData.weaponFlakBehaviour.HasFlakImpact ? 
                                                weaponData.ProjectileData.weaponFlakBehaviour.NumberOfImpactedCells : weaponData.ProjectileData.gabarit.CellCount;

        /// <summary>
        /// A weapon counts as doing damage through direct projectile damage, or through an enabled
        /// HCO spawn with positive damage per second.
        /// </summary>
        public bool IsDoingDamage => DamagePerFire > 0 || (weaponData.ProjectileData.weaponHcoData.enabled && weaponData.ProjectileData.weaponHcoData.damagePerSec > 0);
        /// <summary>
        /// A weapon has multiple targets when it hits more than one cell or when its projectiles
        /// propagate as an HcoChain.
        /// </summary>
        public bool HasMultipleTargets => GabaritDamagedCellCount > 1 || weaponData.ProjectileData.propagationType == ProjectilePropagationType.HcoChain;
        public bool IsMultipleTargetDamageWeapon => IsDoingDamage && HasMultipleTargets;
        /// <summary>
        /// This checks the HCO damage per second without the enabled flag that IsDoingDamage uses,
        /// so the two properties are not exact opposites.
        /// </summary>
        public bool IsNoDamageSpecialEffectWeapon => DamagePerFire == 0 && weaponData.ProjectileData.weaponHcoData.damagePerSec == 0;
        public bool IsAbleToDamageBattleship => weaponData.ProjectileData.isAbleToPierceArmour && IsDoingDamage;
        public bool IsAbleToDamageUnits => !weaponData.ProjectileData.noFieldDamage && IsDoingDamage;
        /// <summary>
        /// Example: 30 damage per fire over a 7-cell footprint gives 210.
        /// </summary>
        public float GabaritDamage => DamagePerFire * GabaritDamagedCellCount;
        #endregion

        #region IBattleshipWeapon
        /// <summary>
        /// Unlike the battleship "major-minor" tier, a weapon's "tier" tag is parsed as a single
        /// integer.
        /// </summary>
        public int Tier => int.Parse(GetTagValue("tier"));
        #endregion

        #region ITeamed
        /// <summary>
        /// Weapon definitions are never assigned to a team.
        /// </summary>
        public Team Team => Team.none;
        #endregion

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
        }
    }
    #endregion


    //**************************
    #region FlakData
    //**************************

    [Serializable]
    public struct FlakData : IDefinitionSubItem
    {
        [SerializeField] bool hasFlakImpact;
        [SerializeField] int numberOfImpactedCells;

        public bool HasFlakImpact => hasFlakImpact;
        public int NumberOfImpactedCells => numberOfImpactedCells;
    }
    #endregion

    //**************************
    #region ProjectileData
    //**************************

    [Serializable]
    public struct ProjectileData : IDefinitionSubItem
    {
        public ProjectilePropagationType propagationType;
        public bool isAbleToPierceArmour;
        public bool noFieldDamage;
        public float damages;
        public HexGabarit gabarit;
        [Tooltip("Normalized percent")]
        public float HeatFactor;
        public float projectileSpeed;
        public ProjectileViz projectilePrefab;
        public bool oneCentralVizOnly;
        public bool damageUnitOnly;
        public float subProjectileSpeed;
        public ProjectileViz subProjectilePrefab;
        public bool onCellWithUnitsOnly;
        public HcoSpawnedData weaponHcoData;
        public FlakData weaponFlakBehaviour;
        public List<HcoModifierData> projectileModifiers;
        public bool HasModifiers => projectileModifiers != null && projectileModifiers.Count > 0;

        public ProjectileData GetSubProjectileData()
        {
            // Callers must check HasSubProjectile first. The struct assignment below gives a
            // field-by-field copy, so the modifier list and other reference fields are shared with
            // the original.
            Assert.IsTrue(HasSubProjectile(), "Must have sub projectile");

            ProjectileData projectileData = this;
            projectileData.projectileSpeed = subProjectileSpeed;
            projectileData.projectilePrefab = subProjectilePrefab;
            // Clearing the sub prefab makes the returned copy report HasSubProjectile as false, so
            // it will not spawn a further level.
            projectileData.subProjectilePrefab = null;
            // The actual projectile hit does not expand
            projectileData.gabarit = new HexGabarit(new HexGabarit.HexGabaritItem(0, 0));
            return projectileData;
        }

        /// <summary>
        /// True when any single field holds something: a spawn, damage, a non-empty gabarit, a
        /// speed, a prefab or modifiers.
        /// </summary>
        public bool HasValues() => weaponHcoData.HasSomethingToSpawn() || damages > 0 || !gabarit.Empty || projectileSpeed > 0 || projectilePrefab != null || projectileModifiers.Count > 0;
        public bool HasSubProjectile() => subProjectilePrefab != null;
        /// <summary>
        /// A spawned damage-over-time effect needs both a spawn and a positive damage per second.
        /// HasSpawnedHco only needs the spawn.
        /// </summary>
        public bool HasSpawnedDOT() => weaponHcoData.HasSomethingToSpawn() && weaponHcoData.damagePerSec > 0f;
        public bool HasSpawnedHco() => weaponHcoData.HasSomethingToSpawn();
    }
    #endregion

    //**************************
    #region WeaponData
    //**************************

    [Serializable]
    public class WeaponData : IDefinitionSubItem
    {
        [SerializeField]
        private int projectileCount = 0;

        [SerializeField]
        private float fireBySeconds;

        [SerializeField]
        private float aimingDuration;

        [SerializeField]
        private ProjectileData projectileData;

        [SerializeField, Tooltip("Weapon range in cells quantity, infinite if 0, only squadron have range for now")]
        private int range = 0;

        public int ProjectileCount => projectileCount;
        public float FireBySecond => fireBySeconds;
        /// <summary>
        /// This is the period between fires; for example, 0.5 fires per second gives 2 seconds.
        /// </summary>
        public float DelayBetweenFire => 1f / FireBySecond;
        public float AimingDuration => aimingDuration;
        public ProjectileData ProjectileData => projectileData;
        public int Range => range;

        /// <summary>
        /// This uses damage per projectile only and does not multiply by the projectile count,
        /// unlike DamagePerFire on the definition.
        /// </summary>
        public float GetDps() => FireBySecond * projectileData.damages;

        public float GetPersistDps()
        {
            float persistDPS = 0;
            if (projectileData.HasSpawnedDOT())
                persistDPS += projectileData.weaponHcoData.damagePerSec * projectileData.weaponHcoData.hcoLifeSpan / DelayBetweenFire;
            return persistDPS;
        }
    }
    #endregion

}
