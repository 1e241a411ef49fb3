using CryingSuns.UI;

namespace CryingSuns.Fight
{
    public partial class DeployableCandidateUI
    {
        /// <summary>
        /// The tooltip names the candidate shown, and is off while the slot is empty.
        /// </summary>
        private void UpdateTooltipKeys()
        {
            Tooltip tooltip = Tooltip;
            if (tooltip == null)
            {
                return;
            }

            // A candidate without an i18n definition disables the tooltip, the same as an empty
            // slot.
            IDefinitionI18n definition = DeployCandidate != null ? DeployCandidate.DeployableGenericState.GetGenericDefinition() as IDefinitionI18n : null;
            tooltip.enabled = definition != null;
            if (definition != null)
            {
                tooltip.SetTranslatedText(definition.I18nName);
            }
        }
    }
}
