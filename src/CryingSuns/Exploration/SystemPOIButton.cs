/*
 * Renders one point of interest as an entry in the system exploration list and passes left clicks
 * to its owner. InitFromPOI stores the POI and calls Refresh. Refresh subscribes to the POI's
 * threat event, then fills the title, the type icon and the expedition, shop, quest and fuel
 * lines, and tints the status background by current, visited or unvisited state. SetPlanetViz must
 * be called before the pointer can enter or leave, because both hover handlers forward the
 * highlight to planetViz. Highlight and UnHighlight share one DOTween sequence field, which is
 * killed before each new sequence starts and again in OnDestroy.
 */
using System;
using CryingSuns.Navigation;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UITools;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CryingSuns.Exploration 
{
    public class SystemPOIButton : MonoBehaviour, 
        IPointerClickHandler ,
        IPointerEnterHandler,
        IPointerExitHandler
        
    
    {
        /// <summary>
        /// These Inspector references are dereferenced without null checks in Refresh,
        /// RefreshTypeIcon or UpdateThreat, so each one has to be assigned on the prefab.
        /// </summary>
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private GameObject ShopMercenaryInfoLine;
        [SerializeField] private TextMeshProUGUI ShopMercenaryInfoText;
        [SerializeField] private GameObject ShopShipInfoLine;
        [SerializeField] private TextMeshProUGUI ShopShipInfoText;
        [SerializeField] private GameObject ShopArmyInfoLine;
        [SerializeField] private TextMeshProUGUI ShopArmyInfoText;
        [SerializeField] private GameObject GroundAnomalyInfoLine;
        [SerializeField] private TextMeshProUGUI GroundAnomalyInfoText;
        [SerializeField] private GameObject QuestInfoLine;
        [SerializeField] private TextMeshProUGUI QuestInfoText;
        [SerializeField] private GameObject FuelDepletedLine;
        [SerializeField] private GameObject FuelLine;
        [SerializeField] private TextMeshProUGUI type;
        [SerializeField] private GameObject shipPresence;
        [SerializeField] private TextMeshProUGUI alreadyVisitedText;
        [SerializeField] private TextMeshProUGUI currentSystem;
        [SerializeField] private UIGroupManager statusBackground;
        [SerializeField] private GameObject lockOverlay;

        [SerializeField] private GameObject typeSun;
        [SerializeField] private GameObject typePlanet;
        [SerializeField] private GameObject typeStation;
        [SerializeField] private GameObject typeSatellite;
        [SerializeField] private GameObject typeWreckage;
        [SerializeField] private GameObject typeBeacon;
        [SerializeField] private GameObject typePod;
        [SerializeField] private GameObject typeUnknown;
        [SerializeField] private GameObject typeUndiscovered;

        /// <summary>
        /// Holds the one running hover animation, which is replaced on each Highlight or
        /// UnHighlight, so two hover tweens never drive the same image and transform at once.
        /// </summary>
        private Sequence highlightTween;
        /// <summary>
        /// The owner assigns this, and it receives the linked POI on a left click. While it is
        /// null, clicks do nothing.
        /// </summary>
        public UnityAction<POI> OnClick;

        private POI linkedPoi;
        private PlanetViz planetViz;

        /// <summary>
        /// Must run before anything else that reads linkedPoi, because Refresh, UpdateThreat and
        /// OnPointerClick use it without a null check.
        /// </summary>
        public void InitFromPOI(POI _poi)
        {
            linkedPoi = _poi;
            Refresh();
        }

        /// <summary>
        /// Must be set before any pointer enter or exit event arrives, because both handlers call
        /// planetViz without a null check.
        /// </summary>
        public void SetPlanetViz(PlanetViz _planetViz)
        {
            planetViz = _planetViz;
        }

        public void Refresh()
        {
            // Removing the handler before adding it means repeated Refresh calls on the same POI
            // leave exactly one subscription to OnThreatChange.
            UnregisterEvents();
            linkedPoi.OnThreatChange += OnThreatChangeCb;
            UpdateThreat();
            
            title.text = linkedPoi.name;
            RefreshTypeIcon();
            
            // The text is rewritten only while an expedition is visible. Otherwise the line is
            // hidden and keeps its earlier text.
            if (linkedPoi.HasVisibleExpedition)
            {
                GroundAnomalyInfoText.text = i18n.t("expedition.modifier." + linkedPoi.Expedition.MainArtefactModifierKey);
            }
            GroundAnomalyInfoLine.SetActive(linkedPoi.HasVisibleExpedition);

            // All three shop lines start hidden so that at most one, the one matching the shop
            // type, ends up shown.
            ShopArmyInfoLine.SetActive(false);
            ShopMercenaryInfoLine.SetActive(false);
            ShopShipInfoLine.SetActive(false);
            
            if (linkedPoi.HasVisibleShop)
            {
                // With this default, a shop type outside the three cases writes its label into the
                // army text while every shop line stays hidden.
                TextMeshProUGUI infoText = ShopArmyInfoText;

                switch (linkedPoi.Shop.Type)
                {
                    case "ArmyDepot":
                        ShopArmyInfoLine.SetActive(true);
                        infoText = ShopArmyInfoText;
                        break;
                    case "SlavePost":
                        ShopMercenaryInfoLine.SetActive(true);
                        infoText = ShopMercenaryInfoText;
                        break;
                    case "Mecano":
                        ShopShipInfoLine.SetActive(true);
                        infoText = ShopShipInfoText;
                        break;
                }

                // For example, type "Mecano" shows the ship line with the translation of the key
                // cs.navigation.poi.trader.type.Mecano.
                infoText.text = i18n.t("cs.navigation.poi.trader.type." + linkedPoi.Shop.Type);
            }
            
            // Visibility below depends on IncludeQuest alone. A quest with a null EventId
            // therefore shows the line with whatever text it last held.
            if (linkedPoi.IncludeQuest && linkedPoi.EventId != null)
            {
                QuestInfoText.text = i18n.t("cs.navigation.quest") + " " + i18n.t("cs.event.quest." +linkedPoi.EventId);
            }
            QuestInfoLine.SetActive(linkedPoi.IncludeQuest);


            // The two fuel lines are exclusive. A POI that can generate fuel shows the depleted
            // line after generating and the fuel line before that. A POI that cannot generate fuel
            // shows neither line.
            FuelDepletedLine.SetActive(linkedPoi.CanGenerateFuel && linkedPoi.HasGeneratedFuel);
            FuelLine.SetActive(linkedPoi.CanGenerateFuel && !linkedPoi.HasGeneratedFuel);

            // Three exclusive states set the background tint: white for the current POI, grey for
            // a visited one, and cyan otherwise, each at 0.25 alpha. The current check runs first,
            // so the current POI shows as current even if it is also visited. CurrentPOI is
            // compared only once CurrentPOIInitialized is true.
            if (GameState.PlayerState.CurrentPOIInitialized && linkedPoi == GameState.PlayerState.CurrentPOI)
            {
                currentSystem.gameObject.SetActive(true);
                alreadyVisitedText.gameObject.SetActive(false);
                statusBackground.GetComponent<Image>().color = Color.white.EWithAlpha(0.25f);
            } else if (linkedPoi.visited)
            {
                statusBackground.GetComponent<Image>().color = Color.grey.EWithAlpha(0.25f);
                alreadyVisitedText.gameObject.SetActive(linkedPoi.visited);
                currentSystem.gameObject.SetActive(false);
            }else
            {
                alreadyVisitedText.gameObject.SetActive(false);
                currentSystem.gameObject.SetActive(false);
                statusBackground.GetComponent<Image>().color = Color.cyan.EWithAlpha(0.25f);
            }

            // The overlay is only the visual part of the tutorial lock. OnPointerClick also
            // refuses to invoke OnClick for a locked POI.
            lockOverlay.SetActive(linkedPoi.lockedForTuto);

        }


        /// <summary>
        /// Hides all nine icons, then shows at most one. The Beacon category chooses its icon from
        /// the middle-ground type, the other listed categories map directly to an icon, and
        /// unlisted values show the unknown icon and fail an assertion. A Beacon whose
        /// middle-ground type is none shows no icon at all.
        /// </summary>
        private void RefreshTypeIcon()
        {
            typeSun.SetActive(false);
            typeBeacon.SetActive(false);
            typePlanet.SetActive(false);
            typePod.SetActive(false);
            typeSatellite.SetActive(false);
            typeStation.SetActive(false);
            typeWreckage.SetActive(false);
            typeUnknown.SetActive(false);
            typeUndiscovered.SetActive(false);

            type.text = linkedPoi.TypeDescription;

            switch (linkedPoi.Category)
            {
                case POICategory.Beacon:
                    switch (linkedPoi.GetMiddleGroundType())
                    {
                        case POIMiddleGroundType.none:
                            break;
                        case POIMiddleGroundType.satellite:
                            typeSatellite.SetActive(true);
                            break;
                        case POIMiddleGroundType.beacon:
                            typeBeacon.SetActive(true);
                            break;
                        case POIMiddleGroundType.containers:
                            typeWreckage.SetActive(true);
                            break;
                        case POIMiddleGroundType.escapePod:
                            typePod.SetActive(true);
                            break;
                        case POIMiddleGroundType.station:
                            typeStation.SetActive(true);
                            break;
                        case POIMiddleGroundType.undiscovered:
                            typeUndiscovered.SetActive(true);
                            break;
                        default:
                            typeUnknown.SetActive(true);
                            Assert.IsTrue(false, "Missing icon, ask Sam to do it and add it: " + linkedPoi.GetMiddleGroundType());
                            break;
                    }

                    break;
                case POICategory.Station:
                    typeStation.SetActive(true);
                    break;
                case POICategory.Sun:
                    typeSun.SetActive(true);
                    break;
                case POICategory.Planet:
                    typePlanet.SetActive(true);
                    break;
                default:
                    typeUnknown.SetActive(true);
                    Assert.IsTrue(false, "Missing icon, ask Sam to do it and add it: " + linkedPoi.Category);
                    break;
            }
        }


        /// <summary>
        /// Detaches from the POI event and stops the hover tween, so neither keeps touching this
        /// object after it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            UnregisterEvents();
            CleanHighlightTween();
        }

        private void UnregisterEvents()
        {
            if (linkedPoi != null)
            {
                linkedPoi.OnThreatChange -= OnThreatChangeCb;
            }

        }

        private void OnThreatChangeCb(POI _poi)
        {
            UpdateThreat();
        }
        
        /// <summary>
        /// Shows the ship-presence marker while the POI reports a potential threat. It runs on
        /// every Refresh and on each threat-change event.
        /// </summary>
        private void UpdateThreat()
        {
            shipPresence.SetActive(linkedPoi.HasPotentialThreat());

        }
        
        /// <summary>
        /// Only the left button counts. The lock check is nested inside, so a click on a locked POI
        /// is ignored rather than passed on.
        /// </summary>
        public void OnPointerClick(PointerEventData _pointerEventData)
        {
            if (_pointerEventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            
            if (OnClick != null)
            {
                if (!linkedPoi.lockedForTuto)
                    OnClick.Invoke(linkedPoi);
            }
        }

        public void Highlight()
        {
            // Killing the previous sequence first lets a hover that arrives mid-UnHighlight start
            // from the current alpha and position instead of competing with the older tween.
            CleanHighlightTween();
            
            highlightTween = DOTween.Sequence();
            
           // Both tweens are inserted at time 0, so the fade to 0.4 alpha and the move to local X
           // 10 run together over 0.25 seconds.
           highlightTween.Insert(0f, statusBackground.GetComponent<Image>().DOFade(0.4f, 0.25f));
           highlightTween.Insert(0f, GetComponent<RectTransform>().DOLocalMoveX(10f, 0.25f));
        }        
        
        public void UnHighlight()
        {
            CleanHighlightTween();
            
            highlightTween = DOTween.Sequence();
            
            // Goes back to the 0.25 alpha that Refresh passes to EWithAlpha and to local X 0, over
            // the same 0.25 seconds.
            highlightTween.Insert(0f, statusBackground.GetComponent<Image>().DOFade(0.25f, 0.25f));
            highlightTween.Insert(0f, GetComponent<RectTransform>().DOLocalMoveX(0f, 0.25f));
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            UnHighlight();
            planetViz.UnHighlight();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Highlight();
            planetViz.Highlight();
        }

        /// <summary>
        /// The IsActive check skips Kill for a sequence DOTween has already finished and dropped.
        /// The field is cleared in both cases.
        /// </summary>
        private void CleanHighlightTween()
        {
            if (highlightTween != null && highlightTween.IsActive())
            {
                highlightTween.Kill();
            }
            highlightTween = null;
        }
    }
}
