/*
 * Handles one feedback column of the outcome summary. Items are added as instances of one of two
 * prefabs: resources and hull changes go into a horizontal row, other items into a vertical list.
 * Hovering an item shows a translated tooltip. Clean destroys the item instances under both
 * holders. AdjustHeightToContent measures the column from prefab sizes, resizes it, and returns
 * the height, or zero when it is empty and hidden. The owner calls Clean, then AddOutcomeItem for
 * each item, then AdjustHeightToContent.
 */
using UnityEngine;
using CryingSuns.Tools;
using CryingSuns.UI;
using CryingSuns.Tools.Internationalization;

namespace CryingSuns.Outcomes
{
    public class OutcomeSummaryPanelUI : MonoBehaviour
    {
        [SerializeField] private Transform resourcesItemsHolder;
        [SerializeField] private Transform objectsItemsHolder;

        [SerializeField] private OutcomeItemUI resourceItemPrefab;
        [SerializeField] private OutcomeItemUI objectItemPrefab;

        /// <summary>
        /// These are refreshed on each AdjustHeightToContent call and only used to count entries.
        /// </summary>
        private OutcomeItemUI[] resourceOutcomeItems;
        private OutcomeItemUI[] objectsOutcomeItems;

        private RectTransform RectTransform => (this.transform as RectTransform);

        public void AddOutcomeItem(OutcomeItem _outcomeItem, OutcomeFeedbackType _feedbackType)
        {
            // Hull changes are laid out and labelled like resources, with a numeric label rather
            // than a name.
            bool isResource = _outcomeItem.type.IsResource() || _outcomeItem.type == OutcomeItemType.HullChange;

            OutcomeItemUI newOutcomeItemUI;
            if (isResource)
            {
                newOutcomeItemUI = Instantiate(resourceItemPrefab, resourcesItemsHolder);
                // The instance name aids inspection in the hierarchy, e.g. "HullChange -2" for a
                // resource and the item id for other items.
                newOutcomeItemUI.name = _outcomeItem.type + " " + _outcomeItem.amount;
            }
            else
            {
                newOutcomeItemUI = Instantiate(objectItemPrefab, objectsItemsHolder);
                newOutcomeItemUI.name = _outcomeItem.type + " " + _outcomeItem.id;
            }

            newOutcomeItemUI.Init(_outcomeItem, _feedbackType, isResource);
            // The hover handler is attached per instance; it goes away with the instance when
            // Clean destroys it.
            newOutcomeItemUI.OnHoveredChanged += OnOutcomeItemUIHoveredChangedCb;
        }

        private void OnOutcomeItemUIHoveredChangedCb(IHoverable _hoverable)
        {
            if (_hoverable.Hovered)
            {
                OutcomeItemUI itemUI = _hoverable as OutcomeItemUI;
                // Any amount that is not positive, including zero, uses the "minus" description,
                // e.g. "outcome.description.HullChange.minus".
                string key = (itemUI.OutcomeItem.amount > 0) ? "plus" : "minus";
                string outcomeDescriptionKey = "outcome.description." + itemUI.OutcomeItem.type + "." + key;
                // A missing translation leaves the tooltip as the item name alone.
                string outcomeDescription = (i18n.HasT(outcomeDescriptionKey)) ? " : " + i18n.t(outcomeDescriptionKey) : "";
                // The name is requested with feedback type None for the tooltip, not with the
                // item's own category.
                string tooltipText = itemUI.OutcomeItem.ItemName(OutcomeFeedbackType.None) + outcomeDescription;

                TooltipPanel.Instance.ShowTranslated(tooltipText, Positionning.TopCenter);
            }
            else
            {
                TooltipPanel.Instance.Hide();
            }
        }

        public void Clean()
        {
            resourcesItemsHolder.DestroyChildren();
            objectsItemsHolder.DestroyChildren();
        }

        public float AdjustHeightToContent()
        {
            resourceOutcomeItems = resourcesItemsHolder.GetComponentsInChildren<OutcomeItemUI>();
            objectsOutcomeItems = objectsItemsHolder.GetComponentsInChildren<OutcomeItemUI>();

            float panelHeight = 0;

            bool objectItemsExist = objectsOutcomeItems.Length > 0;
            bool resourceItemExist = resourceOutcomeItems.Length > 0;

            bool needPanel = (objectItemsExist || resourceItemExist);
            // An empty column deactivates itself and returns zero, which the owner uses to hide
            // its holder.
            this.gameObject.SetActive(needPanel);

            if (needPanel)
            {
                resourcesItemsHolder.gameObject.SetActive(resourceItemExist);
                objectsItemsHolder.gameObject.SetActive(objectItemsExist);

                float holderMargin = 4;
                float lineMargin = 4;

                float resourceHeight = 0;
                float objectHeight = 0;
                float maxWidth = 0;

                if (resourceItemExist)
                {
                    // Resources occupy a single row, so their height is one prefab height whatever
                    // the item count.
                    resourceHeight = resourceItemPrefab.GetComponent<RectTransform>().sizeDelta.y;
                    int itemCount = resourceOutcomeItems.Length;

                    //Those component are one next to another, thus we scale the width with the item count
                    float globalComponentWidth = resourceItemPrefab.GetComponent<RectTransform>().sizeDelta.x * itemCount;
                    float totalMarginWidth = (itemCount - 1) * lineMargin;
                    maxWidth = globalComponentWidth + totalMarginWidth;
                }

                if (objectItemsExist)
                {
                    int itemCount = objectsOutcomeItems.Length;
                    // Example: a prefab 30 high with 3 items gives 90 + 8 = 98.
                    objectHeight = (objectItemPrefab.GetComponent<RectTransform>().sizeDelta.y * itemCount) + (lineMargin * (itemCount - 1)); //Those component are one on top of another, thus we scale the height with the line count
                    maxWidth = Mathf.Max(maxWidth, objectItemPrefab.GetComponent<RectTransform>().sizeDelta.x);
                }

                // Example: a resource row of 40 and objects of 98 give 40 + 98 + 8 = 146.
                panelHeight = resourceHeight + objectHeight + holderMargin * 2;
                RectTransform.sizeDelta = RectTransform.sizeDelta.EWithY(panelHeight); ;
            }
            return panelHeight;
        }
    }
}
