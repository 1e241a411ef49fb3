/*
 * Runs the expedition's transmission panel. Show resets it to a collapsed, neutral, searching
 * state, then reveals the signal-quality, audio-wave and indicator groups one after another and
 * raises OnTransmissionModuleDisplayed. After that, callers use SearchingSignal,
 * RefreshSignalFromSituation and FinalSignal to switch between a collapsed window with a typed
 * status line and an expanded window with a message and continue/retreat buttons. Retreat options
 * are worked out from the ExpeditionProgress stored by Show and from the retreat upgrade level,
 * and the choice is reported through OnRetreatFromExpedition. Resize and typing tweens are
 * registered with TimeManager so they follow the user's speed-up.
 */
using System.Collections;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UITools;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns.Expedition
{
    public class TransmissionModuleUI : MonoBehaviour
    {
        /// <summary>
        /// One value drives both the signal-quality group and the indicator group, where each state
        /// turns on exactly one of three objects.
        /// </summary>
        public enum SignalState
        {
            Positive,
            Negative,
            Neutral
        }

        /// <summary>
        /// Picks which one of the three wave objects RefreshAudioWave turns on.
        /// </summary>
        public enum AudioWaveState
        {
            Searching,
            Talking,
            Silence
        }

        /// <summary>
        /// Vector2.zero means "not captured yet". The first ExpandWindow or CollapseWindow call
        /// fills these from the window's current width and the height constants, and later calls
        /// reuse them.
        /// </summary>
        private Vector2 expandedWindowSize = Vector2.zero;
        private Vector2 collapsedWindowSize = Vector2.zero;
        /// <summary>
        /// Resize tween length in seconds. It is inserted 0.5 s into its sequence, so content
        /// appears about 1.1 s after the call at normal speed.
        /// </summary>
        private float windowSizingAnimationDuration = 0.6f;

        #region Components References

        [SerializeField]
        private UIGroupManager transmissionModuleVisual;

        [SerializeField]
        private GameObject retreatButtonsHolder;

        [SerializeField]
        private GameObject retreatChoiceButtonsHolder;

        [SerializeField]
        private TMP_Text leaveTheLootButtonText;

        [SerializeField]
        private TMP_Text leaveTheCommandosButtonText;

        [SerializeField]
        private Colorifier leaveTheLootDetailsContainer;

        [SerializeField]
        private TMP_Text leaveTheLootDetailsText;

        [SerializeField]
        private TMP_Text leaveTheCommandosDetailsDeadText;

        [SerializeField]
        private Colorifier leaveTheCommandosDetailsDeadContainer;

        [SerializeField]
        private TMP_Text leaveTheCommandosDetailsSavedText;

        [SerializeField]
        private GameObject retreatNumberContainer;

        [SerializeField]
        private TMP_Text retreatNumberText;

        private ExpeditionProgress currentExpeditionProgress;

        /// <summary>
        /// Starts at 0 and goes up by one on each Show, capped at maxRetreat. With a max of 2 it
        /// reads 0, then 1, then 2, then stays at 2.
        /// </summary>
        private int remainingRetreat;
        /// <summary>
        /// Re-read from the retreat upgrade level on every Show.
        /// </summary>
        private int maxRetreat;
        #endregion

        #region Signal Quality

        [Header("Signal Quality")]
        [SerializeField]
        private UIGroupManager signalQualityDisplay;
        [SerializeField]
        private GameObject okSignal;
        [SerializeField]
        private GameObject intereferenceSignal;
        [SerializeField]
        private GameObject searchingSignal;

        #endregion Signal Quality

        #region Indicator State

        [Header("Indicator State")]
        [SerializeField]
        private UIGroupManager signalIndicatorDisplay;
        [SerializeField]
        private Image neutralIndicator;
        [SerializeField]
        private Image positiveIndicator;
        [SerializeField]
        private Image negativeIndicator;

        #endregion Indicator State

        #region Audio Wave

        [Header("Audio Wave")]
        [SerializeField]
        private UIGroupManager AudioWaveDisplay;
        [SerializeField]
        private GameObject talkingWave;
        [SerializeField]
        private GameObject silenceWave;
        [SerializeField]
        private GameObject searchingWave;

        #endregion Audio Wave

        #region Window Content

        [Header("Content Window")]
        [SerializeField]
        private RectTransform mainContentWindow;
        [SerializeField]
        private CommandoVitalViz heroVitalPrefab;
        [SerializeField]
        private RectTransform heroVitalHolder;
        [SerializeField]
        private TextMeshProUGUI expandedContentText;
        [SerializeField]
        private TextMeshProUGUI collapsedContentText;
        [SerializeField]
        private GameObject collapsedWindowContent;
        [SerializeField]
        private GameObject expandedWindowContent;

        private IHurtable hero;
        /// <summary>
        /// Stays null until LoadHero runs, so expand and collapse check it before showing or hiding
        /// the vitals.
        /// </summary>
        private CommandoVitalViz heroVital;
        /// <summary>
        /// The single typing tween shared by both text boxes. It is killed before any new typing
        /// starts, so only one text animates at a time.
        /// </summary>
        private Tweener collapsedTextAnimation;

        /// <summary>
        /// Tells DisplayText which text box to write into. It is set at the start of expand or
        /// collapse, so a DisplayText call made during the resize already targets the new box.
        /// </summary>
        private bool isExpandedWindow;
        const float expandedWindowHeight = 180f;
        const float collapsedWindowHeigth = 130f;

        #endregion Window Content

        #region Buttons Zone

        [Header("Button Zone")]
        [SerializeField]
        private UIGroupManager buttonZone;
        [SerializeField]
        private UIGroupManager retreatButton;

        #endregion Buttons Zone

        /// <summary>
        /// These callbacks are raised only when something is subscribed.
        /// </summary>
        public UnityAction OnContinueExpedition;
        public UnityAction<RetreatChoiceType> OnRetreatFromExpedition;
        public UnityAction OnTransmissionModuleDisplayed;

        private void Start()
        {
            Hide();
        }

        [ContextMenu("Hide")]
        public void Hide()
        {
            // Stops the transmission audio event, then hides the whole panel with zero duration.
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_Module_Transmission_Stop, null);
            transmissionModuleVisual.Hide(0f);
        }

        private void SetDefaultState()
        {
            RefreshIndicatorState(SignalState.Neutral);
            RefreshSignalQualityState(SignalState.Neutral);
            RefreshAudioWave(AudioWaveState.Searching);
            // Without animation the window snaps straight to the collapsed size, so the panel
            // opens already collapsed.
            CollapseWindow(false);
        }

        [ContextMenu("Show")]
        public void Show(ExpeditionProgress _expeditionProgress)
        {
            // Kept so RetreatButtonClick can query injured commandos and scrap. This means Show
            // must run before any retreat.
            currentExpeditionProgress = _expeditionProgress;
            maxRetreat = GameState.PlayerState.Battleship.UpgradeModel.GetUpgradeCurrentLevel(UpgradeType.ExpeditionImprovedRetreat);
            remainingRetreat = Mathf.Min(remainingRetreat + 1, maxRetreat);
            retreatNumberText.text = $"{remainingRetreat}/{maxRetreat}";

            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_Module_Transmission_Start, null);
            // Only the collapsed text is cleared, because the panel always opens collapsed.
            ClearText();
            // The sub-groups are hidden instantly so TransmissionModuleProgressiveappearance can
            // reveal them one by one.
            buttonZone.InstantHide(false);
            signalIndicatorDisplay.InstantHide(false);
            signalQualityDisplay.InstantHide(false);
            AudioWaveDisplay.InstantHide(false);

            SetDefaultState();

            transmissionModuleVisual.Show(-1f);
            // StartShowingAnimation removes itself from the event, so each Show triggers the
            // staged reveal once.
            transmissionModuleVisual.OnGroupShown += StartShowingAnimation;
        }

        private void StartShowingAnimation(UIGroupManager _unused)
        {
            transmissionModuleVisual.OnGroupShown -= StartShowingAnimation;
            StartCoroutine(TransmissionModuleProgressiveappearance());
        }

        /// <summary>
        /// Collapses with animation and types the searching text followed by " ...". At 0.8 s per
        /// character, the three characters take 2.4 s, and the loop repeats until another
        /// DisplayText or ExpandWindow kills the tween.
        /// </summary>
        public void SearchingSignal()
        {
            string searchingTranslation = i18n.t("cs.expedition.transmissionModule.content.searching");
            CollapseWindow(true);
            RefreshIndicatorState(SignalState.Neutral);
            RefreshSignalQualityState(SignalState.Neutral);
            RefreshAudioWave(AudioWaveState.Searching);
            HideButtonZone();
            DisplayText(searchingTranslation, " ...", 0.8f, true);
        }

        /// <summary>
        /// Shows the victory message in the expanded window. Only the continue path is offered, and
        /// the retreat counter is hidden.
        /// </summary>
        public void FinalSignal()
        {
            string textKey = "cs.expedition.transmissionModule.victoryMessage";
            string finalTextMessage = i18n.t(textKey);
            ExpandWindow(finalTextMessage);
            RefreshIndicatorState(SignalState.Positive);
            RefreshSignalQualityState(SignalState.Positive);
            RefreshAudioWave(AudioWaveState.Talking);
            ShowButtonZone(
                _allowRetreat: false);
            retreatNumberContainer.SetActive(false);
        }

        public void RefreshSignalFromSituation(ExpeditionSituation _lastSituation)
        {
            string translationKey;
            // A safe stop expands the window, offers retreat and shows the counter. Any other
            // situation types a message into whichever box is current and sets the negative and
            // silent states.
            if (_lastSituation.isSafeStop)
            {
                translationKey = "cs.expedition.transmissionModule.safeMessage";
                string messageToDisplay = i18n.t(translationKey);
                ExpandWindow(messageToDisplay);
                RefreshIndicatorState(SignalState.Positive);
                RefreshSignalQualityState(SignalState.Positive);
                RefreshAudioWave(AudioWaveState.Talking);
                ShowButtonZone(true);
                retreatNumberContainer.SetActive(true);
            }
            else
            {
                translationKey = "cs.expedition.transmissionModule.content.noTransmissionAvailable";
                string translatedText = i18n.t(translationKey);
                // The window is not resized here, so the text goes to the collapsed or expanded
                // box depending on isExpandedWindow.
                DisplayText("", translatedText, 0.04f);
                RefreshIndicatorState(SignalState.Negative);
                RefreshSignalQualityState(SignalState.Negative);
                RefreshAudioWave(AudioWaveState.Silence);
            }
        }

        /// <summary>
        /// The delay is divided by the speed-up factor: a factor of 2 gives 0.15 s between the
        /// three reveals. The indicator group goes last, and its shown event leads to
        /// OnTransmissionModuleDisplayed.
        /// </summary>
        private IEnumerator TransmissionModuleProgressiveappearance()
        {
            float timeBetweenElementsDisplay = 0.3f / TimeManager.Instance.UserSpeedupTimeFactor;
            yield return new WaitForSeconds(timeBetweenElementsDisplay);
            signalQualityDisplay.Show(-1f);
            yield return new WaitForSeconds(timeBetweenElementsDisplay);
            AudioWaveDisplay.Show(-1f);
            yield return new WaitForSeconds(timeBetweenElementsDisplay);
            // Subscribed before Show so the handler is already attached when the indicator group
            // reports it is shown.
            signalIndicatorDisplay.OnGroupShown += StartSearching;
            signalIndicatorDisplay.Show(-1f);
        }

        public void StartSearching(UIGroupManager _unused)
        {
            // Unsubscribes first so later shows of the indicator group do not raise the callback
            // again.
            signalIndicatorDisplay.OnGroupShown -= StartSearching;
            if (OnTransmissionModuleDisplayed != null)
            {
                OnTransmissionModuleDisplayed();
            }
        }

        public void RefreshSignalQualityState(SignalState _state)
        {
            // Exactly one of the three signal objects stays active for any state.
            okSignal.SetActive(_state == SignalState.Positive);
            intereferenceSignal.SetActive(_state == SignalState.Negative);
            searchingSignal.SetActive(_state == SignalState.Neutral);
        }

        public void RefreshIndicatorState(SignalState _newState)
        {
            neutralIndicator.gameObject.SetActive(_newState == SignalState.Neutral);
            positiveIndicator.gameObject.SetActive(_newState == SignalState.Positive);
            negativeIndicator.gameObject.SetActive(_newState == SignalState.Negative);
        }

        public void RefreshAudioWave(AudioWaveState _audioWaveState)
        {
            talkingWave.SetActive(_audioWaveState == AudioWaveState.Talking);
            silenceWave.SetActive(_audioWaveState == AudioWaveState.Silence);
            searchingWave.SetActive(_audioWaveState == AudioWaveState.Searching);
        }

        [ContextMenu("Expand Window")]
        private void ExpandWindow(string _messageToDisplay)
        {
            isExpandedWindow = true;
            if (collapsedContentText != null)
            {
                // Stops the current typing tween so it no longer writes into the collapsed text.
                collapsedTextAnimation.Kill();
            }

            if (expandedWindowSize == Vector2.zero)
            {
                expandedWindowSize = new Vector2(mainContentWindow.sizeDelta.x, expandedWindowHeight);
            }


            if (heroVital != null)
            {
                heroVital.InstantHide(false);
            }

            // Both content groups stay hidden while the window resizes, so no text is drawn at an
            // in-between size.
            collapsedWindowContent.SetActive(false);
            expandedWindowContent.SetActive(false);

            Tweener resizeAnimation = DOTween.To(() => mainContentWindow.sizeDelta, x => { mainContentWindow.sizeDelta = x; }, expandedWindowSize, windowSizingAnimationDuration).SetEase(Ease.InOutSine);
            if (heroVital != null)
            {
                heroVital.Hide(0f);
            }
            // Every expansion resets the retreat area to the top-level buttons, with the choice
            // buttons closed.
            retreatButtonsHolder.SetActive(true);
            retreatChoiceButtonsHolder.SetActive(false);

            // The resize starts 0.5 s into the sequence. On completion, the message is typed at
            // 0.01 s per character, so 200 characters take 2 s.
            Sequence expandWindowSequence = DOTween.Sequence()
                .Insert(0.5f, resizeAnimation)
                .OnComplete(() =>
                {
                    expandedWindowContent.SetActive(true);
                    if (!string.IsNullOrEmpty(_messageToDisplay))
                    {
                        DisplayText("", _messageToDisplay, 0.01f);
                    }
                });

            // Registered so the user's speed-up also shortens the whole sequence, including its
            // 0.5 s delay.
            TimeManager.Instance.RegisterUserSpeedUpTween(TimeManager.TweenOrigin.expedition, expandWindowSequence);
        }

        private void CollapseWindow(bool _withAnimation = true)
        {
            isExpandedWindow = false;
            collapsedWindowContent.SetActive(false);
            expandedWindowContent.SetActive(false);

            if (collapsedWindowSize == Vector2.zero)
            {
                collapsedWindowSize = new Vector2(mainContentWindow.sizeDelta.x, collapsedWindowHeigth);
            }
            // The animated path tweens and registers for speed-up. The non-animated path just sets
            // the final size.
            if (_withAnimation)
            {
                Tweener resizeAnimation = DOTween.To(() => mainContentWindow.sizeDelta, x => { mainContentWindow.sizeDelta = x; }, collapsedWindowSize, windowSizingAnimationDuration).SetEase(Ease.InOutSine);
                if (heroVital != null)
                {
                    heroVital.Show(-1f);
                }
                Sequence expandWindowSequence = DOTween.Sequence()
                    .Insert(0.5f, resizeAnimation)
                    .OnComplete(() =>
                    {
                        collapsedWindowContent.SetActive(true);
                    });

                TimeManager.Instance.RegisterUserSpeedUpTween(TimeManager.TweenOrigin.expedition, expandWindowSequence);
            }
            else
            {
                mainContentWindow.sizeDelta = collapsedWindowSize;
            }
        }

        public void LoadHero(IHurtable _hero)
        {
            hero = _hero;
            OfficerState heroStat = _hero as OfficerState;
            heroVital = Instantiate(heroVitalPrefab, heroVitalHolder);
            heroVital.InitWithCommando(hero);
            heroVital.LoadHeroVisual(heroStat);
            // The display is hidden instantly and then shown, so it plays its own show transition.
            heroVital.InstantHide(false);
            heroVital.Show(-1f);
        }

        private void ClearText()
        {
            collapsedContentText.text = "";
        }

        public void DisplayText(string _staticText, string _animatedText, float timingBetweenLetters = 0.04f, bool _withLoop = false)
        {
            TextMeshProUGUI textToUse;
            if (isExpandedWindow)
            {
                textToUse = expandedContentText;
            }
            else
            {
                textToUse = collapsedContentText;
            }
            float currentCharacter = 0;
            float timeToReveal = _animatedText.Length * timingBetweenLetters;
            textToUse.text = _staticText;
            // Ends the previous typing so two tweens never write to the text boxes at the same
            // time.
            collapsedTextAnimation.Kill();
            collapsedTextAnimation = DOTween.To(() => currentCharacter, (float value) =>
            {
                currentCharacter = value;
                textToUse.text = _staticText + _animatedText.Substring(0, Mathf.CeilToInt(currentCharacter));
            }, _animatedText.Length, timeToReveal).SetEase(Ease.Linear);

            TimeManager.Instance.RegisterUserSpeedUpTween(TimeManager.TweenOrigin.expedition, collapsedTextAnimation);

            if (_withLoop)
            {
                // A loop count of -1 repeats forever, and each cycle restarts from the static text
                // alone.
                collapsedTextAnimation.SetLoops(-1);
            }
        }

        [ContextMenu("Hide Button Zone")]
        private void HideButtonZone()
        {
            buttonZone.Hide(0f);
        }

        [ContextMenu("Show Button Zone")]
        public void ShowButtonZone(
            bool _allowRetreat)
        {
            // The button zone is shown every time, and the retreat button's visibility is set on
            // each call.
            buttonZone.Show(-1f);
            retreatButton.SetVisibility(_allowRetreat);
        }

        #region Retreat
        public void RetreatButtonClick()
        {
            retreatButtonsHolder.SetActive(false);
            int upgradeLevel = GameState.PlayerState.Battleship.UpgradeModel.GetUpgradeCurrentLevel(UpgradeType.ExpeditionImprovedRetreat);
            float withoutLootPercent = Mathf.FloorToInt(100f * (1f - GameConfig.ProdConfiguration.UpgradeConfiguration.GetExpeditionRetreatPercent(upgradeLevel)));
            float withoutCommandoPercent = Mathf.FloorToInt(100f * (1f - GameConfig.ProdConfiguration.UpgradeConfiguration.GetExpeditionRetreatPercent(upgradeLevel)));
            // Saved commandos are the injured minus those to kill, so lost equals the kill count.
            // With 5 injured and 2 to kill, 3 are saved and 2 are lost.
            int savedCommandosCount = currentExpeditionProgress.GetInjuredCommandosCount() - currentExpeditionProgress.GetInjuredCommandosToKillOnRetreatCount(upgradeLevel);
            int lostCommandosCount = currentExpeditionProgress.GetInjuredCommandosCount() - savedCommandosCount;
            int savedScrap = currentExpeditionProgress.GetScrapToSaveOnRetreat(upgradeLevel);

            leaveTheCommandosButtonText.text = i18n.t("cs.expedition.transmissionModule.retreatButton.withoutInjured", "PERCENT", withoutCommandoPercent.ToString());
            leaveTheLootButtonText.text = i18n.t("cs.expedition.transmissionModule.retreatButton.withoutScrap", "PERCENT", withoutLootPercent.ToString());

            leaveTheCommandosDetailsDeadText.text = i18n.t("cs.expedition.transmissionModule.retreatButton.withoutInjured.withDead", "TOTAL_LOST", lostCommandosCount.ToString());
            leaveTheCommandosDetailsSavedText.text = i18n.t("cs.expedition.transmissionModule.retreatButton.withoutInjured.withSaved", "TOTAL_SAVED", savedCommandosCount.ToString());

            leaveTheLootDetailsText.text = i18n.t("cs.expedition.transmissionModule.retreatButton.withoutScrap.withSaved", "TOTAL_SAVED", savedScrap.ToString());
            // Zero saved scrap is shown in the negative color, and any saved scrap in the positive
            // one.
            if (savedScrap == 0)
            {
                leaveTheLootDetailsContainer.Color = GameConfig.Configuration.ColorsConfiguration.DefaultNegative;
            }
            else
            {
                leaveTheLootDetailsContainer.Color = GameConfig.Configuration.ColorsConfiguration.DefaultPositive;
            }

            // When no commando can be saved, the whole parent of the saved line is hidden, not
            // just its text.
            if (savedCommandosCount == 0)
            {
                leaveTheCommandosDetailsSavedText.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                leaveTheCommandosDetailsSavedText.transform.parent.gameObject.SetActive(true);
            }

            // Losing no commandos gets the positive color, and any loss gets the negative one.
            if (lostCommandosCount == 0)
            {
                leaveTheCommandosDetailsDeadContainer.Color = GameConfig.Configuration.ColorsConfiguration.DefaultPositive;
            }
            else
            {
                leaveTheCommandosDetailsDeadContainer.Color = GameConfig.Configuration.ColorsConfiguration.DefaultNegative;
            }

            // The choice buttons are shown only after every text and color is set.
            retreatChoiceButtonsHolder.SetActive(true);
        }

        public void OnRetreatCanceled()
        {
            retreatButtonsHolder.SetActive(true);
            retreatChoiceButtonsHolder.SetActive(false);
        }

        public void OnRetreatWithoutInjuredClicked()
        {
            RetreatFromExpedition(RetreatChoiceType.withoutInjured);
        }

        public void OnRetreatWithoutScrapClicked()
        {
            RetreatFromExpedition(RetreatChoiceType.withoutScrap);
        }

        private void RetreatFromExpedition(RetreatChoiceType _type)
        {
            CollapseWindow(true);
            HideButtonZone();
            if (OnRetreatFromExpedition != null)
            {
                OnRetreatFromExpedition(_type);
            }
        }

        #endregion Retreat

        #region Continue
        public void ContinueButtonClick()
        {
            HideButtonZone();
            if (OnContinueExpedition != null)
            {
                OnContinueExpedition();
            }
        }

        #endregion Continue
    }
}
