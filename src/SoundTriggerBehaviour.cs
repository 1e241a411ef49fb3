/*
 * Fires one Wwise event link when its animator state is entered and another when it is exited,
 * each through WwiseEventLinks.TriggerNamedLink.
 */
using UnityEngine;
using CryingSuns.Tools.Audio;

public class SoundTriggerBehaviour : StateMachineBehaviour
{
	[SerializeField] private WwiseEventLinkNames soundIdEnter;
	[SerializeField] private WwiseEventLinkNames soundIdExit;

	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		WwiseEventLinks.TriggerNamedLink (soundIdEnter);
	}

	public override void OnStateExit (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		WwiseEventLinks.TriggerNamedLink (soundIdExit);
	}
}
