/*
 * Forwards an animation event to the serialized CutsceneController, which starts the cutscene
 * dialog.
 */
using UnityEngine;

namespace CryingSuns.Cutscenes
{
	public class CutsceneAnimationTriggerRelay : MonoBehaviour
	{

		[ SerializeField ] CutsceneController controller;

		public void ShouldTriggerDialog()
		{
			controller.StartDialogFromAnimationEvent();
		}

	}
}
