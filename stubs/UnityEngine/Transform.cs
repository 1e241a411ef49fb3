// Stand-in for Unity's Transform (hierarchy and parent-child space maths), written from this project's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1,
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();

		internal Vector3 m_localPosition = new Vector3(0f, 0f, 0f);
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = new Vector3(1f, 1f, 1f);

		// ---- hierarchy ----

		public Transform parent
		{
			get => m_parent;
			set => SetParent(value, true);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_parent is not null)
				{
					t = t.m_parent;
				}
				return t;
			}
		}

		public int childCount => m_children.Count;

		public Transform GetChild(int _index)
		{
			if (_index < 0 || _index >= m_children.Count)
			{
				throw new UnityException("Transform child out of bounds");
			}
			return m_children[_index];
		}

		public void SetParent(Transform _parent) => SetParent(_parent, true);

		public void SetParent(Transform _parent, bool _worldPositionStays)
		{
			if (ReferenceEquals(_parent, m_parent))
			{
				return;
			}
			for (Transform t = _parent; t is not null; t = t.m_parent)
			{
				if (ReferenceEquals(t, this))
				{
					Debug.LogError("Cannot make a transform a child of itself or of its children.");
					return;
				}
			}
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;

			if (m_parent is not null)
			{
				m_parent.m_children.Remove(this);
			}
			else
			{
				gameObject.RemoveFromSceneRoots();
			}
			m_parent = _parent;
			if (_parent is not null)
			{
				_parent.m_children.Add(this);
				gameObject.SetSceneRecursive(_parent.gameObject.SceneData);
			}
			else
			{
				if (gameObject.SceneData == null && !gameObject.m_asset)
				{
					gameObject.SetSceneRecursive(SceneManagement.SceneManager.ActiveSceneData);
				}
				gameObject.AddToSceneRoots();
			}

			if (_worldPositionStays)
			{
				rotation = worldRot;
				Vector3 parentScale = _parent is not null ? _parent.lossyScale : Vector3.one;
				// The kept world scale is divided axis by axis by the parent's lossyScale, so it
				// follows the same rotation-blind rule as lossyScale. A zero parent scale gives 0
				// on that axis.
				localScale = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
				position = worldPos;
			}
			bool nowActive = gameObject.activeInHierarchy;
			if (wasActive != nowActive)
			{
				Runtime.ActivationChanged(gameObject, nowActive);
			}
		}

		private static float Div(float _a, float _b) => _b == 0f ? 0f : _a / _b;

		public int GetSiblingIndex()
		{
			if (m_parent is not null)
			{
				return m_parent.m_children.IndexOf(this);
			}
			return gameObject.SceneData?.m_roots.IndexOf(gameObject) ?? 0;
		}

		public void SetSiblingIndex(int _index)
		{
			if (m_parent is not null)
			{
				List<Transform> list = m_parent.m_children;
				list.Remove(this);
				list.Insert(Math.Clamp(_index, 0, list.Count), this);
			}
			else if (gameObject.SceneData != null)
			{
				List<GameObject> list = gameObject.SceneData.m_roots;
				list.Remove(gameObject);
				list.Insert(Math.Clamp(_index, 0, list.Count), gameObject);
			}
		}

		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		// Finds a child by name, or by a path of names split by '/'.
		public Transform Find(string _name)
		{
			Transform current = this;
			foreach (string part in _name.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.m_children)
				{
					if (child.gameObject.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

		// ---- local space ----

		// RectTransform places its pivot from its anchors, so the local position is reached through these.
		internal virtual Vector3 GetLocalPosition() => m_localPosition;

		internal virtual void SetLocalPosition(Vector3 _value) => m_localPosition = _value;

		public Vector3 localPosition
		{
			get => GetLocalPosition();
			set => SetLocalPosition(value);
		}

		public Quaternion localRotation
		{
			get => m_localRotation;
			set => m_localRotation = value;
		}

		public Vector3 localScale
		{
			get => m_localScale;
			set => m_localScale = value;
		}

		// ---- world space ----

		public Vector3 position
		{
			get => m_parent is not null ? m_parent.TransformPoint(localPosition) : localPosition;
			set => localPosition = m_parent is not null ? m_parent.InverseTransformPoint(value) : value;
		}

		public Quaternion rotation
		{
			get => m_parent is not null ? m_parent.rotation * m_localRotation : m_localRotation;
			set => m_localRotation = m_parent is not null ? Quaternion.Inverse(m_parent.rotation) * value : value;
		}

		public Vector3 eulerAngles
		{
			get => rotation.eulerAngles;
			set => rotation = Quaternion.Euler(value);
		}

		public Vector3 lossyScale
		{
			get
			{
				if (m_parent is null)
				{
					return m_localScale;
				}
				// Multiplies scales axis by axis and ignores the parents' rotations, which Unity's
				// lossyScale takes into account. For example, a child of scale (1,1,1), rotated
				// 90° about z under a parent scaled (2,1,1), gets (2,1,1) here, where Unity gives
				// about (1,2,1).
				return Vector3.Scale(m_parent.lossyScale, m_localScale);
			}
		}

		public Vector3 right => rotation * Vector3.right;

		public Vector3 up => rotation * Vector3.up;

		public Vector3 forward
		{
			get => rotation * Vector3.forward;
			set => rotation = Quaternion.LookRotation(value);
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPosition, m_localRotation, m_localScale);
				return m_parent is not null ? m_parent.localToWorldMatrix * local : local;
			}
		}

		// ---- conversions ----

		public Vector3 TransformPoint(Vector3 _position)
		{
			Vector3 p = localPosition + m_localRotation * Vector3.Scale(m_localScale, _position);
			return m_parent is not null ? m_parent.TransformPoint(p) : p;
		}

		public Vector3 InverseTransformPoint(Vector3 _position)
		{
			Vector3 p = m_parent is not null ? m_parent.InverseTransformPoint(_position) : _position;
			Vector3 q = Quaternion.Inverse(m_localRotation) * (p - localPosition);
			return new Vector3(Div(q.x, m_localScale.x), Div(q.y, m_localScale.y), Div(q.z, m_localScale.z));
		}

		public Vector3 TransformDirection(Vector3 _direction) => rotation * _direction;

		// ---- moves ----

		public void Translate(Vector3 _translation) => Translate(_translation, Space.Self);

		public void Translate(Vector3 _translation, Space _relativeTo)
		{
			if (_relativeTo == Space.World)
			{
				position += _translation;
			}
			else
			{
				position += TransformDirection(_translation);
			}
		}

		public void Rotate(Vector3 _eulers) => Rotate(_eulers, Space.Self);

		public void Rotate(Vector3 _eulers, Space _relativeTo)
		{
			Quaternion q = Quaternion.Euler(_eulers);
			if (_relativeTo == Space.Self)
			{
				m_localRotation = m_localRotation * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		public void Rotate(float _x, float _y, float _z) => Rotate(new Vector3(_x, _y, _z), Space.Self);

		public void LookAt(Transform _target) => LookAt(_target.position, Vector3.up);

		public void LookAt(Transform _target, Vector3 _worldUp) => LookAt(_target.position, _worldUp);

		public void LookAt(Vector3 _worldPosition) => LookAt(_worldPosition, Vector3.up);

		public void LookAt(Vector3 _worldPosition, Vector3 _worldUp)
		{
			Vector3 direction = _worldPosition - position;
			if (direction.sqrMagnitude > 0f)
			{
				rotation = Quaternion.LookRotation(direction, _worldUp);
			}
		}

	}
}
