/*
 * Destroys the animator's GameObject when the animator exits the state holding this behaviour.
 */
using UnityEngine;

namespace CryingSuns
{
	public class ProjectileImpactAutodestruct: StateMachineBehaviour
	{
		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			Destroy(animator.gameObject);
		}
	}
}
