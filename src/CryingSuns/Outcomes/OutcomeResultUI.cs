/*
 * Drives the outcome window. A result is computed from an outcome definition, or passed in
 * directly. It is cleaned and stored as ResultToApply. If nothing needs displaying,
 * OnOutcomeAcknowledged fires immediately; otherwise the items are sorted into negative, positive
 * and warning sub-panels, the window is resized, and it is shown. Acknowledging, by button or
 * validation key, hides the window. The result is applied to the run state only when OnGroupHidden
 * fires; then the layout is reset and the event is raised. panelInfo and outcomeItemHeight are set
 * during Init and read later when laying out the fight list and handling acknowledgement.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using CryingSuns.UITools;
using CryingSuns.Tools;
using CryingSuns.UI;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Tools.Audio;
using CryingSuns.PlayerStatus;

namespace CryingSuns.Outcomes
{
    public class OutcomeResultUI : UIGroupManager
    {
        [Header("Panel Info")]
        [SerializeField] private TMP_Text outcomePanelTitle;
        [SerializeField] private TMP_Text outcomeHeaderTitle;
        [SerializeField] private TMP_Text outcomeHeaderContentText;

        [Header("Panel Backgrund")]
        [SerializeField] private Image panelBackgroundImage;
        [SerializeField] private Sprite dialogWindow;
        [SerializeField] private Sprite outcomeWindow;

        [Header("Outcome content")]
        [SerializeField] private Transform outcomeSummaryPanel;
        [SerializeField] private GameObject outcomeSummaryPanelBackground;
        [SerializeField] private Transform positiveOutcomesHolder;
        [SerializeField] private Transform warningOutcomesHolder;
        [SerializeField] private Transform negativeOutcomesHolder;
        [SerializeField] private OutcomeSummaryPanelUI negativeOutcomePanel;
        [SerializeField] private OutcomeSummaryPanelUI positiveOutcomePanel;
        [SerializeField] private OutcomeSummaryPanelUI warningOutcomePanel;
        [SerializeField] private FightModifierListUI fightModifierListUI;

        private OutcomePanelInfo panelInfo;

        /// <summary>
        /// Base window height without summary content; it is also added on top of the summary
        /// height when content exists.
        /// </summary>
        private float collapsedPanelHeight = 190f;
        /// <summary>
        /// Height of the summary area, or zero when it is hidden; used to place the fight modifier
        /// list just below the summary.
        /// </summary>
        private float outcomeItemHeight;

        /// <summary>
        /// Init assigns this before merging in any display-only result, so the extra displayed part
        /// is never applied.
        /// </summary>
        public OutcomeResult ResultToApply { get; private set; } // Save the outcome while the confirmation panel is displayed

        // Called when acknowledging an outcome with empty content, so both case are handled
        public event UnityAction<OutcomeResult> OnOutcomeAcknowledged;

        /// <summary>
        /// The appear sound is triggered before the base show starts.
        /// </summary>
        public override void Show(float _delay = 0f)
        {
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Outcome_Panel_Appear);

            base.Show(_delay);
        }

        /// <summary>
        /// The disappear sound is triggered before the base hide starts.
        /// </summary>
        public override void Hide(float _delay = 0f)
        {
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Outcome_Panel_Disappear);

            base.Hide(_delay);
        }

        /// <summary>
        /// Clearing the sub-panels removes any entries already under them, then the window is
        /// hidden without animation.
        /// </summary>
        private void Awake()
        {
            negativeOutcomePanel.Clean();
            positiveOutcomePanel.Clean();
            warningOutcomePanel.Clean();

            InstantHide();
        }

        /// <summary>
        /// The same randomizer is used to pick the definition and to compute its result, which is
        /// then passed to Init.
        /// </summary>
        public void InitFromFilterId(string _filterId, OutcomeContext _context, SeededRandomizer _randomizer)
		{
            var def = GameConfig.GetDefinitionFromFilterId<OutcomeDefinition>(DatabaseType.Outcomes, _filterId, _randomizer, GameConfig.ProdConfiguration);
            OutcomeResult result = def.ComputeResult(_randomizer, _context);
            Init(result, _context);
        }

        /// <summary>
        /// Same as InitFromFilterId but selects the definition with a TagFilter instead of a filter
        /// id.
        /// </summary>
        public void InitFromFilter(TagFilter _filter, OutcomeContext _context, SeededRandomizer _randomizer)
        {
            var def = GameConfig.GetDefinitionFromFilter<OutcomeDefinition>(DatabaseType.Outcomes, _filter, _randomizer, GameConfig.ProdConfiguration);
            OutcomeResult result = def.ComputeResult(_randomizer, _context);
            Init(result, _context);
        }

        /// <summary>
        /// The steps run in a fixed order: panel info, collapsed layout, clean and store the
        /// result, hide, build the display result, and then either acknowledge at once or fill and
        /// show the window.
        /// </summary>
        public void Init(OutcomeResult _appliedResult, OutcomeContext _context, OutcomeResult? _additionalDisplayedResult = null) //The additional displayed reseult is a more restricted version of the applied result.
        {
            this.panelInfo = new OutcomePanelInfo(_context);

            // Resetting first discards the height and sprite left by a previous, larger outcome.
            ResetToCollapsed();

            InitPanelInfo(panelInfo);

            _appliedResult.Clean(); //Clean it to only keep the results we can apply to the game state.
            ResultToApply = _appliedResult;

            // Hidden immediately so the empty-result path leaves no panel visible.
            InstantHide();

            // Merging happens only for display; ResultToApply keeps the cleaned applied result
            // alone.
            var resultToDisplay = _additionalDisplayedResult.HasValue ? OutcomeResult.Merge(_appliedResult, _additionalDisplayedResult.Value) : _appliedResult;
            resultToDisplay.AdaptToPlayerSituation();

            if (resultToDisplay.Empty)
            {
                // An empty display skips the window entirely. Listeners receive ResultToApply, but
                // ApplyOutcome is not called on this path.
                OnOutcomeAcknowledged?.Invoke(ResultToApply);
            }
            else
            {
                FillOutcomeContentPanels(resultToDisplay);
                // The command center is tinted while the window is up; AcknowledgeOutcome lightens
                // it again.
                CommandCenterView.Instance.TintCommandCenter();
                Show();
            }
        }

        private void OnDestroy()
        {
            // Removes a pending ApplyOutcome subscription if the object is destroyed while its
            // hide is still in progress.
            OnGroupHidden -= ApplyOutcome;
        }

        // Refresh the information displayed in the top part of the panel (mostly decorative)
        private void InitPanelInfo(OutcomePanelInfo _panelInfo)
        {
            bool displayHeaderText = _panelInfo.outcomeContext != OutcomeContext.EventOutcome; // Those text are mainly reserved for a results from a defeat so we don't display them in other cases

            outcomePanelTitle.text = _panelInfo.panelTitle;
            outcomeHeaderTitle.text = _panelInfo.panelHeaderTitle;
            outcomeHeaderContentText.text = _panelInfo.panelHeaderText;

            outcomeHeaderTitle.gameObject.SetActive(displayHeaderText);
            outcomeHeaderContentText.gameObject.SetActive(displayHeaderText);
        }

        private void FillOutcomeContentPanels(OutcomeResult _outcomeResultToDisplay)
        {
            negativeOutcomePanel.Clean();
            positiveOutcomePanel.Clean();
            warningOutcomePanel.Clean();

            // When no summary is needed, the summary area and its background are hidden and the
            // window keeps the dialog sprite set by ResetToCollapsed.
            bool outcomeDisplayNeeded = _outcomeResultToDisplay.NeedSummaryContent;
            outcomeSummaryPanel.gameObject.SetActive(outcomeDisplayNeeded);
            outcomeSummaryPanelBackground.SetActive(outcomeDisplayNeeded);

            if (outcomeDisplayNeeded)
            {
                panelBackgroundImage.sprite = outcomeWindow;

                //Get items feedback
                List<OutcomeItem> outcomeItems = PoolList<OutcomeItem>.Reserve();
                // The items are copied into a pooled list, which must be returned at the Free call
                // below.
                outcomeItems.AddRange(_outcomeResultToDisplay.OutcomeItems);

                foreach (OutcomeItem outcomeItem in outcomeItems)
                {
                    // Each item goes to the sub-panel matching its own feedback type; items of
                    // type None are dropped from the display.
                    switch (outcomeItem.GetFeedbackType())
                    {
                        case OutcomeFeedbackType.Negative:
                            negativeOutcomePanel.AddOutcomeItem(outcomeItem, OutcomeFeedbackType.Negative);
                            break;
                        case OutcomeFeedbackType.Positive:
                            positiveOutcomePanel.AddOutcomeItem(outcomeItem, OutcomeFeedbackType.Positive);
                            break;
                        case OutcomeFeedbackType.Warning:
                            warningOutcomePanel.AddOutcomeItem(outcomeItem, OutcomeFeedbackType.Warning);
                            break;
                        case OutcomeFeedbackType.None:
                            break;
                        default:
                            Debug.LogWarning("Unkown feedback type : " + outcomeItem);
                            break;
                    }
                }

                PoolList<OutcomeItem>.Free(outcomeItems);

                //Display feedback panel according to subhepanel size
                float negativeOutcomePanelSize = negativeOutcomePanel.AdjustHeightToContent();
                float positiveOutcomePanelSize = positiveOutcomePanel.AdjustHeightToContent();
                float warningOutcomePanelSize = warningOutcomePanel.AdjustHeightToContent();

                bool displayNegativeOutcomePanel = negativeOutcomePanelSize > 0;
                bool displayWarningOutcomePanel = warningOutcomePanelSize > 0;
                bool displayPositiveOutcomePanel = positiveOutcomePanelSize > 0;

                negativeOutcomesHolder.gameObject.SetActive(displayNegativeOutcomePanel);
                warningOutcomesHolder.gameObject.SetActive(displayWarningOutcomePanel);
                positiveOutcomesHolder.gameObject.SetActive(displayPositiveOutcomePanel);

                AdjustHeightToContent(negativeOutcomePanelSize, warningOutcomePanelSize, positiveOutcomePanelSize);
            }
            else
            {
                // With no summary, the fight list sits at the summary's own y position and the
                // window returns to the collapsed height.
                outcomeItemHeight = 0;
                AdjustPanelHeight(collapsedPanelHeight);
            }

            //Display fight panel
            if (panelInfo.outcomeContext == OutcomeContext.PrepareToFight)
            {
                // Only the PrepareToFight context shows the fight modifier list.
                fightModifierListUI.gameObject.SetActive(true);
                // Calling .Value assumes a PrepareToFight result always carries a GeneratedFight.
                string fightToPrepare = _outcomeResultToDisplay.GeneratedFight.Value.GetFightData();
                // A new SeededRandomizer with constant arguments is used, so building the
                // descriptor draws nothing from the randomizer given to Init.
                FightDescriptor fightDescriptor = new FightDescriptor(new SeededRandomizer(-1, 0), fightToPrepare);
                float fightModifierPanelSize = fightModifierListUI.RefreshFrom(fightDescriptor);

                RectTransform listRectTransform = fightModifierListUI.transform as RectTransform;
                float outcomeSummaryYPos = (outcomeSummaryPanel.transform as RectTransform).anchoredPosition.y;
                // Example: if the summary y is -100 and outcomeItemHeight is 150, the list is
                // placed at y = -250.
                listRectTransform.anchoredPosition = listRectTransform.anchoredPosition.EWithY(outcomeSummaryYPos - outcomeItemHeight);

                // The list height is added to the height already set, rather than replacing it.
                AdjustPanelHeight(fightModifierPanelSize, true);
            }
            else
            {
                fightModifierListUI.gameObject.SetActive(false);
            }
        }

        [ContextMenu("Reset to collapsed")]
        private void ResetToCollapsed()
        {
            outcomeSummaryPanel.gameObject.SetActive(false);
            panelBackgroundImage.sprite = dialogWindow;
            AdjustPanelHeight(collapsedPanelHeight);
        }

        /// <summary>
        /// Example: sub-panel sizes of 60, 0 and 100 pad to 80, 20 and 120. Then outcomeItemHeight
        /// = 50 + 120 = 170, and the final height is 170 + 190 = 360. The tallest padded sub-panel
        /// sets the height because the three columns sit side by side.
        /// </summary>
        private void AdjustHeightToContent(float _negativePanelSize, float _warningPanelSize, float _positivePanelSize)
        {
            float panelMargin = 10;
            float paddedNegativePanelHeight = _negativePanelSize + 2 * panelMargin;
            float paddedWarningPanelHeight = _warningPanelSize + 2 * panelMargin;
            float paddedPositivePanelHeight = _positivePanelSize + 2 * panelMargin;
            float titlesHeight = 50; // Enough to make the 3 titles fit on a single line.

            this.outcomeItemHeight = titlesHeight + Mathf.Max(0, paddedNegativePanelHeight, paddedWarningPanelHeight, paddedPositivePanelHeight);
            float finalPanelHeight = outcomeItemHeight + collapsedPanelHeight;
            AdjustPanelHeight(finalPanelHeight);
        }

        /// <summary>
        /// This resizes the summary panel's parent, which is the window itself. With _addValue set,
        /// _height is added to the current height instead of replacing it.
        /// </summary>
        private void AdjustPanelHeight(float _height, bool _addValue = false)
        {
            RectTransform panelRectTransform = outcomeSummaryPanel.parent.transform as RectTransform;
            var prevHeight = (_addValue) ? panelRectTransform.sizeDelta.y : 0;
            panelRectTransform.sizeDelta = panelRectTransform.sizeDelta.EWithY(_height + prevHeight);
        }

        public void OnContinueButtonClickedCb()
        {
            AcknowledgeOutcome();
        }

        public void AcknowledgeOutcome()
        {
            // Leaving fight preparation outside confined mode clears the stuck low-life music flag
            // and sends the matching state-out audio event.
            if(!RootScene.GameInConfinedMode && panelInfo.outcomeContext == OutcomeContext.PrepareToFight && RootScene.Instance.fightMusicStuckInLowMode)
            {
                RootScene.Instance.fightMusicStuckInLowMode = false;
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Fight_LowLife_State_Out);
            }

            // Exit prepare to fight : restore command center
            CommandCenterView.Instance.LightenCommandCenter();

            OnGroupHidden += ApplyOutcome; // Delay application of the outcome on state after this outcome panel disappears so viewer have time to see the outcomes

            negativeOutcomePanel.Clean();
            positiveOutcomePanel.Clean();
            warningOutcomePanel.Clean();
            Hide();
        }


        /// <summary>
        /// The handler unsubscribes first so a later hide does not apply the result again. It then
        /// applies the result, collapses the layout, and only then notifies listeners.
        /// </summary>
        private void ApplyOutcome(UIGroupManager _unused)
        {
            OnGroupHidden -= ApplyOutcome;
            GameState.CurrentRunState.ApplyOutcome(ResultToApply);

            ResetToCollapsed();

            OnOutcomeAcknowledged?.Invoke(ResultToApply);
        }

        protected override void Update()
        {
            base.Update();

            // On confirming outcome panel, call button callback
            if (IsShowingSince(0.3f) && InputManager.HasValidationKeyDown())
            {
                // The validation key is ignored during the first 0.3 seconds the window is
                // showing.
                AcknowledgeOutcome();
            }
        }
    }
}
