/*
 * Drives one upgrade row: a pip per level, a price tag and a buy button. It repaints whenever
 * scrap or upgrade levels change. AttachTo must run before anything else, because every other
 * member reads upgradeItem. AttachTo first drops the old listeners so repeated attaches don't
 * stack. A click pays scrap, applies the upgrade through the model and schedules a save, and the
 * model's OnLevelUpgraded then drives the refresh. Hover on the row, the button or a pip is passed
 * on through the two events and animated with DOTween.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using CryingSuns.Outcomes;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns.PlayerStatus {
	public class UpgradeItemUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
		[SerializeField] private Image                 background;
		[SerializeField] private GenericButton         increaseLevelButton;
		[SerializeField] private UpgradeLevelItemUI    upgradeLevelPrefab;
		[SerializeField] private Transform             upgradeLevelItemHolder;
		[SerializeField] private TMP_Text              upgradeTitle;

		[SerializeField] private TMP_Text              upgradeCost;
		[SerializeField] private GameObject            maxReached;
		[SerializeField] private Image                 pico;


		private UpgradeItem  upgradeItem;
		private UpgradeModel upgradeModel;

		/// <summary>
		/// A null argument means the row is no longer hovered.
		/// </summary>
		public event UnityAction<UpgradeItem>          UpgradeItemHovered;
		/// <summary>
		/// A level of -1 means the next level; any other value is a hovered pip's index. A null
		/// item clears the preview.
		/// </summary>
		public event UnityAction<UpgradeItem, int>     UpgradeItemNextLevelButtonHovered;


		/// <summary>
		/// Index i holds the pip for level i, so indexing by CurrentLevel picks the pip of the next
		/// level to buy.
		/// </summary>
		private List<UpgradeLevelItemUI> levelItemList = new List<UpgradeLevelItemUI>();
		private Sequence                 hoveredTween;
		private bool                     hovered;

		public void AttachTo( UpgradeItem _upgradeItem, UpgradeModel _upgradeModel ) {
			if ( levelItemList == null ) levelItemList = new List<UpgradeLevelItemUI>();
			// This must run before the fields are overwritten, because it unsubscribes from the
			// previous model.
			CleanRefreshListeners();
			upgradeItem  = _upgradeItem;
			upgradeModel = _upgradeModel;

			HierarchyTools.DestroyChildren( upgradeLevelItemHolder );

			var config = GameConfig.Configuration.UpgradeConfiguration;

			int maxLevel = upgradeItem.MaxLevel;

			levelItemList.Clear();

			// MaxLevel pips are made; with max 3 they cover levels 0, 1 and 2.
			for ( int i = 0; i < maxLevel; i++ ) {
				var levelItem = Instantiate( upgradeLevelPrefab, upgradeLevelItemHolder );
				levelItem.AttachTo( i, _upgradeItem, _upgradeModel);
				levelItem.OnLevelItemHovered += OnLevelItemHovered;
				levelItemList.Add( levelItem );
			}



			UpdateState();

			upgradeTitle.text = ( "cs.upgrade.title." + upgradeItem.Type ).t();

			background.color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha( 0.25f );
			pico.color       = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha( 0f );

			// This reads GameState.PlayerState without a check, so a player state must exist at
			// attach time.
			AddRefreshListeners();
		}

		public void AddRefreshListeners() {
			GameState.PlayerState.OnScrapChanged += OnScrapChangedCb;
			upgradeModel.OnLevelUpgraded         += OnLevelUpgradedCb;
		}

		public void CleanRefreshListeners() {
			if ( GameState.HasPlayerState ) {
				GameState.PlayerState.OnScrapChanged -= OnScrapChangedCb;
			}

			if ( upgradeModel != null ) {
				upgradeModel.OnLevelUpgraded -= OnLevelUpgradedCb;
			}

			foreach ( var item in levelItemList ) {
				if ( item != null ) {
					item.OnLevelItemHovered -= OnLevelItemHovered;
				}
			}

			if ( increaseLevelButton != null ) {
				increaseLevelButton.onPointerHovered -= OnUpgradeItemNextLevelButtonHovered;
			}
		}

		private void OnDestroy() {
			CleanRefreshListeners();
			CleanHoveredSequence();
		}

		public void OnIncreaseButtonClicked() {
			int price = GameConfig.Configuration.UpgradeConfiguration.GetUpgradePrice( upgradeItem );

			// Only a successful payment applies the upgrade and schedules the save.
			if ( GameState.PlayerState.TryPayScrap( price , OutcomeContext.Upgrade ) ) {
				upgradeModel.ApplyOneUpgrade( upgradeItem.Type );
				GameState.ScheduleSave();
			}
			else {
				// UpdateState makes the button non-interactable when scrap is short, so reaching
				// this branch trips the assertion.
				Assert.IsTrue( false, "Trying to buy something too expensive !" );
			}
		}

		public void OnLevelUpgradedCb( UpgradeItem _unused ) {
			UpdateState();
			if ( hovered ) {
				// UpdateState has just hidden every pulsing pip, so a still-hovered row replays
				// the hover to restore the preview.
				RefreshNextStatus();
			}
		}

		public void OnScrapChangedCb( int _unused, int _unused2 ) {
			UpdateState();
			if ( hovered ) {
				RefreshNextStatus();
			}
		}

		public void UpdateState() {
			var config = GameConfig.Configuration.UpgradeConfiguration;


			int maxLevel = upgradeItem.MaxLevel;

			Assert.IsFalse( upgradeItem.CurrentLevel > maxLevel,
											"Trying to upgrade " + upgradeItem.Type + " to level " + upgradeItem.CurrentLevel
																											+ " but maximum is " + maxLevel + " in configuration"
											);

			// gotRoom ends up true only when a level remains and its price can be paid.
			bool gotMaximum = upgradeItem.CurrentLevel >= maxLevel;
			bool gotRoom    = !gotMaximum;
			if ( gotRoom ) {
				var priceForNewUpgrade = config.GetUpgradePrice( upgradeItem );
				gotRoom = GameState.PlayerState.CanPayScrap( priceForNewUpgrade );
			}



			if ( gotMaximum ) {
				maxReached.SetActive( true );
				increaseLevelButton.gameObject.SetActive( false );
			}
			else {
				maxReached.SetActive( false );
				increaseLevelButton.gameObject.SetActive( true );
			}

			increaseLevelButton.interactable =  gotRoom;
			// UpdateState runs on every refresh, so removing before adding keeps exactly one
			// subscription per handler.
			increaseLevelButton.onPointerHovered -= OnUpgradeItemNextLevelButtonHovered;
			increaseLevelButton.onPointerHovered += OnUpgradeItemNextLevelButtonHovered;
			increaseLevelButton.onPointerClicked -= OnEveryClick;
			increaseLevelButton.onPointerClicked += OnEveryClick;

			UpdatePriceTag();

			// Any next-level pulse is reset here; RefreshNextStatus brings it back when the row is
			// hovered.
			foreach ( var levelItem in levelItemList ) {
				if ( levelItem != null ) levelItem.HideNext();
			}
		}

		public void OnEveryClick( bool _clicked ) {
			// Here gotMaximum is true when another level remains. The price is checked only then,
			// so a maxed item never triggers the glow.
			bool gotMaximum = !upgradeItem.IsAtMaxLevel;
			bool gotRoom    = true;
			if ( gotMaximum ) {
				var priceForNewUpgrade = GameConfig.Configuration.UpgradeConfiguration.GetUpgradePrice( upgradeItem );
				gotRoom = GameState.PlayerState.CanPayScrap( priceForNewUpgrade );
			}

			if ( !gotRoom ) {
				CommandCenterView.Instance.ResourcesUI.GlowResource( ResourceType.Scrap, GameConfig.Configuration.ColorsConfiguration.WarningColor );
			}
		}


		public void RefreshNextStatus() {
			// Simulates a fresh hover; OnPointerEnter does not read its event data, so null is
			// passed.
			OnUpgradeItemNextLevelButtonHovered( true );
			OnPointerEnter( null );
		}

		private void UpdatePriceTag() {
			// A maxed item shows "-" and skips the price lookup.
			if ( upgradeItem.IsAtMaxLevel ) {
				upgradeCost.text = "-";
				return;
			}

			var config = GameConfig.Configuration.UpgradeConfiguration;
			int price  = config.GetUpgradePrice( upgradeItem );

			upgradeCost.text = price.ToString();
		}
		
		public void OnPointerEnter( PointerEventData eventData ) {
			UpgradeItemHovered?.Invoke( upgradeItem );
			hovered = true;
			// The running tween is killed first so the enter and exit fades don't fight.
			CleanHoveredSequence();
			

			hoveredTween = DOTween.Sequence();
			// Both fades start at time 0 and run in parallel: background alpha 0.25 to 0.3 and
			// icon alpha 0 to 1, each over 0.15 s.
			hoveredTween.Append( background.DOColor( GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha( 0.3f ), 0.15f ) );
			hoveredTween.Insert( 0, pico.DOColor( GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha( 1f ), 0.15f ) );
			WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.UI_Toggle_Light );
		}
		
		public void OnPointerExit( PointerEventData eventData ) {
			UpgradeItemHovered?.Invoke( null );
			hovered = false;
			CleanHoveredSequence();

			hoveredTween = DOTween.Sequence();
			// The background returns to its resting 0.25 alpha set in AttachTo, more slowly, over
			// 0.25 s.
			hoveredTween.Append( background.DOColor( GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha( 0.25f ), 0.25f ) );
			hoveredTween.Insert( 0, pico.DOColor( GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha( 0f ), 0.15f ) );
		}

		public void OnUpgradeItemNextLevelButtonHovered( bool _hovered ) {
			if ( UpgradeItemNextLevelButtonHovered != null
											&& _hovered
											&& !upgradeItem.IsAtMaxLevel ) {
				// The !IsAtMaxLevel check keeps CurrentLevel a valid pip index. With CurrentLevel
				// 1 and MaxLevel 3, pip 1 pulses.
				UpgradeItemNextLevelButtonHovered( upgradeItem, -1 );
				levelItemList[ upgradeItem.CurrentLevel ].ShowNext();
			}
			else {
				// Without a subscriber, even a hover lands here, so no pulse is shown.
				if ( !upgradeItem.IsAtMaxLevel ) {
					levelItemList[ upgradeItem.CurrentLevel ].HideNext();
				}

				UpgradeItemNextLevelButtonHovered?.Invoke( null, -1 );
			}
		}

		/// <summary>
		/// A pip sends -1 when the pointer leaves it, which clears the preview.
		/// </summary>
		public void OnLevelItemHovered( int _level ) {
			if ( UpgradeItemNextLevelButtonHovered != null
											&& _level != -1 ) {
				UpgradeItemNextLevelButtonHovered( upgradeItem, _level );
			}
			else {
				UpgradeItemNextLevelButtonHovered?.Invoke( null, -1 );
			}
		}

		/// <summary>
		/// Only an active tween is killed, but the reference is always cleared.
		/// </summary>
		private void CleanHoveredSequence() {
			if ( hoveredTween != null
											&& hoveredTween.IsActive() ) {
				hoveredTween.Kill();
			}

			hoveredTween = null;
		}
	}
}
