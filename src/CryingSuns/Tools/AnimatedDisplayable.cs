using System.Collections;
using UnityEngine;

namespace CryingSuns.Tools
{
    /// <summary>
    /// A displayable shown and hidden by its Animator: the "Show" and "Hide" triggers lead it to its "Shown" and "Hidden"
    /// states, where its showing or hiding ends.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class AnimatedDisplayable : Displayable
    {
        public override void Show()
        {
            gameObject.SetActive(true);
            StartCoroutine(PlayUntil("Show", "Shown", ShowEnded));
        }

        public override void Hide()
        {
            // This starts a coroutine, so the object must still be active when Hide is called.
            StartCoroutine(PlayUntil("Hide", "Hidden", HideEnded));
        }

        /// <summary>
        /// Polls once per frame until layer 0 is in _state. If that state is never reached, _ended
        /// is never called.
        /// </summary>
        private IEnumerator PlayUntil(string _trigger, string _state, System.Action _ended)
        {
            Animator animator = GetComponent<Animator>();
            animator.SetTrigger(_trigger);
            while (!animator.GetCurrentAnimatorStateInfo(0).IsName(_state))
            {
                yield return null;
            }
            _ended();
        }
    }
}
