/*
 * Makes a TextMeshPro text pulse endlessly between two colors with a DOTween sequence that exists
 * only while the component is enabled. Enabling builds a fresh looping sequence, and disabling or
 * destroying kills it, so at most one sequence drives the text at a time.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace CryingSuns.UI {

    /// <summary>
    /// This class allow a TMP_Text to blink with a smooth effect by changing its color.
    /// </summary>
    public class TextColorGlower : MonoBehaviour {

        [SerializeField] TextMeshProUGUI glowingText = null;

        [SerializeField] Color startColor;

        [SerializeField] Color endColor;

        [SerializeField] float colorChangeDuration;

        Sequence glowSequence = null;

        void CleanGlowSequence() {
            if(glowSequence != null) {
                glowSequence.Kill();
            }
            glowSequence = null;
        }

        void OnDestroy() {
            this.CleanGlowSequence();
        }
        void OnDisable() {
            this.CleanGlowSequence();
        }
        void OnEnable() {
            this.StartGlow();
        }

        void StartGlow() {
            this.CleanGlowSequence();
            this.glowSequence = DOTween.Sequence();
            // SetUpdate(true) lets the tweens ignore Time.timeScale, so the glow keeps pulsing
            // while the game is paused, and SetLoops(-1) repeats without end. The first leg starts
            // from whatever color the text has when the sequence begins.
            glowSequence.Append(DOTween.To(() => glowingText.color, (x) => glowingText.color = x, endColor, colorChangeDuration))
                        .Append(DOTween.To(() => glowingText.color, (x) => glowingText.color = x, startColor, colorChangeDuration))
                        .SetUpdate(true)
                        .SetLoops(-1);
        }

    }
}
