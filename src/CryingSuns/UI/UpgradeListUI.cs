/*
 * Builds the upgrade list from an UpgradeModel, sorting each upgrade by its type into one of four
 * column holders: squadrons, weapons, hull or subsystems. Each refresh destroys the holders'
 * existing children and instantiates one item per upgrade. It also subscribes to each item's hover
 * event and keeps the item in upgradeUIs so OnDestroy can unsubscribe. Hovering an item fills the
 * shared description and level fields for its type and current level and shows the description
 * group; leaving the item hides it.
 */
using System.Collections.Generic;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.UI;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.UI
{
    public class UpgradeListUI : MonoBehaviour 
    {
        [SerializeField] private InitialUpgradeItemUI upgradeItemPrefab;
        [SerializeField] private Transform upgradeSquadronsItemHolder;
        [SerializeField] private Transform upgradeWeaponsItemHolder;
        [SerializeField] private Transform upgradeHullItemHolder;
        [SerializeField] private Transform upgradeSubSystemsItemHolder;

        [SerializeField] private TextMeshProUGUI upgradeDescriptionField;
        [SerializeField] private TextMeshProUGUI upgradeDescriptionLevelField;
        [SerializeField] private UIGroupManager descriptionGroup;

        private List<InitialUpgradeItemUI> upgradeUIs = new List<InitialUpgradeItemUI>();

        private void OnDestroy()
        {
            // Unsubscribes from every item created by any refresh, since each one was added to
            // upgradeUIs.
            foreach (var upgradeUI in upgradeUIs)
            {
                upgradeUI.OnItemHoverStatusChanged -= UpdateDescriptionField;
            }
        }

        public void RefreshUsingUpgradeState(UpgradeModel _upgradeModel)
        {
            HierarchyTools.DestroyChildren(upgradeSquadronsItemHolder);
            HierarchyTools.DestroyChildren(upgradeWeaponsItemHolder);
            HierarchyTools.DestroyChildren(upgradeHullItemHolder);
            HierarchyTools.DestroyChildren(upgradeSubSystemsItemHolder);

            // Starts at the squadron column. Because currentHolder is only reassigned by known
            // types, an unrecognized type asserts and lands in the previous upgrade's holder, or
            // in the squadron column if it comes first.
            Transform currentHolder = upgradeSquadronsItemHolder;

            foreach (UpgradeItem upgradeItem in _upgradeModel.upgradesLevels)
            {
                switch (upgradeItem.Type)
                {
                    case UpgradeType.Hull:
                    case UpgradeType.HullBar:
                    case UpgradeType.HullSupportDock:
                    case UpgradeType.HeatCapacitor:
                        currentHolder = upgradeHullItemHolder;
                        break;

                    case UpgradeType.SquadronDock:
                    case UpgradeType.SquadronLockReduction:
                    case UpgradeType.SquadronsSupportDock:
                        currentHolder = upgradeSquadronsItemHolder;
                        break;

                    case UpgradeType.WeaponDock:
                    case UpgradeType.WeaponsSupportDock:
                        currentHolder = upgradeWeaponsItemHolder;
                        break;

                    case UpgradeType.Refuel:
                    case UpgradeType.LongRangeScanner:
                    case UpgradeType.ExpeditionImprovedRetreat:
                        currentHolder = upgradeSubSystemsItemHolder;
                        break;
                    default:
                        Assert.IsFalse(true, "What's that upgradeType ? " + upgradeItem.Type);
                        break;
                }

                // Each item becomes a child of the chosen holder, so the next refresh's
                // DestroyChildren removes it.
                InitialUpgradeItemUI itemUI = Instantiate(upgradeItemPrefab, currentHolder);
                itemUI.OnItemHoverStatusChanged += UpdateDescriptionField;
                itemUI.LoadData(upgradeItem);
                upgradeUIs.Add(itemUI);
            }

            // The description starts hidden after every rebuild and stays hidden until an item is
            // hovered.
            descriptionGroup.InstantHide(false);
        }

        public void UpdateDescriptionField(UpgradeItem _upgradeItem, bool _isHovered)
        {
            if (_isHovered)
            {
                // Both texts come from static lookups keyed by type and current level, not from
                // the hovered widget itself.
                upgradeDescriptionField.text = UpgradeItem.GetDescription(_upgradeItem.Type, _upgradeItem.CurrentLevel);
                upgradeDescriptionLevelField.text = UpgradeItem.GetLevelDescription(_upgradeItem.Type, _upgradeItem.CurrentLevel);
                descriptionGroup.Show();
            }
            else
            {
                descriptionGroup.Hide();
            }
        }
    }
}
