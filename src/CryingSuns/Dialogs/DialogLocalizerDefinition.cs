/*
 * Groups the per-language versions of one dialog; GetDialogForLang returns the last entry whose
 * locale matches, or null when none does.
 */
using UnityEngine;

namespace CryingSuns.Dialogs
{
    [CreateAssetMenu(fileName = "DialogLocalizerDefinition.asset", menuName = "Crying Suns/Definitions/Dialog Localizer Definition")]
    public class DialogLocalizerDefinition : GenericDatabase<DialogDefinition>
    {
        public override bool ShouldTestDatabasePresence => true;


        public DialogDefinition GetDialogForLang(SupportedLanguages _lang)
        {
            DialogDefinition localizedDialog = null;
            foreach (DialogDefinition d in this.Entries) {
                if (d.Locale == _lang) {
                    localizedDialog = d;
                }
            }
            return localizedDialog;
        }
    }
}
