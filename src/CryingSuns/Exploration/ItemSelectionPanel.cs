/*
 * A single reusable panel for "pick one entry" flows: choosing an overflowing battleship item to
 * drop, selling shop items, repairing wrecked squadrons and healing damaged officers. Each Open
 * method sets the title and info texts, clears the selectables container, fills it with freshly
 * instantiated buttons and then shows the panel. Each button's click lambda captures its own item.
 * Hover events from drop and resale buttons drive the shared info popup. Every path that ends a
 * flow goes through CloseSelectablesPanel, which hides the panel, asks the exploration controller
 * to check for overflowing props again and hides the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Space;
using CryingSuns.UI;
using CryingSuns.UITools;
using TMPro;

namespace CryingSuns.Exploration
{
    public class ItemSelectionPanel : MonoBehaviour
    {
        /// <summary>
        /// Told to re-check overflowing battleship props each time the panel closes.
        /// </summary>
        [SerializeField]
        private SystemViewFsmListener explorationController;

        [SerializeField]
        private ExplorationPOIStationResaleButton resaleButtonPrefab;

        [SerializeField]
        private ListItemButtonUI listButtonPrefab;

        [SerializeField]
        private TextMeshProUGUI titleText;

        [SerializeField]
        private TextMeshProUGUI infoText;

        /// <summary>
        /// Parent of every generated button; ResetPanel destroys all of its children.
        /// </summary>
        [SerializeField]
        private Transform selectables;

        [SerializeField]
        private UIGroupManager uiGroupPanel;

        [SerializeField]
        private TextMeshProUGUI warningMessage;

        [SerializeField]
        private UnitInfoPopupUI infoPopup;

        /// <summary>
        /// isOpen tracks the live state; WasOpen records whether the panel was open at the moment
        /// of a remembering Hide.
        /// </summary>
        private bool isOpen = false;

        public bool WasOpen { get; private set; } = false;

        void Start()
        {
            this.isOpen = false;
            this.WasOpen = false;
        }

        public void Hide(bool _rememberOpenState = false)
        {
            // Hide(true) on an open panel sets WasOpen to true, Hide() or hiding an already closed
            // panel sets it to false, and Show always clears it again.
            this.WasOpen = this.isOpen && _rememberOpenState;
            this.isOpen = false;
            this.uiGroupPanel.Hide();
        }

        public void Show() {
            this.WasOpen = false;
            this.isOpen = true;

            uiGroupPanel.Show();
        }

        public void OpenDropPanel(List<IListItem> _itemsList) 
        {
            // The localisation key suffix comes from the battleship's first overflowing prop type,
            // and the same localised name is reused in both the info and warning texts.
            string itemType = i18n.t("cs.exploration.selectablesPanel." + GameState.PlayerState.Battleship.GetFirstOverflowingPropType().Value);

            titleText.text = i18n.t("cs.exploration.selectablesPanel.drop.title");
            infoText.text  = i18n.t("cs.exploration.selectablesPanel.drop.info", "type", itemType);
            warningMessage.text = i18n.t("cs.shop.forcedrop.message", "ITEMS", itemType);
            // Clearing before generating keeps buttons from a previous flow from piling up under
            // selectables.
            ResetPanel();
            GenerateDropList(_itemsList);
            this.Show();
        }


        /// <summary>
        /// Every entry is cast to ShopItem by the foreach, so a list holding anything else throws.
        /// Unlike the Open methods, this neither clears the container nor shows the panel, so it
        /// appends to whatever buttons are already there.
        /// </summary>
        public void GenereateResaleList(List<IListItem> _itemsList, bool _isFromOverflow)
        {
            foreach (ShopItem shopItem in _itemsList)
            {
                ExplorationPOIStationResaleButton button = Instantiate(this.resaleButtonPrefab, selectables);
                // Rebinds the item to the current POI's shop, passing its existing owning shop as
                // the second argument.
                shopItem.SetOwningShop(GameState.PlayerState.CurrentPOI.Shop, shopItem.OwningShop);

                button.AttachTo(shopItem);
                // On click the item is sold and the button is removed. The panel closes only for
                // overflow-driven resales, so the overflow check runs again. A save is scheduled
                // in both cases.
                button.GetComponent<Button>().onClick.AddListener(
                    () => {
                        shopItem.Sell();
                        // The pointer-exit handling runs before the button is destroyed, while
                        // OnUnitButtonClosing is still subscribed.
                        button.OnPointerExit(null);
                        Destroy(button.gameObject);
                        button.OnPointerEntered -= OnUnitButtonHovered;
                        button.OnPointerExited -= OnUnitButtonClosing;
                        if (_isFromOverflow)
                        {
                            CloseSelectablesPanel();
                        }
                        GameState.ScheduleSave();
                    }
                    );
                button.OnPointerEntered += OnUnitButtonHovered;
                button.OnPointerExited += OnUnitButtonClosing;
            }
        }

        /// <summary>
        /// Entries are cast to DroppableItem. A click removes the wrapped prop from the battleship
        /// and always closes the panel, which triggers the overflow check again.
        /// </summary>
        public void GenerateDropList(List<IListItem> _itemsList)
        {
            foreach (DroppableItem listItem in _itemsList)
            {
                ListItemButtonUI button = Instantiate(this.listButtonPrefab, selectables);
                button.AttachTo(listItem);
                button.GetComponent<Button>().onClick.AddListener(
                    () => {
                        GameState.CurrentRunState.PlayerState.Battleship.RemoveItem((IBattleshipProp)listItem.Item);
                        button.OnPointerExit(null);
                        Destroy(button.gameObject);
                        button.OnPointerEntered -= OnUnitButtonHovered;
                        button.OnPointerExited -= OnUnitButtonClosing;
                        CloseSelectablesPanel();
                    }
                    );
                button.OnPointerEntered += OnUnitButtonHovered;
                button.OnPointerExited += OnUnitButtonClosing;
            }
        }

        private void OnUnitButtonHovered(ListItemButtonUI _listItemButton)
        {
            // The list item's payload is cast to IBattleshipProp, and the popup is anchored to the
            // hovered button's rect.
            this.infoPopup.Show((IBattleshipProp)_listItemButton.ListItem.Item, _listItemButton.transform as RectTransform);
        }

        private void OnUnitButtonClosing(ListItemButtonUI _listItemButton)
        {
            if (this.infoPopup != null) {
                this.infoPopup.Hide();
            }
        }

        public void OpenSquadronRepairPanel(ShopItem _squadronRepairItem)
        {
            titleText.text = i18n.t("cs.shop.actions.selectSquadron");
            infoText.text  = i18n.t("cs.exploration.selectablesPanel.selectItem.label");
            ResetPanel();
            GenerateSquadronRepairButtons(_squadronRepairItem);
            this.Show();
        }

        public void OpenOfficerHealPanel(ShopItem _officerHealItem)
        {
            titleText.text = i18n.t("cs.shop.actions.selectOfficer");
            infoText.text  = i18n.t("cs.exploration.selectablesPanel.selectItem.label");
            ResetPanel();
            GenerateOfficerHealButtons(_officerHealItem);
            this.Show();
        }

        private void ResetPanel()
        {
            HierarchyTools.DestroyChildren(selectables);
        }

        /// <summary>
        /// Only wrecked squadrons get a button. Each button is disabled when the player cannot pay
        /// the shared repair item's price, checked once at build time.
        /// </summary>
        private void GenerateSquadronRepairButtons(ShopItem _squadronRepairItem)
        {
            var battleshipState = GameState.PlayerState.Battleship;
            foreach(var squadron in battleshipState.Squadrons)
            {
                if (squadron.Wrecked)
                {
                    ExplorationPOIStationResaleButton button = Instantiate(this.resaleButtonPrefab, selectables);
                    // This per-squadron ShopItem exists only to drive the button's display. The
                    // click still buys through the shared repair item.
                    var shopItem = new ShopItem(squadron, ShopItemType.SquadronRepair, 1);
                    shopItem.SetOwningShop(_squadronRepairItem.OwningShop, _squadronRepairItem.OwningShop);
                    button.AttachTo(shopItem);
                    button.GetComponent<Button>().onClick.AddListener(
                        () => {
                            BuySquadronRepair(squadron, _squadronRepairItem);
                        }
                    );
                    button.GetComponent<Button>().interactable = GameState.PlayerState.CanPayScrap(_squadronRepairItem.Price);
                }
            }
        }

        private void GenerateOfficerHealButtons(ShopItem _officerHealItem)
        {
            foreach(var officer in GameState.PlayerState.Battleship.Officers)
            {
                if (officer.Damaged)
                {
                    ExplorationPOIStationResaleButton button = Instantiate(this.resaleButtonPrefab, selectables);
                    var shopItem = new ShopItem(officer, ShopItemType.OfficerHeal, 1);
                    shopItem.SetOwningShop(_officerHealItem.OwningShop, _officerHealItem.OwningShop);
                    button.AttachTo(shopItem);
                    button.GetComponent<Button>().onClick.AddListener(
                        () => {
                            HealOfficer(officer, _officerHealItem);
                        }
                    );
                    button.GetComponent<Button>().interactable = GameState.PlayerState.CanPayScrap(_officerHealItem.Price);
                }
            }
        }

        private void BuySquadronRepair(SquadronState _squadron, ShopItem _squadronRepair)
        {
            // If TryBuy fails, nothing changes and no save is scheduled.
            if (_squadronRepair.TryBuy(_squadron))
            {
                var battleshipState = GameState.PlayerState.Battleship;
                // The panel closes when the repair item runs out or nothing is left to repair.
                // Otherwise the list is rebuilt, so the repaired squadron disappears and
                // affordability is recomputed against the remaining scrap.
                if (_squadronRepair.IsDepleted || !battleshipState.HasDamagedSquadrons)
                {
                    CloseSelectablesPanel();
                }
                else
                {
                    ResetPanel();
                    GenerateSquadronRepairButtons(_squadronRepair);
                }
                GameState.ScheduleSave();
            }
        }

        /// <summary>
        /// Same flow as BuySquadronRepair, applied to damaged officers and the officer-heal item.
        /// </summary>
        private void HealOfficer(OfficerState _officer, ShopItem _officerHeal)
        {
            if (_officerHeal.TryBuy(_officer))
            {
                var battleshipState = GameState.PlayerState.Battleship;
                if (_officerHeal.IsDepleted || !battleshipState.HasDamagedOfficers)
                {
                    CloseSelectablesPanel();
                }
                else
                {
                    ResetPanel();
                    GenerateOfficerHealButtons(_officerHeal);
                }
                GameState.ScheduleSave();
            }
        }

        public void CloseSelectablesButtonClick()
        {
            CloseSelectablesPanel();
        }

        public void CloseSelectablesPanel()
        {
            this.Hide();
            // This runs after Hide, so the controller sees the panel as closed when it re-checks
            // overflow.
            explorationController.CheckForOverflowingBattleshipProps();
            this.infoPopup.Hide();
        }
    }
}
