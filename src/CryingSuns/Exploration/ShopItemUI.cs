/*
 * Drives one shop list entry: it sets up the entry's layout from the item type, tracks scrap, hull
 * life and stock so the button's enabled state stays current, and plays a short flash whenever
 * stock changes. _Init subscribes to player-scrap, battleship-life and item-stock events (only for
 * non-resale entries) and _Reset removes those handlers and kills any running flash. Each event
 * handler funnels into UpdateButtonAppearance, which re-reads IsActive and refreshes the price
 * text, action label and tooltip. Resale entries skip the subscriptions and always report active.
 */
using UnityEngine;
using TMPro;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Tools;
using DG.Tweening;
using CryingSuns.UI;
using UnityEngine.UI;
using Spine.Unity;
using CryingSuns.PlayerStatus;

namespace CryingSuns.Exploration
{
    public class ShopItemUI : ListItemButtonUI
    {
        [SerializeField] Image visualFeedback;
        [SerializeField] Image officerHolder;
        [SerializeField] UITranslate actionText;
        [SerializeField] Tooltip tooltip;
        [SerializeField] GameObject specialOfficerImage;

        /// <summary>
        /// Holds the running purchase flash so a new one can kill it before starting; null when no
        /// flash has been created or after cleanup.
        /// </summary>
        Sequence feedbackSequence;

        public bool IsForResale { get; set; }
        public ShopItem ShopItem => (ShopItem)ListItem;

        protected override void _Init()
        {
            base._Init();
            if (specialOfficerImage != null) specialOfficerImage.SetActive(false);
            if (!IsForResale)
            {
                // These subscriptions must be matched by _Reset; removing a handler that was never
                // added is a no-op for C# events, so _Reset can unsubscribe unconditionally.
                GameState.PlayerState.OnScrapChanged += OnScrapChangedCb;
                GameState.PlayerState.Battleship.BattleshipLife.OnLifeChange += AdjustToBattleshipLife;

                if (ShopItem != null) ShopItem.OnStockChanged += AdjustToStock;
            }

            if (ShopItem != null && ShopItem.Item != null && subText != null)
            {
                // For these types the subtext row is hidden and the label gets a taller slot
                // (inset 48, height 122) instead of inset 76, height 96.
                if (ShopItem.type == ShopItemType.Squadron || ShopItem.type == ShopItemType.Officer || ShopItem.type == ShopItemType.AuxiliarySystem || ShopItem.type == ShopItemType.BattleshipWeapon)
                {
                    subText.gameObject.SetActive(false); subText.transform.parent.gameObject.SetActive(false);
                    (labelText.transform as RectTransform).SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 48f, 122f);
                }
                else (labelText.transform as RectTransform).SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 76f, 96f);

                IOfficer officer = ShopItem.Item as IOfficer;
                if (officer != null)
                {
                    if (specialOfficerImage != null) specialOfficerImage.SetActive(!officer.GetDefinition().IsProcedural());
                    officerHolder.gameObject.SetActive(true);
                    // An officer item replaces that layout: the portrait is instantiated under
                    // officerHolder, the entry height becomes 64 and the label returns to inset
                    // 76, height 96.
                    CharacterBehaviour character = officer.GetDefinition().InstantiateInCanvas(officerHolder.transform);
                    character.transform.localScale = Vector3.one * 0.5f;
                    // Offset is a quarter of the unscaled child height; e.g. a 200-unit child sits
                    // at y = -50, half its 100-unit height once scaled to 0.5.
                    float verticalOffset = character.transform.GetChild(0).GetComponent<RectTransform>().rect.height * 0.25f;
                    character.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -verticalOffset);

                    // A time scale of 0 freezes the Spine animation; procedural officers reach
                    // their skeleton through the randomizer's selected skeleton instead.
                    if (officer.GetDefinition().IsProcedural()) character.GetComponent<GenericOfficerRandomizer>().SelectedSkeleton.GetComponentInChildren<SkeletonGraphic>(true).timeScale = 0f;
                    else character.GetComponentInChildren<SkeletonGraphic>(true).timeScale = 0f;

                    (transform as RectTransform).sizeDelta = (transform as RectTransform).sizeDelta.EWithY(64f);

                    (labelText.transform as RectTransform).SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 76f, 96f);
                }
                else officerHolder.gameObject.SetActive(false);
            }
            else if (officerHolder != null && subText != null)
            {
                // Entries without an item still need the subtext visible and the portrait hidden.
                officerHolder.gameObject.SetActive(false); subText.gameObject.SetActive(true);
            }
            // Starts the flash image invisible so the first purchase animates from a known state.
            ResetFeedBack();
        }

        protected override void _Reset()
        {
            base._Reset();
            // Unsubscribes only if GameState still has a player state, since the handlers were
            // attached to it.
            if (ShopItem != null) ShopItem.OnStockChanged -= AdjustToStock;
            if (GameState.PlayerState != null)
            {
                GameState.PlayerState.OnScrapChanged -= OnScrapChangedCb;
                GameState.PlayerState.Battleship.BattleshipLife.OnLifeChange -= AdjustToBattleshipLife;
            }

            CleanFeedBackSequence();
        }

        private void AdjustToStock(int _newStock)
        {
            // Any stock change, up or down, replays the bought flash.
            UpdateButtonAppearance(); DisplayBoughtFeedback();
        }
        private void AdjustToBattleshipLife(BattleshipLife _life, float _newLife)
        {
            UpdateButtonAppearance();
        }

        void OnScrapChangedCb(int _before, int _after)
        {
            UpdateButtonAppearance();
        }

        public override bool IsActive()
        {
            bool res = false;
            // Stays false when there is no item or player state; a resale entry still returns true
            // below.
            if (ShopItem != null && GameState.PlayerState != null)
            {
                BattleshipState bs = GameState.PlayerState.Battleship;

                bool hasEnoughScraps = GameState.PlayerState.CanPayScrap(ShopItem.Price);
                bool isInStock = ShopItem.stock > 0;
                
                // Heal, repair and auxiliary-system items are excluded here because they have
                // extra conditions checked next.
                bool isNormalItem = ShopItem.type != ShopItemType.OfficerHeal && ShopItem.type != ShopItemType.SquadronRepair
                            && ShopItem.type != ShopItemType.BattleshipRepair && ShopItem.type != ShopItemType.AuxiliarySystem;

                bool onlyDamagedItem = ShopItem.type == ShopItemType.OfficerHeal && bs.HasDamagedOfficers;
                bool onlyDamagedSquadron = ShopItem.type == ShopItemType.SquadronRepair && bs.HasDamagedSquadrons;
                bool onlyDamagedHull = ShopItem.type == ShopItemType.BattleshipRepair && bs.HasDamagedHull;

                bool isNewType = false;
                // An auxiliary system is buyable only if its type stacks or the battleship has
                // none of that type yet.
                if (ShopItem.type == ShopItemType.AuxiliarySystem && ShopItem.Item is IAuxiliarySystem)
                {
                    IAuxiliarySystem auxSys = ShopItem.Item as IAuxiliarySystem;
                    isNewType = auxSys.Type.CanStack() || !bs.HasAuxiliarySystemType(auxSys.Type);
                }

                // Price and stock always apply; beyond that, a normal item passes, and a special
                // item passes only if its own condition holds.
                res = hasEnoughScraps && isInStock && (isNormalItem
                    || onlyDamagedSquadron || onlyDamagedItem || onlyDamagedHull | isNewType);
            }

            return IsForResale || res;
        }

        public override void UpdateButtonAppearance()
        {
            base.UpdateButtonAppearance();

            // Resale entries show the resale value rather than the buy price set by the base
            // class.
            if (IsForResale && ShopItem != null) infoText.text = ShopItem.ResalePrice.ToString();

            if (scrap != null) scrap.SetActive(true);

            if (actionText != null && ShopItem != null)
            {
                // Only heal and repair items change the action label; other types keep whatever
                // key is already set.
                if (ShopItem.type == ShopItemType.OfficerHeal)
                    actionText.UpdateKey("cs.shop.buttons.heal.label");
                else if (ShopItem.type == ShopItemType.SquadronRepair)
                    actionText.UpdateKey("cs.shop.buttons.repair.label");
            }

            UpdateTooltip();
        }

        private void UpdateTooltip()
        {
            if (GameState.HasPlayerState && ShopItem != null && tooltip != null)
            {
                bool hasEnoughScraps = GameState.PlayerState.CanPayScrap(ShopItem.Price);
                // Shows the only-one tooltip when an affordable auxiliary system is inactive,
                // which covers a non-stackable type already owned; resale entries are always
                // active, so they never show it.
                if (!IsActive() && hasEnoughScraps && ShopItem.type == ShopItemType.AuxiliarySystem)
                {
                    tooltip.enabled = true;
                    tooltip.SetTranslationKeys("cs.auxiliary.system.tooltip.shop.only.one");
                }
                else tooltip.enabled = false;
            }
        }

        private void ResetFeedBack()
        {
            visualFeedback.transform.localScale = Vector3.one;
            visualFeedback.color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EWithAlpha(0f);
            visualFeedback.gameObject.SetActive(true);
        }

        private void DisplayBoughtFeedback()
        {
            CleanFeedBackSequence();
            ResetFeedBack();
            feedbackSequence = DOTween.Sequence();
            // Fades to half opacity over 0.15 s, then back to zero over 0.15 s; the 1.5× scale
            // starts at 0.15 s, so it grows during the fade-out and ends at 0.3 s.
            feedbackSequence.Append(visualFeedback.DOFade(0.5f, 0.15f));
            feedbackSequence.Append(visualFeedback.DOFade(0f, 0.15f));
            feedbackSequence.Insert(0.15f, visualFeedback.transform.DOScale(Vector3.one * 1.5f, 0.15f));
        }

        private void CleanFeedBackSequence()
        {
            if (feedbackSequence != null && feedbackSequence.IsActive())
                feedbackSequence.Kill(false);
            feedbackSequence = null;
        }
    }
}
