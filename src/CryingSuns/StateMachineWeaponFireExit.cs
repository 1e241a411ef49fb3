/*
 * When the firing state exits, tells WeaponViz whether firing was canceled: a FireCanceled
 * transition or a zero transition hash.
 */
using CryingSuns.Fight;
using UnityEngine;

namespace CryingSuns
{
	public class StateMachineWeaponFireExit: StateMachineBehaviour
	{
		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			AnimatorTransitionInfo animatorTransitionInfo = animator.GetAnimatorTransitionInfo(0);

			bool canceled = animatorTransitionInfo.IsName("FireCanceled") || animatorTransitionInfo.nameHash == 0;
			animator.gameObject.GetComponent<WeaponViz>().OnFiringAnimationEndedCb(canceled);
		}
	}
}
