/*
 * Holds tuning values for auxiliary ship systems. Each value is a serialized private field exposed
 * through a read-only property, so it can be edited in the Unity inspector but not changed by
 * callers. The class is serializable and implements IDefinitionSubItem, so it can be embedded
 * inside another definition asset.
 */
using UnityEngine;

namespace CryingSuns
{
    [System.Serializable]
    public class AuxiliarySystemConfiguration : IDefinitionSubItem
    {
        /// <summary>
        /// Has no initializer, so it stays 0 unless serialized data or the inspector sets it.
        /// </summary>
        public float StealthEngineSpeedFactor => stealthEngineSpeedFactor;
        [SerializeField]
        private float stealthEngineSpeedFactor;

        public float QuarksCoolingSystemReloadSpeedFactor => quarksCoolingSystemReloadSpeedFactor;
        [SerializeField]
        private float quarksCoolingSystemReloadSpeedFactor = 1.3f;

        public float RepairSquadronTimeFactor => repairSquadronTimeFactor;
        [SerializeField]
        private float repairSquadronTimeFactor = 0.7f;

        public float ScrapperDeployerLockTimeFactor => scrapperDeployerLockTimeFactor;
        [SerializeField]
        private float scrapperDeployerLockTimeFactor = 0.5f;

        public float ScrapperDeployerWreckLifeFactor => scrapperDeployerWreckLifeFactor;
        [SerializeField]
        [Tooltip("Factor applied to wreck life")]
        private float scrapperDeployerWreckLifeFactor = 0.5f;

        public float FarewellGiftDamage => farewellGiftDamage;
        [SerializeField]
        private float farewellGiftDamage = 5;

        /// <summary>
        /// Range(0,1) only limits the inspector slider to a fraction; the default is 0.8.
        /// </summary>
        public float PirateTransponderDiscountPercent => pirateTransponderDiscountPercent;
        [SerializeField]
        [Range(0,1)]
        private float pirateTransponderDiscountPercent = 0.8f;

        public float ScrapRecoveryScrapFactor => scrapRecoveryScrapFactor;
        [SerializeField]
        [Range(0,1)]
        private float scrapRecoveryScrapFactor = 1.15f;

        /// <summary>
        /// Defaults to 1.5, while the life threshold below is a 0..1 fraction defaulting to 0.3.
        /// </summary>
        public float QuickUndeploySpeedFactor => quickUndeploySpeedFactor;
        [SerializeField]
        private float quickUndeploySpeedFactor = 1.5f;
        /// <summary>
        /// Also limited to 0..1 in the inspector, read as a fraction of life.
        /// </summary>
        public float QuickUndeployLifeThreshold => quickUndeployLifeThreshold;
        [SerializeField]
        [Range(0,1)]
        private float quickUndeployLifeThreshold = 0.3f;

        public float CineticChargerPercentLoadPerDamage => cineticChargerPercentLoadPerDamage;
        [SerializeField]
        private float cineticChargerPercentLoadPerDamage = 0.02f;

        public float TacticalLogPricePerTotalVictory => tacticalLogPricePerTotalVictory;
        [SerializeField]
        private float tacticalLogPricePerTotalVictory = 30f;
    }
}
