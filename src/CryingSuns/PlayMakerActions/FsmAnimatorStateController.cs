/*
 * Plays a named Animator state on the owner's target and, when an exit event is set, polls each
 * frame until a chosen exit condition holds, then fires that event. OnEnter resolves the Animator
 * and starts the state; OnUpdate calls CheckExitConditions, which hands off to one of three checks
 * that read the current state info on the given layer. Without an exit event the action finishes
 * right after playing. With finishDirectly set, it also finishes at once even when an event is
 * set.
 */
using UnityEngine;
using UnityEngine.Assertions;
using HutongGames.PlayMaker;

namespace CryingSuns.PlayMakerActions
{

    [ActionCategory(ActionCategory.Animator)]
    [Tooltip("Plays a state. This could be used to synchronize your animation with audio or synchronize an Animator over the network.")]
    public class FsmAnimatorStateController : FsmStateAction
    {

        [RequiredField]
        [CheckForComponent(typeof(Animator))]
        [Tooltip("The target. An Animator component is required")]
        public FsmOwnerDefault gameObject;

        [Tooltip("The name of the state that will be played if set.")]
        public FsmString stateName;

        [Tooltip("The layer where the state is.")]
        public FsmInt layer;

        public FsmEvent eventWhenExitState;
        public FsmBool finishDirectly;

        /// <summary>
        /// Selects which check decides that the state is over; values not handled in
        /// CheckExitConditions hit an assert.
        /// </summary>
        public ExitCondition exitCondition;
        /// <summary>
        /// Threshold for the time checks: a normalized time (1 = one full pass) for
        /// exitNormalizedTime, or seconds into the clip for exitTime, where a negative value counts
        /// back from the clip's end.
        /// </summary>
        public float exitTime = 1f;

        private Animator _animator;
        /// <summary>
        /// Latches true once the animator has reported the requested state, so the exitState check
        /// can tell "not started yet" apart from "already left".
        /// </summary>
        private bool hasEffectivelyPlayed = false;

        public override void Reset()
        {
            gameObject = null;
            stateName = null;
            layer = new FsmInt() { UseVariable = true };
        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);

            if (go == null)
            {
                Finish();
                return;
            }

            _animator = go.GetComponent<Animator>();
            // Cleared on each entry so a latch left from a previous run does not count as having
            // played.
            hasEffectivelyPlayed = false;
            DoAnimatorPlay();

            if (eventWhenExitState != null)
            {
                if (finishDirectly.Value == true)
                {
                    Finish();
                }
            }
            else
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            CheckExitConditions();
        }

        private void DoAnimatorPlay()
        {
            if (_animator != null)
            {
                // An unset layer becomes -1, which Animator.Play takes as the first state found
                // with that name on any layer.
                int theLayer = layer.IsNone ? -1 : layer.Value;
                Assert.IsTrue(_animator.isActiveAndEnabled, "Animator must be active to play animator state: " + _animator);

                _animator.Play(stateName.Value, theLayer);
            }
            else
            {
                Assert.IsTrue(false, "Animator must exists to play animator state!");
            }
        }

        private void CheckExitConditions()
        {
            bool isStateFinished = false;

            switch (exitCondition)
            {
                case ExitCondition.exitState:
                    isStateFinished = CheckStateExitCondition();
                    break;

                case ExitCondition.exitTime:
                    isStateFinished = CheckTimeExitCondition();
                    break;

                case ExitCondition.exitNormalizedTime:
                    isStateFinished = CheckNormalizedTimeExitCondition();
                    break;

                default:
                    Assert.IsTrue(false, "UNIMPLEMENTED condition in CheckExitConditions: " + exitCondition);
                    break;
            }

            if (eventWhenExitState != null)
            {
                if (isStateFinished)
                {
                    Fsm.Event(eventWhenExitState);
                }
            }
            else
            {
                // Reached only when no exit event is set; finishing here ends the polling.
                Finish();
            }
        }

        private bool CheckNormalizedTimeExitCondition()
        {
            AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(layer.Value);

            // normalizedTime keeps growing past 1 on looping states, so an exitTime above 1 waits
            // for several passes; the name check stops a different current state from satisfying
            // it.
            return stateInfo.IsName(stateName.Value) && stateInfo.normalizedTime >= exitTime;
        }

        private bool CheckTimeExitCondition()
        {
            bool checkExitTime = false;

            AnimatorStateInfo animStateInfo = _animator.GetCurrentAnimatorStateInfo(layer.Value);
            AnimatorClipInfo[] clipInfo = _animator.GetCurrentAnimatorClipInfo(layer.Value);

            if (animStateInfo.IsName(stateName.Value))
            {
                if (clipInfo.Length > 0 && clipInfo[0].clip != null)
                {
                    // Example: exitTime -0.5 with a 2 s clip becomes 1.5, so the check passes once
                    // 2 * normalizedTime >= 1.5, that is normalizedTime >= 0.75. The field itself
                    // is rewritten, so the offset is applied once and the absolute value is kept
                    // afterwards.
                    if (exitTime < 0)
                    {
                        exitTime += clipInfo[0].clip.length;
                    }
                    checkExitTime = (clipInfo[0].clip.length * animStateInfo.normalizedTime) >= exitTime;
                }
                else
                {
                    // A current state without a readable clip counts as finished at once.
                    checkExitTime = true;
                }
            }

            return checkExitTime;
        }

        private bool CheckStateExitCondition()
        {
            AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(layer.Value);
            bool checkExitState = stateInfo.IsName(stateName.Value);

            hasEffectivelyPlayed |= checkExitState;

            // True once the state is no longer current after having been current at least once;
            // before it first shows up, the check stays false.
            return hasEffectivelyPlayed && !checkExitState;
        }
    }
}
