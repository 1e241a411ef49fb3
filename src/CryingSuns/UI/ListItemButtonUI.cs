/*
 * Provides a generic list button that displays any IListItem and reports hover and click through
 * UnityAction fields. Also provides DroppableItem, which adapts a battleship prop to IListItem.
 * The attachable base's init, refresh and reset hooks all redraw the button from the attached
 * item. Subclasses decide clickability by overriding IsActive. That choice drives the Button's
 * interactable flag, the cursor shown on hover, press and release, and whether a click plays the
 * validate sound or the refused sound.
 */
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine;
using CryingSuns.Tools;
using UnityEngine.Events;
using UnityEngine.UI;
using CryingSuns.Fight;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools.Audio;

namespace CryingSuns.UI
{
    public class DroppableItem : IListItem
    {
        GenericDefinitionWithIcon definition;
        public GenericDefinitionWithIcon Definition => definition;
        
        object item;
        public object Item => item;

        public DroppableItem(object _item)
        {
            item = _item;
            // The cast throws if the item is not an IBattleshipProp, while the as-cast leaves
            // definition null when the definition does not carry an icon.
            definition = ((IBattleshipProp) item).GetGenericDefinition() as GenericDefinitionWithIcon;
        }

        public Sprite Icon
        {
            get
            {
                 // Officers show their ability's icon rather than the definition's own icon.
                 if (Definition is OfficerDefinition)
                        return ((OfficerDefinition) Definition).OfficerAbillity.GetIcon();
                    return Definition.Icon;
            }
        }

        public string Info => "";

        public string Label => ((IDefinitionI18n)Definition).I18nName;

        public string SubInfo => "";
    }

    public class ListItemButtonUI : AbstractAttachable<IListItem>,
        IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        // PROPERTIES
        [SerializeField] protected TextMeshProUGUI labelText;
        [SerializeField] protected TextMeshProUGUI infoText;
        [SerializeField] protected TextMeshProUGUI subText;
        [SerializeField] protected GameObject scrap;
        [SerializeField] protected Image icon;

        public IListItem ListItem => attachedObject;

        // EVENTS
        public UnityAction<ListItemButtonUI> OnPointerEntered;
        public UnityAction<ListItemButtonUI> OnPointerExited;
        public UnityAction<ListItemButtonUI> OnPointerClicked;

        bool wasActive;

        private CursorsConfiguration CursorsConfig => GameConfig.Configuration.CursorsConfiguration;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Listeners are notified whether or not the button is active.
            if (OnPointerEntered != null) OnPointerEntered(this);
            
            if (IsActive())
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Toggle_Gen);
                MouseFeedback.Instance.SetCursor(CursorsConfig.ClickableCursor);
            }
            else
            {
                MouseFeedback.Instance.SetCursor(CursorsConfig.UnclickableCursor);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (OnPointerExited != null) OnPointerExited(this);
            MouseFeedback.Instance.ResetAll();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (OnPointerClicked != null) OnPointerClicked(this);

            // Uses the state captured at press time, so a button that changes state between press
            // and release still gets the sound matching what the user pressed.
            if (wasActive)
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Validate_Gen);
                MouseFeedback.Instance.ResetAll();
            }
            else
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Action_Impossible_Gen);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (IsActive())
                MouseFeedback.Instance.SetCursor(CursorsConfig.ClickedCursor);
            else
                MouseFeedback.Instance.SetCursor(CursorsConfig.UnclickableCursor);

            // Stored for OnPointerClick, which the event system sends after the release.
            wasActive = IsActive();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if(IsActive())
                MouseFeedback.Instance.SetCursor(CursorsConfig.ClickableCursor);
            else
                MouseFeedback.Instance.SetCursor(CursorsConfig.UnclickableCursor);
        }

        public virtual void UpdateButtonAppearance()
        {
            // Each widget reference is optional, so prefabs can omit any text, icon or scrap
            // object; scrap is always hidden here.
            if (ListItem != null)
            {
                if (labelText != null)
                    labelText.text = ListItem.Label;
                if (infoText != null)
                    infoText.text = ListItem.Info;
                if (subText != null)
                    subText.text = ListItem.SubInfo;
                if (icon != null)
                    icon.sprite = ListItem.Icon;
                if (scrap != null)
                    scrap.SetActive(false);
                if (GetComponent<Button>() != null)
                    GetComponent<Button>().interactable = IsActive();
            }
        }

        /// <summary>
        /// The base implementation always allows clicking; override it to lock the button and
        /// switch it to the unclickable cursor and refused sound.
        /// </summary>
        public virtual bool IsActive()
        {
            return true;
        }

        protected override void _Init()
        {
            UpdateButtonAppearance();
        }

        protected override void _Refresh()
        {
            UpdateButtonAppearance();
        }

        protected override void _Reset()
        {
            UpdateButtonAppearance();
            // Notifies exit listeners on reset, so anything tied to this button's hover is
            // released even if the pointer never left.
            if (OnPointerExited != null) OnPointerExited(this);
        }
    }
}
