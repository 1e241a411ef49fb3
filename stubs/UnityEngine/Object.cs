// Stand-in for Unity's Object (identity, null semantics, Instantiate, Destroy, Find), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		private static int s_nextInstanceId = 1;

		private int m_instanceId;
		private string m_name = "";
		internal bool m_destroyed;

		// Set while its OnDisable and OnDestroy run: it still answers, but is not destroyed twice.
		internal bool m_destroying;

		public Object()
		{
			GiveInstanceId();
		}

		internal void GiveInstanceId()
		{
			// Every object draws its ID from one counter that starts at 1, so IDs are positive and
			// rise in order of creation, whereas Unity gives objects made at run time negative
			// IDs.
			m_instanceId = s_nextInstanceId++;
		}

		public virtual string name
		{
			get => m_name;
			set => m_name = value ?? "";
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() => m_instanceId;

		public override string ToString() => (m_destroyed ? "null" : name) + " (" + GetType().FullName + ")";

		// Unity's null: a destroyed object compares equal to null and converts to false.
		internal static bool IsAlive(Object _o) => !ReferenceEquals(_o, null) && !_o.m_destroyed;

		public static implicit operator bool(Object _o) => IsAlive(_o);

		public static bool operator ==(Object _a, Object _b)
		{
			bool aNull = !IsAlive(_a);
			bool bNull = !IsAlive(_b);
			if (aNull || bNull)
			{
				if (aNull && bNull)
				{
					return true;
				}
				return false;
			}
			return ReferenceEquals(_a, _b);
		}

		public static bool operator !=(Object _a, Object _b) => !(_a == _b);

		public override bool Equals(object _other)
		{
			if (_other is Object o)
			{
				return this == o;
			}
			return _other == null && !IsAlive(this);
		}

		public override int GetHashCode() => m_instanceId;

		// ---- Instantiate ----

		public static Object Instantiate(Object _original) => Cloner.Clone(_original, null, false, null, null);

		public static Object Instantiate(Object _original, Transform _parent) => Cloner.Clone(_original, _parent, false, null, null);

		public static Object Instantiate(Object _original, Transform _parent, bool _instantiateInWorldSpace)
			=> Cloner.Clone(_original, _parent, _instantiateInWorldSpace, null, null);

		public static Object Instantiate(Object _original, Vector3 _position, Quaternion _rotation)
			=> Cloner.Clone(_original, null, true, _position, _rotation);

		public static Object Instantiate(Object _original, Vector3 _position, Quaternion _rotation, Transform _parent)
			=> Cloner.Clone(_original, _parent, true, _position, _rotation);

		public static T Instantiate<T>(T _original) where T : Object => (T)Instantiate((Object)_original);

		public static T Instantiate<T>(T _original, Transform _parent) where T : Object => (T)Instantiate((Object)_original, _parent);

		public static T Instantiate<T>(T _original, Transform _parent, bool _worldPositionStays) where T : Object
			=> (T)Instantiate((Object)_original, _parent, _worldPositionStays);

		public static T Instantiate<T>(T _original, Vector3 _position, Quaternion _rotation) where T : Object
			=> (T)Instantiate((Object)_original, _position, _rotation);

		public static T Instantiate<T>(T _original, Vector3 _position, Quaternion _rotation, Transform _parent) where T : Object
			=> (T)Instantiate((Object)_original, _position, _rotation, _parent);

		// ---- Destroy ----

		public static void Destroy(Object _obj) => Destroy(_obj, 0f);

		public static void Destroy(Object _obj, float _delay)
		{
			if (!IsAlive(_obj))
			{
				return;
			}
			Runtime.ScheduleDestroy(_obj, _delay);
		}

		public static void DestroyImmediate(Object _obj) => DestroyImmediate(_obj, false);

		/// <summary>
		/// The flag is ignored here, so assets are destroyed like any other object, whereas Unity
		/// refuses to destroy an asset and logs an error unless the flag is true.
		/// </summary>
		public static void DestroyImmediate(Object _obj, bool _allowDestroyingAssets)
		{
			if (!IsAlive(_obj))
			{
				return;
			}
			Runtime.DestroyNow(_obj);
		}

		// ---- Find ----

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

		public static Object FindObjectOfType(Type _type) => Runtime.FindObjects(_type).FirstOrDefault();

		public static Object[] FindObjectsOfType(Type _type) => Runtime.FindObjects(_type).ToArray();

		public static void DontDestroyOnLoad(Object _target)
		{
			GameObject go = _target as GameObject ?? (_target as Component)?.gameObject;
			if (go == null)
			{
				return;
			}
			go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyOnLoadScene);
		}
	}
}
