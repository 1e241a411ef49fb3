/*
 * Fills one row of a POI description list from a POI model: its visible name, optional shop,
 * anomaly and threat markers, and at most one figurative image. UpdatePoiData calls resetPoiImages
 * first, which hides every image and marker. A reused row therefore keeps no indicators from the
 * POI it showed before, and only what the POI reports as visible is switched on. Rows alternate
 * their background tint by position among siblings.
 */
using CryingSuns;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using TMPro;

namespace CryingSuns.Navigation
{
    public class PoiDescriptionHover : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI poiName;

        [SerializeField]
        private GameObject shopPresence;

        [SerializeField]
        private GameObject shopArmyIcon; // Icon "armées"

        [SerializeField]
        private GameObject shopMercenaryIcon; // Icon "trader"

        [SerializeField]
        private GameObject shopShipIcon; // Icon "mecanic"

        [SerializeField]
        private TextMeshProUGUI shopTypeText;

        [SerializeField]
        private GameObject anomalyPresence;

        [SerializeField]
        private TextMeshProUGUI anomalyTypeText;

        [SerializeField]
        private GameObject threatPresence;

        /// <summary>
        /// Turned off on every update; nothing in this class turns it on.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI eventCheatText;

        // POI figurative image
        [SerializeField]
        private Image unknownImage;

        [SerializeField]
        private Image sunImage;
        
        [SerializeField]
        private Image planetImage;
        
        [SerializeField]
        private Image stationImage;
        
        [SerializeField]
        private Image beaconImage;

        /// <summary>
        /// The images from here to typeUndiscovered are shown only for Beacon POIs. Beacon and
        /// station middlegrounds reuse beaconImage and stationImage instead.
        /// </summary>
        [SerializeField]
        private Image typeSatellite;

        [SerializeField]
        private Image typeWreckage;

        [SerializeField]
        private Image typePod;

        [SerializeField]
        private Image typeUndiscovered;

        /// <summary>
        /// Tinted in UpdatePoiData so that alternate rows are striped.
        /// </summary>
        [SerializeField]
        private Image backgroundImage;

        /// <summary>
        /// Expects a non-null _poi. Expedition and Shop are read only when their HasVisible flag is
        /// true.
        /// </summary>
        public void UpdatePoiData(POI _poi)
        {
            poiName.text = _poi.VisibleName;

            // Renames the GameObject so each row can be told apart in the scene hierarchy.
            this.name = "POI Description : " + _poi.VisibleName;
            eventCheatText.enabled = false;

            // Alpha is 0.125 for even sibling indices and 0 for odd ones. Index 0 gives (0+1)%2 =
            // 1, so 0.125; index 1 gives 2%2 = 0, fully transparent.
            backgroundImage.color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral
                .EWithAlpha(0.125f * ((transform.GetSiblingIndex() + 1) % 2)); 

            // Must run before the checks below, because they only ever switch elements on.
            resetPoiImages();
            
            if (_poi.HasVisibleExpedition)
            {
                anomalyPresence.SetActive(true);
                // The label key comes from the expedition's main artefact modifier key.
                anomalyTypeText.text = i18n.t("expedition.modifier." + _poi.Expedition.MainArtefactModifierKey);
            }

            if (_poi.HasVisibleShop)
            {
                shopPresence.SetActive(true);
                shopTypeText.text = i18n.t("cs.navigation.poi.trader.type." + _poi.Shop.Type);
                // resetPoiImages does not touch the shop icons, so all three are cleared here
                // before at most one is turned on. A shop type other than the three known strings
                // shows its text with no icon.
                shopArmyIcon.SetActive(false);
                shopMercenaryIcon.SetActive(false);
                shopShipIcon.SetActive(false);
                switch (_poi.Shop.Type)
                {
                    case "ArmyDepot":
                        shopArmyIcon.SetActive(true);
                        break;
                    case "SlavePost":
                        shopMercenaryIcon.SetActive(true);
                        break;
                    case "Mecano":
                        shopShipIcon.SetActive(true);
                        break;
                }
            }

            if (_poi.HasVisibleThreat)
            {
                threatPresence.SetActive(true);
            }

            if (_poi.HasVisibleTypeDescription)
            {
                switch (_poi.Category)
                {
                    case POICategory.Beacon:

                        // A beacon shows an image for its middleground type. Any type not listed,
                        // such as none or unknown, falls to the default and shows unknownImage.
                        switch (_poi.GetMiddleGroundType())
                        {
                            case POIMiddleGroundType.satellite:
                                typeSatellite.gameObject.SetActive(true);
                                break;

                            case POIMiddleGroundType.beacon:
                                beaconImage.gameObject.SetActive(true);
                                break;

                            case POIMiddleGroundType.containers:
                                typeWreckage.gameObject.SetActive(true);
                                break;

                            case POIMiddleGroundType.escapePod:
                                typePod.gameObject.SetActive(true);
                                break;
                                
                            case POIMiddleGroundType.station:
                                stationImage.gameObject.SetActive(true);
                                break;

                            case POIMiddleGroundType.undiscovered:
                                typeUndiscovered.gameObject.SetActive(true);
                                break;
                                
                            default:
                                unknownImage.gameObject.SetActive(true);
                                Assert.IsTrue(false, "Missing icon, ask QZ to do it and add it: " + _poi.GetMiddleGroundType());
                                break;
                        }
                        break;
                        
                    case POICategory.Planet:
                        planetImage.gameObject.SetActive(true);
                        break;
                        
                    case POICategory.Station:
                        stationImage.gameObject.SetActive(true);
                        break;

                    case POICategory.Sun:
                        sunImage.gameObject.SetActive(true);
                        break;

                    // An unhandled category leaves every image hidden.
                    default:
                        Assert.IsTrue(false, "This type of POI is not set YET");
                        break;
                }
            }
            else
            {
                // A POI whose type is not yet visible always shows the unknown image.
                unknownImage.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Hides every category and middleground image plus the shop, anomaly and threat markers.
        /// Texts and shop icons are left as they were and are overwritten only when shown again.
        /// </summary>
        private void resetPoiImages()
        {
            unknownImage.gameObject.SetActive(false);
            planetImage.gameObject.SetActive(false);
            stationImage.gameObject.SetActive(false);
            sunImage.gameObject.SetActive(false);
            beaconImage.gameObject.SetActive(false);
            
            typeSatellite.gameObject.SetActive(false);
            typeWreckage.gameObject.SetActive(false);
            typePod.gameObject.SetActive(false);
            typeUndiscovered.gameObject.SetActive(false);
            
            shopPresence.SetActive(false);
            anomalyPresence.SetActive(false);
            threatPresence.SetActive(false);
        }
    }
}
