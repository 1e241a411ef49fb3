/*
 * Only on the first entry into the state, restarts it at a random normalized time, or at
 * startingPercent when useSpecifiedPercent is set.
 */
using UnityEngine;

public class RandomFrameStarter : StateMachineBehaviour
{
	[SerializeField] private bool useSpecifiedPercent = false;
	[SerializeField][Range(0f, 1f)] private float startingPercent;
	/// <summary>
	/// Set after the first jump, so later entries are left alone.
	/// </summary>
	bool randomized = false;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (! randomized) {
			if (! useSpecifiedPercent) {
				// normalizedTime is the elapsed % since the animation start.
				startingPercent = Random.value;
			}

			animator.Play (stateInfo.shortNameHash, layerIndex, startingPercent);

			randomized = true;
		}
	}
}
