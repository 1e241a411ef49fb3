/*
 * One chapter entry in the timeline: Init sets its lock state, colours, localized texts and
 * starting visibility, and pointer enter and exit are forwarded through OnHovered. Show and Hide
 * fade the entry over half a second, killing any fade still running.
 */
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
namespace CryingSuns
{
    public class ChapterUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public int ChapterNumber { get; private set; }
        public UnityAction<bool, ChapterUI> OnHovered;

        [SerializeField]
        private CanvasGroup chapterUIContainer;
        [SerializeField]
        private TextMeshProUGUI chapterText;
        [SerializeField]
        private TextMeshProUGUI chapterTextName;
        [SerializeField]
        private GameObject locked;

        private Sequence hoverSequence;

        public void Init(bool _locked, bool _finished, int _chapterNumber)
        {
            locked.SetActive(_locked);
            chapterTextName.gameObject.SetActive(!_locked);
            // Finished chapters use the neutral colour at 25% alpha for the name; the number text
            // then gets half of whatever alpha is chosen, for example 12.5% when finished and 50%
            // otherwise.
            Color _color = _finished ? GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha(.25f) : 
                                        GameConfig.Configuration.ColorsConfiguration.DefaultNeutral;
            chapterTextName.color = _color;
            _color.a *= .5f;
            chapterText.color = _color;

            ChapterNumber = _chapterNumber;
            SetTexts(_chapterNumber);

            // Only the current chapter (not locked and not finished) starts visible; finished and
            // locked entries start at zero alpha until Show is called.
            if (!_locked && !_finished)
            {
                chapterUIContainer.alpha = 1;
            }
            else
            {
                chapterUIContainer.alpha = 0;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (OnHovered != null)
            {
                OnHovered(true, this);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (OnHovered != null)
            {
                OnHovered(false, this);
            }
        }

        /// <summary>
        /// The chapter's key from config gives the small text directly, and key + ".name" gives the
        /// title, which is converted to uppercase.
        /// </summary>
        private void SetTexts(int _chapterNumber)
        {
            string _chapterKey = GameConfig.Configuration.ChaptersConfiguration.GetChapterKey(_chapterNumber);
            chapterTextName.text = (_chapterKey + ".name").t().ToUpper();
            chapterText.text = (_chapterKey).t();
        }

        public void Show()
        {
            CleanHoverSequenceContainer();
            hoverSequence = DOTween.Sequence();
            hoverSequence.Append(chapterUIContainer.DOFade(1, .5f));
        }

        public void Hide()
        {
            CleanHoverSequenceContainer();

            hoverSequence = DOTween.Sequence();
            hoverSequence.Append(chapterUIContainer.DOFade(0, .5f));
        }

        /// <summary>
        /// Kills a fade still in progress so that Show and Hide called quickly one after another
        /// never fight over the alpha.
        /// </summary>
        private void CleanHoverSequenceContainer()
        {
            if (hoverSequence != null && hoverSequence.IsActive())
            {
                hoverSequence.Kill();
            }
            hoverSequence = null;
        }

        private void OnDestroy()
        {
            CleanHoverSequenceContainer();
        }
    }
}
