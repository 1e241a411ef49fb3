/*
 * Starts the cutscene dialog on a timer. Start launches a coroutine that waits the absolute value
 * of secondsBeforeDialog (3 by default, in scaled time) and then calls
 * StartDialogFromAnimationEvent on this object's CutsceneController.
 */
using System.Collections;
using UnityEngine;

namespace CryingSuns.Cutscenes
{

    public class CutsceneDialogStarter: MonoBehaviour
    {
        [SerializeField, Range (0.0f, 20.0f)] float           secondsBeforeDialog = 3f;
        
        void Start ()
        {
            StartCoroutine ( DelayedDialogStart () );
        }

        IEnumerator DelayedDialogStart ()
        {
            yield return new WaitForSeconds ( Mathf.Abs ( secondsBeforeDialog ) );

            GetComponent<CutsceneController> ().StartDialogFromAnimationEvent ();
        }
    }
}
