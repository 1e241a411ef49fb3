/*
 * Drives one chapter tile on the chapter selection screen. Init fills its text, image and faction
 * colour, stores each label's laid-out Y position and snaps to the unselected look. Select and
 * UnSelect animate between two states built from those stored positions; pointer events drive a
 * separate hover animation. OnResetStory plays a timed confirmation overlay that blocks input
 * until it ends. The select, hover and reset animations each have their own DOTween sequence, so
 * one can be replaced without cutting off the others.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;

namespace CryingSuns
{
    /// <summary>
    /// Handles enter, exit and click itself, so no separate button component is needed.
    /// </summary>
    public class ChapterVignetteUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        /// <summary>
        /// Set by Init and passed back to listeners through OnChapterSelected, so they can tell
        /// which tile was clicked.
        /// </summary>
        public int ChapterNumber { get;private set;}
        [SerializeField] private CanvasGroup vignetteContainer;
        [SerializeField] private TextMeshProUGUI chapterTextNumber;
        [SerializeField] private TextMeshProUGUI chapterTextName;
        [SerializeField] private TextMeshProUGUI newGameText;
        [SerializeField] private Image chapterImage;
        [SerializeField] private Image chapterTint;
        [SerializeField] private Image border;
        [SerializeField] private TextMeshProUGUI resetMessage;
        [SerializeField] private Transform resetOkIcon;
        [SerializeField] private CanvasGroup resetPanel;

        /// <summary>
        /// Raised on a left click only. The tile does not select itself, so the listener decides
        /// whether to call Select.
        /// </summary>
        public UnityEngine.Events.UnityAction<ChapterVignetteUI> OnChapterSelected;

        /// <summary>
        /// Kept in separate fields so that restarting one animation, for example hover, does not
        /// kill a select or reset animation still running.
        /// </summary>
        private Sequence selectSequence,hoverSequence,resetSequence;
        /// <summary>
        /// Rest positions read in Init from the current layout. Every animated offset below is
        /// relative to these values, so Init must run before any other method, or the targets are
        /// offsets from zero.
        /// </summary>
        private float chapterTextNamePosY, chapterTextNumberPosY,resetMessagePosY, resetIconPosY;

        public void Init(int _chapterNumber)
        {
            ChapterNumber = _chapterNumber;
            var chapterKey = GameConfig.Configuration.ChaptersConfiguration.GetChapterKey(_chapterNumber);

            chapterTextName.text = i18n.t(chapterKey + ".name").ToUpper();
            chapterTextNumber.text = i18n.t(chapterKey);
            chapterImage.sprite = GameConfig.Configuration.ChaptersConfiguration.GetVignetteForChapter(_chapterNumber);

            var themeColor = GameConfig.Configuration.ColorsConfiguration.PrimaryColor;
            // Chapters numbered below ChapterSelectionUI.CHAPTER_NUMBER take the colour of their
            // main faction. Any other number keeps the primary UI colour.
            if (_chapterNumber<ChapterSelectionUI.CHAPTER_NUMBER)
            {
                var mainFaction = Configuration.GetMainFaction(_chapterNumber, 1);
                themeColor = GameConfig.Configuration.ColorsConfiguration.GetColorForFaction(mainFaction);
            }
            // The tint, border and "new game" label all use one theme colour, so the whole tile
            // reads as one faction.
            chapterTint.color = themeColor.EWithAlpha(0.125f);
            border.color = themeColor;
            newGameText.color = themeColor;

            // These must be read before InstantUnSelect moves the labels. Otherwise the offset
            // positions would be stored as the rest positions.
            chapterTextNamePosY = (chapterTextName.transform as RectTransform).anchoredPosition.y;
            chapterTextNumberPosY = (chapterTextNumber.transform as RectTransform).anchoredPosition.y;
            resetIconPosY = (resetOkIcon.transform as RectTransform).anchoredPosition.y;
            resetMessagePosY = (resetMessage.transform as RectTransform).anchoredPosition.y;

            // Starts every tile in the unselected state. This also starts a hover-out animation,
            // so the border and new-game label fade out.
            InstantUnSelect();
        }

        /// <summary>
        /// Select and UnSelect both kill the running select sequence first, so quickly alternating
        /// calls never leave two tweens fighting over the same properties.
        /// </summary>
        public void Select(bool _instant=false)
        {
            float animDuration = 0.15f;

            CleanSelectSequence();

            if (_instant)
            {
                InstantSelect();
                return;
            }

            selectSequence = DOTween.Sequence();

            // All tweens are inserted at time 0, so they run in parallel over 0.15 s: the image
            // scales to 1.1 and the labels fade in and slide back to their stored Y.
            selectSequence.Insert(0, chapterImage.transform.DOScale(Vector3.one * 1.1f, animDuration));
            selectSequence.Insert(0, vignetteContainer.DOFade(1, animDuration));
            selectSequence.Insert(0, chapterTextName.DOFade(1, animDuration));
            selectSequence.Insert(0, chapterTextNumber.DOFade(1, animDuration));
            selectSequence.Insert(0, (chapterTextName.transform as RectTransform).DOAnchorPosY(chapterTextNamePosY, animDuration));
            selectSequence.Insert(0, (chapterTextNumber.transform as RectTransform).DOAnchorPosY(chapterTextNumberPosY, animDuration));
            // The final state is also applied in the completion callback. A killed sequence
            // therefore never leaves half-set values behind, and the toggle sound plays only when
            // the animation finishes.
            selectSequence.OnComplete(InstantSelect);
        }

        public void UnSelect(bool _instant = false)
        {
            // Deselecting is slower (0.25 s) than selecting (0.15 s).
            float animDuration = 0.25f;

            CleanSelectSequence();

            if (_instant)
            {
                InstantUnSelect();
                return;
            }

            selectSequence = DOTween.Sequence();

            selectSequence.Insert(0, chapterImage.transform.DOScale(Vector3.one, animDuration));
            selectSequence.Insert(0, vignetteContainer.DOFade(0.25f, animDuration));
            selectSequence.Insert(0, chapterTextName.DOFade(0, animDuration));
            selectSequence.Insert(0, chapterTextNumber.DOFade(0, animDuration));
            // The name slides 10 units below its rest Y and the number 10 above. For example, a
            // name resting at Y 40 moves to 30 while it is hidden.
            selectSequence.Insert(0, (chapterTextName.transform as RectTransform).DOAnchorPosY(chapterTextNamePosY - 10, animDuration));
            selectSequence.Insert(0, (chapterTextNumber.transform as RectTransform).DOAnchorPosY(chapterTextNumberPosY + 10, animDuration));
            // The snap-to-final callback also triggers Hovered(false), so the hover-out starts
            // only once the unselect animation has finished.
            selectSequence.OnComplete(InstantUnSelect);
        }

        /// <summary>
        /// Applies the unselected look immediately, with the same values UnSelect animates toward.
        /// It also hides the reset overlay, which UnSelect does not animate.
        /// </summary>
        private void InstantUnSelect()
        {
            chapterImage.transform.localScale = Vector3.one;
            vignetteContainer.alpha = 0.25f;
            chapterTextName.alpha = 0;
            chapterTextNumber.alpha = 0;
            resetPanel.alpha = 0;
            (chapterTextName.transform as RectTransform).anchoredPosition = (chapterTextName.transform as RectTransform).anchoredPosition.EWithY(chapterTextNamePosY - 10);
            (chapterTextNumber.transform as RectTransform).anchoredPosition = (chapterTextNumber.transform as RectTransform).anchoredPosition.EWithY(chapterTextNumberPosY + 10);;

            // Unselecting always clears hover, even if the pointer is still over the tile.
            Hovered(false);
        }

        /// <summary>
        /// Plays the toggle sound on every call, both for an instant select and at the end of the
        /// animated one.
        /// </summary>
        private void InstantSelect()
        {
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Toggle_Light, null);

            chapterImage.transform.localScale = Vector3.one * 1.1f;
            vignetteContainer.alpha = 1;
            chapterTextName.alpha = 1;
            chapterTextNumber.alpha = 1;
            (chapterTextName.transform as RectTransform).anchoredPosition = (chapterTextName.transform as RectTransform).anchoredPosition.EWithY(chapterTextNamePosY);
            (chapterTextNumber.transform as RectTransform).anchoredPosition = (chapterTextNumber.transform as RectTransform).anchoredPosition.EWithY(chapterTextNumberPosY);
        }

        /// <summary>
        /// Each call kills the previous hover sequence, so quick pointer enter and exit events
        /// reverse the animation from wherever it stopped.
        /// </summary>
        private void Hovered(bool _hovered)
        {
            CleanHoverSequence();
            hoverSequence = DOTween.Sequence();

            float animDuration;
            if (_hovered)
            {
                animDuration = 0.15f;
                hoverSequence.Insert(0, border.DOFade(1, animDuration));
                // The new-game label rises to the chapter number's rest Y, not a position of its
                // own, so the two labels line up while hovered.
                hoverSequence.Insert(0, (newGameText.transform as RectTransform).DOAnchorPosY(chapterTextNumberPosY, animDuration));
                hoverSequence.Insert(0, newGameText.DOFade(1, animDuration));

                // Only hovering in plays a sound; hovering out is silent.
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Toggle_Light, null);
            }
            else
            {
                animDuration = 0.25f;
                hoverSequence.Insert(0, border.DOFade(0, animDuration));
                // When not hovered, the label drops 20 units below the number's rest Y while
                // fading out.
                hoverSequence.Insert(0, (newGameText.transform as RectTransform).DOAnchorPosY(chapterTextNumberPosY - 20, animDuration));
                hoverSequence.Insert(0, newGameText.DOFade(0, animDuration));
            }
        }

        /// <summary>
        /// Shows the reset confirmation overlay. The optional callback runs after the overlay has
        /// faded out again.
        /// </summary>
        public void OnResetStory(UnityEngine.Events.UnityAction _callback=null)
        {
            // Snaps the message and icon to their start offsets, so the animation restarts cleanly
            // if this is called again while it is running.
            CleanResetSequence();
            resetSequence = DOTween.Sequence();

            float animDuration = 0.15f;

            (resetMessage.transform as RectTransform).anchoredPosition = (resetMessage.transform as RectTransform).anchoredPosition.EWithY(resetMessagePosY - 10);
            (resetOkIcon.transform as RectTransform).anchoredPosition = (resetOkIcon.transform as RectTransform).anchoredPosition.EWithY(resetIconPosY + 10);
            (resetOkIcon.transform as RectTransform).rotation = Quaternion.Euler(0, 0,0);
            resetPanel.alpha = 0;
            // The tile ignores clicks and raycasts until the closing callback turns them back on.
            // If the sequence is killed first, neither that step nor the callback runs.
            vignetteContainer.interactable = false;
            vignetteContainer.blocksRaycasts = false;

            resetSequence.Insert(0, resetPanel.DOFade(1, animDuration));
            resetSequence.Insert(0, (resetMessage.transform as RectTransform).DOAnchorPosY(resetMessagePosY, animDuration));
            resetSequence.Insert(0, (resetOkIcon.transform as RectTransform).DOAnchorPosY(resetIconPosY, animDuration));
            // The icon turns 180 degrees over 2 s, starting as the 0.15 s fade-in ends.
            resetSequence.Insert(animDuration,(resetOkIcon.transform as RectTransform).DORotate(new Vector3(0, 0, 180), 2f));

            // The sequence length at this point is 0.15 + 2 = 2.15 s. The fade-out is inserted at
            // 2.15 s and ends at 2.4 s, where the appended callback then runs.
            var sequenceDuration = resetSequence.Duration(true);
            animDuration = 0.25f;
            resetSequence.Insert(sequenceDuration, resetPanel.DOFade(0, animDuration));
            resetSequence.Insert(sequenceDuration, (resetMessage.transform as RectTransform).DOAnchorPosY(resetMessagePosY-10, animDuration));
            resetSequence.Insert(sequenceDuration, (resetOkIcon.transform as RectTransform).DOAnchorPosY(resetIconPosY + 10, animDuration));
            resetSequence.AppendCallback(() =>
            {
                vignetteContainer.interactable = true;
                vignetteContainer.blocksRaycasts =true;
                if(_callback!=null)
                    _callback();
            });
        }

        /// <summary>
        /// Kills the sequence only while it is still active, then clears the field so the next
        /// animation always starts from a new sequence.
        /// </summary>
        private void CleanSelectSequence()
        {
            if (selectSequence != null && selectSequence.IsActive())
                selectSequence.Kill();
            selectSequence = null;
        }

        private void CleanHoverSequence()
        {
            if (hoverSequence != null&& hoverSequence.IsActive())
                hoverSequence.Kill();
            hoverSequence = null;
        }

        private void CleanResetSequence()
        {
            if (resetSequence != null && resetSequence.IsActive())
                resetSequence.Kill();
            resetSequence = null;
        }

        /// <summary>
        /// Kills every sequence when the tile is destroyed, so no tween keeps driving this tile's
        /// components afterwards.
        /// </summary>
        private void OnDestroy()
        {
            CleanSelectSequence();
            CleanHoverSequence();
            CleanResetSequence();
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
        /// Right and middle clicks are ignored.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if(eventData.button == PointerEventData.InputButton.Left)
            {
                if (OnChapterSelected != null)
                    OnChapterSelected(this);
            }
        }
    }
}
