/*
 * Keeps the camera on this object rendering into a screen-sized texture. At start it reuses a
 * target texture that is already assigned, or creates one with a 16-bit depth buffer. Afterwards
 * it resizes that texture whenever the screen size changes.
 */
using UnityEngine;

namespace CryingSuns.Rendering {
	[DisallowMultipleComponent]
	[RequireComponent (typeof(Camera))]
	public class DynamicRenderTexture : MonoBehaviour {

		private RenderTexture renderTexture;

		private Camera holdingCamera;

		private Camera HoldingCamera {
			get {
				if (this.holdingCamera == null) {
					this.holdingCamera = this.GetComponent<Camera>();
				}
				return this.holdingCamera;
			}
		}

		private void Start () {
			Camera holdingCamera = this.HoldingCamera;
			if (holdingCamera.targetTexture != null) {
				renderTexture = holdingCamera.targetTexture;
			} else {
				renderTexture = new RenderTexture(Screen.width, Screen.height, 16, RenderTextureFormat.ARGB32);
				holdingCamera.targetTexture = renderTexture;
			}
		}

		private void Update () {
			if (renderTexture != null && (renderTexture.width != Screen.width || renderTexture.height != Screen.height)) {
				// The texture is released before its width and height change, then detached from
				// the camera and attached again.
				renderTexture.Release ();
				renderTexture.width = Screen.width;
				renderTexture.height = Screen.height;
				HoldingCamera.targetTexture = null;
				HoldingCamera.targetTexture = renderTexture;
			}
		}
	}
}
