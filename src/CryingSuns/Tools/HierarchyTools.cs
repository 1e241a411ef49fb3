/*
 * Transform helpers that destroy child objects, either every child from an index on or only those
 * carrying a given component, and that build a slash-separated hierarchy path for an object.
 */
using UnityEngine;

namespace CryingSuns.Tools
{
	public static class HierarchyTools
	{
		public static void DestroyChildren(this Transform _tree, int startIndex = 0, bool _immediate = false, bool _verbose = false)
		{
			// Destroy from the end
			for (int i = _tree.childCount - 1; i >= startIndex; --i) {
				if (_verbose) Debug.Log(_tree.GetChild(i).gameObject, _tree.GetChild(i).gameObject);
				if (_immediate)
					UnityEngine.Object.DestroyImmediate(_tree.GetChild(i).gameObject);
				else
					UnityEngine.Object.Destroy(_tree.GetChild(i).gameObject);
			}
		}

		public static void DestroyChildren<T>(this Transform _tree, int startIndex = 0, bool _immediate = false, bool _verbose = false)
			where T : MonoBehaviour
		{
			// Walking indexes downward keeps GetChild(i) pointing at unvisited children even when
			// DestroyImmediate detaches each one at once; children below startIndex are kept.
			for (int i = _tree.childCount - 1; i >= startIndex; --i) {
				if (_verbose) Debug.Log(_tree.GetChild(i).gameObject.name);
				if (_tree.GetChild(i).gameObject.GetComponent<T>() != null) {
					if (_immediate)
						UnityEngine.Object.DestroyImmediate(_tree.GetChild(i).gameObject);
					else
						UnityEngine.Object.Destroy(_tree.GetChild(i).gameObject);
				}
			}
		}

		public static string GetAbsoluteObjectName(GameObject _go)
		{
			string s = _go.name;
			for (Transform t = _go.transform.parent; t != null; t = t.parent) {
				// Each ancestor's name is prepended, so Root > Ship > Gun yields "Root/Ship/Gun".
				s = t.name + "/" + s;
			}
			return s;
		}
	}
}
