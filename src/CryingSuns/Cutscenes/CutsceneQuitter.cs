/*
 * After the absolute value of secondsBeforeExitToCredits (20 by default), calls GoToCredits on the
 * nearest CutsceneController in this object or its parents.
 */
using System.Collections;
using UnityEngine;

namespace CryingSuns.Cutscenes
{
	public class CutsceneQuitter : MonoBehaviour
	{
		[SerializeField] float           secondsBeforeExitToCredits = 20f;

		void Start ()
		{
			StartCoroutine ( DelayedDialogStart () );
		}

		IEnumerator DelayedDialogStart ()
		{
			yield return new WaitForSeconds ( Mathf.Abs ( secondsBeforeExitToCredits ) );

			GetComponentInParent<CutsceneController > ().GoToCredits ();
		}
	}
}
