/*
 * Unity UI element that shows one resource count with an icon and a tinted background.
 * UpdateDisplay sets the text and switches between normal and danger colours. The colour it stores
 * is the resting colour that Glow fades the background back to after its flashes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using CryingSuns.Tools;

namespace CryingSuns.PlayerStatus
{
    public class ResourceElementUI : MonoBehaviour
    {
        const float BACKGOUND_ALPHA = 0.5f;
        const float BACKGOUND_DARKEN_FACTOR = 0.25f;

        [SerializeField]
        private TMP_Text countText;
        private RectTransform feedbackTransform;

        /// <summary>
        /// Returns the count text's transform, not the feedbackTransform field.
        /// </summary>
        public RectTransform FeedBackTransform => countText.GetComponent<RectTransform>();

        [SerializeField]
        private Image background = null;
        [SerializeField]
        private Image icon = null;
        /// <summary>
        /// When set, a count of zero or less shows the danger colours.
        /// </summary>
        [SerializeField]
        private bool dangerWhenZero = false;

        /// <summary>
        /// Resting colour; the background shows it darkened, and Glow returns to it.
        /// </summary>
        private Color currentColor;
        private Sequence glowingSequence;

        [ContextMenu("SetDanger")]
        public void SetDanger()
        {
            // Icon and text take the danger colour, and the background takes a darkened,
            // semi-transparent version of it.
            currentColor = icon.color = GameConfig.Configuration.ColorsConfiguration.DefaultDanger;
            countText.color = currentColor;
            background.color = currentColor.EDarken(BACKGOUND_DARKEN_FACTOR, BACKGOUND_ALPHA);
        }
        [ContextMenu("SetNormal")]
        public void SetNormal()
        {
            currentColor = GameConfig.Configuration.ColorsConfiguration.PrimaryColor;
            // Icon and text go white, while the background uses the darkened primary colour.
            countText.color = icon.color = Color.white;
            background.color = currentColor.EDarken(BACKGOUND_DARKEN_FACTOR, BACKGOUND_ALPHA);
        }
        public void UpdateDisplay(int _count, int _max, string valueToDisplay = null)
        {
            if (valueToDisplay != null)
            {
                countText.text = valueToDisplay;
            }
            else
            {
                // The format groups thousands with a space, so 1234 shows as "1 234"; Trim removes
                // padding left by unused digit placeholders on small values.
                countText.text = _count.ToString("# ##0").Trim();
            }
            if(dangerWhenZero && _count <= 0)
            {
                SetDanger();
            }
            else
            {
                SetNormal();
            }
        }


        /// <summary>
        /// Kills a running glow so it does not tween an image that has been destroyed.
        /// </summary>
        private void OnDestroy()
        {
            CleanGlowingSequence();
        }

        /// <summary>
        /// Flashes the background to the given colour and back twice, on unscaled time, so it keeps
        /// running while the game is paused. Each fade takes 0.25 s with 0.15 s pauses, 1.6 s in
        /// total, and then the resting colour is set again.
        /// </summary>
        public void Glow(Color _color)
        {
            glowingSequence = DOTween.Sequence().SetUpdate(true)
                .Append(background.DOColor(_color.EDarken(BACKGOUND_DARKEN_FACTOR, BACKGOUND_ALPHA), BACKGOUND_DARKEN_FACTOR))
                .AppendInterval(0.15f)
                .Append(background.DOColor(currentColor.EDarken(BACKGOUND_DARKEN_FACTOR, BACKGOUND_ALPHA), BACKGOUND_DARKEN_FACTOR))
                .AppendInterval(0.15f)
                .SetLoops(2)
                .OnComplete(() =>
                {
                    background.color = currentColor.EDarken(BACKGOUND_DARKEN_FACTOR, BACKGOUND_ALPHA);
                });
        }

        private void CleanGlowingSequence()
        {
            if (glowingSequence != null && glowingSequence.IsActive())
                glowingSequence.Kill();
            glowingSequence = null;
        }
    }
}
