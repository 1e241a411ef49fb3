/*
 * Destroys its GameObject at Start when destroyAfter is 0, otherwise after waiting that many
 * seconds of scaled time.
 */
using System.Collections;
using UnityEngine;

public class AutoDestroy : MonoBehaviour
{
	[SerializeField] private float destroyAfter;

	void Start ()
	{
		if (destroyAfter == 0f) {
			Destroy (gameObject);
			return;
		}

		StartCoroutine (StartDestroyCoroutine ());
	}

	IEnumerator StartDestroyCoroutine()
	{
		yield return new WaitForSeconds (destroyAfter);

		Destroy (gameObject);
	}
}
