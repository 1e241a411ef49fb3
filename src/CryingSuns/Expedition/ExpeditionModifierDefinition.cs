/*
 * Asset describing one expedition modifier: its type, which ExpeditionModel uses to file a key as
 * an artefact or a predicament, an outcome tag filter that becomes the reward filter of an
 * artefact situation, and the saynete types it allows. Its localized name comes from a key built
 * from the definition id.
 */
namespace CryingSuns.Expedition
{
    using Tools;
    using Tools.Internationalization;
    using UnityEngine;

    [CreateAssetMenu(fileName = "defaultExpeditionModifier", menuName = "Crying Suns/Definitions/Expedition modifier")]
    public class ExpeditionModifierDefinition : GenericDefinition, IDefinitionI18n
    {
        public const string PREDICAMENT_TAG_VALUE = "predicament";
        public const string ARTEFACT_TAG_VALUE = "artefact";
        public const string FIELD_TAG_VALUE = "field";

        [SerializeField]
        ExpeditionModifierType expeditionModifierType;

        [SerializeField]
        [TagFilter(DatabaseType.Outcomes)]
        string artefactRewardFilter;

        [SerializeField]
        ExpeditionFieldModifierType ExpeditionFieldModifierType;

        [SerializeField]
        SayneteType[] eligibleSayneteTypes;

        public ExpeditionModifierType ExpeditionModifierType { get { return expeditionModifierType; } }
        public string ArtefactRewardFilter { get { return artefactRewardFilter; } }

        public string I18nNameKey { get { return "expedition.modifier." + Id; } }
        public string I18nName { get { return i18n.t(I18nNameKey); } }
        public SayneteType[] EligibleSayneteTypes { get { return eligibleSayneteTypes; } }


        /// <summary>
        /// The modifier type keeps its serialized value; only id, tags and filter are set here.
        /// </summary>
        public void Init(string _id, TagsList _tags, string _artefactFilter = null)
        {
            base.Init(_id, _tags);
            this.artefactRewardFilter = _artefactFilter;
        }
    }
}
