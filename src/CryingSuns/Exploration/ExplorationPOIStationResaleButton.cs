/*
 * Resale variant of the shop button that is always clickable. It shows the item's resale price in
 * the info text, except for officer heals and squadron repairs, and clears the sub text.
 */
using CryingSuns.Navigation;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Exploration {
	public class ExplorationPOIStationResaleButton : ExplorationPOIStationButton {
		public override bool IsActive() {
			return true;
		}

		public override void UpdateButtonAppearance() {
			base.UpdateButtonAppearance();

			ShopItem item = (ShopItem)ListItem;
			if (item.type != ShopItemType.OfficerHeal && item.type != ShopItemType.SquadronRepair) {
				if (infoText != null) infoText.text = item.ResalePrice.ToString();
			}
			subText.text = "";
		}
	}
}
