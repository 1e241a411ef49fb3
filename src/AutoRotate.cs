/*
 * Sets the rotation each frame from absolute time instead of adding to the current rotation.
 */
using UnityEngine;

public class AutoRotate : MonoBehaviour
{
	[SerializeField] private bool local = true;
	[SerializeField] private float rotationFactor = 1f;
	[SerializeField] private float xAngleFactor;
	[SerializeField] private float yAngleFactor;
	[SerializeField] private float zAngleFactor = 45f;

	public float	RotationFactor
	{
		get { return rotationFactor; }
		set { rotationFactor = value; }
	}

	void Update ()
	{
		// Angle = axis factor × Time.time × rotationFactor; zAngleFactor 45 with rotationFactor 1
		// gives 90° at 2 s. Changing RotationFactor rescales all elapsed time, so the angle jumps.
		float elapsed = Time.time * rotationFactor;

		if (local) {
			transform.localRotation = Quaternion.Euler (xAngleFactor * elapsed, yAngleFactor * elapsed, zAngleFactor * elapsed);
		} else {
			transform.rotation = Quaternion.Euler (xAngleFactor * elapsed, yAngleFactor * elapsed, zAngleFactor * elapsed);
		}
	}
}
