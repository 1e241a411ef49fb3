/*
 * Drives an in-game shop window: Init takes a Shop and builds one clickable ShopItemUI per
 * available item, sorted into holders by item type, and shows only the holders that the shop's
 * Type string enables. Buying goes through TryBuy, which first checks whether the battleship's
 * list for that unit kind would overflow and shows a warning instead. Sold-out unit buttons,
 * repaired squadrons and healed officers are animated away by tracked DOTween sequences. A sell
 * mode, reached through the toggles or forced by Init, lists resalable items, and while any
 * battleship list overflows the close button stays disabled. The panel is shown and hidden through
 * the UIGroupManager on the same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CryingSuns;
using CryingSuns.Tools;
using UnityEngine.Assertions;
using CryingSuns.UITools;
using System.Collections.Generic;
using CryingSuns.PlayerStatus;
using CryingSuns.UI;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Exploration;
using DG.Tweening;
using CryingSuns.Fight;
using UnityEngine.Events;
using CryingSuns.Navigation;

namespace CryingSuns.Exploration
{
    public class ShopUI : MonoBehaviour
    {        
       
        /// <summary>
        /// Container widths in UI units: the narrower one is for the ArmyDepot buy view, the wider
        /// one for every other shop and for any shop in sell mode.
        /// </summary>
        private const int TWO_COL_WIDTH = 532;
        private const int THREE_COL_WIDTH = 790;

        /// <summary>
        /// Used both for each fade and for the container resize in OpenSellingPanel and
        /// OpenBuyingPanel. Fade-out runs from 0 to 0.15 s and resize and fade-in from 0.15 to 0.30
        /// s, so a toggle takes 0.30 s in all.
        /// </summary>
        private const float FADE_DURATION = 0.15f;


        [SerializeField]
        private ShopItemUI shopItemPrefab;

        [SerializeField]
        private ShopItemUI repairHealShopItemPrefab;

        [SerializeField]
        private ShopItemUI sellShopItemPrefab;

        [SerializeField]
        private CanvasGroup warningMessage;

        [SerializeField]
        private TextMeshProUGUI warningMessageText;

        [SerializeField]
        private GenericButton closeShopButton;

        [SerializeField]
        private GameObject forceSellPanel;

        [SerializeField]
        private TextMeshProUGUI forceSellPanelText;

        /// <summary>
        /// Parallel to shouldBuyElementsBeActive: index i of both arrays refers to the same canvas
        /// group, so their order and length must stay in step.
        /// </summary>
        [SerializeField]
        private CanvasGroup[] buyElements;

        [SerializeField]
        private CanvasGroup[] sellElements;

        [SerializeField]
        private RectTransform shopContainer;

        [SerializeField]
        private Toggle buyButton;

        [SerializeField]
        private Toggle sellButton;

        [SerializeField]
        private Transform buyableHolder;

        [SerializeField]
        private Transform ressourcesItemHolder;

        [SerializeField]
        private Transform squadronItemHolder;

        [SerializeField]
        private Transform weaponsItemHolder;

        [SerializeField]
        private Transform officerItemHolder;

        /// <summary>
        /// The section that is shown or hidden for the shop type. Repair buttons themselves are
        /// created in repairItemHolderList below, which is emptied completely on each rebuild.
        /// </summary>
        [SerializeField]
        private Transform repairItemHolder;

        [SerializeField]
        private GameObject repairItemHolderEmpty;

        [SerializeField]
        private Transform repairItemHolderList;

        /// <summary>
        /// Both the section and the parent of the heal buttons. Because of this, every clear of it
        /// passes 3 to DestroyChildren, and ClearBuyContainers and GenerateOfficerHealButtons must
        /// keep that argument equal.
        /// </summary>
        [SerializeField]
        private Transform healItemHolder;

        [SerializeField]
        private GameObject healItemHolderEmpty;

        [SerializeField]
        private Transform auxSystemsItemHolder;

        [SerializeField]
        private Transform hullItemHolder;

        [SerializeField]
        private Transform squadronSellItemHolder;

        /// <summary>
        /// The first child of each of these title backgrounds acts as the overflow marker that
        /// RefreshForceSell switches on for the overflowing category.
        /// </summary>
        [SerializeField]
        private Image squadronSellItemHolderTitleBackground;

        [SerializeField]
        private Transform weaponsSellItemHolder;

        [SerializeField]
        private Image weaponsSellItemHolderTitleBackground;

        [SerializeField]
        private Transform officerSellItemHolder;

        [SerializeField]
        private Image officerSellItemHolderTitleBackground;

        [SerializeField]
        private Transform auxSystemsSellItemHolder;

        [SerializeField]
        private Image auxSystemsSellItemHolderBackground;

        [SerializeField]
        private ShopPreviewUI shopPreview;

        [SerializeField]
        private TextMeshProUGUI repairCount;

        [SerializeField]
        private TextMeshProUGUI healCount;

        [SerializeField]
        private GameObject shopArmyIcon;

        [SerializeField]
        private GameObject shopMercenaryIcon;

        [SerializeField]
        private GameObject shopShipyardIcon;

        [SerializeField]
        private GameObject suspiciousWarning;

        [Header("HoverPanels")]        
        [SerializeField]
        private UIGroupManager itemInfo;

        [SerializeField]
        private OfficerInfoUI officerInfoUI;

        [SerializeField]
        private SquadronInfoUI squadronInfoUI;
            
        [SerializeField]
        private WeaponInfoUI weaponInfoUI;

        [SerializeField]
        private AuxiliarySystemInfoUI auxiliarySystemInfoUI;

        [SerializeField]
        private GameObject defaultInfoUI;

        [SerializeField]
        private TextMeshProUGUI defaultInfoUITitle;

        [SerializeField]
        private TextMeshProUGUI defaultInfoUIDescription;

        /// <summary>
        /// Set by Init and read by nearly every other method, so Init must run before Toggle,
        /// OpenSellingPanel or any button callback.
        /// </summary>
        private Shop shop;
        

        /// <summary>
        /// Chooses the container width from the shop type and the current mode. For example, an
        /// ArmyDepot in buy mode gives 532, and the same shop in sell mode gives 790. An unknown
        /// type fails the assertion and keeps the 790 default.
        /// </summary>
        private float CurrentSize
        {
            get
            {
                float _size = THREE_COL_WIDTH;

                switch (shop.Type)
                {
                    case "ArmyDepot":
                        _size = TWO_COL_WIDTH;
                        break;
                    case "SlavePost":
                    case "Mecano":
                    case "SectorEntranceShop":
                        _size = THREE_COL_WIDTH;
                        break;
                    default:
                        Assert.IsTrue(false, "Don't know this shop " + shop.Type);
                        break;
                }

                // Sell mode overrides the per-type width, because the sell view always uses three
                // columns.
                if (isInSellingState)
                {
                    _size = THREE_COL_WIDTH;
                }

                return _size;
            }
        }

        /// <summary>
        /// Combines the width from CurrentSize with the container size read on first access, using
        /// EWithX. The cached value is taken only once, so later resizes never feed back into it.
        /// </summary>
        private Vector2 CurrentSizeDelta
        {
            get
            {
                // The flag is needed because Vector2 is a struct and has no null to test. Without
                // the flag, a legitimately zero size would be re-read every time.
                if (!initialSizeDeltaInitialized)
                {
                    initialSizeDelta = shopContainer.sizeDelta;
                    initialSizeDeltaInitialized = true;
                }

                return initialSizeDelta.EWithX(CurrentSize);
            }
        }

        private SystemViewController SystemViewController { get; set; }

        private Vector2 initialSizeDelta;
        private bool initialSizeDeltaInitialized;
        private bool isInSellingState;
        private Sequence toggleSequence;
        /// <summary>
        /// Snapshot of which buy elements the current shop type shows. The buy/sell toggle
        /// animations use it to fade back only those elements and to skip the ones this shop hides.
        /// </summary>
        private bool[] shouldBuyElementsBeActive;

        /// <summary>
        /// The call order matters. Reset clears the previous shop's buttons and state. The
        /// forced-sell flag is then set before RefreshSpecificShop, so the width it applies is
        /// already the three-column one. The buy list is built next, and only then are the sell
        /// toggles flipped and the sell panel animated open.
        /// </summary>
        public void Init(Shop _shopDefinition, SystemViewController _systemViewController, bool _forceSell = false)
        {
            this.shop = _shopDefinition;
            SystemViewController = _systemViewController;

            shopPreview.Init(this.shop);

            // Reallocated on each Init so the array length always matches buyElements.
            // RefreshSpecificShop fills it.
            shouldBuyElementsBeActive = new bool[buyElements.Length];
            if (GameState.CurrentRunState.PlayerState.CurrentSystem.AlertLevel == NavigationAlertLevel.Suspicious)
            {
                suspiciousWarning.SetActive(true);
            }
            else
            {
                suspiciousWarning.SetActive(false);
            }

            // Reset also unsubscribes the officer-hover handler, so the subscription at the end of
            // Init never stacks up when Init is called again for another shop.
            Reset();

            if (_forceSell)
            {
                isInSellingState = true;
            }

            RefreshSpecificShop();

            RefreshItemList();
            // Forces the layout to be computed now, so the container has its final size before any
            // animation reads or tweens it.
            LayoutRebuilder.ForceRebuildLayoutImmediate(shopContainer);

            if (_forceSell)
            {
                buyButton.isOn = false;
                sellButton.isOn = true;

                // Both branches refresh the overflow state. Only the forced path also opens the
                // sell panel, passing true.
                RefreshForceSell();
                OpenSellingPanel(_forceSell);
            }
            else
            {
                RefreshForceSell();
            }

            CommandCenterController.Instance.OnOfficerHovered += OnOfficerHoveredCb;
        }
        
        /// <summary>
        /// Puts the window back in buy mode. All buy elements are shown at full alpha and all sell
        /// elements hidden at zero alpha. Only the resources holder and buyableHolder stay enabled,
        /// so RefreshSpecificShop can then turn on just the holders the shop type needs.
        /// </summary>
        private void Reset()
        {            
            isInSellingState = false;

            buyButton.isOn = true;
            sellButton.isOn = false;

            foreach (var buyElement in buyElements)
            {
                buyElement.gameObject.SetActive(true);
                buyElement.alpha = 1f;
            }

            ressourcesItemHolder.gameObject.SetActive(true);
            squadronItemHolder.gameObject.SetActive(false);
            weaponsItemHolder.gameObject.SetActive(false);
            officerItemHolder.gameObject.SetActive(false);
            repairItemHolder.gameObject.SetActive(false);
            healItemHolder.gameObject.SetActive(false);
            auxSystemsItemHolder.gameObject.SetActive(false);
            hullItemHolder.gameObject.SetActive(false);
            buyableHolder.gameObject.SetActive(true);
            // Clears the previous shop's buy buttons. The per-holder counts passed to
            // DestroyChildren differ, and healItemHolder's 3 must match
            // GenerateOfficerHealButtons.
            ClearBuyContainers();

            foreach (var sellElement in sellElements)
            {
                sellElement.gameObject.SetActive(false);
                sellElement.alpha = 0f;
            }

            warningMessage.alpha = 0f;
            warningMessage.interactable = false;
            warningMessage.blocksRaycasts = false;

            CommandCenterController.Instance.OnOfficerHovered -= OnOfficerHoveredCb;

            // Completes and drops any button-removal animations left from the previous session, so
            // their destroy callbacks run now rather than later against the new content.
            CleanButtonsSequence();
        }

        private void ClearBuyContainers()
        {
            ressourcesItemHolder.DestroyChildren(2);
            squadronItemHolder.DestroyChildren(1);
            weaponsItemHolder.DestroyChildren(1);
            officerItemHolder.DestroyChildren(1);
            auxSystemsItemHolder.DestroyChildren(1);
            repairItemHolderList.DestroyChildren();
            healItemHolder.DestroyChildren(3);
            hullItemHolder.DestroyChildren(2);
        }

        /// <summary>
        /// Shows the icon and the item holders for the shop type. For example, SlavePost enables
        /// officers, weapons and heals. SectorEntranceShop enables hull, repair and heal but hides
        /// buyableHolder. Any other type string only fails the assertion and leaves every
        /// type-specific holder off.
        /// </summary>
        private void RefreshSpecificShop()
        {
		    shopArmyIcon.SetActive(false);
		    shopMercenaryIcon.SetActive(false);
		    shopShipyardIcon.SetActive(false);

		    switch (shop.Type)
		    {
			    case "ArmyDepot":
				    shopArmyIcon.SetActive(true);
				    squadronItemHolder.gameObject.SetActive(true);
				    weaponsItemHolder.gameObject.SetActive(true);
				    break;
			    case "SlavePost":
				    shopMercenaryIcon.SetActive(true);
				    officerItemHolder.gameObject.SetActive(true);
				    weaponsItemHolder.gameObject.SetActive(true);
                    healItemHolder.gameObject.SetActive(true);
                    break;
			    case "Mecano":
				    shopShipyardIcon.SetActive(true);
				    auxSystemsItemHolder.gameObject.SetActive(true);
				    squadronItemHolder.gameObject.SetActive(true);
				    hullItemHolder.gameObject.SetActive(true);
				    repairItemHolder.gameObject.SetActive(true);
				    break;
			    case "SectorEntranceShop":
				    shopShipyardIcon.SetActive(true);
				    hullItemHolder.gameObject.SetActive(true);
				    repairItemHolder.gameObject.SetActive(true);
                    healItemHolder.gameObject.SetActive(true);
                    buyableHolder.gameObject.SetActive(false);
                    break;
			    default:
				    Assert.IsTrue(false, "Don't know this shop " + shop.Type);
				    break;
		    }

            // Records the activeSelf state of each buy element after the switch has enabled or
            // disabled holders. The animations in OpenSellingPanel and OpenBuyingPanel depend on
            // this snapshot.
            var i = 0;
            foreach (var buyElement in buyElements)
            {
                shouldBuyElementsBeActive[i] = buyElement.gameObject.activeSelf;
                i++;
            }        
            shopContainer.sizeDelta = CurrentSizeDelta;
        }
	    
        /// <summary>
        /// Builds the buy buttons for every shop item. Unit-related items with zero stock are
        /// skipped, while other items are always listed. Squadron repairs and officer heals create
        /// one button per damaged unit through their own generators. Every other type gets a single
        /// generic button in the holder chosen by the switch.
        /// </summary>
        private void RefreshItemList()
        {
            // Starts as the resources holder. Because _holder is reassigned only by a matching
            // case, an item whose type fails the assertion reuses the holder chosen for the
            // previous item.
            var _holder = ressourcesItemHolder;
            // Both "nothing to repair/heal" placeholders start visible. The generators hide them
            // only when they create at least one button.
            repairItemHolderEmpty.SetActive(true);
            healItemHolderEmpty.SetActive(true);

            foreach (var _shopItem in shop.ShopItems)
            {
                bool _isAvailable = !_shopItem.IsUnitRelated() || (_shopItem.stock > 0);
                switch (_shopItem.type)
                {
                    case ShopItemType.Fuel:
                    case ShopItemType.Commandos:
                        _holder = ressourcesItemHolder;
                        break;
                    case ShopItemType.OfficerHeal:
                        _holder = healItemHolder;
                        break;
                    case ShopItemType.BattleshipRepair:
                        _holder = hullItemHolder;
                        break;
                    case ShopItemType.SquadronRepair:
                        _holder = repairItemHolderList;
                        break;
                    case ShopItemType.BattleshipWeapon:
                        _holder = weaponsItemHolder;
                        break;
                    case ShopItemType.AuxiliarySystem:
                        _holder = auxSystemsItemHolder;
                        break;
                    case ShopItemType.Officer:
                        _holder = officerItemHolder;
                        break;
                    case ShopItemType.Squadron:
                        _holder = squadronItemHolder;
                        break;
                    default:
                        Assert.IsTrue(false, "Unknown shopItem type " + _shopItem.type);
                        break;
                }

                if (_isAvailable)
                {
                    if (_shopItem.type == ShopItemType.SquadronRepair)
                    {
                        GenerateSquadronRepairButtons(_shopItem);
                    }                    
                    else if (_shopItem.type == ShopItemType.OfficerHeal)
                    {
                        GenerateOfficerHealButtons(_shopItem);
                    }
                    else
                    {
                        ShopItemUI _shopItemButton = Instantiate(shopItemPrefab, _holder);
                        _shopItemButton.AttachTo(_shopItem, false);

                        // Each loop iteration has its own _shopItem and _shopItemButton, so every
                        // closure refers to its own item. TryBuy may silently refuse, either
                        // because of the overflow warning or because _buyable.TryBuy fails, so the
                        // appearance refresh and the depletion check run either way.
                        _shopItemButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate {
                            TryBuy(shop, _shopItem);
                            _shopItemButton.UpdateButtonAppearance();

                            // Only the four unit kinds are removed once depleted. Fuel, commandos
                            // and hull repair keep their button even when stock runs out.
                            if (_shopItem.IsDepleted
                                && (_shopItem.type == ShopItemType.Officer || _shopItem.type == ShopItemType.BattleshipWeapon
                                    || _shopItem.type == ShopItemType.AuxiliarySystem || _shopItem.type == ShopItemType.Squadron))
                            {
                                // Handlers are unhooked and the info panel hidden before the
                                // removal animation starts, so the fading button cannot reopen the
                                // tooltip during its 0.75 s disappearance.
                                _shopItemButton.OnPointerEntered -= OnShopButtonHovered;
                                _shopItemButton.OnPointerExited -= OnShopButtonExited;
                                _shopItemButton.OnPointerClicked -= OnShopButtonClicked;
                                OnShopButtonExited(_shopItemButton);

                                RemoveButton(_shopItemButton);

                                if (_shopItem.type == ShopItemType.Officer)
                                {
                                    // we just bought an officer, we need to re-enable selection on officers
                                    ReactivateOfficers();
                                }

                                if (_shopItem.type == ShopItemType.AuxiliarySystem)
                                {
                                    // Buying an auxiliary system triggers an appearance refresh of
                                    // every button in every buy holder, not just this one.
                                    RefreshShopItemsPrice();
                                }
                            }

                            // The save is scheduled after every click, whether or not the purchase
                            // went through.
                            GameState.ScheduleSave();
                        });

                        _shopItemButton.OnPointerEntered += OnShopButtonHovered;
                        _shopItemButton.OnPointerExited += OnShopButtonExited;
                        _shopItemButton.OnPointerClicked += OnShopButtonClicked;
                    }
                }
            }

            // The rebuild is needed because buttons were just instantiated. It also matters when
            // RefreshItemList runs again after a sale.
            LayoutRebuilder.ForceRebuildLayoutImmediate(shopContainer);
        }

        /// <summary>
        /// Passes false, false to CommandCenterController.EnableOfficerSelection after an officer
        /// is bought or sold.
        /// </summary>
        private void ReactivateOfficers()
        {
            CommandCenterController.Instance.EnableOfficerSelection(false, false);
         }

        /// <summary>
        /// Animates a button out and then destroys it. After _delay (0.25 s by default, 0 when
        /// called for sales, repairs and heals), it fades alpha to 0 over 0.25 s, collapses the
        /// height to 0 over 0.25 s, then resets mouse feedback and destroys the GameObject. The
        /// button therefore stays a child of its holder until then. The sequence is stored so
        /// CleanButtonsSequence can finish it early.
        /// </summary>
        private void RemoveButton(ShopItemUI _shopItemButton, float _delay = 0.25f)
        {
            // The current width is kept and only the height is tweened to zero, so the layout
            // closes the gap gradually.
            Vector2 _originalSize = (_shopItemButton.transform as RectTransform).sizeDelta;
            Sequence _sequence = DOTween.Sequence();
            _sequence.AppendInterval(_delay);
            _sequence.Append(_shopItemButton.GetComponent<CanvasGroup>().DOFade(0f, 0.25f));
            _sequence.Append((_shopItemButton.transform as RectTransform).DOSizeDelta(_originalSize.EWithY(0f), 0.25f));
            _sequence.AppendCallback(() => {
                MouseFeedback.Instance.ResetAll();
                Destroy(_shopItemButton.gameObject);
            });
            buttonDisappearanceSequence.Add(_sequence);
        }

        private void RefreshShopItemsPrice()
        {
            RefreshShopItemsPrice(ressourcesItemHolder);
            RefreshShopItemsPrice(squadronItemHolder);
            RefreshShopItemsPrice(weaponsItemHolder);
            RefreshShopItemsPrice(officerItemHolder);
            RefreshShopItemsPrice(auxSystemsItemHolder);
            RefreshShopItemsPrice(repairItemHolderList);
            RefreshShopItemsPrice(healItemHolder);
            RefreshShopItemsPrice(hullItemHolder);
        }
        /// <summary>
        /// Calls UpdateButtonAppearance on each child that has a ShopItemUI. Header or placeholder
        /// children without that component are skipped.
        /// </summary>
        private void RefreshShopItemsPrice(Transform _container)
        {
            foreach (Transform child in _container)
            {
                ShopItemUI _shopItem = child.GetComponent<ShopItemUI>();
                if (_shopItem != null)
                {
                    _shopItem.UpdateButtonAppearance();
                }
            }
        }

        /// <summary>
        /// Flags the battleship's first overflowing list category. Its title background gets the
        /// half-alpha warning colour and its marker child is shown, the close button is disabled,
        /// and the force-sell message names that category. Without overflow, all four backgrounds
        /// go back to the neutral colour and closing is allowed again. All four markers are
        /// switched off first, so only the current category stays marked.
        /// </summary>
        private void RefreshForceSell()
        {
            officerSellItemHolderTitleBackground.transform.GetChild(0).gameObject.SetActive(false);
            squadronSellItemHolderTitleBackground.transform.GetChild(0).gameObject.SetActive(false);
            weaponsSellItemHolderTitleBackground.transform.GetChild(0).gameObject.SetActive(false);
            auxSystemsSellItemHolderBackground.transform.GetChild(0).gameObject.SetActive(false);

            // HasOverflowingProp decides whether the close button is locked.
            // GetFirstOverflowingPropType only picks which category is highlighted, and if it
            // returns null no category is highlighted and the message gets an empty name.
            if (GameState.PlayerState.Battleship.HasOverflowingProp())
            {
                BufferedListType? _firstOverflowingType = GameState.PlayerState.Battleship.GetFirstOverflowingPropType();
                Color _overflowColor = GameConfig.Configuration.ColorsConfiguration.DefaultWarning.EWithAlpha(0.5f);

                string _overflowingName = "";
                if (_firstOverflowingType != null)
                {
                    switch (_firstOverflowingType)
                    {
                        case BufferedListType.Officers:
                            officerSellItemHolderTitleBackground.color = _overflowColor;
                            officerSellItemHolderTitleBackground.transform.GetChild(0).gameObject.SetActive(true);
                            _overflowingName = "cs.exploration.selectablesPanel.Officers".t();
                            break;
                        case BufferedListType.Squadrons:
                            squadronSellItemHolderTitleBackground.color = _overflowColor;
                            squadronSellItemHolderTitleBackground.transform.GetChild(0).gameObject.SetActive(true);
                            _overflowingName = "cs.exploration.selectablesPanel.Squadrons".t();
                            break;
                        case BufferedListType.Weapons:
                            weaponsSellItemHolderTitleBackground.color = _overflowColor;
                            weaponsSellItemHolderTitleBackground.transform.GetChild(0).gameObject.SetActive(true);
                            _overflowingName = "cs.exploration.selectablesPanel.Weapons".t();
                            break;
                        case BufferedListType.Systems:
                            auxSystemsSellItemHolderBackground.color = _overflowColor;
                            auxSystemsSellItemHolderBackground.transform.GetChild(0).gameObject.SetActive(true);
                            _overflowingName = "cs.exploration.selectablesPanel.Systems".t();
                            break;
                    }
                }                
                
                closeShopButton.interactable = false;
                forceSellPanelText.text = "cs.shop.forceSell.message".t("ITEMS", _overflowingName);
                forceSellPanel.SetActive(true);
            }
            else
            {
                Color _newtralColor = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha(0.5f);
                officerSellItemHolderTitleBackground.color = _newtralColor;
                squadronSellItemHolderTitleBackground.color = _newtralColor;
                weaponsSellItemHolderTitleBackground.color = _newtralColor;
                auxSystemsSellItemHolderBackground.color = _newtralColor;

                closeShopButton.interactable = true;
                forceSellPanel.SetActive(false);
            }
        }

        /// <summary>
        /// Sells the item, refreshes every buy button when the item was an auxiliary system, then
        /// re-evaluates overflow. Selling can clear the overflow and so unlock the close button.
        /// </summary>
        private void SellItem(Shop _shop, ShopItem _shopItem)
        {
            _shopItem.Sell();

            if (_shopItem.type == ShopItemType.AuxiliarySystem)
            {
                RefreshShopItemsPrice();
            }

            RefreshForceSell();
        }

        /// <summary>
        /// Maps the four unit kinds to their battleship list and asks whether one more would
        /// overflow it. If so, the warning is shown and nothing is bought. Fuel, commandos, repairs
        /// and heals map to no list and are bought directly.
        /// </summary>
        private void TryBuy(Shop _shop, ShopItem _buyable)
        {
            BufferedListType? _bufferedType = null;
            switch (_buyable.type)
            {
                case ShopItemType.Squadron:
                    _bufferedType = BufferedListType.Squadrons;
                    break;
                case ShopItemType.BattleshipWeapon:
                    _bufferedType = BufferedListType.Weapons;
                    break;
                case ShopItemType.Officer:
                    _bufferedType = BufferedListType.Officers;
                    break;
                case ShopItemType.AuxiliarySystem:
                    _bufferedType = BufferedListType.Systems;
                    break;
            }

            if (_bufferedType != null && GameState.PlayerState.Battleship.PropWillOverFLow((BufferedListType)_bufferedType))
            {
                ShowWarningMessage(_buyable);
                return;
            }

            _buyable.TryBuy();
        }

        /// <summary>
        /// Rebuilds the four sell lists from shop.ResalableShopItems. OpenSellingPanel calls
        /// shop.RefreshResellingList first so this reads the current inventory. Each item gets a
        /// resale button that sells it once, removes itself at once, and rebuilds the whole buy
        /// side, because a sale can change what the buy side lists.
        /// </summary>
        private void RefreshResellingContainers()
        {
            squadronSellItemHolder.DestroyChildren();
            weaponsSellItemHolder.DestroyChildren();
            officerSellItemHolder.DestroyChildren();
            auxSystemsSellItemHolder.DestroyChildren();

            var _holder = squadronSellItemHolder;
            foreach (ShopItem _shopItem in shop.ResalableShopItems)
            {
                switch (_shopItem.type)
                {
                    case ShopItemType.Squadron:
                        _holder = squadronSellItemHolder;
                        break;
                    case ShopItemType.BattleshipWeapon:
                        _holder = weaponsSellItemHolder;
                        break;
                    case ShopItemType.Officer:
                        _holder = officerSellItemHolder;
                        break;
                    case ShopItemType.AuxiliarySystem:
                        _holder = auxSystemsSellItemHolder;
                        break;
                    default:
                        Assert.IsTrue(false, "this can't be sell " + _shopItem.type);
                        break;
                }

                ShopItemUI _button = Instantiate(sellShopItemPrefab, _holder);

                // Passes this shop and the item's existing OwningShop to SetOwningShop before
                // AttachTo, so the button is bound to an item that already carries both values.
                _shopItem.SetOwningShop(shop, _shopItem.OwningShop);
                _button.IsForResale = true;
                _button.AttachTo(_shopItem, false);

                UnityAction _sellButtonClickedCallback = null;
                // The delegate removes itself first, so repeated clicks during the removal
                // animation cannot sell the same item twice. It needs a named variable for that,
                // which is why it is declared as null first.
                _sellButtonClickedCallback = delegate {
                    _button.GetComponent<Button>().onClick.RemoveListener(_sellButtonClickedCallback);

                    SellItem(this.shop, _shopItem);
                    _button.OnPointerEntered -= OnShopButtonHovered;
                    _button.OnPointerExited -= OnShopButtonExited;

                    OnShopButtonExited(_button);
                    RemoveButton(_button, 0f);
                    // The buy buttons are destroyed and recreated rather than updated, so stock
                    // and availability come fresh from shop.ShopItems after the sale.
                    ClearBuyContainers();
                    RefreshItemList();

                    if (_shopItem.type == ShopItemType.Officer)
                    {
                        // we just sold an officer, we need to re-enable selection on officers
                        ReactivateOfficers();
                    }

                    GameState.ScheduleSave();
                };
                _button.GetComponent<Button>().onClick.AddListener(_sellButtonClickedCallback);

                _button.OnPointerEntered += OnShopButtonHovered;
                _button.OnPointerExited += OnShopButtonExited;
            }
        }

        /// <summary>
        /// Switches to sell mode when the sell toggle is turned on, and ignores the off event. Buy
        /// elements that this shop shows fade out and are then deactivated. The container resizes
        /// to the sell width after the first fade, and all sell elements become active and fade in
        /// at the same time as the resize.
        /// </summary>
        public void OpenSellingPanel(bool _isShown)
        {
            if (_isShown)
            {
                isInSellingState = true;
                // The resale list is refreshed on every opening, so items gained since the last
                // visit appear.
                shop.RefreshResellingList();
                RefreshResellingContainers();

                // Any running toggle or warning animation is completed first. Without this, a fast
                // back-and-forth click could leave elements half-faded or active when they should
                // be hidden.
                CleanToggleSequence();
                toggleSequence = DOTween.Sequence();

                var i = 0;
                foreach (var _cg in buyElements)
                {
                    if (shouldBuyElementsBeActive[i])
                    {
                        toggleSequence.Insert(0, _cg.DOFade(0f, FADE_DURATION).OnComplete(delegate {
                            _cg.gameObject.SetActive(false);
                        }));
                    }
                    i++;
                }

                // Read after isInSellingState is set to true, so it yields the sell width.
                Vector2 _newSizeDelta = CurrentSizeDelta;                
                toggleSequence.Insert(FADE_DURATION, shopContainer.DOSizeDelta(_newSizeDelta, FADE_DURATION));

                // _delay is not changed in the loop, so every sell element starts fading in at
                // FADE_DURATION.
                var _delay = FADE_DURATION;                
                foreach (var _cg in sellElements)
                {       
                    _cg.gameObject.SetActive(true);     
                    toggleSequence.Insert(_delay, _cg.DOFade(1f, FADE_DURATION));
                }
            }
        }

        /// <summary>
        /// Mirror of OpenSellingPanel for the buy toggle. All sell elements fade out and are
        /// deactivated, the container resizes to the shop type's buy width, and only the buy
        /// elements recorded in shouldBuyElementsBeActive are reactivated and faded in.
        /// </summary>
        public void OpenBuyingPanel(bool _isShown)
        {
            if (_isShown)
            {
                isInSellingState = false;
                CleanToggleSequence();
                toggleSequence = DOTween.Sequence();

                foreach (var _cg in sellElements)
                {
                    toggleSequence.Insert(0, _cg.DOFade(0f, FADE_DURATION).OnComplete(delegate {
                        _cg.gameObject.SetActive(false);
                    }));
                }

                Vector2 _newSizeDelta = CurrentSizeDelta;                
                toggleSequence.Insert(FADE_DURATION, shopContainer.DOSizeDelta(_newSizeDelta, FADE_DURATION));

                var i = 0;
                var delay = FADE_DURATION;
                foreach (var _cg in buyElements)
                {
                    if (shouldBuyElementsBeActive[i])
                    {
                        _cg.gameObject.SetActive(true);
                        toggleSequence.Insert(delay, _cg.DOFade(1f, FADE_DURATION));
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Shows officer details when an officer in the command center is hovered. The Unity object
        /// truth test means a null or destroyed visual hides the info panel. The other detail
        /// panels are hidden first so only the officer panel is visible.
        /// </summary>
        void OnOfficerHoveredCb(CommandCenterOfficerVizPrefab _officerViz)
        {
            if (_officerViz)
            {
                auxiliarySystemInfoUI.gameObject.SetActive(false);
                weaponInfoUI.gameObject.SetActive(false);
                squadronInfoUI.gameObject.SetActive(false);

                defaultInfoUI.gameObject.SetActive(false);
                officerInfoUI.AttachTo(_officerViz.LinkedOfficerState, Team.player);
                officerInfoUI.gameObject.SetActive(true);

                itemInfo.Show();
            }
            else
            {
                itemInfo.Hide();
            }
        }

        /// <summary>
        /// Fills the shared hover panel for a shop button. Every detail panel is hidden first, then
        /// the one matching the item type is shown. Fuel, commandos and hull repair use the
        /// text-only default panel, and heals and repairs reuse the officer and squadron panels
        /// with the damaged unit as the item.
        /// </summary>
        void OnShopButtonHovered(ListItemButtonUI _buttonUI)
        {
            ShopItemUI _shopItemButton = (ShopItemUI)_buttonUI;
            if (_shopItemButton != null)
            {
                auxiliarySystemInfoUI.gameObject.SetActive(false);
                weaponInfoUI.gameObject.SetActive(false);
                squadronInfoUI.gameObject.SetActive(false);
                officerInfoUI.gameObject.SetActive(false);

                defaultInfoUI.gameObject.SetActive(false);

                switch (_shopItemButton.ShopItem.type)
                {
                    case ShopItemType.Fuel:
                        defaultInfoUI.gameObject.SetActive(true);
                        defaultInfoUITitle.text = _shopItemButton.ShopItem.Label;
                        defaultInfoUIDescription.text = "cs.resources.fuel.cc.tooltip".t();
                        break;
                    case ShopItemType.Commandos:
                        defaultInfoUI.gameObject.SetActive(true);
                        defaultInfoUITitle.text = _shopItemButton.ShopItem.Label;
                        defaultInfoUIDescription.text = "cs.resources.commandos.cc.tooltip".t();
                        break;
                    case ShopItemType.BattleshipRepair:
                        defaultInfoUI.gameObject.SetActive(true);
                        // For hull repair, the localized hull name becomes the title and the item
                        // label becomes the description. This is the reverse of the fuel and
                        // commandos cases.
                        defaultInfoUITitle.text = "battleship.room.hull".t();
                        defaultInfoUIDescription.text = _shopItemButton.ShopItem.Label;
                        break;
                    case ShopItemType.BattleshipWeapon:
                        weaponInfoUI.AttachTo(_shopItemButton.ShopItem.Item as IBattleshipWeapon);
                        weaponInfoUI.gameObject.SetActive(true);
                        break;
                    case ShopItemType.AuxiliarySystem:
                        auxiliarySystemInfoUI.AttachTo(_shopItemButton.ShopItem.Item as IAuxiliarySystem);
                        auxiliarySystemInfoUI.gameObject.SetActive(true);
                        break;
                    case ShopItemType.OfficerHeal:
                    case ShopItemType.Officer:
                        officerInfoUI.AttachTo(_shopItemButton.ShopItem.Item as IOfficer, Team.player);
                        officerInfoUI.gameObject.SetActive(true);
                        break;
                    case ShopItemType.SquadronRepair:
                    case ShopItemType.Squadron:
                        squadronInfoUI.AttachTo(_shopItemButton.ShopItem.Item as ISquadron);
                        squadronInfoUI.gameObject.SetActive(true);
                        break;
                    default:
                        Assert.IsTrue(false, "Unknown shopItem type " + _shopItemButton.ShopItem.type);
                        break;
                }

                itemInfo.Show();
            }
            else
            {
                itemInfo.Hide();
            }

        }

        /// <summary>
        /// Hover exit, and the cleanup before every button removal, always hide the whole info
        /// group.
        /// </summary>
        void OnShopButtonExited(ListItemButtonUI _buttonUI)
        {
            itemInfo.Hide();
        }

        private void OnShopButtonClicked(ListItemButtonUI _buttonUI)
        {
            // if the player doesn't have enough resources, warn the ressource to show it's the insuffisant one
            ShopItemUI _shopItemButton = (ShopItemUI)_buttonUI;
            if (!GameState.PlayerState.CanPayScrap(_shopItemButton.ShopItem.Price))
            {
                CommandCenterView.Instance.ResourcesUI.GlowResource(ResourceType.Scrap, GameConfig.Configuration.ColorsConfiguration.WarningColor);
            }
        }

        /// <summary>
        /// Makes the object active, applies the size for the current mode, rebuilds the layout,
        /// then toggles the UIGroupManager. An optional callback is attached to OnGroupHidden and
        /// unsubscribes itself on its first call, so it runs once, the next time the group is
        /// hidden.
        /// </summary>
        public void Toggle(UnityAction _callBack = null)
        {
            if (_callBack != null)
            {
                UnityAction<UIGroupManager> _callback = null;
                _callback = (UIGroupManager _uigm) => { 
                    GetComponent<UIGroupManager>().OnGroupHidden -= _callback;
                    _callBack();
                };

                GetComponent<UIGroupManager>().OnGroupHidden += _callback;
            }

            // Activated before the size is applied and the layout rebuilt, so the layout
            // computation works on an active hierarchy.
            gameObject.SetActive(true);

            shopContainer.sizeDelta = CurrentSizeDelta;
            LayoutRebuilder.ForceRebuildLayoutImmediate(shopContainer);

            GetComponent<UIGroupManager>().Toggle();
        }

        public void Toggle()
        {
           Toggle(null);
        }

        /// <summary>
        /// Finishes any button removal animations, then clears every OnGroupHidden subscriber,
        /// including a pending Toggle callback, so none runs on this hide. The group is then hidden
        /// with a zero duration.
        /// </summary>
        public void Hide()
        {
            CleanButtonsSequence();
            GetComponent<UIGroupManager>().OnGroupHidden = null;
            GetComponent<UIGroupManager>().Hide(0f);
        }

        /// <summary>
        /// Creates one repair button per wrecked squadron. Each button gets its own ShopItem
        /// wrapping that squadron, copying stock and owning shop from the shop's repair item. The
        /// button is interactable only when the price is affordable and stock is above zero. On a
        /// successful purchase it shows a "-1" feedback on the counter and removes itself at once.
        /// </summary>
        private void GenerateSquadronRepairButtons(ShopItem _squadronRepairItem)
        {
            repairCount.text = _squadronRepairItem.SubInfo;

            BattleshipState _battleship = GameState.PlayerState.Battleship;
            // The list holder is cleared completely here, because this generator is the only thing
            // that fills it.
            repairItemHolderList.DestroyChildren();

            int _count = 0;
            foreach (SquadronState _squadron in _battleship.Squadrons)
            {
                if (_squadron.Wrecked)
                {
                    ShopItemUI _shopItemButton = Instantiate(repairHealShopItemPrefab, repairItemHolderList);

                    ShopItem _shopItem = new ShopItem(_squadron, ShopItemType.SquadronRepair, 1);
                    _shopItem.SetOwningShop(_squadronRepairItem.OwningShop, _squadronRepairItem.OwningShop);
                    _shopItem.stock = _squadronRepairItem.stock;
                    _shopItemButton.AttachTo(_shopItem, false);

                    UnityAction _repairButtonClickedCallback = null;
                    _repairButtonClickedCallback = delegate
                    {
                        if (BuySquadronRepair(_squadron, _shopItem, _squadronRepairItem))
                        {                            
                            CryingSuns.UI.GaugeFeedback.CreateGaugeFeedback("-1", repairCount.transform, FeedbackColorType.Neutral, repairCount.transform);
                            _shopItemButton.GetComponent<Button>().onClick.RemoveListener(_repairButtonClickedCallback);

                            _shopItemButton.OnPointerEntered -= OnShopButtonHovered;
                            _shopItemButton.OnPointerExited -= OnShopButtonExited;
                            _shopItemButton.OnPointerClicked -= OnShopButtonClicked;
                            OnShopButtonExited(_shopItemButton);

                            RemoveButton(_shopItemButton, 0f);
                        }
                    };

                    _shopItemButton.GetComponent<Button>().onClick.AddListener(_repairButtonClickedCallback);
                    _shopItemButton.GetComponent<Button>().interactable = GameState.PlayerState.CanPayScrap(_shopItem.Price) && (_squadronRepairItem.stock > 0);
                    
                    _shopItemButton.OnPointerEntered += OnShopButtonHovered;
                    _shopItemButton.OnPointerExited += OnShopButtonExited;
                    _shopItemButton.OnPointerClicked += OnShopButtonClicked;

                    _count++;
                }
            }

            // The placeholder is shown exactly when no squadron is wrecked.
            repairItemHolderEmpty.SetActive(_count == 0);
        }

        /// <summary>
        /// Same pattern as the squadron repairs, but for damaged officers. Here the click buys
        /// through the shop's shared heal item (_officerHealItem) rather than the per-button copy,
        /// and interactability is checked against that shared item's price and stock.
        /// </summary>
        private void GenerateOfficerHealButtons(ShopItem _officerHealItem)
        {
            healCount.text = _officerHealItem.SubInfo;

            BattleshipState _battleship = GameState.PlayerState.Battleship;
            // Keeps the holder's first three children, the same count ClearBuyContainers uses,
            // since this holder is also the section itself.
            healItemHolder.DestroyChildren(3);

            int _count = 0;
            foreach (OfficerState _officer in _battleship.Officers)
            {
                if (_officer.Damaged)
                {
                    ShopItemUI _shopItemButton = Instantiate(repairHealShopItemPrefab, healItemHolder);

                    ShopItem _shopItem = new ShopItem(_officer, ShopItemType.OfficerHeal, 1);
                    _shopItem.SetOwningShop(_officerHealItem.OwningShop, _officerHealItem.OwningShop);
                    _shopItem.stock = _officerHealItem.stock;
                    _shopItemButton.AttachTo(_shopItem, false);

                    UnityAction _healButtonClickedCallback = null;
                    _healButtonClickedCallback = delegate
                    {
                        if (HealOfficer(_officer, _officerHealItem))
                        {
                            CryingSuns.UI.GaugeFeedback.CreateGaugeFeedback("-1", healCount.transform, FeedbackColorType.Neutral, healCount.transform);
                            _shopItemButton.GetComponent<Button>().onClick.RemoveListener(_healButtonClickedCallback);

                            _shopItemButton.OnPointerEntered -= OnShopButtonHovered;
                            _shopItemButton.OnPointerExited -= OnShopButtonExited;
                            _shopItemButton.OnPointerClicked -= OnShopButtonClicked;
                            OnShopButtonExited(_shopItemButton);

                            RemoveButton(_shopItemButton, 0f);
                        }
                    };

                    _shopItemButton.GetComponent<Button>().onClick.AddListener(_healButtonClickedCallback);
                    _shopItemButton.GetComponent<Button>().interactable = GameState.PlayerState.CanPayScrap(_officerHealItem.Price) && (_officerHealItem.stock > 0);

                    _shopItemButton.OnPointerEntered += OnShopButtonHovered;
                    _shopItemButton.OnPointerExited += OnShopButtonExited;
                    _shopItemButton.OnPointerClicked += OnShopButtonClicked;

                    _count++;
                }
            }

            healItemHolderEmpty.SetActive(_count == 0);
        }

        /// <summary>
        /// Buys a repair through the per-squadron item. On success, the new stock is pushed to
        /// every repair button and the counter text, then copied back to the shop's shared repair
        /// item, so the next rebuild from shop.ShopItems starts with the reduced stock. The
        /// placeholder is shown when no other repair button remains.
        /// </summary>
        private bool BuySquadronRepair(SquadronState _squadron, ShopItem _squadronButton, ShopItem _squadronRepair)
        {
            bool _boughtRepair = _squadronButton.TryBuy<SquadronState>(_squadron);

            if (_boughtRepair)
            {
                int _count = UpdateHealAndRepairButtons(repairItemHolderList, _squadronButton, repairCount);
                _squadronRepair.stock = _squadronButton.stock;
                repairItemHolderEmpty.SetActive(_count == 0);

                GameState.ScheduleSave();
            }

            return _boughtRepair;
        }

        /// <summary>
        /// Buys the heal on the shared item, so its stock changes directly.
        /// UpdateHealAndRepairButtons then copies that stock to every heal button's own item and
        /// updates the counter.
        /// </summary>
        private bool HealOfficer(OfficerState _officer, ShopItem _officerHeal)
        {
            bool _boughtHeal = _officerHeal.TryBuy<OfficerState>(_officer);

            if (_boughtHeal)
            {
                int _count = UpdateHealAndRepairButtons(healItemHolder, _officerHeal, healCount);
                healItemHolderEmpty.SetActive(_count == 0);
                GameState.ScheduleSave();
            }

            return _boughtHeal;
        }

        /// <summary>
        /// Copies the source item's stock onto every ShopItemUI child, refreshes each one and
        /// returns how many remain besides the one just used. The count starts at -1 because the
        /// clicked button is removed only after this returns, and its destroy is delayed by
        /// RemoveButton's sequence. For example, with three repair buttons, buying one returns 2,
        /// and buying the last returns 0, which shows the placeholder.
        /// </summary>
        private int UpdateHealAndRepairButtons(Transform _holder, ShopItem _shopItem, TextMeshProUGUI _stockText)
        {
            int _count = -1;
            _stockText.text = _shopItem.SubInfo;

            foreach (Transform _child in _holder)
            {
                ShopItemUI _button = _child.GetComponent<ShopItemUI>();
                if (_button != null)
                {
                    _button.ShopItem.stock = _shopItem.stock;
                    _button.UpdateButtonAppearance();
                    _count++;
                }
            }

            return _count;
        }

        /// <summary>
        /// Explains why a purchase was refused, naming the item kind. The same toggleSequence used
        /// for panel switching is reused, so a running toggle is completed before the fade-in
        /// starts. The panel becomes interactable and blocks raycasts immediately, even before it
        /// is visible.
        /// </summary>
        public void ShowWarningMessage(ShopItem _shopItem)
        {
            CleanToggleSequence();
            toggleSequence = DOTween.Sequence();

            string _type = "";
            switch (_shopItem.type)
            {
                case ShopItemType.BattleshipWeapon:                    
                    _type = "cs.outcome.type.BattleshipWeapon".t();
                    break;
                case ShopItemType.AuxiliarySystem:
                    _type = "global.auxiliary.name".t();
                    break;
                case ShopItemType.Officer:
                    _type = "cs.outcome.type.Officer".t();
                    break; 
                case ShopItemType.Squadron:
                    _type = "cs.outcome.type.Squadron".t();
                    break;
            }

            warningMessage.interactable = true;
            warningMessage.blocksRaycasts = true;
            // Non-unit types leave _type empty. Only the four unit kinds reach this method from
            // TryBuy.
            warningMessageText.text = "cs.shop.warningmessage".t("ITEM", _type.ToLower().ECapitalize());
            toggleSequence.Append(warningMessage.DOFade(1f, 0.25f));
        }

        /// <summary>
        /// Releases interaction and raycast blocking at once, so the shop is usable again while the
        /// message is still fading out.
        /// </summary>
        public void HideWarningMessage()
        {
            CleanToggleSequence();
            toggleSequence = DOTween.Sequence();

            warningMessage.interactable = false;
            warningMessage.blocksRaycasts = false;
            toggleSequence.Append(warningMessage.DOFade(0f, 0.25f));
        }

        /// <summary>
        /// Kill(true) completes the sequence before killing it. The OnComplete handlers that
        /// deactivate faded elements therefore still run, and nothing is left half-transitioned.
        /// </summary>
        private void CleanToggleSequence()
        {
            if (toggleSequence != null && toggleSequence.IsActive())
            {
                toggleSequence.Kill(true);
            }
            toggleSequence = null;
        }

        /// <summary>
        /// Completes every pending removal animation, which runs their destroy callbacks now, then
        /// clears the list. It is used on Reset, Hide and OnDestroy.
        /// </summary>
        private void CleanButtonsSequence()
        {
            foreach (Sequence _sequence in buttonDisappearanceSequence)
            {
                if (_sequence != null && _sequence.IsActive())
                {
                    _sequence.Kill(true);
                }
            }
            buttonDisappearanceSequence.Clear();
        }

        /// <summary>
        /// Pending tweens are completed here, while the objects they target still exist.
        /// </summary>
        private void OnDestroy()
        {
            CleanButtonsSequence();
            CleanToggleSequence();
        }

        /// <summary>
        /// Holds every removal sequence created by RemoveButton since the last
        /// CleanButtonsSequence. Finished sequences stay in the list until that cleanup clears it.
        /// </summary>
        List<Sequence> buttonDisappearanceSequence = new List<Sequence>();
    }
}
