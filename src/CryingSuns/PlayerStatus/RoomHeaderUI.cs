/*
 * Header bar for one battleship room that tints itself and shows an arrow according to the room's
 * RoomState. SetState, Highlight and UnHighlight store a value and call Refresh. _Refresh rebuilds
 * the visuals: it kills the running sequence, re-initialises the child heat UI with this room and
 * the attached battleship, then builds a new DOTween sequence from the state-specific steps. Those
 * steps tween currentColor, and RefreshColors copies it onto the background, line and support
 * images on every tween update. On pointer enter a translated tooltip appears only for a room that
 * is down and is Squadrons, Weapons or Hull.
 */
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using CryingSuns.UITools;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CryingSuns.PlayerStatus
{
    public class RoomHeaderUI : AbstractAttachable<BattleshipState>, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Background alpha while highlighted versus normal. HIGHLIGHTED_ALPHA also sets the
        /// support-back opacity for every state other than normal.
        /// </summary>
        const float HIGHLIGHTED_ALPHA = 0.75f;
        const float NORMAL_ALPHA = 0.5f;

        [SerializeField]
        private UIGroupManager warningSign;
        [SerializeField]
        private Image upDownSign;
        [SerializeField]
        private Image lineImage;
        [SerializeField]
        private Image supportBack;
        
        /// <summary>
        /// Created in _Refresh and killed in _Reset, so at most one sequence drives this header at
        /// a time.
        /// </summary>
        private Sequence tweenSequence;
        private RoomState state;
        [SerializeField]
        private BattleshipRoom room;
        public BattleshipRoom Room { get { return room; } }
        [SerializeField]
        private Color criticalColor;
        [SerializeField]
        private Color upColor;
        [SerializeField]
        private RoomHeatUI roomHeatUI;
        /// <summary>
        /// The tweened colour. The images only change when RefreshColors copies it across.
        /// </summary>
        private Color currentColor;
        private float headerAlpha = NORMAL_ALPHA;
        private Color DefaultColor
        {
            get
            {
                // With no attached battleship the header uses the player's colour.
                if (attachedObject == null || attachedObject.Team == Team.player)
                    return GameConfig.Configuration.ColorsConfiguration.PlayerHullBarColor;
                return GameConfig.Configuration.ColorsConfiguration.EnemyHullBarColor;
            }
        }

        private Image backgroundImage;
        private Image BackgroundImage
        {
            get
            {
                // Looked up once and cached on first use.
                if (backgroundImage == null)
                    backgroundImage = GetComponent<Image>();
                return backgroundImage;
            }
        }

        private Tooltip tooltip
        {
            get
            {
                return GetComponent<Tooltip>();
            }
        }

        /// <summary>
        /// The alpha-hit-test threshold makes raycasts skip fully transparent pixels, so only the
        /// visible shape of the header reacts to the pointer.
        /// </summary>
        private void Start()
        {
            // Set up a threshold for the alpha hit test
            GetComponent<Image>().alphaHitTestMinimumThreshold = .0001f;
        }

        public void SetState(RoomState _state)
        {
            state = _state;
            Refresh();
        }

        private void AddRefreshColorToSequence(Color _color, float _delay, float _duration)
        {
            // The getter and setter lambdas let DOTween animate the private field. RefreshColors
            // runs on every update and again on completion, so the images end on the target
            // colour.
            tweenSequence.Insert(_delay, DOTween.To(() => currentColor, x => currentColor = x, _color, _duration).OnUpdate(RefreshColors).OnComplete(RefreshColors));
        }

        private void AddNormalVisualToSequence()
        {
            AddRefreshColorToSequence(DefaultColor.EWithAlpha(headerAlpha), 0, GameConfig.Configuration.TimingsConfiguration.FadeInDefault);
            // Fades the arrow to transparent white in 0.15 s and deactivates it once the fade
            // ends.
            tweenSequence.Insert(0, upDownSign.DOColor(Color.white.EWithAlpha(0), .15f).OnComplete(() => upDownSign.gameObject.SetActive(false)));
        }

        private void AddUpVisualToSequence()
        {
            AddRefreshColorToSequence(upColor.EWithAlpha(headerAlpha), 0, GameConfig.Configuration.TimingsConfiguration.FadeInDefault);
            upDownSign.gameObject.SetActive(true);
            tweenSequence.Insert(0, upDownSign.DOColor(Color.white, .15f));
            // The up arrow turns to 135° and the down arrow to 45°, so one sprite shows both
            // directions by its angle.
            tweenSequence.Insert(0, upDownSign.transform.DORotate(new Vector3(0, 0, 135), GameConfig.Configuration.TimingsConfiguration.FadeInDefault));
        }

        private void AddDownVisualToSequence()
        {
            AddRefreshColorToSequence(criticalColor.EWithAlpha(headerAlpha), 0, GameConfig.Configuration.TimingsConfiguration.FadeInDefault);
            upDownSign.gameObject.SetActive(true);
            tweenSequence.Insert(0, upDownSign.DOColor(Color.white, .15f));
            tweenSequence.Insert(0, upDownSign.transform.DORotate(new Vector3(0, 0, 45), GameConfig.Configuration.TimingsConfiguration.FadeInDefault));
        }

        private void AddCriticalVisualToSequence()
        {
            AddRefreshColorToSequence(criticalColor.EWithAlpha(headerAlpha), 0, GameConfig.Configuration.TimingsConfiguration.FadeInDefault);
            // In the down state this runs first and hides the arrow, then AddDownVisualToSequence
            // reactivates it. Both insert colour tweens at time 0 toward the same critical colour.
            upDownSign.gameObject.SetActive(false);
        }

        public void Highlight()
        {
            headerAlpha = HIGHLIGHTED_ALPHA;
            Refresh();
        }

        public void UnHighlight()
        {
            headerAlpha = NORMAL_ALPHA;
            Refresh();
        }

        private void RefreshColors()
        {
            BackgroundImage.color = currentColor;
            // The line is always fully opaque. The support back is 0.25 alpha in the normal state
            // and 0.75 in every other state.
            lineImage.color = currentColor.EWithAlpha(1f);
            switch (state)
            {
                case RoomState.normal:
                    supportBack.color = currentColor.EWithAlpha(0.25f);
                    break;
                default:
                    supportBack.color = currentColor.EWithAlpha(HIGHLIGHTED_ALPHA);
                    break;
            }
        }

        #region implemented abstract members of AbstractAttachable
        protected override void _Init()
        {
        }

        protected override void _Refresh()
        {
            // Killing the old sequence first stops two sequences from tweening currentColor at
            // once. SetUpdate(true) runs the new one on unscaled time.
            _Reset();
            roomHeatUI.InitWithRoom(room, attachedObject);
            tweenSequence = DOTween.Sequence().SetUpdate(true);
            if (upDownSign != null)
                upDownSign.gameObject.SetActive(true);

            switch (state)
            {
                case RoomState.normal:
                    AddNormalVisualToSequence();
                    break;
                case RoomState.up:
                    AddUpVisualToSequence();
                    break;
                case RoomState.down:
                    AddCriticalVisualToSequence();
                    AddDownVisualToSequence();
                    break;
                case RoomState.critical:
                    AddCriticalVisualToSequence();
                    break;
            }
        }

        protected override void _Reset()
        {
            // The IsActive check avoids killing a sequence DOTween has already finished or killed.
            if (tweenSequence != null && tweenSequence.IsActive())
                tweenSequence.Kill();
            tweenSequence = null;
        }
        #endregion

        #region IPointerEnterHandler implementation
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Only the down state produces text. Normal, up, critical, and down rooms other than
            // these three leave str empty, so no tooltip appears.
            string str = "";
            OfficerConfiguration officerConfig = GameConfig.Configuration.OfficerConfiguration;
            switch (state)
            {
                case RoomState.normal:
                    str = "";
                    break;
                case RoomState.down:
                    string percentOfBonus;

                    if (this.room == BattleshipRoom.Squadrons)
                    {
                        // The key is built from the lower-cased room name: for Squadrons it is
                        // "cs.room.info.squadrons.down". The factors 0.7 and 0.715 match the ones
                        // RoomHeatUI.Info uses, so both texts quote the same amounts.
                        percentOfBonus = 0.7f.EToAdditionalPercentStr();
                        str = i18n.t("cs.room.info." + room.ToString().ToLower() + ".down", "amount", percentOfBonus);
                    }

                    if (this.room == BattleshipRoom.Weapons)
                    {
                        percentOfBonus = Configuration.ConvertSpeedFactorToCooldownPercent(0.715f).EToAdditionalPercentStr();
                        str = i18n.t("cs.room.info." + room.ToString().ToLower() + ".down", "amount", percentOfBonus);
                    }

                    if (this.room == BattleshipRoom.Hull)
                    {
                        str = i18n.t("cs.fight.critical.damages.hull.description");
                    }
                    break;
                default:
                    break;
            }

            if (!string.IsNullOrEmpty(str))
            {
                // The string is already translated when it is passed to ShowTranslated.
                TooltipPanel.Instance.ShowTranslated(str, Positionning.Default);
            }
        }
        #endregion


        public void OnPointerExit(PointerEventData eventData)
        {
            // Hides the tooltip panel whether or not enter showed one.
            TooltipPanel.Instance.Hide(0.1f);
        }

        /// <summary>
        /// These toggle the warningSign group, not the RoomHeatUI component.
        /// </summary>
        public void HideHeatBar()
        {
            warningSign.Hide(0);
        }

        public void ShowHeatBAr()
        {
            warningSign.Show();
        }
    }
}
