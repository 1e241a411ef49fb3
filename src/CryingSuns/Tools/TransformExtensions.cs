/*
 * Transform extension methods: destroying children in a way that works both in play mode and in
 * the editor, building a slash path relative to an ancestor, and merging renderer bounds across a
 * whole hierarchy.
 */
using UnityEngine;

namespace CryingSuns.Tools
{
	public static class TransformExtensions
	{
		/// <summary>
		/// Destroys all children starting from startIndex.
		/// </summary>
		public static void EDestroyChildren(this Transform _tree, int startIndex = 0, bool _verbose = false)
		{
			for (int i = _tree.childCount - 1; i >= startIndex; --i)
			{
				if (_verbose) Debug.Log(_tree.GetChild(i).gameObject, _tree.GetChild(i).gameObject);
				if (Application.isPlaying) {
					Object.Destroy(_tree.GetChild(i).gameObject);
				} else {
					// 編集中のは Destroy だと怒られて動かない
					Object.DestroyImmediate(_tree.GetChild(i).gameObject);
				}
			}
		}

		public static string EFullPathTo(this Transform _transform, Transform _targetParent = null)
		{
			string s = "";
			// The walk stops before _targetParent, so for Root/Ship/Gun with target Root the
			// result is "Ship/Gun"; with no target it reaches the scene root.
			for (Transform t = _transform; t != null && t != _targetParent; t = t.parent) {
				string str = string.Format("{0}/{1}", t.gameObject.name, s);
				s = (string.IsNullOrEmpty(s)) ? t.gameObject.name : str;
			}
			return s;
		}

		/// <summary>
		/// Gets the renderer bounding box for the whole transform children hierarchy;
		/// </summary>
		public static Bounds? EBoundingBoxWithChildren(this Transform _transform)
		{
			Bounds? result = null;
			var renderer = _transform.GetComponent<Renderer>();
			if (renderer != null) {
				result = renderer.bounds;
			}
			// Children are visited recursively and each box found is merged with Encapsulate; the
			// result stays null when no renderer exists anywhere beneath.
			foreach (Transform child in _transform) {
				Bounds? childBounds = child.EBoundingBoxWithChildren();
				if (childBounds.HasValue) {
					if (result.HasValue) {
						Bounds tempBounds = result.Value;
						tempBounds.Encapsulate(childBounds.Value);
						result = tempBounds;
					} else {
						result = childBounds;
					}
				}
			}
			return result;
		}
	}
}
