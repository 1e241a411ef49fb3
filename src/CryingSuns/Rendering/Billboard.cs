using UnityEngine;

namespace CryingSuns.Rendering
{
	/// <summary>
	/// Turns the object to face the camera of the given tag (the main camera when no tag is given).
	/// </summary>
	public class Billboard : MonoBehaviour
	{
		[SerializeField]
		private string facingCameraTag = string.Empty;

		private Camera facingCamera;

		public void SetFacingCameraTag(string _cameraTag)
		{
			this.facingCameraTag = _cameraTag;
			// Clearing the cache makes the next LateUpdate search again for a camera with the new
			// tag.
			this.facingCamera = null;
		}

		private Camera FacingCamera
		{
			get
			{
				// A destroyed or never found camera compares equal to null, so the search runs
				// again each frame until one is found.
				if (this.facingCamera == null)
				{
					this.facingCamera = this.FindFacingCamera();
				}
				return this.facingCamera;
			}
		}

		private Camera FindFacingCamera()
		{
			if (string.IsNullOrEmpty(this.facingCameraTag))
			{
				return Camera.main;
			}
			// Camera.allCameras lists only enabled cameras, and the first one with the tag wins.
			foreach (Camera camera in Camera.allCameras)
			{
				if (camera.CompareTag(this.facingCameraTag))
				{
					return camera;
				}
			}
			return null;
		}

		private void LateUpdate()
		{
			Camera camera = this.FacingCamera;
			if (camera != null)
			{
				this.transform.rotation = camera.transform.rotation;
			}
		}
	}
}
