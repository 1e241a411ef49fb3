/*
 * Drives the chapter picker: a horizontal strip of chapter vignettes, one badge per starting
 * battleship showing its completion level for the selected chapter, a row of position dots, arrow
 * buttons and a story reset button. Init must run before anything else because it builds the
 * vignettes, badges and dots and sets the starting chapter; Show and Hide then fade the panel and
 * turn input on or off. Keyboard arrows, the mouse wheel and the arrow buttons all go through
 * SelectChapter, which slides the strip and then calls OnChapterChange to refresh the badges,
 * buttons and dots. CanNavigate is cleared while the reset confirmation is open and set again once
 * the reset finishes or is cancelled.
 */
using System.Collections.Generic;
using CryingSuns.Dialogs;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns
{
    public class ChapterSelectionUI : MonoBehaviour
    {
        /// <summary>
        /// A vignette plus its gap is 500 units wide, so vignette n sits at x = (n - 1) * 500.
        /// </summary>
        private const int VIGNETTE_SIZE = 480;
        private const int VIGNETTE_SPACING = 20;

        /// <summary>
        /// Upper bound for the chapter loop in Init and for enabling the right arrow.
        /// </summary>
        public static int CHAPTER_NUMBER = 6;
        public int CurrentChapterNumber { get; private set; }
        /// <summary>
        /// Set by Show and cleared by Hide; Update reads keys and the wheel only while this is set.
        /// </summary>
        private bool IsShown { get; set; }
        private bool CanNavigate { get; set; }

        public UnityAction<ChapterSelectionUI> OnChapterSelected;
        public UnityAction<ChapterSelectionUI> OnChapterReset;

        [SerializeField]
        private CanvasGroup chapterUIContainer;
        [SerializeField]
        private DialogBackgroundBlurManager overlay;
        [SerializeField]
        private BattleshipBadgeUI battleshipBadgeUIPrefab;
        [SerializeField]
        private ChapterVignetteUI chapterVignetteUIPrefab;
        [SerializeField]
        private Transform badgeContainer;
        [SerializeField]
        private Transform vignetteContainer;
        [SerializeField]
        private TextMeshProUGUI badgeStatus;

        [SerializeField]
        private Button leftButton;
        [SerializeField]
        private Button rightButton;
        [SerializeField]
        private GenericButton resetButton;

        [SerializeField]
        private Transform positionContainer;
        [SerializeField]
        private Image positionPrefab;

        private List<BattleshipBadgeUI> battleshipBadgeUIs = new List<BattleshipBadgeUI>();
        private List<ChapterVignetteUI> chapterVignetteUIs = new List<ChapterVignetteUI>();

        /// <summary>
        /// Each tween field holds at most one live sequence; the matching Clean method kills it
        /// before a new one is stored, so fades or slides never overlap.
        /// </summary>
        private Sequence selectionSequence;
        private Sequence hoverSequence;
        private Sequence apparitionSequence;

        /// <summary>
        /// The incoming chapter number must already be stored in CurrentChapterNumber before
        /// SelectChapter runs, because OnChapterChange unselects the vignette at that index first.
        /// On the first call it unselects and then reselects the same vignette.
        /// </summary>
        public void Init(int _chapterNumber)
        {
            overlay.Init(chapterUIContainer);

            CurrentChapterNumber = _chapterNumber;

            // Existing children are destroyed so that only the freshly made vignettes and badges
            // remain under the containers.
            vignetteContainer.DestroyChildren();
            badgeContainer.DestroyChildren();

            for (int i = 1; i <= CHAPTER_NUMBER; i++)
            {
                ChapterVignetteUI _instance = Instantiate(chapterVignetteUIPrefab, vignetteContainer);
                _instance.Init(i);
                // Example: chapter 3 gets x = 2 * (480 + 20) = 1000 inside the vignette container.
                float _position = (i - 1) * (ChapterSelectionUI.VIGNETTE_SIZE + ChapterSelectionUI.VIGNETTE_SPACING);
                (_instance.transform as RectTransform).anchoredPosition = (_instance.transform as RectTransform).anchoredPosition.EWithX(_position);
                chapterVignetteUIs.Add(_instance);
                _instance.OnChapterSelected += OnChapterSelectedCb;

                // Only chapters 2 and up get a new dot; for chapter 1 the positionPrefab image
                // itself is dimmed instead of copied. All dots start at 25% alpha, and
                // RefreshPosition brightens the selected one.
                if (i > 1)
                {
                    Image _positionInstance = Instantiate(positionPrefab, positionContainer);
                    _positionInstance.color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha(.25f);
                }
                else
                {
                    positionPrefab.color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha(.25f);
                }
            }

            foreach (string _battleShipID in GameConfig.Configuration.StartingBattleshipIds)
            {
                BattleshipBadgeUI _badge = Instantiate(battleshipBadgeUIPrefab, badgeContainer);
                // Each badge starts at the completion level for the opening chapter; RefreshBadge
                // updates it on every chapter change.
                _badge.Init(_battleShipID, GetCompletionLevel(CurrentChapterNumber, _battleShipID));
                battleshipBadgeUIs.Add(_badge);
                _badge.OnHovered += OnBadgeHoveredCb;
            }

            SelectChapter(CurrentChapterNumber, _instant: true);
            // Passing false with a null badge fades the status text out. The badge is only read on
            // the hovered branch, so null is accepted here.
            OnBadgeHoveredCb(false, null);
            // Navigation is allowed only after the vignette, badge and dot lists exist, since
            // Update indexes into them.
            CanNavigate = true;
        }

        public void Show()
        {
            CleanApparitionSequence();

            apparitionSequence = DOTween.Sequence();
            // Raycasts and interaction change at once while the fade runs for 0.25 s, so the panel
            // accepts clicks from the first frame of Show.
            chapterUIContainer.blocksRaycasts = true;
            chapterUIContainer.interactable = true;
            IsShown = true;
            apparitionSequence.Append(chapterUIContainer.DOFade(1, .25f));
        }

        public void Hide()
        {
            CleanApparitionSequence();

            apparitionSequence = DOTween.Sequence();
            // Input is cut off before the fade-out, so no click gets through while the panel
            // disappears.
            chapterUIContainer.blocksRaycasts = false;
            chapterUIContainer.interactable = false;
            IsShown = false;
            apparitionSequence.Append(chapterUIContainer.DOFade(0, .25f));
        }

        /// <summary>
        /// Turns a vignette click into this panel's own event; the vignette argument is not used,
        /// and listeners read CurrentChapterNumber from the sender.
        /// </summary>
        private void OnChapterSelectedCb(ChapterVignetteUI _chpaterVignetteUI)
        {
            if (OnChapterSelected != null) {
                OnChapterSelected(this);
            }
        }

        /// <summary>
        /// Locks navigation so the selected chapter cannot change while the confirmation panel is
        /// open.
        /// </summary>
        public void OnResetChapterClickedCb()
        {
            CanNavigate = false;

            // ConfirmPanel.OnPanelClosed is static; the handler removes itself on its first call
            // so that a later confirm panel does not trigger a reset again.
            ConfirmPanel.OnPanelClosed += OnResetStoryConfirmPanelClosed;

            ConfirmPanel.Display(
                "cs.ui.warning".t(),
                "cs.chapterselection.reset.currentchapter.confirmation.disclaimer".t(),
                "global.labels.continueAndLoseSavedRun".t(),
                "global.buttons.cancel.label".t(),
                null
            );
        }

        /// <summary>
        /// On confirm, navigation stays locked until the vignette's reset animation calls back, and
        /// the reset button is refreshed then. On cancel it is unlocked at once.
        /// </summary>
        private void OnResetStoryConfirmPanelClosed(bool _confirmed)
        {
            ConfirmPanel.OnPanelClosed -= OnResetStoryConfirmPanelClosed;

            if (_confirmed)
            {
                Debug.Log("User ResetStoryConfirmPanelClosed confirmed");

                chapterVignetteUIs[CurrentChapterNumber - 1].OnResetStory(() =>
                {
                    CanNavigate = true;
                    RefreshResetButton();
                });

                // The save's story progress for this chapter is reset whether or not a run is
                // active.
                GameState.CurrentSaveState.StoryProgression.ResetEventForChapter(CurrentChapterNumber);

                if (CurrentChapterNumber == 1)
                {
                    // for the first chapter we need to restart the "on boarding"
                    GameState.CurrentSaveState.firstStartDone = false;
                }
                else if (CurrentChapterNumber == 5)
                {
                    // for chapter 5 we need to restart the cutscene at its start
                    GameState.CurrentSaveState.firstStartChapter5Done = false;
                }

                // The current run is ended, and OnChapterReset raised, only when a run exists and
                // it belongs to the chapter being reset.
                if (GameState.HasCurrentRunState && GameState.CurrentRunState.ChapterNumber == CurrentChapterNumber)
                {
                    GameState.EndRun(RunState.GameOverType.restart);

                    if (OnChapterReset != null)
                    {
                        OnChapterReset(this);
                    }
                }

                // The save is written at once so the reset is kept even if the game closes before
                // the next regular save.
                GameState.ImmediateSave();
            }
            else
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Any running fade on the status text is killed first, so quickly moving between badges
        /// always ends in the state of the last event.
        /// </summary>
        private void OnBadgeHoveredCb(bool _hovered, BattleshipBadgeUI _badgeUI)
        {
            CleanHoverSequence();
            hoverSequence = DOTween.Sequence();

            if (_hovered)
            {
                // The status text's parent CanvasGroup is hidden before the text changes, so the
                // new text fades in from zero and does not pop in.
                badgeStatus.GetComponentInParent<CanvasGroup>().alpha = 0;

                string _bsName = ("cs.battleship.class." + _badgeUI.BattleshipID).t();
                string _status = "cs.menu.chapter.achievement".t(
                    new string[]
                    {
                        "CHAPTER_NUMBER", CurrentChapterNumber.ToString(),
                        "BS_NAME", _bsName,
                        "DIFFICULTY_RANK", _badgeUI.Level.EToRank()
                    }
                );
                badgeStatus.text = _status;

                // Force rebuild to manage non fixed length status
                LayoutRebuilder.ForceRebuildLayoutImmediate(badgeStatus.GetComponentInParent<CanvasGroup>().transform as RectTransform);

                hoverSequence.Append(badgeStatus.GetComponentInParent<CanvasGroup>().DOFade(1, .15f));
            }
            else
            {
                hoverSequence.Append(badgeStatus.GetComponentInParent<CanvasGroup>().DOFade(0, .15f));
            }
        }

        /// <summary>
        /// Unselect must run before CurrentChapterNumber is overwritten, because the old value is
        /// what points at the vignette to deselect.
        /// </summary>
        private void OnChapterChange(int _chapterNumber, bool _instant = false)
        {
            chapterVignetteUIs[CurrentChapterNumber - 1].UnSelect(_instant);
            chapterVignetteUIs[_chapterNumber - 1].Select(_instant);
            CurrentChapterNumber = _chapterNumber;

            RefreshBadge();
            RefreshButtons();
            RefreshPosition();
        }

        /// <summary>
        /// The reset button is disabled when there is no save or no story progress, or when this
        /// chapter's story is already reset.
        /// </summary>
        private void RefreshResetButton()
        {
            bool _enabled = GameState.CurrentSaveState != null
            && GameState.CurrentSaveState.StoryProgression != null
            && !GameState.CurrentSaveState.StoryProgression.IsChapterStoryReset(CurrentChapterNumber);
            resetButton.interactable = _enabled;
        }

        private void RefreshBadge()
        {
            foreach (BattleshipBadgeUI _badge in battleshipBadgeUIs)
            {
                _badge.Level = GetCompletionLevel(CurrentChapterNumber, _badge.BattleshipID);
            }
        }

        /// <summary>
        /// Reads the badge level for a given chapter and battleship from the save's achievements;
        /// it needs a current save state.
        /// </summary>
        public Difficulty GetCompletionLevel(int _chapterNumber, string bsId)
        {
            return GameState.CurrentSaveState.AchievementsModel.GetChapterBadgeCompletionLevel(_chapterNumber, bsId);
        }

        /// <summary>
        /// Does nothing past chapter 6, so input at the last chapter is ignored.
        /// </summary>
        public void SelectNextChapter()
        {
            int _nextChapterNumber = CurrentChapterNumber + 1;

            if (_nextChapterNumber <= 6)
            {
                SelectChapter(_nextChapterNumber);
            }
        }

        /// <summary>
        /// Does nothing below chapter 1.
        /// </summary>
        public void SelectPreviousChapter()
        {
            int _previousChapterNumber = CurrentChapterNumber - 1;

            if (_previousChapterNumber >= 1)
            {
                SelectChapter(_previousChapterNumber);
            }
        }

        private void RefreshButtons()
        {
            RefreshResetButton();
            leftButton.interactable = CurrentChapterNumber > 1;
            rightButton.interactable = CurrentChapterNumber < CHAPTER_NUMBER;
        }

        /// <summary>
        /// Dots match chapters by child order: the nth child of positionContainer is fully opaque
        /// when chapter n is selected, and every other dot is set to 25% alpha.
        /// </summary>
        private void RefreshPosition()
        {
            int _index = 1;
            foreach (Transform _transform in positionContainer)
            {
                Image _image = _transform.GetComponent<Image>();
                if (_index == CurrentChapterNumber)
                {
                    _image.color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral;
                }
                else
                {
                    _image.color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha(.25f);
                }
                _index++;
            }
        }

        /// <summary>
        /// The strip moves opposite to the vignette offsets, so the selected vignette sits at the
        /// container's origin. Example: chapter 3 gives -(2 * 500) = -1000.
        /// </summary>
        private void SelectChapter(int _chapterNumber, bool _instant = false)
        {
            float _newPosX = -(_chapterNumber - 1) * (VIGNETTE_SIZE + VIGNETTE_SPACING);
            // A slide already in progress is killed, and its pending OnChapterChange callback with
            // it; only the latest target chapter is applied.
            CleanSelectionSequence();

            if (_instant)
            {
                (vignetteContainer as RectTransform).anchoredPosition += (vignetteContainer as RectTransform).anchoredPosition.EWithX(_newPosX);
                OnChapterChange(_chapterNumber, true);
            }
            else
            {
                // When animated, the 0.25 s InOutCubic slide runs first and the refresh happens
                // afterward. Until then, CurrentChapterNumber keeps the old chapter.
                selectionSequence = DOTween.Sequence();
                selectionSequence.Append((vignetteContainer as RectTransform).DOAnchorPosX(_newPosX, .25f).SetEase(Ease.InOutCubic));
                selectionSequence.AppendCallback(() =>
                {
                    OnChapterChange(_chapterNumber);
                });
            }
        }

        #region Clean Sequences
        private void CleanHoverSequence()
        {
            if (hoverSequence != null && hoverSequence.IsActive())
            {
                hoverSequence.Kill();
            }
            hoverSequence = null;
        }

        private void CleanApparitionSequence()
        {
            if (apparitionSequence != null && apparitionSequence.IsActive())
            {
                apparitionSequence.Kill();
            }
            apparitionSequence = null;
        }

        private void CleanSelectionSequence()
        {
            if (selectionSequence != null && selectionSequence.IsActive())
            {
                selectionSequence.Kill();
            }
            selectionSequence = null;
        }
        #endregion
        /// <summary>
        /// Stops the tweens and unsubscribes from every badge and vignette so that no callback
        /// reaches this destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            CleanHoverSequence();
            CleanSelectionSequence();
            CleanApparitionSequence();

            foreach (BattleshipBadgeUI _badge in battleshipBadgeUIs)
            {
                _badge.OnHovered -= OnBadgeHoveredCb;
            }

            foreach (ChapterVignetteUI _vignette in chapterVignetteUIs)
            {
                _vignette.OnChapterSelected -= OnChapterSelectedCb;
            }
        }

        private void Update()
        {
            if (IsShown && CanNavigate)
            {
                // Right arrow, wheel up or wheel right goes forward; the matching opposite inputs
                // go back. If both directions register in the same frame, forward wins.
                bool _right = Input.GetKeyDown(KeyCode.RightArrow) || Input.mouseScrollDelta.y > 0f || Input.mouseScrollDelta.x > 0f;
                bool _left = Input.GetKeyDown(KeyCode.LeftArrow) || Input.mouseScrollDelta.y < 0f || Input.mouseScrollDelta.x < 0f;

                if (_right)
                {
                    SelectNextChapter();
                }
                else if (_left)
                {
                    SelectPreviousChapter();
                }
            }
        }
    }
}
