/*
 * Moves this object by a share of the main camera's per-frame movement, scaled by f_distance over
 * the camera's starting z.
 */
using UnityEngine;

public class Parallax_Object : MonoBehaviour 
{
	Camera c_camera;
	public float f_distance = 5.0f;
	private Vector3 v3_cameraLastPosition;
	private float f_camera_distance = 10.0f;

	void Start () 
	{
		c_camera = Camera.main;
		v3_cameraLastPosition = c_camera.transform.position;
		f_camera_distance = v3_cameraLastPosition.z;
	}
	
	void Update () 
	{
		Vector3 v3_vecCameraTranslation = c_camera.transform.position - v3_cameraLastPosition;

		v3_cameraLastPosition = c_camera.transform.position;

		// With f_distance 5 and camera z -10 the factor is -0.5: the object moves half as far as
		// the camera, in the opposite direction.
		transform.Translate (v3_vecCameraTranslation * (f_distance/f_camera_distance));
	}
}
