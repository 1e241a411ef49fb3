/*
 * Shows one auxiliary-system slot: an empty slot displays its number, while a filled slot displays
 * the system's icon and, on hover, opens the shared info popup and fades its background up. Init
 * fills the slot and Reset empties it. Start empties the slot only when Init has not already run,
 * so a list that fills slots early keeps them filled. Hover fades are DOTween sequences held in
 * one field, killed before each new fade and on destroy, so two fades never fight over the
 * background alpha.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CryingSuns.Tools.Audio;

namespace CryingSuns.UI
{
    public class AuxiliarySystemUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private const float DEFAULT_ALPHA = 0.5f;
        private const float HOVERED_ALPHA = 0.75f;
        private const float APPARITION_DURATION = 0.15f;

        [SerializeField] private Image icon = default;
        [SerializeField] private GameObject number = default;
        
        private Image backgroundImage;
        /// <summary>
        /// Resolved lazily so that Init or Reset can be called from another object before this
        /// component's own Start has run.
        /// </summary>
        private Image BackgroundImage
        {
            get {
                if (backgroundImage == null)
                    backgroundImage = GetComponent<Image>();
                return backgroundImage;
            }
        }

        /// <summary>
        /// Null marks an empty slot, and both pointer handlers ignore hovers while it is null.
        /// </summary>
        private AuxiliarySystem auxiliarySystem;
        private UnitInfoPopupUI popupUI;
        private Sequence hoverSequence;

        private void Start()
        {
            if (auxiliarySystem == null)
                Reset();
        }

        public void Init(AuxiliarySystem _auxSys, UnitInfoPopupUI _popupUI)
        {
            icon.sprite = _auxSys.Definition.Icon;
            auxiliarySystem = _auxSys;
            popupUI = _popupUI;
            number.SetActive(false);
            icon.gameObject.SetActive(true);
            BackgroundImage.color = Color.black.EWithAlpha(DEFAULT_ALPHA);
        }

        public void Reset()
        {           
            number.SetActive(true);
            icon.gameObject.SetActive(false);
            auxiliarySystem = null;
            BackgroundImage.color = Color.black.EWithAlpha(DEFAULT_ALPHA);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (auxiliarySystem != null)
            {
                popupUI.Show(auxiliarySystem, transform as RectTransform);
                CleanHoverSequence();
                hoverSequence = DOTween.Sequence();
                // Independent update makes the fade ignore Unity's time scale, so it still plays
                // while the game is paused.
                hoverSequence.SetUpdate(true);
                hoverSequence.Insert(0, BackgroundImage.DOFade(HOVERED_ALPHA, APPARITION_DURATION));

                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Toggle_Light);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (auxiliarySystem != null)
            {
                popupUI.Hide();
                CleanHoverSequence();
                hoverSequence = DOTween.Sequence();
                hoverSequence.SetUpdate(true);
                hoverSequence.Insert(0, BackgroundImage.DOFade(DEFAULT_ALPHA, APPARITION_DURATION));
            }
        }

        private void CleanHoverSequence()
        {
            // Skips Kill when the sequence has already finished or been killed, then drops the
            // reference either way.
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
