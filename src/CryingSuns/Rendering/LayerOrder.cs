/*
 * Sets the Renderer's sorting order from the serialized value at start and again every frame,
 * overriding other changes.
 */
using UnityEngine;

namespace CryingSuns.Rendering {
	public class LayerOrder : MonoBehaviour {

		[SerializeField]
		private int sortingOrder;

		private void Start () {
			GetComponent<Renderer>().sortingOrder = this.sortingOrder;
		}

		private void Update () {
			GetComponent<Renderer>().sortingOrder = this.sortingOrder;
		}
	}
}
