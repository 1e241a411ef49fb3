/*
 * Snaps the object's world X and Y to a 0.01 grid in LateUpdate, either in absolute world space or
 * as an offset from a reference camera, and leaves Z untouched.
 */
using UnityEngine;

namespace CryingSuns.Rendering {
	public class CoordinatesSanitizer : MonoBehaviour {
		public enum SanitationMethod
		{
			Absolute,
			RelativeToCamera
		}
		[SerializeField]
		private SanitationMethod sanitationMethod;
		[SerializeField]
		private bool resetLocalPositionPriorToSanitation = true;
		[SerializeField]
		private Camera referenceCamera;

		private Vector3 localPositionSave;

		private void Start () {
			localPositionSave = transform.localPosition;
		}

		private void LateUpdate () {
			Vector3 sanitizedPosition;
			if (sanitationMethod == SanitationMethod.Absolute) {
				sanitizedPosition = transform.position;
				sanitizedPosition.x = SanitizeAbsoluteCoordinate (sanitizedPosition.x);
				sanitizedPosition.y = SanitizeAbsoluteCoordinate (sanitizedPosition.y);
			} else {
				// Restoring the local position saved in Start makes each frame snap from the
				// unsnapped offset rather than from last frame's snapped result; referenceCamera
				// must be set in this mode.
				if (resetLocalPositionPriorToSanitation) {
					transform.localPosition = localPositionSave;
				}
				sanitizedPosition = transform.position;
				sanitizedPosition.x = SanitizeCoordinateFromCamera (sanitizedPosition.x, referenceCamera.transform.position.x);
				sanitizedPosition.y = SanitizeCoordinateFromCamera (sanitizedPosition.y, referenceCamera.transform.position.y);
			}
			transform.position = sanitizedPosition;
		}

		/// <summary>
		/// Floors toward negative infinity, so 1.237 becomes 1.23 and -1.231 becomes -1.24.
		/// </summary>
		private float FloorToHundredths (float _value) {
			return Mathf.Floor (_value * 100.0f) / 100.0f;
		}

		private float SanitizeAbsoluteCoordinate (float _coord) {
			return FloorToHundredths (_coord);
		}

		/// <summary>
		/// Only the offset from the camera is snapped: with the camera at 10.005 and the coordinate
		/// at 12.3456, the offset 2.3406 floors to 2.34, giving 12.345.
		/// </summary>
		private float SanitizeCoordinateFromCamera (float _coord, float _cameraCoord) {
			float relativeCoord = _coord - _cameraCoord;
			relativeCoord = FloorToHundredths (relativeCoord);
			return _cameraCoord + relativeCoord;
		}
	}

}
