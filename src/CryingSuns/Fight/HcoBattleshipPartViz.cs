/*
 * Draws a battleship room on the battlefield. It shows the room icon, a translated title, a
 * team-tinted cell, a heat overlay whose alpha follows the room's normalised heat every frame,
 * markers for melee and ranged attackers, and a hover highlight. _Init hooks the hover and
 * modifier events, and _Reset unhooks the modifier events and stops any running highlight tween.
 * Effect objects are spawned per effect key when modifiers are added, and destroyed once no
 * modifier with that key remains.
 */
using System.Collections.Generic;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace CryingSuns.Fight {
  public class HcoBattleshipPartViz : HcoViz {
    [SerializeField]
    private SpriteRenderer heatIndicator;

    [SerializeField]
    private SpriteRenderer roomIconRenderer;

    [SerializeField]
    private SpriteRenderer roomCellRenderer;

    [SerializeField]
    private TextMeshPro title;

    [SerializeField]
    private GameObject underAttackRanged;

    [SerializeField]
    private GameObject underAttackMele;

    /// <summary>
    /// This holds the running hover colour tween, which is replaced on each highlight change so
    /// that two tweens never drive the cell colour at once.
    /// </summary>
    Sequence highlightTween;

    /// <summary>
    /// This records the target state, so repeated hover events with no change start no new tween.
    /// </summary>
    bool highlighted;

    /// <summary>
    /// Spawned effect objects keyed by effect key, with at most one per key, since ApplyEffect
    /// checks this before spawning.
    /// </summary>
    Dictionary<string,GameObject> spawnedEffects = new Dictionary<string, GameObject>();

    public HcoBattleshipPart HcoBattleshipPart => Hco as HcoBattleshipPart;

    protected override void _Init() {
      base._Init();

      if(HcoBattleshipPart != null) {
        HcoBattleshipPart.OnHoveredChanged += OnHoveredChangedCb;

        roomIconRenderer.sprite = HcoBattleshipPart.BattleshipRoom.GetIcon();
        title.text = i18n.t("battleship.room." + HcoBattleshipPart.BattleshipRoom.ToString().ToLower());
        // The cell rests at 25% team-colour alpha. Highlight raises it to 75% and UnHighlight
        // brings it back to 25%.
        roomCellRenderer.color = HcoBattleshipPart.Team.GetTeamColor().EWithAlpha(0.25f);
        roomIconRenderer.color = HcoBattleshipPart.Team.GetTeamColor();

        HcoBattleshipPart.attributes.OnModifierAdded += OnModifierAddedCb;
        HcoBattleshipPart.attributes.OnModifierRemoved += OnModifierRemovedCb;
      }
    }

    protected override void _Refresh() {
      base._Refresh();

      if(HcoBattleshipPart != null) {
        RefreshUnderAttackStatus();
      }

      // Heat is refreshed even when Hco is not a battleship part, and RefreshHeat guards that case
      // itself.
      RefreshHeat();
    }

    protected void RefreshHeat() {
      if(HcoBattleshipPart != null &&
          HcoBattleshipPart.BattleshipStateForFight != null &&
          HcoBattleshipPart.BattleshipStateForFight.BattleshipState != null) {
        
        float heat = HcoBattleshipPart.BattleshipStateForFight.BattleshipState.GetRoomHeatNormalizedPercent(HcoBattleshipPart.BattleshipRoom);
        // Normalised heat from 0 to 1 is used directly as alpha with the colour kept. For example,
        // a heat of 0.4 draws the overlay at 40% opacity.
        heatIndicator.color = heatIndicator.color.EWithAlpha(heat);
      }
    }

    public void RefreshUnderAttackStatus() {
      // HcoBattleshipPart is used without a null check, so this needs Hco to be a battleship part;
      // _Refresh only calls it in that case.
      if(HcoBattleshipPart.IsTargetedByEnemiesFromMelee()) {
        underAttackMele.SetActive(true);
      } else {
        underAttackMele.SetActive(false);
      }

      if(HcoBattleshipPart.IsTargetedByEnemiesFromRange()) {
        underAttackRanged.SetActive(true);
      } else {
        underAttackRanged.SetActive(false);
      }
    }


    public void OnHoveredChangedCb(IHoverable _hoverable) {
      if(_hoverable.Hovered) {
        Highlight();
      } else {
        UnHighlight();
      }
    }

    public void Highlight() {
      // Any running tween is stopped first, and the flag flips at once so the next call already
      // sees the new target state.
      ResetHighlightTween();
      if(!highlighted) {
        highlightTween = DOTween.Sequence();
        // Passing true runs the tween on DOTween's independent update, which ignores Unity's time
        // scale, so the hover fade still plays when the time scale is zero.
        highlightTween.SetUpdate(true);
        highlighted = true;
        highlightTween.Insert(0, roomCellRenderer.DOColor(HcoBattleshipPart.Team.GetTeamColor().EWithAlpha(0.75f), GameConfig.Configuration.TimingsConfiguration.HoverInfoShow));
      }
    }

    public void UnHighlight() {
      ResetHighlightTween();
      if(highlighted) {
        highlightTween = DOTween.Sequence();
        highlightTween.SetUpdate(true);
        highlighted = false;
        highlightTween.Insert(0, roomCellRenderer.DOColor(HcoBattleshipPart.Team.GetTeamColor().EWithAlpha(0.25f), GameConfig.Configuration.TimingsConfiguration.HoverInfoHide));
      }
    }

    private void ResetHighlightTween() {
      // Kill is only called on a tween that DOTween still reports as active; completed or
      // already-killed tweens are just dropped.
      if(highlightTween != null && highlightTween.IsActive()) {
        highlightTween.Kill();
      }
      highlightTween = null;
    }

		protected override void _Reset() {
      base._Reset();
      ResetHighlightTween();

      if(HcoBattleshipPart != null) {
        HcoBattleshipPart.attributes.OnModifierAdded -= OnModifierAddedCb;
        HcoBattleshipPart.attributes.OnModifierRemoved -= OnModifierRemovedCb;
      }
    }

    protected override void Update() {
			base.Update();

			// Heat is polled every frame because the viz has no event that signals a heat change.
			RefreshHeat();
		}


    # region effects
    private void OnModifierAddedCb(HcoAttribute _attribute, AttributeModifier<HcoAttribute> _modifier) {
      string effectKey = GetEffectKeyFromModifier(_modifier.Key);
      ApplyEffect(effectKey);
    }

    private void OnModifierRemovedCb(HcoAttribute _attribute, AttributeModifier<HcoAttribute> _modifier) {
      // Several modifiers can share a key, so the effect stays until the attributes no longer
      // report any modifier with that key.
      if(!Hco.attributes.HasModifierFrom(_modifier.Key, null)) {
        string effectKey = GetEffectKeyFromModifier(_modifier.Key);
      RemoveEffect(effectKey);
      }
    }


		private void ApplyEffect(string _effectKey) {
      string prefabKey = null;

      if(!spawnedEffects.ContainsKey(_effectKey)) {
        // Only the invincible key maps to a prefab. Other keys spawn nothing and are not recorded,
        // so removing them later does nothing.
        if(_effectKey == "invincible") {
          prefabKey = GameConfig.Configuration.FightConfiguration.InvincibleFXPrefabId;
        }

        if(prefabKey != null) {
          // The effect is spawned as a child of this viz at its position, so it follows the room
          // and can be found by its key for removal.
          GameObject spawnedEffect = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, prefabKey).InstantiateIn(transform, transform.position, Quaternion.identity);
          spawnedEffects[_effectKey] = spawnedEffect;
        }
      }
		}

    private string GetEffectKeyFromModifier(string _modifierKey) {
      // Invincible is matched against the enum name's exact case, and any other key is
      // lower-cased. For example, "Stun" becomes "stun", which ApplyEffect ignores.
      if(_modifierKey == HcoAttributeModifierName.Invincible.ToString()) {
        return "invincible";
      } else {
        return _modifierKey.ToLowerInvariant();
      }
    }

		private void RemoveEffect(string _effectKey) {
      if(spawnedEffects.TryGetValue(_effectKey, out GameObject spawnedEffect)) {
				Destroy(spawnedEffect);
        spawnedEffects.Remove(_effectKey);
      }
    }
    # endregion
  }
}
