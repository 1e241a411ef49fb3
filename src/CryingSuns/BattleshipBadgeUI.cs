/*
 * Shows a badge for one battleship: its faction logo, one of three completion markers and a hover
 * highlight. Init must run first, because it stores the battleship ID that the logo lookup uses
 * and then draws the level and the idle hover state. After that, the Level setter redraws only
 * when the difficulty actually changes. Pointer enter and exit restart a short DOTween fade on the
 * background, and each of them raises OnHovered.
 */
using CryingSuns.Fight;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;

using DG.Tweening;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CryingSuns
{
    /// <summary>
    /// This UI component is used for Battleship Badges.
    /// It display the faction of the Battleship and its completion level.
    /// </summary>
    public class BattleshipBadgeUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Its alpha is driven by the hover fade, and RefreshLevel also sets its colour.
        /// </summary>
        [SerializeField] private Image background;
        /// <summary>
        /// Only the Image on this object is recoloured; the CanvasGroup itself is not animated
        /// here.
        /// </summary>
        [SerializeField] private CanvasGroup border;

        [SerializeField] private GameObject completionLevelEasy;
        [SerializeField] private GameObject completionLevelNormal;
        [SerializeField] private GameObject completionLevelHard;

        [SerializeField] private Image battleshipLogo;

        /// <summary>
        /// Raised with the new hover state and this badge. Init also raises it with false.
        /// </summary>
        public UnityAction<bool, BattleshipBadgeUI> OnHovered;

        /// <summary>
        /// The running hover fade. It is killed before each new fade and on destroy, so two fades
        /// never fight over the background.
        /// </summary>
        private Sequence hoverSequence;

        [SerializeField] private Difficulty level;

        public Difficulty Level
        {
            get
            {
                return level;
            }
            set
            {
                // The old level is compared before assigning it, so setting the same difficulty
                // again skips the redraw.
                var forceRefresh = level != value;

                level = value;

                if (forceRefresh)
                {
                    RefreshLevel();
                }
            }
        }

        public string BattleshipID { get; private set; }

        /// <summary>
        /// Sets the level field directly rather than through the property, so RefreshLevel runs
        /// exactly once here even when the level is unchanged.
        /// </summary>
        public void Init(string _bsID, Difficulty _level)
        {
            BattleshipID = _bsID;

            this.level = _level;

            RefreshFactionLogo();
            RefreshLevel();

            Hovered(false);
        }

        private void RefreshFactionLogo()
        {
            // Reads the battleship definition by this badge's ID, so BattleshipID must be set
            // before this call.
            var bs = GameConfig.GetDefinition<BattleshipDefinition>(DatabaseType.Battleships, BattleshipID);

            battleshipLogo.sprite = FactionNameExtensions.GetIconVecto(bs.Faction);
        }

        private void RefreshLevel()
        {
            var c = GameConfig.Configuration.ColorsConfiguration;

            completionLevelEasy.SetActive(level == Difficulty.Easy);
            completionLevelNormal.SetActive(level == Difficulty.Normal);
            completionLevelHard.SetActive(level == Difficulty.Hard);

            // None shows no completion marker and draws a dimmer badge with a fully transparent
            // border. Any other level shows the border at 3/4 alpha.
            if (level == Difficulty.None)
            {
                background.color = c.DefaultNeutral.EDarken(3f / 4f, 1f / 4f);
                battleshipLogo.color = c.DefaultNeutral.EDarken(1f, 1f / 2f);
                border.GetComponent<Image>().color = c.DefaultNeutral.EWithAlpha(0f);
            }
            else
            {
                background.color = c.DefaultNeutral.EDarken(19f / 20f, 1f / 4f);
                battleshipLogo.color = c.DefaultNeutral.EDarken(0f, 1f / 2f);
                border.GetComponent<Image>().color = c.DefaultNeutral.EWithAlpha(3f / 4f);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Hovered(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Hovered(false);
        }

        /// <summary>
        /// Fades the background alpha over 0.15 s, to 1 when hovered and to 0.25 otherwise. Only
        /// entering the badge plays the UI toggle sound.
        /// </summary>
        private void Hovered(bool _hovered)
        {
            CleanHoverSequence();

            hoverSequence = DOTween.Sequence();

            if (_hovered)
            {
                hoverSequence.Insert(0f, background.DOFade(1f, 3f / 20f));

                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Toggle_Light);
            }
            else
            {
                hoverSequence.Insert(0f, background.DOFade(1f / 4f, 3f / 20f));
            }

            OnHovered?.Invoke(_hovered, this);
        }

        private void CleanHoverSequence()
        {
            if (hoverSequence != null && hoverSequence.IsActive())
            {
                hoverSequence.Kill();
            }

            hoverSequence = null;
        }

        private void OnDestroy()
        {
            CleanHoverSequence();
        }
    }
}
