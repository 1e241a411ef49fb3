/*
 * Resolves a dialog localizer id to the concrete dialog to play, preferring the master language
 * configured for translated texts. Every dialog in the localizer is scanned, and the last one
 * whose locale matches wins. Without a match, the entry under the first key is used and a warning
 * is logged. A missing or empty localizer yields null.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Dialogs
{
    [CreateAssetMenu(fileName = "DialogDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Dialog Database")]
    public class DialogDatabase : GenericDatabase<DialogLocalizerDefinition>
    {
        public static DialogDefinition GetRealDialog(string _dialogLocalizerId, Object _source = null)
        {
            SupportedLanguages desiredLang = Configuration.MASTER_LANG_FOR_TRANSLATED_TEXTS;
            DialogDefinition localizedDialog = null;

            var localizer = GameConfig.GetDefinition<DialogLocalizerDefinition>(DatabaseType.Dialogs, _dialogLocalizerId, _source);
            Assert.IsNotNull(localizer, "localizer not found for id " + _dialogLocalizerId);

            if (localizer != null) {
                // The localizer is enumerated as a sequence of its dialog definitions; there is no
                // break, so a later match replaces an earlier one.
                foreach (DialogDefinition d in (System.Collections.Generic.IEnumerable<DialogDefinition>)localizer) {
                    Assert.IsNotNull(d, "Null localised dialog found in dialog " + localizer);
                    if (desiredLang == d.Locale) {
                        localizedDialog = d;
                    }
                }

                //default to the first entry existing
                if (localizedDialog == null) {
                    // Falls back to the dialog stored under the first key, whatever its locale.
                    if (localizer.Keys.Length > 0) {
                        localizedDialog = localizer[localizer.Keys[0]];
                        Debug.LogWarning(string.Format("expected localized dialog with lang {0} was not found in localizer : {1} , switching to random entry {2}", desiredLang,_dialogLocalizerId, localizedDialog.Id));
                    }
                    else {
                        Debug.LogWarning(string.Format("expected localized dialog with lang {0} was not found in localizer : {1}", desiredLang, _dialogLocalizerId));
                    }
                }
            }
            
            return localizedDialog;
        }
    }
}
