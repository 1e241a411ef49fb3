/*
 * Builds the upgrade panel from an UpgradeModel and drives its info box. AttachTo creates one
 * UpgradeItemUI row per model item, under a holder chosen by upgrade group, and subscribes to each
 * row's hover events. Hovering a row shows its description and current level and remembers the
 * item. Hovering a level button previews that level's cost and description. The next-level block
 * then fades in while its title background moves toward the primary colour if affordable, or
 * neutral otherwise.
 */
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UITools;
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;


namespace CryingSuns.PlayerStatus {
    public class UpgradeUI : MonoBehaviour {
        UpgradeModel upgradeModel;

        [SerializeField] private UpgradeItemUI UpgradeItemPrefab;
        private List<UpgradeItemUI> upgradeItemUIList = new List<UpgradeItemUI>();

        //HOLDERS
        [SerializeField] Transform upgradeItemHolder;
        [SerializeField] Transform squadronItemHolder;
        [SerializeField] Transform weaponsItemHolder;
        [SerializeField] Transform hullItemHolder;
        [SerializeField] Transform subsystemsItemHolder;

        //BASE INFO
        [SerializeField] UIGroupManager upgradeInfo;
        [SerializeField] TextMeshProUGUI upgradeInfoText;

        //LEVEL NEXT
        [SerializeField] TextMeshProUGUI upgradeInfoCurrentLevelTitleText;
        [SerializeField] TextMeshProUGUI upgradeInfoCurrentLevelText;
        [SerializeField] CanvasGroup upgradeInfoNextLevel;
        [SerializeField] GameObject upgradeInfoNextLevelBorder;
        [SerializeField] CryingSuns.Tools.Colorifier upgradeInfoNextLevelTitleBackground;
        [SerializeField] TextMeshProUGUI upgradeInfoNextLevelTitleText;
        [SerializeField] TextMeshProUGUI upgradeInfoNextLevelText;
        [SerializeField] TextMeshProUGUI upgradeInfoNextLevelPriceText;
        [SerializeField] TextMeshProUGUI notEnoughScrap;
        /// <summary>
        /// Only one hover animation is kept; CleanHoveredSequence kills it before it is replaced.
        /// </summary>
        Sequence hoveredTween = null;
        /// <summary>
        /// The item last hovered through OnUpgradeItemHovered; a level hover with a null item falls
        /// back to it.
        /// </summary>
        UpgradeItem upgradeItem = null;

        public void AttachTo(UpgradeModel _upgradeModel) {
            upgradeModel = _upgradeModel;
            upgradeItemUIList.Clear();
            upgradeInfo.InstantHide();
            
            HierarchyTools.DestroyChildren(squadronItemHolder, 1);
            HierarchyTools.DestroyChildren(weaponsItemHolder, 1);
            HierarchyTools.DestroyChildren(hullItemHolder, 1);
            HierarchyTools.DestroyChildren(subsystemsItemHolder, 2);

            // Persists across iterations: a type that reaches the default case reuses the previous
            // item's holder, or upgradeItemHolder for the first item.
            Transform currentHolder = upgradeItemHolder;

            // Iteration follows the model's GetOrder sorting, so rows inside each holder appear in
            // that order.
            foreach (UpgradeItem item in upgradeModel) {
                switch (item.Type) {
                    case UpgradeType.Hull:
                    case UpgradeType.HullBar:
                    case UpgradeType.HullSupportDock:
                    case UpgradeType.HeatCapacitor:
                        currentHolder = hullItemHolder;
                        break;
                    case UpgradeType.SquadronDock:
                    case UpgradeType.SquadronLockReduction:
                    case UpgradeType.SquadronsSupportDock:
                        currentHolder = squadronItemHolder;
                        break;
                    case UpgradeType.WeaponDock:
                    case UpgradeType.WeaponsSupportDock:
                        currentHolder = weaponsItemHolder;
                        break;
                    case UpgradeType.Refuel:
                    case UpgradeType.LongRangeScanner:
                    case UpgradeType.ExpeditionImprovedRetreat:
                        currentHolder = subsystemsItemHolder;
                        break;
                    default:
                        Assert.IsFalse(true, $"What's that upgradeType ? {item.Type}");
                        break;

                }
                UpgradeItemUI itemUI = Instantiate(UpgradeItemPrefab, currentHolder);
                itemUI.AttachTo(item, upgradeModel);
                itemUI.UpgradeItemHovered += OnUpgradeItemHovered;
                itemUI.UpgradeItemNextLevelButtonHovered += OnUpgradeItemNextLevelButtonHovered;

                upgradeItemUIList.Add(itemUI);
            }
        }

        /// <summary>
        /// The callback runs once, on the next OnGroupHidden after this call, and then unsubscribes
        /// itself. If this toggle shows the group, the callback waits for a later hide.
        /// </summary>
        public void Toggle(UnityAction _callBack = null) {

            // need to call callback once the hide animation is finished, so add a callback and remove it right after being used
            if (_callBack != null) {
                // Declared as null first so the lambda can refer to itself when it unsubscribes.
                UnityAction<UIGroupManager> autoRemovingCallback = null;
                autoRemovingCallback = (UIGroupManager _uigm) => {
                    UIGroupManager uiGM = GetComponent<UIGroupManager>();
                    uiGM.OnGroupHidden -= autoRemovingCallback;
                    _callBack();
                };
                UIGroupManager uigm = GetComponent<UIGroupManager>();
                uigm.OnGroupHidden += autoRemovingCallback;
            }
            GetComponent<UIGroupManager>().Toggle();
        }

        public void Hide() {
            GetComponent<UIGroupManager>().Hide(0);
        }

        public void OnUpgradeItemHovered(UpgradeItem _upgradeItem) {
            if (_upgradeItem != null) {
                upgradeInfoText.text = _upgradeItem.Description;
                upgradeInfoCurrentLevelTitleText.text = i18n.t("cs.upgrade.currentlevel") + " " + _upgradeItem.CurrentLevel;
                upgradeInfoCurrentLevelText.text = _upgradeItem.LevelDescription;
                upgradeItem = _upgradeItem;
                // -1 asks for the item's real next level, which runs RefreshNextLevel and the
                // affordability tween.
                OnUpgradeItemNextLevelButtonHovered(_upgradeItem, -1);
                upgradeInfo.Show();
            }
            else {
                // With the item cleared, a later level hover with a null item refreshes nothing.
                upgradeItem = null;
                upgradeInfo.Hide(0);
            }
        }

        /// <summary>
        /// Fills the next-level block for the item's real next step; a null item does nothing. At
        /// max level, the price row is hidden and the "no more" texts are shown. Otherwise the
        /// title shows CurrentLevel+1 (level 2 gives next level 3), with the price and a
        /// not-enough-scrap warning when the player can't pay.
        /// </summary>
        void RefreshNextLevel(UpgradeItem _upgradeItem) {
            if (_upgradeItem != null) {
                bool isMaxed = _upgradeItem.IsAtMaxLevel;

                // Switched off here; the caller turns it back on when the price is affordable.
                upgradeInfoNextLevelBorder.SetActive(false);

                if (isMaxed) {
                    upgradeInfoNextLevelPriceText.transform.parent.gameObject.SetActive(false);
                    upgradeInfoNextLevelText.text = i18n.t("cs.upgrade.nomore");
                    upgradeInfoNextLevelTitleText.text = i18n.t("cs.upgrade.maxlevel");
                    notEnoughScrap.gameObject.SetActive(false);
                }
                else {
                    upgradeInfoNextLevelPriceText.transform.parent.gameObject.SetActive(true);
                    upgradeInfoNextLevelTitleText.text = i18n.t("cs.upgrade.nextlevel") + " " + (_upgradeItem.CurrentLevel + 1);
                    int upgradePrice = GameConfig.Configuration.UpgradeConfiguration.GetUpgradePrice(_upgradeItem);
                    bool canPay = !isMaxed && GameState.PlayerState.CanPayScrap(upgradePrice);
                    notEnoughScrap.gameObject.SetActive(!canPay);
                    upgradeInfoNextLevelText.text = _upgradeItem.NextLevelDescription();
                    upgradeInfoNextLevelPriceText.text = upgradePrice.ToString();

                }
            }
        }


        /// <summary>
        /// A negative _level previews the real next level with an affordability check. A value of 0
        /// or more is a zero-based index into the cost list: 2 shows title "level 3", cost
        /// GetCosts(type)[2] and level 3's description. An index past the list throws. In that
        /// preview, and for a null item, canPay stays false, so the border stays off and the colour
        /// goes neutral.
        /// </summary>
        public void OnUpgradeItemNextLevelButtonHovered(UpgradeItem _upgradeItem, int _level) {
                int cost = 0;
                bool canPay = false;

                if (_upgradeItem != null) {
                    if (_level < 0) {
                        if (!_upgradeItem.IsAtMaxLevel) {
                            cost = GameConfig.Configuration.UpgradeConfiguration.GetUpgradePrice(_upgradeItem);
                            canPay = GameState.PlayerState.CanPayScrap(cost);
                        }
                        RefreshNextLevel(_upgradeItem);
                    }
                    else {
                        upgradeInfoNextLevelPriceText.transform.parent.gameObject.SetActive(true);
                        upgradeInfoNextLevelTitleText.text = i18n.t("cs.upgrade.level") + " " + (_level + 1);
                        cost = GameConfig.Configuration.UpgradeConfiguration.GetCosts(_upgradeItem.Type)[_level];
                        upgradeInfoNextLevelText.text = UpgradeItem.GetLevelDescription(_upgradeItem.Type, _level + 1);
                        upgradeInfoNextLevelPriceText.text = cost.ToString();
                        notEnoughScrap.gameObject.SetActive(false);
                    }
                }
                else {
                    RefreshNextLevel(upgradeItem);
                }

                CleanHoveredSequence();
                hoveredTween = DOTween.Sequence();

                upgradeInfoNextLevelBorder.SetActive(canPay);
                Color color = canPay ? GameConfig.Configuration.ColorsConfiguration.PrimaryColor : GameConfig.Configuration.ColorsConfiguration.DefaultNeutral;
                // Captured now, so a hover that interrupts a running tween starts from the partly
                // blended colour.
                Color previousColor = upgradeInfoNextLevelTitleBackground.Color;

                // Fades the block to fully opaque over 0.15 s. OnUpdate is set on the sequence and
                // lerps the title background by the sequence's elapsed fraction.
                hoveredTween.Append(upgradeInfoNextLevel.DOFade(1, 0.15f)).OnUpdate(() => {
                    upgradeInfoNextLevelTitleBackground.Color = Color.Lerp(previousColor, color, hoveredTween.ElapsedPercentage(true));
                });

        }

        /// <summary>
        /// The null check skips rows Unity has already destroyed. Killing the tween stops its
        /// OnUpdate from writing to destroyed components.
        /// </summary>
        public void OnDestroy() {
            foreach (UpgradeItemUI itemUI in upgradeItemUIList) {
                if (itemUI != null) {
                    itemUI.UpgradeItemHovered -= OnUpgradeItemHovered;
                    itemUI.UpgradeItemNextLevelButtonHovered -= OnUpgradeItemNextLevelButtonHovered;
                }
            }
            CleanHoveredSequence();
        }


        void CleanHoveredSequence() {
            // A killed tween reports itself inactive and is skipped; the field is cleared either
            // way.
            if (hoveredTween != null && hoveredTween.IsActive()) {
                hoveredTween.Kill();
            }
            hoveredTween = null;
        }
    }
}
