/*
 * Draws one line for a starting unit (officer, squadron or weapon) with a name, an icon and an
 * optional stack count. Hovering opens the shared unit info popup, fades the hover background in
 * and whitens the icon and text. Leaving reverses this using the configured primary color, and
 * listeners learn of each change through OnStartingUnitHovered. Subclasses store the unit and fill
 * in the name and icon in UpdateFromState, while the base handles only the count badge. The single
 * background tween is killed before each new fade and on destroy.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.UI;
using CryingSuns.UITools;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using CryingSuns.Tools;
using UnityEngine.EventSystems;
using CryingSuns.Tools.Audio;

namespace CryingSuns.UI
{
    public class StartingUnitLine<T> : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler
        where T : FleetUnitState
    {
        // EVENTS
        public UnityAction<bool> OnStartingUnitHovered;

        // PROPERTIES
        [SerializeField] protected UnitInfoPopupUI unitInfoPanel;
        [SerializeField] protected TextMeshProUGUI text;
        [SerializeField] protected Image background;
        [SerializeField] protected Image staticBackground;
        [SerializeField] protected Image icon;
        [SerializeField] protected Image countHolder;
        [SerializeField] protected TextMeshProUGUI countText;
        /// <summary>
        /// Set by the owner before UpdateFromState. A value of 1 hides the badge, and 2 or more
        /// shows it, so 3 is displayed as x3.
        /// </summary>
        public int count = 1;

        public T Unit => unit;
        protected T unit;
        private Tween backgroundTweener;

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if (OnStartingUnitHovered != null) OnStartingUnitHovered(true);
            // The popup is anchored to this line's rect.
            unitInfoPanel.Show(unit, transform as RectTransform);
            CleanTween();
            backgroundTweener = background.DOFade(0.5f, 0.15f);
            icon.color = Color.white;
            text.color = Color.white;

            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Toggle_Light);
        }
        public virtual void OnPointerExit(PointerEventData eventData)
        {
            if (OnStartingUnitHovered != null) OnStartingUnitHovered(false);
            unitInfoPanel.Hide();
            CleanTween();
            backgroundTweener = background.DOFade(0f, 0.15f);
            icon.color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor;
            text.color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor;
        }

        private void OnDestroy()
        {
            CleanTween();
        }

        private void CleanTween()
        {
            if (backgroundTweener != null && backgroundTweener.IsActive())
            {
                backgroundTweener.Kill();
            }

            backgroundTweener = null;
        }

        public void SetUnitInfoPanel(UnitInfoPopupUI _unitInfoPopupUI)
        {
            unitInfoPanel = _unitInfoPopupUI;
        }

        /// <summary>
        /// Redraws from the stored unit, so an earlier UpdateFromState call must already have set
        /// unit.
        /// </summary>
        public virtual void Refresh()
        {
            UpdateFromState(Unit);
        }
        public virtual void UpdateFromState(T _unitState)
        {
            if (countHolder != null)
            {
                // A count below 1 leaves the badge exactly as it was.
                if (count == 1)
                {
                    countHolder.gameObject.SetActive(false);
                }
                else if (count > 1)
                {
                    countHolder.gameObject.SetActive(true);
                    countText.text = "x" + count.ToString();
                }
            }
        }
    }

    public class StartingUnitLineOfficer : StartingUnitLine<OfficerState>
    {
        public override void UpdateFromState(OfficerState _officerState)
        {
            // The base only touches the count badge, so it can safely run before unit is assigned.
            base.UpdateFromState(_officerState);
            unit = _officerState;

            text.text = unit.Name;
            icon.sprite = unit.GetDefinition().OfficerAbillity.GetIcon();
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
        }
    }

    public class StartingUnitLineSquadron : StartingUnitLine<SquadronState>
    {
        public override void UpdateFromState(SquadronState _squadronState)
        {
            base.UpdateFromState(_squadronState);
            unit = _squadronState;

            text.text = unit.GetDefinition().I18nName;
            icon.sprite = unit.GetDefinition().Icon;

            // Wrecked squadrons take the broken color on the icon, the text and both backgrounds,
            // while each background keeps its current alpha so the hover fade still works.
            if (unit.Wrecked)
            {
                var color = GameConfig.Configuration.ColorsConfiguration.DefaultBroken;
                icon.color = color;
                text.color = color;
                background.color = ColorExtensions.EWithAlpha(color, background.color.a);
                staticBackground.color = ColorExtensions.EWithAlpha(color, staticBackground.color.a);
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            // The base exit resets the icon and text to the primary color, so a wrecked squadron
            // needs the broken color put back afterwards.
            if (Unit.Wrecked)
            {
                var color = GameConfig.Configuration.ColorsConfiguration.DefaultBroken;
                icon.color = color;
                text.color = color;
            }
        }
    }

    public class StartingUnitLineWeapon : StartingUnitLine<BattleshipWeaponState>
    {
        public override void UpdateFromState(BattleshipWeaponState _battleshipWeaponState)
        {
            base.UpdateFromState(_battleshipWeaponState);
            unit = _battleshipWeaponState;

            text.text = _battleshipWeaponState.GetDefinition().I18nName;
            icon.sprite = _battleshipWeaponState.GetDefinition().Icon;
        }
    }
}
