/*
 * Heat gauge for one room of an attached battleship, which also feeds an info popup. InitWithRoom
 * sets Room before attaching, and _Init asserts that it was called. Update calls Refresh every
 * frame, and _Refresh reads normalized heat, heat and max heat from the battleship to fill the
 * gauge, write the optional texts and recolour the target marker. Above 85% heat the marker's
 * first child blinks by switching its alpha on a timer. Name and Info build localized texts for
 * the popup opened on hover.
 */
using CryingSuns.Expedition;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace CryingSuns.PlayerStatus
{
    public class RoomHeatUI : AbstractAttachable<BattleshipState>, ITeamed, IWithInfo, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private GaugeFiller heatGauge;
        [SerializeField]
        private Image target;
        [SerializeField]
        private Image background;
        [SerializeField]
        private Sprite icon;
        [SerializeField]
        [Tooltip("optional")]
        private TMP_Text currentHeatText;
        [SerializeField]
        [Tooltip("optional")]
        private TMP_Text maxHeatText;

        /// <summary>
        /// Half-period of the blink in seconds. lastActiveState holds the current blink phase, and
        /// elapsedTime accumulates frame time toward the next switch.
        /// </summary>
        private float timeBeetweenBlink = 0.16f;
        private bool lastActiveState = false;
        private float elapsedTime = 0;

        
        public BattleshipRoom Room { get; private set; }
        public BattleshipState BattleshipState => attachedObject;
        
        /// <summary>
        /// Set only by InitWithRoom, and checked in _Init.
        /// </summary>
        private bool roomWasSet;
        public string Name => i18n.t("cs.info.heat.bar.name." + Room);

        public string Info
        {
            get
            {
                // Values are rounded to one decimal and passed as named placeholders. The weapon
                // and squadron factors match the RoomHeaderUI tooltip.
                string regenAmount = GameConfig.Configuration.FightConfiguration.RoomCoolingBySec.ERoundStr(1);
                string weaponsLockDuration = GameConfig.Configuration.FightConfiguration.WeaponCriticalRecoveryDuration.ERoundStr(1);
                string weaponsCooldownPercent = Configuration.ConvertSpeedFactorToCooldownPercent(0.715f).EToAdditionalPercentStr();
                string squadronsLockDuration = GameConfig.Configuration.FightConfiguration.SquadronCriticalRecoveryDuration.ERoundStr(1);
                string squadronsCooldownPercent = 0.7f.EToAdditionalPercentStr();
                string hullLockDuration = GameConfig.Configuration.FightConfiguration.HullCriticalRecoveryDuration.ERoundStr(1);
                return i18n.t("cs.info.heat.bar.description." + Room, "REGEN_AMOUNT", regenAmount, "WEAPONS_COOLDOWN_PERCENT", weaponsCooldownPercent, "WEAPONS_LOCK_DURATION", weaponsLockDuration, "SQUADRONS_COOLDOWN_PERCENT", squadronsCooldownPercent, "SQUADRONS_LOCK_DURATION", squadronsLockDuration, "HULL_LOCK_DURATION", hullLockDuration);
            }
        }

        Sprite IWithInfo.Icon => icon;

        #region ITeamed implementation

        /// <summary>
        /// Reading this before a battleship is attached throws a NullReferenceException.
        /// </summary>
        public Team Team => this.BattleshipState.Team;
        #endregion

        protected override void _Init()
        {
            // Attaching without going through InitWithRoom fails this assertion.
            if (attachedObject != null && !roomWasSet)
                Assert.IsFalse(true, "InitWithRoom must be called before attachTo");

            if (target != null)
            {
                // The blink starts in the phase matching the target's current active state.
                lastActiveState = target.gameObject.activeSelf;
            }
        }

        public void InitWithRoom(BattleshipRoom _room, BattleshipState _battleshipState)
        {
            Room = _room;
            roomWasSet = true;
            AttachTo(_battleshipState, false);
        }

        private void RefreshTarget(float _percent)
        {
            if (target != null)
            {
                // The colour goes from half-transparent black at 0% heat to the danger colour at
                // 100%. The EDarken argument is 1-(0.5+p/2), so p = 0.4 gives 0.3 and p = 1 gives
                // 0.
                Color barColor = Color.Lerp(GameConfig.Configuration.ColorsConfiguration.DefaultBlack.EWithAlpha(.5f), GameConfig.Configuration.ColorsConfiguration.DefaultDanger.EDarken(1-(.5f+_percent/2), -1), _percent);
                target.color = barColor;
                background.color = barColor;
                Color pingColor = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral;
                // Subtracting the period rather than zeroing keeps the rhythm: with 0.16 s and
                // frames of about 0.0167 s, the phase switches roughly every 10 frames. At or
                // below 85% the phase resets to fully visible.
                if (_percent > .85f)
                {
                    elapsedTime += Time.deltaTime;
                    if (elapsedTime >= timeBeetweenBlink)
                    {
                        lastActiveState = !lastActiveState;
                        elapsedTime -= timeBeetweenBlink;
                    }
                    if (lastActiveState)
                    {
                        pingColor = pingColor.EWithAlpha(1);
                    }
                    else
                    {
                        pingColor = pingColor.EWithAlpha(0.25f);
                    }
                }
                else
                {
                    elapsedTime = 0;
                    lastActiveState = true;
                }
                // Expects the target's first child to carry an Image.
                target.transform.GetChild(0).GetComponent<Image>().color = pingColor;
            }
        }

        protected override void _Refresh()
        {
            if (attachedObject != null)
            {
                // All three readings are taken for this component's Room.
                float percent = attachedObject.GetRoomHeatNormalizedPercent(Room);
                float value = attachedObject.GetRoomHeat(Room);
                float valueMax = attachedObject.GetRoomMaxHeat(Room);
                heatGauge.SetPercent(percent);
                // Unity's object truthiness skips the optional texts when they are unassigned.
                if (currentHeatText)
                {
                    currentHeatText.text = value.ERoundStr(0);
                }
                if (maxHeatText)
                {
                    maxHeatText.text = valueMax.ERoundStr(0);
                }
                RefreshTarget(percent);
                
            }
        }

        protected override void _Reset()
        {
        }

        protected override void Update()
        {
            // Refreshing every frame is what drives the blink, because RefreshTarget advances its
            // timer by Time.deltaTime.
            Refresh();
        }

        #region IPointerEnterHandler implementation
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            // Passes this as the popup's subject, so the popup can read Name, Info and Icon.
            CommandCenterView.Instance.UnitInfoPopupUI.Show(this, transform as RectTransform);
        }
        #endregion


        #region IPointerExitHandler implementation

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            CommandCenterView.Instance.UnitInfoPopupUI.Hide();
        }
        #endregion
    }
}
