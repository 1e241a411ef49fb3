// Stand-in for Unity's GameObject (components, activation, layer, tag, scene), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		private bool m_activeSelf = true;
		private Transform m_transform;
		internal SceneData SceneData;

		// A prefab made by Engine.CreatePrefab: like Unity's prefab assets, in no scene and never active in the hierarchy.
		internal bool m_asset;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string _name) : this(_name, Array.Empty<Type>())
		{
		}

		public GameObject(string _name, params Type[] _components) : this(_name, false, null, _components)
		{
		}

		internal GameObject(string _name, bool _asset, Transform _parent, Type[] _components)
		{
			name = _name;
			m_asset = _asset;
			Runtime.Register(this);
			bool rect = _components != null && _components.Any(c => typeof(RectTransform).IsAssignableFrom(c));
			m_transform = rect ? new RectTransform() : new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			Runtime.Register(m_transform);
			if (_parent is not null)
			{
				m_transform.m_parent = _parent;
				_parent.m_children.Add(m_transform);
				SceneData = _parent.gameObject.SceneData;
			}
			else if (!_asset)
			{
				SceneData = SceneManager.ActiveSceneData;
				AddToSceneRoots();
			}
			if (_components != null)
			{
				foreach (Type type in _components)
				{
					if (!typeof(Transform).IsAssignableFrom(type))
					{
						AddComponent(type);
					}
				}
			}
		}

		public Transform transform => m_transform;

		public GameObject gameObject => this;

		/// <summary>
		/// Any int is stored here. Unity accepts only layers 0 to 31 and logs an error for others.
		/// </summary>
		public int layer { get; set; }

		/// <summary>
		/// Any string is stored as a tag here. Unity throws when a tag that is not defined in the
		/// project's tag list is set.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool CompareTag(string _tag) => tag == _tag;

		public Scene scene => new Scene(SceneData);

		/// <summary>
		/// A tag that no object has gives null here. Unity throws a UnityException when the tag is
		/// not defined in the project.
		/// </summary>
		public static GameObject FindWithTag(string _tag)
		{
			foreach (GameObject go in Runtime.FindObjects(typeof(GameObject)))
			{
				if (go.tag == _tag)
				{
					return go;
				}
			}
			return null;
		}

		// ---- activation ----

		public bool activeSelf => m_activeSelf;

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t is not null; t = t.m_parent)
				{
					if (!t.m_gameObject.m_activeSelf || t.m_gameObject.m_asset)
					{
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value || m_destroyed)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			m_activeSelf = value;
			bool nowActive = activeInHierarchy;
			if (wasActive != nowActive)
			{
				Runtime.ActivationChanged(this, nowActive);
			}
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type _type)
		{
			if (m_destroyed)
			{
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(_type))
			{
				if (_type == typeof(RectTransform) && !(m_transform is RectTransform))
				{
					ReplaceTransform(new RectTransform());
				}
				return m_transform;
			}
			if (_type.IsAbstract)
			{
				Debug.LogError("Cannot add an abstract component: " + _type.Name);
				return null;
			}
			if (_type.GetCustomAttribute<DisallowMultipleComponent>(true) != null && GetComponent(_type) != null)
			{
				Debug.LogWarning("Can't add component '" + _type.Name + "' to " + name + " because such a component is already added.");
				return null;
			}
			foreach (RequireComponent require in _type.GetCustomAttributes<RequireComponent>(true))
			{
				foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
				{
					if (needed != null && GetComponent(needed) == null)
					{
						AddComponent(needed);
					}
				}
			}
			Component component = (Component)Activator.CreateInstance(_type, true);
			Resources.InitSerializedDefaults(component);
			component.m_gameObject = this;
			m_components.Add(component);
			Runtime.Register(component);
			if (activeInHierarchy)
			{
				Runtime.Awaken(component);
			}
			return component;
		}

		private void ReplaceTransform(Transform _replacement)
		{
			Transform old = m_transform;
			_replacement.m_gameObject = this;
			_replacement.m_parent = old.m_parent;
			_replacement.m_localPosition = old.m_localPosition;
			_replacement.m_localRotation = old.m_localRotation;
			_replacement.m_localScale = old.m_localScale;
			if (old.m_parent is not null)
			{
				int index = old.m_parent.m_children.IndexOf(old);
				old.m_parent.m_children[index] = _replacement;
			}
			foreach (Transform child in old.m_children)
			{
				child.m_parent = _replacement;
				_replacement.m_children.Add(child);
			}
			old.m_children.Clear();
			m_components[m_components.IndexOf(old)] = _replacement;
			m_transform = _replacement;
			Runtime.Register(_replacement);
			old.m_gameObject = null;
			old.m_destroyed = true;
		}

		internal void RemoveComponent(Component _component)
		{
			m_components.Remove(_component);
		}

		private static bool Matches(Component _c, Type _type) => _c != null && !_c.m_destroyed && _type.IsInstanceOfType(_c);

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponent(Type _type)
		{
			foreach (Component c in m_components)
			{
				if (Matches(c, _type))
				{
					return c;
				}
			}
			return null;
		}

		public bool TryGetComponent<T>(out T _component)
		{
			_component = GetComponent<T>();
			return _component != null;
		}

		public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();

		public Component[] GetComponents(Type _type) => m_components.Where(c => Matches(c, _type)).ToArray();

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

		public T GetComponentInChildren<T>(bool _includeInactive) => (T)(object)GetComponentInChildren(typeof(T), _includeInactive);

		public Component GetComponentInChildren(Type _type) => GetComponentInChildren(_type, false);

		public Component GetComponentInChildren(Type _type, bool _includeInactive)
			=> CollectInChildren(_type, _includeInactive).FirstOrDefault();

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

		public T[] GetComponentsInChildren<T>(bool _includeInactive) => CollectInChildren(typeof(T), _includeInactive).Cast<T>().ToArray();

		public void GetComponentsInChildren<T>(bool _includeInactive, List<T> _result)
		{
			_result.Clear();
			_result.AddRange(GetComponentsInChildren<T>(_includeInactive));
		}

		// Depth first, this object first, skipping inactive objects unless asked.
		// Within a prefab asset, which is never live, the components of its active objects are found too, as in Unity.
		private IEnumerable<Component> CollectInChildren(Type _type, bool _includeInactive)
		{
			for (Transform t = m_transform; !_includeInactive && t is not null; t = t.m_parent)
			{
				if (!t.m_gameObject.m_activeSelf)
				{
					yield break;
				}
			}
			foreach (Component c in m_components.ToArray())
			{
				if (Matches(c, _type))
				{
					yield return c;
				}
			}
			foreach (Transform child in m_transform.m_children.ToArray())
			{
				if (!_includeInactive && !child.m_gameObject.m_activeSelf)
				{
					continue;
				}
				foreach (Component c in child.m_gameObject.CollectInChildren(_type, _includeInactive))
				{
					yield return c;
				}
			}
		}

		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

		public T GetComponentInParent<T>(bool _includeInactive) => (T)(object)GetComponentInParent(typeof(T), _includeInactive);

		public Component GetComponentInParent(Type _type, bool _includeInactive = false)
			=> CollectInParent(_type, _includeInactive).FirstOrDefault();

		private IEnumerable<Component> CollectInParent(Type _type, bool _includeInactive)
		{
			for (Transform t = m_transform; t is not null; t = t.m_parent)
			{
				GameObject go = t.m_gameObject;
				if (!_includeInactive && !go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.m_components.ToArray())
				{
					if (Matches(c, _type))
					{
						yield return c;
					}
				}
			}
		}

		// ---- scenes ----

		internal void RemoveFromSceneRoots()
		{
			SceneData?.m_roots.Remove(this);
		}

		internal void AddToSceneRoots()
		{
			if (SceneData != null && !SceneData.m_roots.Contains(this))
			{
				SceneData.m_roots.Add(this);
			}
		}

		internal void SetSceneRecursive(SceneData _scene)
		{
			SceneData = _scene;
			foreach (Transform child in m_transform.m_children)
			{
				child.m_gameObject.SetSceneRecursive(_scene);
			}
		}

		internal void MoveToScene(SceneData _scene)
		{
			if (m_transform.m_parent is not null)
			{
				return;
			}
			RemoveFromSceneRoots();
			SetSceneRecursive(_scene);
			AddToSceneRoots();
		}
	}
}
