/*
 * Fills, places and fades a hover panel that describes one navigation system. RefreshSystemData
 * copies the model's name, quest, reachability from the player's current system, specials, points
 * of interest and alert level into the widgets. It then rebuilds the layout and calls
 * ReplaceInfoPanel to put the panel beside the system on screen. Show places the panel again for
 * the last refreshed system and slides it 20 units inward while fading it in, and Hide fades it
 * out. Both replace the shared hoverSequence, and the previous tween is killed before each new one
 * is built.
 */
using System.Linq;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UITools;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace CryingSuns.Navigation
{
    public class NavigationSystemHoverController : MonoBehaviour
    {
        [SerializeField]
        private PoiDescriptionHover[] poiDescriptions;

        [SerializeField]
        private SystemSpecialsOnHoverPanel specials;

        [SerializeField]
        private TextMeshProUGUI systemName;
        
        [SerializeField]
        private RectTransform systemDataHolder;

        [SerializeField]
        private RectTransform leftPostiion;

        [SerializeField]
        private RectTransform rightPosition;
        
        [SerializeField]
        private GameObject tooFar;


        [SerializeField]
        private GameObject neonCost;

        [SerializeField]
        private GameObject yourehere;

        [SerializeField]
        private Image alertLevelBackground;

        [SerializeField]
        private Image alertLevelIcon;

        [SerializeField]
        private TMP_Text alertLevelText;

        [SerializeField]
        private TMP_Text alertLevelDescriptionText;


        [SerializeField]
        private GameObject alertLevelHolder;

        [SerializeField]
        private GameObject alertLevelWarning;

        [SerializeField]
        private GameObject questInfo;

        [SerializeField]
        private TMP_Text questInfoText;


        [SerializeField]
        private Image windowBackground;

        [SerializeField]
        private Image windowBorder;

        /// <summary>
        /// Extra vertical space, in canvas units, kept between the panel's top or bottom edge and
        /// the canvas edge when ReplaceInfoPanel clamps the panel.
        /// </summary>
        [SerializeField]
        private float vMargin = 10;
        /// <summary>
        /// The tween for the current Show or Hide; each call replaces it, and OnDestroy kills it.
        /// </summary>
        private Sequence hoverSequence;


        /// <summary>
        /// The last system given to RefreshSystemData; Show uses it to place the panel again, and
        /// skips placement while it is still null.
        /// </summary>
        private NavigationSystemViz currentSystem;

        private UIGroupManager uiGroupManager;

        /// <summary>
        /// The panel starts hidden and inactive, and stays that way until RefreshSystemData
        /// activates it.
        /// </summary>
        private void Start()
        {
            uiGroupManager = GetComponent<UIGroupManager>();

            uiGroupManager.InstantHide();
            gameObject.SetActive(false);
        }

        public void RefreshSystemData(NavigationSystemViz _system)
        {
            NavigationSystem systemInfo = _system.SystemModel;

            currentSystem = _system;

            systemName.text = i18n.t("cs.navigation.systemHover.title", "NAME", systemInfo.VisibleName);
            // All three reachability markers are reset, so after the branch below exactly one is
            // on, whatever system was shown before.
            tooFar.SetActive(false);
            neonCost.SetActive(false);
            yourehere.SetActive(false);
            questInfo.SetActive(systemInfo.HasVisibleQuest);

            if (systemInfo.HasVisibleQuest)
            {
                questInfoText.text = i18n.t("cs.navigation.quest") + " " + i18n.t("cs.event.quest." + systemInfo.QuestId);
            }

            // The player's own system shows "you're here". A system whose ConnectedSystems
            // contains the player's system is one jump away and shows the neon cost. Every other
            // system shows "too far".
            if (systemInfo == GameState.PlayerState.CurrentSystem)
            {
                yourehere.SetActive(true);
            }
            else if (systemInfo.ConnectedSystems.Contains(GameState.PlayerState.CurrentSystem))
            {
                neonCost.SetActive(true);
            }
            else
            {
                tooFar.SetActive(true);
            }


            specials.UpdateShipCounter(systemInfo.ThreatCount);
            specials.UpdateAnomaly(systemInfo.HasExpedition);
            specials.UpdateTrader(systemInfo.HasShop);


            // Each slot shows the point of interest with the same index, but only if the system is
            // at least Known and not Hostile; other slots are hidden. For example, 3 slots and 2
            // POIs on a Known Neutral system fill slots 0 and 1 and hide slot 2.
            for (int i = 0; i < poiDescriptions.Length; i++)
            {
                if (i < systemInfo.PointsOfInterest.Count && systemInfo.Visibility >= SystemVisibilityType.Known && _system.SystemModel.AlertLevel != NavigationAlertLevel.Hostile)
                {
                    poiDescriptions[i].UpdatePoiData(systemInfo.PointsOfInterest[i]);
                    poiDescriptions[i].gameObject.SetActive(true);
                }
                else
                {
                    poiDescriptions[i].gameObject.SetActive(false);
                }
            }

            gameObject.SetActive(true);
            // Specials are switched back on every refresh, because the hostile branch below turns
            // them off.
            specials.gameObject.SetActive(true);
            if (_system.SystemModel.AlertLevel != NavigationAlertLevel.Neutral)
            {
                alertLevelHolder.SetActive(true);

                alertLevelIcon.color = _system.SystemModel.AlertLevel.GetColor();
                alertLevelText.color = _system.SystemModel.AlertLevel.GetColor();
                // The description uses the alert color with its RGB scaled to 30% and its alpha
                // kept; the background below uses the same color at half alpha.
                alertLevelDescriptionText.color = _system.SystemModel.AlertLevel.GetColor() * new Color(0.3f, 0.3f, 0.3f, 1);

                // The localization keys are built from the lower-cased enum name, so renaming an
                // alert level changes the keys that are looked up.
                alertLevelText.text = i18n.t("cs.navigation.alert." + _system.SystemModel.AlertLevel.ToString().ToLower());
                alertLevelDescriptionText.text = i18n.t("cs.system.threatLevel." + _system.SystemModel.AlertLevel.ToString().ToLower() + ".description");
                alertLevelBackground.color = _system.SystemModel.AlertLevel.GetColor() * new Color(1, 1, 1, 0.5f);

                // Any non-neutral level other than Suspicious gets the hostile colors and also
                // hides the specials panel.
                if (_system.SystemModel.AlertLevel == NavigationAlertLevel.Suspicious)
                {
                    windowBackground.color = GameConfig.Configuration.ColorsConfiguration.SuspiciousAlert.EWithAlpha(0.5f);
                    windowBorder.color = GameConfig.Configuration.ColorsConfiguration.SuspiciousAlert;
                }
                else
                {
                    windowBackground.color = GameConfig.Configuration.ColorsConfiguration.HostileAlert.EWithAlpha(0.5f);
                    windowBorder.color = GameConfig.Configuration.ColorsConfiguration.HostileAlert;
                    specials.gameObject.SetActive(false);
                }
            }
            else
            {
                alertLevelHolder.SetActive(false);
                windowBackground.color = GameConfig.Configuration.ColorsConfiguration.NeutralAlert.EWithAlpha(0.5f);
                windowBorder.color = GameConfig.Configuration.ColorsConfiguration.NeutralAlert;
            }

            // The warning shows whether the alert level is flagged to change, separately from the
            // current level.
            alertLevelWarning.SetActive(_system.SystemModel.AlertWillChange);

            // The layout must be rebuilt here so that systemDataHolder's sizeDelta matches the new
            // content before ReplaceInfoPanel reads its height.
            LayoutRebuilder.ForceRebuildLayoutImmediate(systemDataHolder.GetComponent<RectTransform>());

            ReplaceInfoPanel(currentSystem.transform.position);
        }

        /// <summary>
        /// Picks the right anchor slot when the system's world x is above 0, and the left slot
        /// otherwise (so x = 0 counts as left). It then projects the world position through the
        /// canvas camera into the parent's local space. Finally it shifts the point vertically so
        /// the panel, plus vMargin, fits inside half the canvas height above and below the centre.
        /// </summary>
        private void ReplaceInfoPanel(Vector3 localPos)
        {
            bool xPositive = localPos.x > 0;

            RectTransform container = systemDataHolder.GetComponent<RectTransform>();

            if (xPositive)
            {
                container.anchoredPosition = rightPosition.anchoredPosition;
                container.localRotation = rightPosition.localRotation;
            }
            else
            {
                container.anchoredPosition = leftPostiion.anchoredPosition;
                container.localRotation = leftPostiion.localRotation;
            }

            Canvas parentCanvas = GetComponentInParent<Canvas>();
            Camera canvasCamera = parentCanvas.worldCamera;
            Vector3 camScreenPos = canvasCamera.WorldToScreenPoint(localPos);

            Vector2 pointPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent as RectTransform, camScreenPos, canvasCamera, out pointPos);
            float screenHalfHeight = parentCanvas.GetComponent<RectTransform>().sizeDelta.y / 2;

            // maxMargin is the room left above the panel's top edge and minMargin the room below
            // its bottom edge. For example, with half-height 540, panel height 200, vMargin 10 and
            // point y 480: maxMargin = 540 - |590| = -50 and minMargin = 540 - |370| = 170, so y
            // moves to 430.
            float maxMargin = screenHalfHeight - Mathf.Abs(pointPos.y + systemDataHolder.GetComponent<RectTransform>().sizeDelta.y / 2 + vMargin);
            float minMargin = screenHalfHeight - Mathf.Abs(pointPos.y - systemDataHolder.GetComponent<RectTransform>().sizeDelta.y / 2 - vMargin);

            // If the panel overflows at both edges, it is taller than the canvas allows, so it is
            // centred at y 0.
            if (maxMargin < 0 && minMargin < 0)
            {
                pointPos = pointPos.EWithY(0);
            }
            else if (maxMargin < 0)
            {
                pointPos = pointPos.EWithY(pointPos.y + maxMargin);
            }
            else if (minMargin < 0)
            {
                // A negative minMargin means the panel overflows at the bottom, and subtracting it
                // raises y. For example, y -480 with the numbers above gives minMargin -50, so y
                // becomes -430.
                pointPos = pointPos.EWithY(pointPos.y - minMargin);
            }

            (transform as RectTransform).anchoredPosition = pointPos;
        }

        /// <summary>
        /// Computes the final position first, then jumps 20 units further out on the panel's side
        /// and tweens back to that position while fading to full alpha over 0.25 s.
        /// </summary>
        public void Show()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(systemDataHolder.GetComponent<RectTransform>());

            if (currentSystem != null)
            {
                ReplaceInfoPanel(currentSystem.transform.position);
            }

            Vector3 anchoredPos = (transform as RectTransform).anchoredPosition;

            if (anchoredPos.x > 0)
            {
                (transform as RectTransform).anchoredPosition = anchoredPos.EWithX(anchoredPos.x + 20);
            }
            else
            {
                (transform as RectTransform).anchoredPosition = anchoredPos.EWithX(anchoredPos.x - 20);
            }

            // The default Kill(true) completes the previous tween, so its end values are applied
            // before the new tween starts.
            CleanHoverSequence();
            hoverSequence = DOTween.Sequence();            
            hoverSequence.Insert(0, GetComponent<CanvasGroup>().DOFade(1, 0.25f));
            hoverSequence.Insert(0, GetComponent<RectTransform>().DOAnchorPos(anchoredPos, 0.25f));
        }

        public void Hide()
        {
            CleanHoverSequence();
            hoverSequence = DOTween.Sequence();
            hoverSequence.Insert(0, GetComponent<CanvasGroup>().DOFade(0, 0.25f));
        }

        /// <summary>
        /// IsActive skips sequences DOTween has already finished or killed. _complete decides
        /// whether the tween jumps to its final values when it is killed.
        /// </summary>
        private void CleanHoverSequence(bool _complete = true)
        {
            if (hoverSequence != null && hoverSequence.IsActive())
            {
                hoverSequence.Kill(_complete);
            }
            hoverSequence = null;
        }

        /// <summary>
        /// Killing without completing means no final values are pushed onto components that are
        /// being torn down.
        /// </summary>
        private void OnDestroy()
        {
            CleanHoverSequence(false);
        }
    }
}
