/*
 * Shows one level pip of an upgrade row. The active indicator shows when the item's current level
 * is above the pip's index, otherwise the inactive one. AttachTo subscribes to the model's shared
 * OnLevelUpgraded, and OnDestroy removes that subscription. Hover is reported to the row through
 * OnLevelItemHovered: the index on enter and -1 on exit. The row calls ShowNext and HideNext to
 * pulse the pip of the next level to buy.
 */
using CryingSuns.Serialization;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CryingSuns.PlayerStatus {
	public class UpgradeLevelItemUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
		/// <summary>
		/// A public delegate field that the owning row adds its handler to.
		/// </summary>
		public UnityEngine.Events.UnityAction<int> OnLevelItemHovered;

		[SerializeField] private GameObject activeIndicator;

		[SerializeField] private GameObject inactiveIndicator;

		private int          level;
		private UpgradeItem  upgradeItem;
		private UpgradeModel upgradeModel;
		private Sequence     hoveredTween;

		public void AttachTo( int _level, UpgradeItem _upgradeItem, UpgradeModel _upgradeModel ) {
			upgradeItem  = _upgradeItem;
			upgradeModel = _upgradeModel;
			level        = _level;

			// Each AttachTo call adds one subscription; the row calls it once per pip, right after
			// creating it.
			upgradeModel.OnLevelUpgraded += OnLevelUpgradedCb;
			UpdateState();

			activeIndicator.GetComponent<Image>().color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EWithAlpha( 0.75f );
		}

		private void OnDestroy() {
			if ( upgradeModel != null ) {
				upgradeModel.OnLevelUpgraded -= OnLevelUpgradedCb;
			}

			CleanHoveredSequence();
		}

		public void OnLevelUpgradedCb( UpgradeItem _upgradeItem ) {
			// The model event fires for every upgrade, so only changes to this pip's own item
			// trigger a repaint.
			if ( _upgradeItem == upgradeItem ) UpdateState();
		}

		public void UpdateState() {
			// Levels are 0-based: CurrentLevel 2 lights pips 0 and 1.
			bool unlocked = upgradeItem.CurrentLevel > level;

			activeIndicator.SetActive( unlocked );
			inactiveIndicator.SetActive( !unlocked );
		}

		public void OnPointerEnter( PointerEventData eventData ) {
			OnLevelItemHovered?.Invoke( level );

			CleanHoveredSequence();


			hoveredTween = DG.Tweening.DOTween.Sequence();

			// Both indicators brighten to full primary color in parallel over 0.15 s; only the
			// active one is visible.
			hoveredTween.Insert( 0,
													 activeIndicator.GetComponent<Image>()
																					.DOColor( GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EWithAlpha( 1f ), 0.15f )
													);

			hoveredTween.Insert( 0,
													 inactiveIndicator.GetComponent<Image>()
																						.DOColor( GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EWithAlpha( 1f ), 0.15f )
													);
		}

		public void OnPointerExit( PointerEventData eventData ) {
			OnLevelItemHovered?.Invoke( -1 );

			CleanHoveredSequence();

			hoveredTween = DG.Tweening.DOTween.Sequence();

			hoveredTween.Insert( 0,
													 activeIndicator.GetComponent<Image>()
																					.DOColor( GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EWithAlpha( 0.75f ), 0.25f )
													);

			// On exit, the inactive indicator returns to the neutral color, not the primary one.
			hoveredTween.Insert( 0,
													 inactiveIndicator.GetComponent<Image>()
																						.DOColor( GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha( 1f ), 0.25f )
													);
		}

		public void ShowNext() {
			CleanHoveredSequence();

			hoveredTween = DG.Tweening.DOTween.Sequence();

			// The pip is shown as active even though its level is not yet reached, to preview the
			// purchase.
			activeIndicator.SetActive( true );
			inactiveIndicator.SetActive( false );

			activeIndicator.GetComponent<Image>().color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha( 0.5f );

			hoveredTween.Append( activeIndicator.GetComponent<Image>()
																					.DOColor( GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha( 1f ), 0.5f ) );

			hoveredTween.Append( activeIndicator.GetComponent<Image>()
																					.DOColor( GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha( 0.5f ), 0.5f ) );
			// -1 loops the 0.5 → 1 → 0.5 neutral pulse, half a second each way, until
			// CleanHoveredSequence kills it.
			hoveredTween.SetLoops( -1 );
		}

		public void HideNext() {
			// Kills the pulse, then UpdateState restores the real lit state. The color goes back
			// to the 0.75 primary set in AttachTo.
			CleanHoveredSequence();
			hoveredTween = DG.Tweening.DOTween.Sequence();
			UpdateState();
			activeIndicator.GetComponent<Image>().color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EWithAlpha( 0.75f );
		}

		private void CleanHoveredSequence() {
			if ( hoveredTween != null
											&& hoveredTween.IsActive() ) {
				hoveredTween.Kill();
			}

			hoveredTween = null;
		}
	}
}
