/*
 * Shop entry button that keeps its enabled state current while shown. _Init subscribes to scrap,
 * stock and hull-life changes, and _Reset removes the same handlers, so the two must stay paired
 * or redraws continue after the button is reused. Each handler just redraws the button. IsActive
 * decides availability from price, stock, and whether a repair or heal has anything to fix.
 */
using CryingSuns.Navigation;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Exploration {
	public class ExplorationPOIStationButton : ListItemButtonUI {
		protected override void _Init() {
			base._Init();
			GameState.PlayerState.OnScrapChanged += OnScrapChangedCb;
			ShopItem i = ((ShopItem)ListItem);
			i.OnStockChanged += this.AdjustToStock;
			GameState.PlayerState.Battleship.BattleshipLife.OnLifeChange += AdjustToBattleshipLife;
		}

		protected override void _Reset() {
			base._Reset();
			GameState.PlayerState.OnScrapChanged -= OnScrapChangedCb;
			// The stock handler is detached only while an item is still bound; the player-state
			// handlers are always removed.
			if (ListItem != null) {
				ShopItem i = ((ShopItem)ListItem);
				i.OnStockChanged -= this.AdjustToStock;
			}
			GameState.PlayerState.Battleship.BattleshipLife.OnLifeChange -= AdjustToBattleshipLife;
		}
	
		private void AdjustToStock(int _newStock) {
			UpdateButtonAppearance();
		}

		private void AdjustToBattleshipLife(BattleshipLife _life, float _newLife) {
			UpdateButtonAppearance();
		}

		private void OnScrapChangedCb(int _before, int _after) {
			UpdateButtonAppearance();
		}

		public override bool IsActive() {
			BattleshipState state = GameState.PlayerState.Battleship;
			ShopItem item = (ShopItem)ListItem;

			bool hasEnoughCredits = GameState.PlayerState.CanPayScrap(item.Price);
			bool hasMoreStock = item.stock > 0;

			// Repair and heal items stay inactive unless there is damage to fix, while any other
			// type needs only credits and stock. For example, BattleshipRepair with an undamaged
			// hull is inactive even when it is affordable and in stock.
			bool isNormal = item.type != ShopItemType.OfficerHeal && item.type != ShopItemType.SquadronRepair && item.type != ShopItemType.BattleshipRepair;
			bool isHealingOfficer = item.type == ShopItemType.OfficerHeal && state.HasDamagedOfficers;
			bool isHealingSquadron = item.type == ShopItemType.SquadronRepair && state.HasDamagedSquadrons;
			bool isHealingBattleship = item.type == ShopItemType.BattleshipRepair && state.HasDamagedHull;

			bool isActive = hasEnoughCredits && hasMoreStock && (isNormal || isHealingBattleship || isHealingSquadron || isHealingOfficer);

			return isActive;
		}

		public override void UpdateButtonAppearance() {
			base.UpdateButtonAppearance();
			// The scrap indicator is forced visible after the base redraw.
			scrap.SetActive(true);
		}

	}
}
