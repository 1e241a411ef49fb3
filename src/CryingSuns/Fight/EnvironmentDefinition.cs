/*
 * Authored parameters for a battlefield environment hazard. They include min and max ranges for
 * initial actions, action timers, dangers per action and incoming-danger timers, plus the danger
 * footprint, visual prefabs and the HCO data spawned on impact. The class only stores and exposes
 * these values, and it derives its localization keys from the definition id.
 */
using UnityEngine;
using CryingSuns.Tools.Internationalization;

namespace CryingSuns.Fight
{
    [CreateAssetMenu(fileName = "EnvironmentDefinition", menuName = "Crying Suns/Definitions/Environment")]
    public class EnvironmentDefinition : GenericDefinitionWithIcon, IDefinitionI18n
    {
        [SerializeField, Tooltip("-1 for forbidding bs hit")]
        private float minTimeBetweenBsHit;
        [SerializeField]
        private int initialActionsMin;
        [SerializeField]
        private int initialActionsMax;
        [SerializeField]
        private int actionTimerMin;
        [SerializeField]
        private int actionTimerMax;
        [SerializeField]
        private int amountDangerByActionMin;
        [SerializeField]
        private int amountDangerByActionMax;
        [SerializeField]
        private HexGabarit dangerGabarit;
        [SerializeField]
        private float incomingDangerTimerMin;
        [SerializeField]
        private float incomingDangerTimerMax;
        [SerializeField]
        private IncomingDangerViz incomingDangerPrefab;
        [SerializeField]
        private GameObject environmentRepresentationPrefab;
        [SerializeField]
        private GameObject impactDangerPrefab;
        [SerializeField]
        private HcoSpawnedData hcoSpawnedData;

        public float MinTimeBetweenBsHit => minTimeBetweenBsHit;
        public int InitialActionsMin => initialActionsMin;
        public int InitialActionsMax => initialActionsMax;
        public int ActionTimerMin => actionTimerMin;
        public int ActionTimerMax => actionTimerMax;
        public int AmountDangerByActionMin => amountDangerByActionMin;
        public int AmountDangerByActionMax => amountDangerByActionMax;
        public HexGabarit DangerGabarit => dangerGabarit;
        public float IncomingDangerTimerMin => incomingDangerTimerMin;
        public float IncomingDangerTimerMax => incomingDangerTimerMax;
        public IncomingDangerViz IncomingDangerPrefab => incomingDangerPrefab;
        public GameObject EnvironmentRepresentationPrefab => environmentRepresentationPrefab;
        public GameObject ImpactDangerPrefab => impactDangerPrefab;
        public HcoSpawnedData HcoSpawnedData => hcoSpawnedData;

        public string I18nNameKey => "cs.environment." + Id;
        public string I18nName => i18n.t(I18nNameKey);
        /// <summary>
        /// The description key extends the name key, for example
        /// "cs.environment.&lt;id&gt;.description".
        /// </summary>
        public string I18nDescriptionKey => I18nNameKey + ".description";

        /// <summary>
        /// The placeholders are filled from the spawned HCO data. The stun duration is the first
        /// modifier's Duration, or "0" when there is no modifier.
        /// </summary>
        public string I18nDescription =>
            i18n.t(I18nDescriptionKey,
            "DAMAGES", HcoSpawnedData.damagesUponEntering.ToString(),
            "STUN_DURATION", HcoSpawnedData.GetFirstModifier() == null ? "0" : HcoSpawnedData.GetFirstModifier().Duration.ToString(),
            "TELEPORT_DISTANCE", HcoSpawnedData.teleportDistance.ToString());
    }
}
