/*
 * Displays one entry of an outcome summary as an icon plus a label, both tinted by a feedback
 * category. There are two Init overloads. One takes a ready-made label, sprite and item type. The
 * other takes an OutcomeItem, hides the icon when the type has none, and shows either a number
 * (resources) or the item name. Both overloads build the tooltip key from the item type. The
 * context-menu methods let the tint be previewed from the editor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using CryingSuns.Tools;
using CryingSuns.UI;
using CryingSuns.Tools.Internationalization;

namespace CryingSuns.Outcomes
{
    public class OutcomeItemUI : HoverableBehaviour
    {
        [SerializeField] private Image outcomeIcon;
        [SerializeField] private TextMeshProUGUI mainLabel;

        /// <summary>
        /// Only the OutcomeItem overload of Init assigns this, so hover handlers that read it
        /// depend on items built that way.
        /// </summary>
        public OutcomeItem OutcomeItem { get; private set; }
        public string I18NHoverDescriptionKey { get; private set; } // This is used by TooltipPanel to display a i18n text on hover

        private Sprite DefaultSquadrnoIcon => GameConfig.ProdDefinitions.Prefabs.GetGameObject("BS_Room_Squadrons").GetComponent<Image>().sprite;

        /// <summary>
        /// This overload sets no tint, so icon and label keep the colors they already had.
        /// </summary>
        public void Init(string _label, Sprite _iconSprite, OutcomeItemType _type)
        {
            mainLabel.text = _label;
            outcomeIcon.sprite = _iconSprite;

            // The enum name is appended, e.g. OutcomeItemType.HullChange gives
            // "event.choice.require.HullChange".
            I18NHoverDescriptionKey = "event.choice.require." + _type; //What type of thing will be displayed on the tooltip
        }

        public void Init(OutcomeItem _item, OutcomeFeedbackType _feedbackType, bool _isResource, bool absolute = false)
        {
            OutcomeItem = _item;
            I18NHoverDescriptionKey = "event.choice.require." + _item.type; //What type of thing will be displayed on the tooltip (must be one of the ids of OutcomeItemType).

            if (OutcomeItem.type.HasIcon())
            {
                outcomeIcon.sprite = OutcomeItem.GetIcon();
            }
            else
            {
                // Types without an icon hide the icon object instead of showing an empty image.
                outcomeIcon.gameObject.SetActive(false);
            }

            if (_isResource)
            {
                // With absolute set the sign is dropped, e.g. an amount of -3 shows "3"; otherwise
                // AmountToString formats the value.
                mainLabel.text = (absolute) ? Mathf.Abs(OutcomeItem.amount).ToString() : OutcomeItem.AmountToString();
            }
            else
            {
                // Rich text is enabled before the name is assigned so any tags in the string
                // returned by ItemName are rendered rather than shown literally.
                mainLabel.richText = true;
                mainLabel.text = OutcomeItem.ItemName(_feedbackType);
            }
            // The tint is applied last and covers both icon and label, even when the icon object
            // is hidden.
            SetOutcomeFeedbackType(_feedbackType);
        }

        public void SetOutcomeFeedbackType(OutcomeFeedbackType _type)
        {
            Color feedbackTypeColor = _type.ToColor();

            outcomeIcon.color = feedbackTypeColor;
            mainLabel.color = feedbackTypeColor;
        }

        /// <summary>
        /// Editor-only previews of the three tints, callable from the component's context menu.
        /// </summary>
        [ContextMenu("Set As Earning")]
        private void SetAsPositive()
        {
            SetOutcomeFeedbackType(OutcomeFeedbackType.Positive);
        }

        [ContextMenu("Set As Loss")]
        private void SetAsNegative()
        {
            SetOutcomeFeedbackType(OutcomeFeedbackType.Negative);
        }

        [ContextMenu("Set As Warning")]
        private void SetAsWarning()
        {
            SetOutcomeFeedbackType(OutcomeFeedbackType.Warning);
        }
    }
}
