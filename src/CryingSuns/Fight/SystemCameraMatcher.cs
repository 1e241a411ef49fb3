/*
 * Copies the stellar system camera's position and rotation onto this object every frame, so the
 * object follows that camera wherever it moves.
 */
using UnityEngine;
using UnityEngine.Events;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using UnityEngine.EventSystems;
using Spine.Unity;
using DG.Tweening;
using CryingSuns.Space;

namespace CryingSuns.Fight{
	public class SystemCameraMatcher : MonoBehaviour{

		void Update (){
			Camera systemCamera = StellarSystemController.Instance.SystemCamera;
			this.transform.position = systemCamera.transform.position;
			this.transform.rotation = systemCamera.transform.rotation;
            
		}

	}
}
