/*
 * Fills the preview panel for a shop before the player enters it. Init stores the shop, sets the
 * localized title and description, and shows the suspicious-system warning. It then turns on the
 * icon and, if all four preview lists are assigned, the item preview list for that shop type. Both
 * refresh methods first hide every option, then enable the one that matches shop.Type.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Assertions;
using CryingSuns.Tools.Internationalization;

namespace CryingSuns.Exploration
{
    public class ShopPreviewUI : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI shopTitle;
        [SerializeField] TextMeshProUGUI shopDescription;

        [SerializeField] GameObject shopArmyIcon;
        [SerializeField] GameObject shopMercenaryIcon;
        [SerializeField] GameObject shopShipyardIcon;
        [SerializeField] GameObject suspiciousWarning;

        [SerializeField] GameObject armyDepotItems;
        [SerializeField] GameObject shipyardItems;
        [SerializeField] GameObject mercenaryOutpostItems;
        [SerializeField] GameObject borderShopItems;

        Shop shop;

        /// <summary>
        /// The preview lists are optional; without all four assigned, only the header and icon are
        /// refreshed.
        /// </summary>
        bool HasPreviewLists => armyDepotItems != null && shipyardItems != null
            && mercenaryOutpostItems != null && borderShopItems != null;
        
        public void Init(Shop _shopDefinition)
        {
            shop = _shopDefinition;

            // Keys are built from the type string, e.g. ArmyDepot gives
            // cs.navigation.poi.trader.type.ArmyDepot and the same key ending in .description.
            shopTitle.text = i18n.t("cs.navigation.poi.trader.type." + shop.Type);
            shopDescription.text = i18n.t("cs.navigation.poi.trader.type." + shop.Type + ".description");

            if (GameState.CurrentRunState.PlayerState.CurrentSystem.AlertLevel == Navigation.NavigationAlertLevel.Suspicious)
                suspiciousWarning.SetActive(true);
            else suspiciousWarning.SetActive(false);

            RefreshIconShop();

            if (HasPreviewLists) RefreshShopItemsPreview();
        }

        void RefreshIconShop()
        {
            shopArmyIcon.SetActive(false);
            shopMercenaryIcon.SetActive(false);
            shopShipyardIcon.SetActive(false);
            // Mecano and SectorEntranceShop share the shipyard icon; an unknown type asserts and
            // leaves every icon hidden.
            switch (shop.Type)
            {
                case "ArmyDepot": shopArmyIcon.SetActive(true); break;
                case "SlavePost": shopMercenaryIcon.SetActive(true); break;
                case "Mecano": shopShipyardIcon.SetActive(true); break;
                case "SectorEntranceShop": shopShipyardIcon.SetActive(true); break;
                default: Assert.IsTrue(false, "Don't know this shop " + shop.Type); break;
            }
        }

        void RefreshShopItemsPreview()
        {
            armyDepotItems.SetActive(false);
            shipyardItems.SetActive(false);
            mercenaryOutpostItems.SetActive(false);
            borderShopItems.SetActive(false);
            // Unlike the icons, each of the four known types has its own list; an unknown type
            // asserts with all lists hidden.
            switch (shop.Type)
            {
                case "ArmyDepot": armyDepotItems.SetActive(true); break;
                case "SlavePost": mercenaryOutpostItems.SetActive(true); break;
                case "Mecano": shipyardItems.SetActive(true); break;
                case "SectorEntranceShop": borderShopItems.SetActive(true); break;
                default: Assert.IsTrue(false, "Don't know this shop " + shop.Type); break;
            }
        }
    }
}
