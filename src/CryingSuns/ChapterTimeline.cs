/*
 * Shows a compact chapter timeline centred on the current chapter from GameState: the previous,
 * current and next ChapterUI stay active and all others are turned off. Init sets up fillers,
 * separator lines and each ChapterUI state and saves the container's resting position. Show and
 * Hide use that position to fade and slide the whole timeline. Hovering the current chapter fades
 * its two neighbours in or out.
 */
using CryingSuns.Tools;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns
{
    public class ChapterTimeline : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup chapterTimelineContainer;
        [SerializeField]
        private ChapterUI[] chapterUIs;
        [SerializeField]
        private GameObject[] fillers;
        [SerializeField]
        private GameObject[] lines;

        private Sequence apparitionSequence;
        /// <summary>
        /// Resting anchored position captured in Init; Show and Hide slide to or from 20 units
        /// below it, so Init must run first.
        /// </summary>
        private Vector2 finalPosition;

        public void Init()
        {
            chapterTimelineContainer.alpha = 0;
            finalPosition = (chapterTimelineContainer.transform as RectTransform).anchoredPosition;

            int _chapterNumber = GameState.CurrentChapterNumber;
            int _chapterUIIndex = 1;

            // Filler 0 is active only when the current chapter is 1 or lower, since then there is
            // no previous chapter to show before it.
            if (_chapterNumber > 1)
            {
                fillers[0].SetActive(false);
            }
            else
            {
                fillers[0].SetActive(true);
            }

            // if story is finished
            if (_chapterNumber == 6)
            {
                fillers[1].SetActive(true);
            }
            else
            {
                fillers[1].SetActive(false);
            }

            // ChapterUIs are numbered from 1 in array order. Example: with chapter 3, entries 2, 3
            // and 4 stay active (finished, current, locked) while 1, 5 and 6 are turned off.
            foreach (ChapterUI _chapter in chapterUIs)
            {
                if (_chapterUIIndex < _chapterNumber - 1 || _chapterUIIndex > _chapterNumber + 1)
                {
                    _chapter.gameObject.SetActive(false);
                }
                else if (_chapterUIIndex < _chapterNumber)
                {
                    _chapter.Init(false, true, _chapterUIIndex);
                }
                else if (_chapterUIIndex == _chapterNumber)
                {
                    // The two separator lines are moved into sibling order just before and just
                    // after the current chapter. Only that chapter gets a hover handler.
                    lines[0].transform.SetSiblingIndex(_chapter.transform.GetSiblingIndex() - 1);
                    _chapter.Init(false, false, _chapterUIIndex);
                    _chapter.OnHovered += OnChapterUIHoveredCB;
                    lines[1].transform.SetSiblingIndex(_chapter.transform.GetSiblingIndex() + 1);
                }
                else
                {
                    _chapter.Init(true, false, _chapterUIIndex);
                }
                _chapterUIIndex++;
            }

            // The layout is rebuilt immediately so the new sibling order and hidden entries are
            // placed correctly in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);

        }

        public void Show()
        {
            CleanApparitionSequenceContainer();

            apparitionSequence = DOTween.Sequence();
            chapterTimelineContainer.alpha = 0;
            (chapterTimelineContainer.transform as RectTransform).anchoredPosition = finalPosition.EWithY(finalPosition.y - 20);
            apparitionSequence.Append(chapterTimelineContainer.DOFade(1, .25f));
            apparitionSequence.Insert(0, (chapterTimelineContainer.transform as RectTransform).DOAnchorPos(finalPosition, .25f));
        }

        public void Hide()
        {
            CleanApparitionSequenceContainer();

            apparitionSequence = DOTween.Sequence();
            apparitionSequence.Append(chapterTimelineContainer.DOFade(0, .25f));
            apparitionSequence.Insert(0, (chapterTimelineContainer.transform as RectTransform).DOAnchorPos(finalPosition.EWithY(finalPosition.y - 20), .25f));
        }

        /// <summary>
        /// Neighbours are found by ChapterNumber, not by array position, and are shown on pointer
        /// enter and hidden on pointer exit.
        /// </summary>
        private void OnChapterUIHoveredCB(bool _hovered, ChapterUI _chapter)
        {
            foreach (ChapterUI _chapterUI in chapterUIs)
            {
                bool _isPrevious = _chapterUI.ChapterNumber == _chapter.ChapterNumber - 1;
                bool _isNext = _chapterUI.ChapterNumber == _chapter.ChapterNumber + 1;

                if (_isPrevious || _isNext)
                {
                    if (_hovered)
                    {
                        _chapterUI.Show();
                    }
                    else
                    {
                        _chapterUI.Hide();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the handler from every ChapterUI; entries that never subscribed are also
        /// covered.
        /// </summary>
        private void OnDestroy()
        {
            CleanApparitionSequenceContainer();

            foreach (ChapterUI _chapterUI in chapterUIs)
            {
                _chapterUI.OnHovered -= OnChapterUIHoveredCB;
            }
        }

        private void CleanApparitionSequenceContainer()
        {
            if (apparitionSequence != null && apparitionSequence.IsActive())
            {
                apparitionSequence.Kill();
            }
            apparitionSequence = null;
        }
    }
}
