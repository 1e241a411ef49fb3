using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Tools
{
	/// <summary>
	/// Extensions of game objects.
	/// </summary>
	public static class GameObjectExtensions
	{
		/// <summary>
		/// Puts the object, and its whole hierarchy when _recursive, in the layer _layer.
		/// </summary>
		public static void ESetLayer(this GameObject _gameObject, int _layer, bool _recursive = true)
		{
			_gameObject.layer = _layer;
			if (_recursive)
			{
				Transform transform = _gameObject.transform;
				// Recursion goes as deep as the hierarchy.
				for (int i = 0; i < transform.childCount; i++)
				{
					transform.GetChild(i).gameObject.ESetLayer(_layer, true);
				}
			}
		}

		/// <summary>
		/// Puts the object, and its whole hierarchy when _recursive, in the layer _layer, except the objects that hold
		/// a component T and the objects of _objectsToIgnore (with their children). The layer each object had
		/// before is written in _previousLayers, when given, so that it can be put back.
		/// </summary>
		public static void ESetLayerBut<T>(this GameObject _gameObject, int _layer, bool _recursive, List<GameObject> _objectsToIgnore, Dictionary<GameObject, int> _previousLayers) where T : Component
		{
			// Returns before the recursion, so the children of an ignored object keep their layer
			// too.
			if (_objectsToIgnore != null && _objectsToIgnore.Contains(_gameObject))
			{
				return;
			}
			// An object holding T keeps its layer, but its children are still processed.
			if (_gameObject.GetComponent<T>() == null)
			{
				// Only the first recorded layer is kept, so a second call does not overwrite the
				// layer to put back with _layer.
				if (_previousLayers != null && !_previousLayers.ContainsKey(_gameObject))
				{
					_previousLayers.Add(_gameObject, _gameObject.layer);
				}
				_gameObject.layer = _layer;
			}
			if (_recursive)
			{
				Transform transform = _gameObject.transform;
				for (int i = 0; i < transform.childCount; i++)
				{
					transform.GetChild(i).gameObject.ESetLayerBut<T>(_layer, true, _objectsToIgnore, _previousLayers);
				}
			}
		}
	}
}
