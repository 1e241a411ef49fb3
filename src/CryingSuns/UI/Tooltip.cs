using UnityEngine;
using UnityEngine.EventSystems;
using CryingSuns.Tools.Internationalization;
using UnityEngine.Assertions;

namespace CryingSuns.UI
{
    /// <summary>
    /// Forwards pointer enter and exit on this element to the shared TooltipPanel, with either
    /// translation keys or a forced pre-translated text.
    /// </summary>
    public class Tooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {

        /// <summary>
        /// Overrides the tooltip delay as specified below.
        /// -1 for default delay.
        /// </summary>
        [Tooltip ("-1 for default delay")]
        [SerializeField] private float TooltipShowDelayOverridedValue = -1;

        [SerializeField] private string tooltipTranslationKey;
        [SerializeField] private string[] additionalTranslationKeys;

        ///<summary> Preferred anchoring point with screen borders. When Positionning.Default is set, the tooltip is placed with both left and right or up and down anchorings from the mouse pointer.</summary>
        public Positionning preferredPositionning = Positionning.Default;

        private string tooltipForcedText = null;
        /// <summary>
        /// Is this tooltip currently displayed?
        /// </summary>
        private bool tooltipDisplayed = false;

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            this.ShowToolTip();
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            this.HideToolTip();
        }

        public void ShowToolTip()
        {
            if (TooltipPanel.Instance != null)
            {
                // A non-empty forced text always wins over the translation keys.
                if (!string.IsNullOrEmpty(tooltipForcedText))
                {
                    TooltipPanel.Instance.ShowTranslated(tooltipForcedText, preferredPositionning, TooltipShowDelayOverridedValue);
                }
                else
                {
                    TooltipPanel.Instance.Show(tooltipTranslationKey, preferredPositionning, TooltipShowDelayOverridedValue, additionalTranslationKeys);
                }
            }
            else
            {
                Assert.IsTrue(false, "Trying to display a tooltip without a TooltipPanel Monobehaviour in scene");
            }
            // The flag is set even when no panel exists.
            this.tooltipDisplayed = true;
        }

        public void HideToolTip()
        {
            if (TooltipPanel.Instance != null)
            {
                TooltipPanel.Instance.Hide();
            }
            this.tooltipDisplayed = false;
        }


        /// <summary>
        /// Hiding on disable or destroy keeps the shared panel from staying up after its element is
        /// gone.
        /// </summary>
        void OnDestroy()
        {
            this.HideToolTip();
        }

        void OnDisable()
        {
            this.HideToolTip();
        }


        // Start is called before the first frame update
        void Start()
        {
        }

        /// <summary>
        /// Set a pre-translated text to be forced on the panel displayed on mouse enter.
        /// </summary>
        /// <param name="_text"></param>
        public void SetTranslatedText(string _text)
        {
            this.tooltipForcedText = _text;
            // Clearing the keys keeps only one text source active at a time.
            this.tooltipTranslationKey = null;
            this.additionalTranslationKeys = null;
            this.UpdateTooltipIfNeeded();
        }

        /// <summary>
        /// Set texts for the panel displayed on mouse enter.
        /// </summary>
        /// <param name="_key"></param>
        /// <param name="_keys"></param>
        public void SetTranslationKeys( string _key, params string[] _keys )
        {
            this.tooltipTranslationKey = _key;
            this.additionalTranslationKeys = _keys;
            // Clearing the forced text makes the keys take effect, since forced text has priority.
            this.tooltipForcedText = null;
            this.UpdateTooltipIfNeeded();
        }

        /// <summary>
        /// Only pushes new text while this tooltip is shown, so setters can be called freely while
        /// hidden.
        /// </summary>
        public void UpdateTooltipIfNeeded()
        {
            if(tooltipDisplayed)
            {
                if (!string.IsNullOrEmpty(tooltipForcedText))
                {
                    TooltipPanel.Instance.SetTranslatedText(tooltipForcedText);
                }
                else
                {
                    TooltipPanel.Instance.SetTranslationKeys(tooltipTranslationKey, additionalTranslationKeys);
                }
            }
        }

    }
}
