/*
 * Connects Animator states to the dialog view. While the "Appearing" state runs past its end, it
 * reports appearance complete. When the "Disappearing" state exits, it reports disappearance
 * complete.
 */
using UnityEngine;

namespace CryingSuns.Dialogs
{
    public class AnimatedDialogViewStateMachineBehaviour : StateMachineBehaviour
    {
        /// <summary>
        /// normalizedTime above 1 means the clip has played through once. This check runs on each
        /// update, so it can report completion on every frame the state remains past its end.
        /// </summary>
        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
            // Returns null when the animated object has no AnimatedDialogView, and both callbacks
            // then do nothing.
            AnimatedDialogView dialogView = animator.GetComponent<AnimatedDialogView>();

            if (dialogView != null && stateInfo.IsName("Appearing") && stateInfo.normalizedTime > 1f) {
                dialogView.AppearanceAnimationComplete();
            }
        }

        /// <summary>
        /// Reacts on exit rather than on update, so the hide finishes once the state machine
        /// actually leaves "Disappearing".
        /// </summary>
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
            AnimatedDialogView dialogView = animator.GetComponent<AnimatedDialogView>();

            if (dialogView != null && stateInfo.IsName("Disappearing")) {
                dialogView.DisappearanceAnimationComplete();
            }
        }
    }
}
