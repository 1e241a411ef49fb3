/*
 * Moves layer objects by a fraction of this object's per-frame movement to give a sense of depth,
 * using this object's position as the camera's.
 */
using System.Collections.Generic;
using UnityEngine;

public class Parallax : MonoBehaviour
{
	// l_scenes : list of element 
	public List<GameObject> l_scenesDeep;
	public List<GameObject> l_scenesBackground;
	public List<GameObject> l_scenesForeground;
	public float f_backgroundDistance;
	public float f_foregroundDistance = 0.01f;
	public float f_deepDistance = -0.005f;
	private Vector3 v3_cameraLastPosition;

	void Start ()
	{
		v3_cameraLastPosition = transform.position;
	}

	void Update ()
	{
		// Movement since the last frame. With the default factors, a 100-unit move shifts
		// foreground objects 1 unit the same way and deep objects 0.5 units the opposite way.
		Vector3 v3_vecCameraTranslation = transform.position - v3_cameraLastPosition;

		v3_cameraLastPosition = transform.position;

		updateScenePosition (l_scenesForeground, f_foregroundDistance, v3_vecCameraTranslation);
		updateScenePosition (l_scenesDeep, f_deepDistance, v3_vecCameraTranslation);
	}

	private void updateScenePosition(List<GameObject> _l_scenes, float _f_distance, Vector3 _v3_cameraTranslation)
	{
		for (int i = 0; i < _l_scenes.Count; i++)
		{
			// Translate works in each object's local space by default.
			_l_scenes [i].transform.Translate (_v3_cameraTranslation * _f_distance);
		}
	}
}
