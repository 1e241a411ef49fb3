/*
 * Fades a halo image in to a set colour and size when this component is enabled, and fades it out
 * when disabled, then hides the image's object. Only one tween is held at a time, and any running
 * tween is killed before a new one starts.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Navigation
{
    public class HaloEmitterSwitch : MonoBehaviour
    {
        [SerializeField] private Image haloEmitter;

        /// <summary>
        /// Defaults to white at 25% opacity.
        /// </summary>
        [SerializeField] private Color haloColor = new Color(1f, 1f, 1f, 25f / 100f);

        [SerializeField] private float height = 200f;

        [SerializeField] private float width = 300f;

        private const float ANIMATION_DURATION = 0.5f;

        private Tweener haloAnimation;

        void OnEnable()
        {
            this.KillAnimation();
            this.haloEmitter.rectTransform.sizeDelta = new Vector2(width, height);
            this.haloEmitter.color = Color.clear;
            this.haloEmitter.gameObject.SetActive(true);
            this.haloAnimation = this.haloEmitter.DOColor(this.haloColor, ANIMATION_DURATION);
        }

        void OnDisable()
        {
            this.KillAnimation();
            // DOTween drives this fade, so it still plays after the component is disabled. If the
            // component is re-enabled before the fade ends, the tween is killed and the object is
            // not hidden.
            this.haloAnimation = this.haloEmitter.DOColor(Color.clear, ANIMATION_DURATION).OnComplete(() =>
            {
                this.haloEmitter.gameObject.SetActive(false);
            });
        }

        private void KillAnimation()
        {
            if (this.haloAnimation != null && this.haloAnimation.IsActive())
            {
                this.haloAnimation.Kill();
            }
            this.haloAnimation = null;
        }

        void OnDestroy()
        {
            this.KillAnimation();
        }
    }
}
