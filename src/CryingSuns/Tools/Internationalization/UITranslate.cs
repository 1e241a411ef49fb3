/*
 * Puts translated text into a TextMeshPro or legacy UI Text component on the same GameObject,
 * using a key and optional name/value pairs set in the inspector or at runtime. Start translates
 * once if enabled, and UpdateKey, UpdateWithValues and Refresh store new inputs and translate
 * again. In plural mode, the stored count picks the plural key and fills the {{COUNT}}
 * placeholder.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace CryingSuns.Tools.Internationalization
{
    public class UITranslate : MonoBehaviour
    {
        [SerializeField] private string translationKey;
        [SerializeField] private bool handlePlural = false;
        [SerializeField] private int count;
        [SerializeField] private bool translateAtStart = true;
        /// <summary>
        /// Alternating name and value entries, passed to i18n as placeholder replacements.
        /// </summary>
        [SerializeField] private string[] keyValuePairs;

        public string FullTranslationKey
        {
            get { return translationKey; }
        }

        
        void Start()
        {
            if (translateAtStart)
                ReplaceTextWithTranslation();
        }
        
        /// <summary>
        /// Update UITranslate translation key
        /// </summary>
        /// <param name="_key"></param>
        public void UpdateKey(string _key)
        {
            translationKey = _key;
            Refresh();
        }
        
        /// <summary>
        /// Set current text with these translations
        /// </summary>
        /// <param name="_keyValuePairs"></param>
        public void UpdateWithValues(params string[] _keyValuePairs)
        {
            keyValuePairs = _keyValuePairs;
            Refresh();
        }

        public void Clear()
        {
            // An empty key shows empty text without any lookup.
            UpdateKey("");
        }
        
        public void Refresh(int? _count = null)
        {
            if (handlePlural)
            {
                // A count passed while plural handling is off is ignored.
                if (_count != null)
                {
                    count = (int) _count;
                }
            }

            ReplaceTextWithTranslation();
        }
        
        private void ReplaceTextWithTranslation()
        {
            string translatedText;
            if (string.IsNullOrEmpty(translationKey))
            {
                translatedText = "";
            }
            else if (handlePlural)
            {
                // "COUNT" is the amount name: i18n appends .$none, .$one or .$plural to the key
                // and replaces {{COUNT}} with the count.
                translatedText = i18n.t(translationKey, "COUNT", count, keyValuePairs);
            }
            else
            {
                // The key is checked first, so a missing key shows empty text instead of the "MT:"
                // fallback from i18n.
                if (i18n.HasT(translationKey))
                {
                    translatedText = i18n.t(translationKey, keyValuePairs);
                }
                else
                {
                    translatedText = "";
                    Assert.IsTrue(false, "UITranslate: Translation key not found " + translationKey + " on " + gameObject.transform.EFullPathTo() + " in LP: " + i18n.Instance.LanguageKey);
                    Debug.Log(gameObject, gameObject);
                }
            }
            
            // TMP_Text takes precedence, and if neither component exists nothing is written.
            TMP_Text tmproText = GetComponent<TMP_Text>();
            if (tmproText != null)
            {
                tmproText.text = translatedText;
            }
            else
            {
                UnityEngine.UI.Text textComponent = GetComponent<UnityEngine.UI.Text>();
                if (textComponent != null)
                {
                    textComponent.text = translatedText;
                }
            }
        }
    }
}
