/*
 * Cycles four sample texts of growing length through the assigned DialogViews so their sizing can
 * be inspected. Start shows the first text, and each NextText call advances, wrapping to the first
 * after the last. Each text is passed as both raw and formatted text with all characters
 * displayed.
 */
using UnityEngine;

namespace CryingSuns.Dialogs
{
    public class DynamicDialogViewTest : MonoBehaviour
    {
        private static string[] texts = new string[]
        {
            "Un texte court",
            "Un texte plus long sur deux lignes",
            "Un texte beaucoup plus long sur trois lignes au moins",
            "Un texte très très long pour bien voir que le texte est bloqué à sa largeur maximale et qu'on rajoute des lignes si nécessaires"
        };
        [SerializeField] DialogView[] views;

        /// <summary>
        /// Starts at −1 so the first NextText lands on index 0.
        /// </summary>
        private int currentText = -1;

        void Start ()
        {
            NextText ();
        }

        public void NextText ()
        {
            currentText++;
            if ( currentText >= texts.Length )
                currentText = 0;

            var text = texts[currentText];
            DialogModelTextInfo info = default( DialogModelTextInfo );
            info.rawText = text;
            info.formattedText = text;
            info.displayedCharactersCount = text.Length;

            foreach ( var v in views )
                v.SetText ( info );
        }

    }
}
