// Stand-in for Unity's Component (the part of a GameObject that reaches its owner and siblings), written from this project's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awoken;

		public GameObject gameObject => m_gameObject;

		public Transform transform => m_gameObject?.transform;

		public override string name
		{
			get => m_gameObject is not null ? m_gameObject.name : base.name;
			set
			{
				if (m_gameObject is not null)
				{
					m_gameObject.name = value;
				}
				else
				{
					base.name = value;
				}
			}
		}

		public string tag
		{
			get => m_gameObject.tag;
			set => m_gameObject.tag = value;
		}

		public bool CompareTag(string _tag) => m_gameObject.CompareTag(_tag);

		public T GetComponent<T>() => m_gameObject.GetComponent<T>();

		public Component GetComponent(Type _type) => m_gameObject.GetComponent(_type);

		public bool TryGetComponent<T>(out T _component) => m_gameObject.TryGetComponent(out _component);

		public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();

		public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();

		public T GetComponentInChildren<T>(bool _includeInactive) => m_gameObject.GetComponentInChildren<T>(_includeInactive);

		public Component GetComponentInChildren(Type _type) => m_gameObject.GetComponentInChildren(_type);

		public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();

		public T[] GetComponentsInChildren<T>(bool _includeInactive) => m_gameObject.GetComponentsInChildren<T>(_includeInactive);

		public void GetComponentsInChildren<T>(bool _includeInactive, List<T> _result) => m_gameObject.GetComponentsInChildren(_includeInactive, _result);

		public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();

		public T GetComponentInParent<T>(bool _includeInactive) => m_gameObject.GetComponentInParent<T>(_includeInactive);
	}
}
