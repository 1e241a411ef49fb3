// Stand-in for Unity's object cloning behind Instantiate (copies the serialized fields, re-pointing references inside the clone), written from this project's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Clone(Object _original, Transform _parent, bool _worldSpace, Vector3? _position, Quaternion? _rotation)
		{
			if (!Object.IsAlive(_original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			switch (_original)
			{
				case GameObject go:
					return CloneHierarchy(go, _parent, _worldSpace, _position, _rotation);
				case Component component:
					CloneHierarchy(component.gameObject, _parent, _worldSpace, _position, _rotation, component, out Component match);
					return match;
				case ScriptableObject so:
					ScriptableObject copy = ScriptableObject.Create(so.GetType());
					(so as ISerializationCallbackReceiver)?.OnBeforeSerialize();
					CopyFields(so, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
					copy.name = so.name + "(Clone)";
					(copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
					ScriptableObject.Enliven(copy);
					return copy;
				default:
					Object plain = CopyOfPlain(_original);
					plain.name = _original.name + "(Clone)";
					return plain;
			}
		}

		// Another engine object (a Material, a texture): through its copy constructor when it has one, as Unity's
		// Instantiate of a material equals new Material(material); else a new one with the fields copied.
		private static Object CopyOfPlain(Object _original)
		{
			Type type = _original.GetType();
			const BindingFlags constructors = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			ConstructorInfo copying = type.GetConstructor(constructors, null, new[] { type }, null);
			if (copying != null)
			{
				return (Object)copying.Invoke(new object[] { _original });
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (type.GetConstructor(constructors, null, Type.EmptyTypes, null) != null)
			{
				Object made = (Object)Activator.CreateInstance(type, true);
				CopyFields(_original, made, map);
				return made;
			}
			Object bare = (Object)RuntimeHelpers.GetUninitializedObject(type);
			bare.GiveInstanceId();
			for (Type t = type; t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(InstanceFields))
				{
					object value = CopyValue(field.GetValue(_original), true, map);
					field.SetValue(bare, ReferenceEquals(value, s_skip) ? null : value);
				}
			}
			return bare;
		}

		private static GameObject CloneHierarchy(GameObject _original, Transform _parent, bool _worldSpace, Vector3? _position, Quaternion? _rotation)
			=> CloneHierarchy(_original, _parent, _worldSpace, _position, _rotation, null, out _);

		// Builds the copy inactive, fills the fields, places it, then wakes it as Unity does.
		private static GameObject CloneHierarchy(GameObject _original, Transform _parent, bool _worldSpace, Vector3? _position, Quaternion? _rotation,
			Component _wanted, out Component _match)
		{
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<(Component from, Component to)> pairs = new List<(Component, Component)>();
			GameObject root = Shell(_original, map, pairs);
			foreach ((Component from, Component to) in pairs)
			{
				if (from is ISerializationCallbackReceiver before)
				{
					before.OnBeforeSerialize();
				}
				CopyFields(from, to, map);
			}
			Transform rootTransform = root.transform;
			Transform originalTransform = _original.transform;
			rootTransform.SetParent(_parent, false);
			if (_position.HasValue)
			{
				rootTransform.position = _position.Value;
				rootTransform.rotation = _rotation ?? Quaternion.identity;
			}
			else if (_parent != null && _worldSpace)
			{
				rootTransform.position = originalTransform.position;
				rootTransform.rotation = originalTransform.rotation;
			}
			root.name = _original.name + "(Clone)";
			foreach ((Component from, Component to) in pairs)
			{
				if (to is ISerializationCallbackReceiver after)
				{
					after.OnAfterDeserialize();
				}
			}
			_match = _wanted != null && map.TryGetValue(_wanted, out object found) ? (Component)found : null;
			root.SetActive(_original.activeSelf);
			return root;
		}

		// The objects and components of the copy, unfilled, each in the same place as its original.
		private static GameObject Shell(GameObject _original, Dictionary<object, object> _map, List<(Component, Component)> _pairs)
		{
			GameObject copy = new GameObject(_original.name, _original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			copy.SetActive(false);
			copy.layer = _original.layer;
			copy.tag = _original.tag;
			copy.hideFlags = _original.hideFlags;
			_map[_original] = copy;
			Transform t = copy.transform;
			Transform o = _original.transform;
			_map[o] = t;
			_pairs.Add((o, t));
			foreach (Component component in _original.m_components)
			{
				if (component is Transform || component.m_destroyed)
				{
					continue;
				}
				Component c = (Component)Activator.CreateInstance(component.GetType(), true);
				c.m_gameObject = copy;
				copy.m_components.Add(c);
				Runtime.Register(c);
				_map[component] = c;
				_pairs.Add((component, c));
			}
			foreach (Transform child in o.m_children)
			{
				GameObject childCopy = Shell(child.m_gameObject, _map, _pairs);
				childCopy.RemoveFromSceneRoots();
				childCopy.transform.m_parent = t;
				t.m_children.Add(childCopy.transform);
				if (child.m_gameObject.activeSelf)
				{
					childCopy.SetActive(true);
				}
			}
			return copy;
		}

		// The fields Unity would serialize (public or [SerializeField], not [NonSerialized]) down to Object;
		// the stand-ins' own holders keep every field but the readonly and [NonSerialized] ones.
		private static FieldInfo[] FieldsOf(Type _type)
		{
			lock (s_fields)
			{
				if (s_fields.TryGetValue(_type, out FieldInfo[] cached))
				{
					return cached;
				}
				List<FieldInfo> fields = new List<FieldInfo>();
				for (Type t = _type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				{
					bool holder = t.Assembly == typeof(Object).Assembly;
					foreach (FieldInfo f in t.GetFields(InstanceFields))
					{
						if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
						{
							continue;
						}
						if (holder || f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)
						{
							fields.Add(f);
						}
					}
				}
				FieldInfo[] result = fields.ToArray();
				s_fields[_type] = result;
				return result;
			}
		}

		// The engine's own bookkeeping, never copied: the copy is placed and woken by the engine itself.
		private static readonly HashSet<string> s_engineFields = new HashSet<string>
		{
			"m_gameObject", "m_awoken", "m_enableCalled", "m_started", "m_parent", "m_children", "m_destroyed", "m_name",
		};

		// Marks a value that Unity would not serialize: the copy keeps what its constructor gave it.
		private static readonly object s_skip = new object();

		internal static void CopyFields(object _from, object _to, Dictionary<object, object> _map)
		{
			foreach (FieldInfo field in FieldsOf(_from.GetType()))
			{
				bool holder = field.DeclaringType.Assembly == typeof(Object).Assembly;
				if (holder && s_engineFields.Contains(field.Name))
				{
					continue;
				}
				object value = CopyValue(field.GetValue(_from), holder, _map);
				if (!ReferenceEquals(value, s_skip))
				{
					field.SetValue(_to, value);
				}
			}
			if (_from is Object a && _to is Object b)
			{
				b.name = a.name;
			}
		}

		// Unity's copy: engine objects are shared (or re-pointed inside the copied hierarchy), lists, arrays and
		// [Serializable] classes are copied, strings and values kept; what it would not serialize is left alone
		// (the stand-ins' own holders keep the reference).
		private static object CopyValue(object _value, bool _holderField, Dictionary<object, object> _map)
		{
			switch (_value)
			{
				case null:
					return null;
				case Object obj:
					return _map.TryGetValue(obj, out object mapped) ? mapped : obj;
				case string _:
					return _value;
				case Delegate _:
					return _holderField ? _value : s_skip;
			}
			Type type = _value.GetType();
			if (type.IsPrimitive || type.IsEnum)
			{
				return _value;
			}
			if (type.IsArray)
			{
				Array source = (Array)_value;
				Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					object item = CopyValue(source.GetValue(i), _holderField, _map);
					copy.SetValue(ReferenceEquals(item, s_skip) ? null : item, i);
				}
				return copy;
			}
			// Lists of lists and arrays of arrays are copied here too, though Unity does not
			// serialize such nested collections, so its copy would not carry them.
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList source = (IList)_value;
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in source)
				{
					object element = CopyValue(item, _holderField, _map);
					copy.Add(ReferenceEquals(element, s_skip) ? null : element);
				}
				return copy;
			}
			bool system = type.Namespace != null && type.Namespace.StartsWith("System");
			// A struct of the game's own is copied field by field whether or not it is marked
			// [Serializable], while Unity serializes a custom struct only with that attribute.
			if (type.IsValueType)
			{
				if (system || type.Assembly == typeof(Object).Assembly)
				{
					return _value;
				}
				object boxed = RuntimeHelpers.GetUninitializedObject(type);
				CopyPlain(_value, boxed, _map);
				return boxed;
			}
			// Within one clone, a [Serializable] instance reached twice is copied once and shared,
			// a null field stays null, and there is no depth limit; Unity's serializer, short of
			// [SerializeReference], copies each reference apart, fills a null field of such a
			// class with a new instance and stops at a fixed nesting depth.
			if (!system && type.GetCustomAttribute<SerializableAttribute>() != null)
			{
				if (_map.TryGetValue(_value, out object done))
				{
					return done;
				}
				// Like Unity's serializer, a class without a parameterless constructor is made without running one.
				object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
				_map[_value] = copy;
				CopyPlain(_value, copy, _map);
				return copy;
			}
			return _holderField ? _value : s_skip;
		}

		private static void CopyPlain(object _from, object _to, Dictionary<object, object> _map)
		{
			foreach (FieldInfo field in FieldsOf(_from.GetType()))
			{
				object value = CopyValue(field.GetValue(_from), field.DeclaringType.Assembly == typeof(Object).Assembly, _map);
				if (!ReferenceEquals(value, s_skip))
				{
					field.SetValue(_to, value);
				}
			}
		}
	}
}
