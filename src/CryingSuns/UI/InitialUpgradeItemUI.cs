using CryingSuns.PlayerStatus;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace CryingSuns.UI
{
    /// <summary>
    /// One upgrade of the list of a ship's initial upgrades: its title and level. Tells when the pointer enters
    /// or leaves it, so that the list can describe the hovered upgrade.
    /// </summary>
    public class InitialUpgradeItemUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TMP_Text upgradeTitle;
        [SerializeField] private TMP_Text upgradeLevel;

        /// <summary>
        /// The bool is true on enter and false on exit.
        /// </summary>
        public event UnityAction<UpgradeItem, bool> OnItemHoverStatusChanged;

        private UpgradeItem upgradeItem;

        public void LoadData(UpgradeItem _upgradeItem)
        {
            upgradeItem = _upgradeItem;
            upgradeTitle.text = upgradeItem.Title;
            // Shown as current over max, for example "2/3".
            upgradeLevel.text = upgradeItem.CurrentLevel + "/" + upgradeItem.MaxLevel;
        }

        public void OnPointerEnter(PointerEventData _eventData)
        {
            NotifyHoverStatus(true);
        }

        public void OnPointerExit(PointerEventData _eventData)
        {
            NotifyHoverStatus(false);
        }

        private void NotifyHoverStatus(bool _isHovered)
        {
            // Nothing is sent before LoadData or while nobody listens.
            if (upgradeItem != null && OnItemHoverStatusChanged != null)
            {
                OnItemHoverStatusChanged(upgradeItem, _isHovered);
            }
        }
    }
}
