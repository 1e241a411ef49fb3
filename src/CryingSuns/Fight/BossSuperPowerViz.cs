/*
 * Shows a boss super power in the fight UI: name, icon, a gauge that fills as the countdown runs,
 * the remaining time, and a blinking indicator with a sound once the countdown drops under the
 * warn duration. When the power fires, a DOTween sequence flashes the indicator and plays a large
 * icon overlay, and timer refresh is paused until the sequence ends. Subscription to
 * OnSuperPowerApplied and the overlay instance are created in _Init and undone in _Reset. Hovering
 * toggles the power's Hovered flag.
 */
using CryingSuns.Expedition;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.UI;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CryingSuns.Fight
{
    public class BossSuperPowerViz : AbstractAttachable<BossSuperPower>, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Within this many seconds of the countdown ending, a boss notification is requested on
        /// every refresh.
        /// </summary>
        private const float INCOMMING_NOTIFICATION_TIME = 1f;
        /// <summary>
        /// Upper bound, in seconds, on how long the activation flash lasts.
        /// </summary>
        private const float FADE_DELAY = 2.15f;

        [SerializeField]
        TMP_Text bossPowerNameText;
        [SerializeField]
        TMP_Text remainingTimeText;
        [SerializeField]
        Image bossPowerIcon;
        [SerializeField]
        GaugeFiller timerGauge;
        [SerializeField]
        GameObject content;
        [SerializeField]
        UIGraphicColorBlink incomingIndicator;
        [SerializeField]
        Image powerActivatedIndicator;
        [SerializeField]
        CanvasGroup bigVisualisationPrefab;
        [SerializeField]
        CanvasGroup bigVisualisation;

        Sequence activationSequence;
        /// <summary>
        /// While true, Update stops refreshing the timer, so the gauge and text stay at zero during
        /// the warn phase.
        /// </summary>
        bool pauseVisual;
        /// <summary>
        /// Makes the warn sound and blinking start only once per cycle; reset by the sequence's
        /// final callback.
        /// </summary>
        bool warnSound;
        public BossSuperPower BossSuperPower
        {
            get
            {
                return attachedObject;
            }
        }

        protected override void _Init()
        {
            if (BossSuperPower != null)
            {
                bossPowerIcon.sprite = BossSuperPower.Definition.Icon;
                // The overlay is created under the grandparent transform, outside this widget, and
                // is destroyed in _Reset.
                bigVisualisation = Instantiate(bigVisualisationPrefab, this.transform.parent.parent);
                ResetBigVisualisation();
                bigVisualisation.GetComponent<Image>().sprite = BossSuperPower.Definition.Icon;
                bigVisualisation.GetComponentInChildren<TextMeshProUGUI>().text = BossSuperPower.Definition.I18nName;
                // Must be balanced by the unsubscribe in _Reset, or the power keeps a callback
                // into a destroyed view.
                BossSuperPower.OnSuperPowerApplied += OnSuperPowerAppliedCb;
                warnSound = false;
            }
        }
        /// <summary>
        /// Makes the overlay invisible at normal scale but active, ready for the next activation
        /// tween.
        /// </summary>
        void ResetBigVisualisation()
        {
            bigVisualisation.alpha = 0;
            bigVisualisation.transform.localScale = Vector3.one;
            bigVisualisation.gameObject.SetActive(true);
        }
        protected override void _Refresh()
        {
            // A view with no power hides its content and pauses timer refresh.
            if (BossSuperPower == null)
            {
                pauseVisual = true;
                content.SetActive(false);
                return;
            }
            pauseVisual = false;
            content.SetActive(true);
            bossPowerNameText.text = BossSuperPower.Definition.I18nName;
            RefreshTimer();
        }

        protected override void _Reset()
        {
            // The sequence is killed first so it cannot call back into this view after the reset.
            CleanActivationSequence();
            if (BossSuperPower != null)
            {
                BossSuperPower.OnSuperPowerApplied -= OnSuperPowerAppliedCb;
            }
            if (bigVisualisation != null)
            {
                Destroy(bigVisualisation.gameObject);
            }
        }

        protected void RefreshTimer()
        {
            // PercentLeft falls as time runs out, so 1 − PercentLeft makes the gauge fill toward
            // the activation.
            timerGauge.SetPercent(1 - BossSuperPower.Timer.PercentLeft);
            remainingTimeText.text = Timer.toFormatedStringMinutes(BossSuperPower.Timer.TimeLeft);
            if (BossSuperPower.Timer.TimeLeft <= INCOMMING_NOTIFICATION_TIME && Battlefield.HasInstance)
            {
                Battlefield.Instance.RequireNotification(NotificationType.BossSuperPower);
            }
            // Above the warn threshold the indicator is told to stop, so blinking only runs in the
            // last WarnDuration seconds.
            if (BossSuperPower.Timer.TimeLeft < BossSuperPower.Definition.WarnDuration)
            {
                if (!warnSound)
                {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Fight_Boss_Super_Weapon_Timeout);
                    warnSound = true;
                    incomingIndicator.StartBlinking();
                }
            }
            else
            {
                incomingIndicator.StopBlinking();
            }
        }

        protected override void Update()
        {
            base.Update();
            if (pauseVisual == false)
            {
                RefreshTimer();
            }
        }

        /// <summary>
        /// Freezes the display at zero and builds one sequence: a 0.15 s flash to the neutral
        /// colour, a fade to half-transparent black, then a wait, so the visual stays paused for
        /// about WarnDuration plus 0.15 s.
        /// </summary>
        void OnSuperPowerAppliedCb()
        {
            CleanActivationSequence();
            activationSequence = DOTween.Sequence();
            ColorsConfiguration colorsConf = GameConfig.Configuration.ColorsConfiguration;
            pauseVisual = true;
            timerGauge.SetPercent(0);
            remainingTimeText.text = Timer.toFormatedStringMinutes(0);
            incomingIndicator.StopBlinking();
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Fight_Boss_Super_Weapon_Activation);
            activationSequence.Append(powerActivatedIndicator.DOColor(colorsConf.DefaultNeutral, 0.15f));
            // With WarnDuration 5: min(2.15, 2.5) − 0.15 = 2.0 s fade, then 3 s wait, ending at
            // 5.15 s; with WarnDuration 1: 0.35 s fade and 0.65 s wait. Max(0, …) keeps the fade
            // from going negative.
            float fadeDelay = Mathf.Max(0, Mathf.Min(FADE_DELAY, BossSuperPower.Definition.WarnDuration / 2) - 0.15f);
            activationSequence.Append(powerActivatedIndicator.DOColor(Color.black.EWithAlpha(0.5f), fadeDelay));
            activationSequence.AppendInterval(BossSuperPower.Definition.WarnDuration - fadeDelay);
            // Resuming here also re-arms the warn sound for the next countdown.
            activationSequence.AppendCallback(() =>
            {
                pauseVisual = false;
                warnSound = false;
            });
            ResetBigVisualisation();
            // Inserted at time 0 so it runs alongside the flash; SetLoops(2) plays the 0.15 s
            // fade-in twice.
            activationSequence.Insert(0, bigVisualisation.DOFade(1, 0.15f).SetLoops(2));//Tween toSCale + tween toTransparent
            // At 0.6 s the overlay grows to three times its size while fading out over 0.25 s.
            activationSequence.Insert(0.6f, bigVisualisation.transform.DOScale(Vector3.one * 3, 0.25f));
            activationSequence.Insert(0.6f, bigVisualisation.DOFade(0, 0.25f));
        }

        /// <summary>
        /// Kills the sequence only if it is still active and always clears the reference, so it can
        /// be called repeatedly.
        /// </summary>
        void CleanActivationSequence()
        {
            if (activationSequence != null)
            {
                if (activationSequence.IsActive())
                {
                    activationSequence.Kill();
                }
                activationSequence = null;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            BossSuperPower.Hovered = true;
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Toggle_Light);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            BossSuperPower.Hovered = false;
        }
    }
}
