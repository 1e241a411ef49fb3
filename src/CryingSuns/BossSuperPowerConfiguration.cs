using UnityEngine;
using CryingSuns.Fight;

namespace CryingSuns
{
#pragma warning disable CS0169
    [System.Serializable]
    public class BossSuperPowerConfiguration : IDefinitionSubItem
    {
        [Header("Akibara Sung")]
        [SerializeField]
        private ProjectileData asCriticalsProjectileData = default;
        public ProjectileData ASCriticalsProjectileData => asCriticalsProjectileData;
        [SerializeField]
        private int asCriticalsProjectileCount = default;
        public int ASCriticalsProjectileCount => asCriticalsProjectileCount;
        /// <summary>
        /// Null until assigned in the inspector, unlike the value-type fields, which default to
        /// zero.
        /// </summary>
        [SerializeField]
        private Tools.RandomValueGenerator asCriticalsStartingPositionZ = null;
        public Tools.RandomValueGenerator ASCriticalsStartingPositionZ => asCriticalsStartingPositionZ;
        /// <summary>
        /// Rect takes x, y, width and height, so the default covers x from -7 to -0.48 and y from
        /// -4.4 to -3.0.
        /// </summary>
        [SerializeField]
        private Rect asCriticalsTargetRect = new Rect(-7, -4.4f, 6.52f, 1.4f);
        public Rect ASCriticalsTargetRect => asCriticalsTargetRect;
        [SerializeField]
        private float asCriticalsHeat = default;
        public float ASCriticalsHeat => asCriticalsHeat;

        [Header("Kosh Buendia")]
        [SerializeField]
        private HcoSpawnedData kbMissileData = default;
        public HcoSpawnedData KBMissileData => kbMissileData;
        /// <summary>
        /// This field is exposed through the property named KBMissilePrefab.
        /// </summary>
        [SerializeField]
        private IncomingDangerViz kbIncomingDangerPrefab = null;
        public IncomingDangerViz KBMissilePrefab => kbIncomingDangerPrefab;
        [SerializeField]
        private int kbAdditionalMissileCount = 0;
        public int KBAdditionalMissileCount => kbAdditionalMissileCount;
        [SerializeField]
        private float kbMissileDelayOffset = 5;
        public float KBMissileDelayOffset => kbMissileDelayOffset;

        /// <summary>
        /// The reinforcement coordinates default to an empty array, so they can be iterated before
        /// anything is assigned.
        /// </summary>
        [Header("Scrapper")]
        [SerializeField]
        private Coords[] scReinforcementsCoords = new Coords[0];
        public Coords[] ScReinforcementsCoords => scReinforcementsCoords;
        [SerializeField]
        private float scReinforcementsTimeOffset = 0.3f;
        public float ScReinforcementsTimeOffset => scReinforcementsTimeOffset;

        /// <summary>
        /// Church and Empire each hold a single duration value, 8 and 10 by default.
        /// </summary>
        [Header("Church")]
        [SerializeField]
        private float chEffectDuration = 8f;
        public float ChEffectDuration => chEffectDuration;

        [Header("Empire")]
        [SerializeField]
        private float emInvincibilityDuration = 10f;
        public float EMInvincibilityDuration => emInvincibilityDuration;
    }
#pragma warning restore CS0169
}
