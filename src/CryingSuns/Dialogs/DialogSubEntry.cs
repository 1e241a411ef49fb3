/*
 * Smallest unit of dialog text, with typing speed, a pause, immediate display and optional italic
 * or color styling. Its text is resolved per language through the event translation table using
 * fullPathId, and FormattedText wraps it in rich-text tags. The links to the parent entry, the
 * next sibling and the position are runtime-only. They are set by DialogDefinition or by
 * DialogEntry.PrepareForRuntime.
 */
using UnityEngine;
using UnityEngine.Assertions;
using CryingSuns.Tools;

namespace CryingSuns.Dialogs
{
    [System.Serializable]
    public class DialogSubEntry : IDialogElement, IDefinitionSubItem
    {
        const int MAX_CHARACTERS_PER_ENTRY = 150;

        [System.NonSerialized]
        public DialogEntry parentEntry;
        [System.NonSerialized]
        public DialogSubEntry nextSubEntry; // filled on definition enable
        [System.NonSerialized]
        public string fullPathId;
        [System.NonSerialized]
        public int siblingIndex;

        [HideInInspector]
        public string name;     // serialize for unity debug

        [SerializeField]
        [Multiline]
        protected string text;

        [SerializeField]
        bool displayImmediately;
        
        [SerializeField]
        float speedMultiplier = 1f;
        public float SpeedMultiplier => speedMultiplier;
        public bool DisplayImmediately => displayImmediately;

        [SerializeField]
        float pauseAfter;
        public float PauseAfter => pauseAfter;

        public DialogSubEntry(string _text, DialogEntry _parentEntry)
        {
            text = _text;
            parentEntry = _parentEntry;
        }

        #region Text style and color

        [SerializeField]
        bool italic;
        public bool Italic => italic;

        [SerializeField]
        bool colorized;
        public bool Colorized => colorized;

        [SerializeField]
        Color color = Color.white;
        public Color Color => color;

        public string OriginaEnText => text;

        public string RawText => LocalizedRawText();

        /// <summary>
        /// English, test-tagged dialogs and pieces made by PrepareForRuntime use the stored text.
        /// Otherwise a missing key trips the assertion, and a null translation falls back to the
        /// stored text.
        /// </summary>
        public string LocalizedRawText()
        {
            bool hasParentEntry = this.parentEntry != null && this.parentEntry.parentDefinition != null;
            bool isTestEvent = hasParentEntry ? this.parentEntry.parentDefinition.HasTestTag : false;

            if ((GameConfig.Configuration.EventsI18n.LanguageKey == SupportedLanguages.EN.ToString()) || isTestEvent) {
                return this.OriginaEnText;
            }

            if(fullPathId == DialogEntry.PREPARED_SUB_ENTRY_ID) {
                return this.text;
            }

            Assert.IsTrue(GameConfig.Configuration.EventsI18n.HasTranslation(fullPathId),
                "translation value for event dialog subentry should not be missing : " +
                fullPathId + " Language:" + GameConfig.Configuration.EventsI18n.LanguageKey);
            string localizedText = GameConfig.Configuration.EventsI18n.translate(fullPathId);
            if (localizedText == null) {
                localizedText = this.text;
            }
            return localizedText;
        }

        /// <summary>
        /// Italic is applied first, so the color tag wraps it: an italic red sub-entry gives
        /// "&lt;color=#FF0000&gt;&lt;i&gt;text&lt;/i&gt;&lt;/color&gt;", with the hex carrying no
        /// alpha.
        /// </summary>
        public string FormattedText {
            get {
                string concat = RawText;
                if (italic) {
                    concat = string.Format("<i>{0}</i>", concat);
                }

                if (colorized) {
                    concat = string.Format("<color=#{0}>{1}</color>", ColorUtility.ToHtmlStringRGB(color), concat);
                }

                return concat;
            }
        }

        /// <summary>
        /// A null color clears colorized but leaves the previous color value stored.
        /// </summary>
        public void SetStyle(bool _italic, Color? _color)
        {
            italic = _italic;
            colorized = _color != null;
            if (colorized) {
                color = _color.Value;
            }
        }

        public override string ToString()
        {
            return text;
        }

        #endregion
    }
}
