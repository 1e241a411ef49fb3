// Stand-in for Unity's Resources (assets read from the Resources folder beside the program: JSON for objects, text for TextAssets), written from this project's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
	public static class Resources
	{
		// What was read, by path: a second load of the same asset gives the same object, as in Unity.
		private static readonly Dictionary<string, List<Object>> s_loaded = new Dictionary<string, List<Object>>();

		// The folder read; beside the running program by default.
		internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

		public static T Load<T>(string _path) where T : Object => Load(_path, typeof(T)) as T;

		public static Object Load(string _path) => Load(_path, typeof(Object));

		// <path>.json gives an object of the asked type (or of the type its "$type" names), its fields filled by name;
		// a text file (<path>, <path>.txt, .json, .bytes) asked as TextAsset or untyped gives a TextAsset; else null.
		public static Object Load(string _path, Type _type)
		{
			if (string.IsNullOrEmpty(_path) || _type == null)
			{
				return null;
			}
			if (!s_loaded.TryGetValue(_path, out List<Object> cached))
			{
				cached = new List<Object>();
				s_loaded[_path] = cached;
			}
			cached.RemoveAll(o => !Object.IsAlive(o));
			Object known = cached.FirstOrDefault(o => _type.IsInstanceOfType(o));
			if (known != null)
			{
				return known;
			}
			GameObject knownPrefab = cached.OfType<GameObject>().FirstOrDefault();
			if (knownPrefab != null && typeof(Component).IsAssignableFrom(_type))
			{
				return knownPrefab.GetComponent(_type);
			}
			Object loaded = null;
			try
			{
				loaded = Read(_path, _type);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			if (loaded != null)
			{
				if (string.IsNullOrEmpty(loaded.name))
				{
					loaded.name = Path.GetFileName(_path);
				}
				cached.Add(loaded);
			}
			return loaded;
		}

		private static string Existing(string _path, params string[] _extensions)
		{
			foreach (string extension in _extensions)
			{
				string file = Path.Combine(Root, _path + extension);
				if (File.Exists(file))
				{
					return file;
				}
			}
			return null;
		}

		private static Object Read(string _path, Type _type)
		{
			string json = Existing(_path, ".json");
			if (json != null && _type != typeof(TextAsset))
			{
				using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(json), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
				{
					Type type = _type;
					if (document.RootElement.ValueKind == JsonValueKind.Object && document.RootElement.TryGetProperty("$type", out JsonElement named))
					{
						Type found = FindType(named.GetString());
						if (found != null && _type.IsAssignableFrom(found))
						{
							type = found;
						}
					}
					if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
					{
						GameObject prefab = CreatePrefab(document.RootElement);
						if (type != typeof(GameObject))
						{
							s_loaded[_path].Add(prefab);
						}
						return type == typeof(GameObject) ? prefab : prefab.GetComponent(type);
					}
					if (!type.IsAbstract && type != typeof(Object) && typeof(Object).IsAssignableFrom(type))
					{
						return CreateFrom(type, document.RootElement);
					}
				}
			}
			if (_type.IsAssignableFrom(typeof(TextAsset)))
			{
				string text = Existing(_path, "", ".txt", ".json", ".bytes", ".csv", ".xml");
				if (text != null)
				{
					return new TextAsset(File.ReadAllBytes(text));
				}
			}
			return null;
		}

		// An asset of the type, its serialized fields filled by name from the JSON (Animator's state behaviours are made so too).
		internal static Object CreateFrom(Type _type, JsonElement _json)
		{
			Object target;
			if (typeof(ScriptableObject).IsAssignableFrom(_type))
			{
				ScriptableObject so = ScriptableObject.Create(_type);
				Fill(so, _json);
				(so as ISerializationCallbackReceiver)?.OnAfterDeserialize();
				ScriptableObject.Enliven(so);
				target = so;
			}
			else
			{
				target = (Object)Activator.CreateInstance(_type, true);
				Fill(target, _json);
				(target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
			}
			if (_json.ValueKind == JsonValueKind.Object && _json.TryGetProperty("name", out JsonElement name) && name.ValueKind == JsonValueKind.String)
			{
				target.name = name.GetString();
			}
			return target;
		}

		// ---- prefabs ----

		// A prefab asset: { "name", "active", "components": [ { "$type", fields... } ], "children": [ the same, or { "name", "prefab" } ] }.
		// A field holding an object of the prefab names it "#" (the root) or "#Child/Grandchild", as Unity's references inside a prefab;
		// a field of any object (Object) gets the object itself.
		private static List<(object target, FieldInfo field, JsonElement value)> s_prefabReferences;

		private static GameObject CreatePrefab(JsonElement _json)
		{
			var outer = s_prefabReferences;
			s_prefabReferences = new List<(object, FieldInfo, JsonElement)>();
			try
			{
				GameObject root = Engine.CreatePrefab(_json.TryGetProperty("name", out JsonElement name) ? name.GetString() : "Prefab");
				FillPrefabObject(root, _json);
				foreach ((object target, FieldInfo field, JsonElement value) in s_prefabReferences)
				{
					field.SetValue(target, PrefabReference(root, value, field.FieldType));
				}
				return root;
			}
			finally
			{
				s_prefabReferences = outer;
			}
		}

		private static void FillPrefabObject(GameObject _object, JsonElement _json)
		{
			if (_json.TryGetProperty("components", out JsonElement components))
			{
				foreach (JsonElement json in components.EnumerateArray())
				{
					Type type = json.TryGetProperty("$type", out JsonElement typeName) ? FindType(typeName.GetString()) : null;
					if (type == null)
					{
						Debug.LogWarning("Resources: prefab " + _object.name + " names an unknown component: " + json);
						continue;
					}
					Component component = typeof(Transform).IsAssignableFrom(type) || type.GetCustomAttribute<DisallowMultipleComponent>(true) != null
						? _object.GetComponent(type) ?? _object.AddComponent(type) : _object.AddComponent(type);
					Fill(component, json);
				}
			}
			if (_json.TryGetProperty("children", out JsonElement children))
			{
				foreach (JsonElement json in children.EnumerateArray())
				{
					string name = json.TryGetProperty("name", out JsonElement named) ? named.GetString() : "Child";
					// A child that names a prefab ("prefab": its path) is a copy of it, as Unity's nested prefabs.
					GameObject child = json.TryGetProperty("prefab", out JsonElement nested)
						? Object.Instantiate(Load<GameObject>(nested.GetString()), _object.transform) : Engine.CreatePrefab(name, _object.transform);
					child.name = name;
					FillPrefabObject(child, json);
				}
			}
			if (_json.TryGetProperty("active", out JsonElement active) && active.ValueKind == JsonValueKind.False)
			{
				_object.SetActive(false);
			}
		}

		private static bool IsPrefabReference(JsonElement _json) => _json.ValueKind == JsonValueKind.String && _json.GetString().StartsWith("#");

		private static object PrefabReference(GameObject _root, JsonElement _json, Type _type)
		{
			if (_json.ValueKind == JsonValueKind.Array)
			{
				Type element = _type.IsArray ? _type.GetElementType() : _type.GetGenericArguments()[0];
				IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
				foreach (JsonElement item in _json.EnumerateArray())
				{
					items.Add(PrefabReference(_root, item, element));
				}
				if (!_type.IsArray)
				{
					return items;
				}
				Array array = Array.CreateInstance(element, items.Count);
				items.CopyTo(array, 0);
				return array;
			}
			Transform found = _root.transform;
			foreach (string part in _json.GetString().Substring(1).Split('/', StringSplitOptions.RemoveEmptyEntries))
			{
				found = found?.Find(part);
			}
			if (found is null)
			{
				Debug.LogWarning("Resources: prefab " + _root.name + " has no object " + _json.GetString());
				return null;
			}
			return _type == typeof(GameObject) || _type == typeof(Object) ? found.gameObject : (object)found.GetComponent(_type);
		}

		// By full name, else by class name (PlayMaker's graphs and Animator's controllers name their classes so too).
		internal static Type FindType(string _name)
		{
			if (string.IsNullOrEmpty(_name))
			{
				return null;
			}
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(_name, false);
				if (type != null)
				{
					return type;
				}
			}
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types.Where(t => t != null).ToArray();
				}
				Type type = types.FirstOrDefault(t => t.Name == _name);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}

		// ---- filling fields by name ----

		private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// The fields Unity serializes: public or [SerializeField], not [NonSerialized], down to the engine's base types;
		// the stand-ins' own value types keep all their fields.
		private static IEnumerable<FieldInfo> SerializedFields(Type _type)
		{
			for (Type t = _type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
			{
				bool holder = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(InstanceFields))
				{
					if (f.IsLiteral || f.IsInitOnly && !holder || f.IsDefined(typeof(NonSerializedAttribute), false))
					{
						continue;
					}
					if (holder || f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)
					{
						yield return f;
					}
				}
			}
		}

		// What Unity's serializer gives a new component or asset: a serialized string, array, list or [Serializable]
		// class of the game that its constructor left null starts empty (Unity keeps no null there).
		internal static void InitSerializedDefaults(object _target, int _depth = 0)
		{
			if (_depth > 7)
			{
				return;
			}
			foreach (FieldInfo field in SerializedFields(_target.GetType()))
			{
				Type type = field.FieldType;
				if (field.DeclaringType.Assembly == typeof(Object).Assembly || type.IsValueType || field.GetValue(_target) != null)
				{
					continue;
				}
				object value = null;
				if (type == typeof(string))
				{
					value = "";
				}
				else if (type.IsArray && type.GetArrayRank() == 1)
				{
					value = Array.CreateInstance(type.GetElementType(), 0);
				}
				else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				{
					value = Activator.CreateInstance(type);
				}
				else if (!type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && type.GetCustomAttribute<SerializableAttribute>() != null
					&& (type.Namespace == null || !type.Namespace.StartsWith("System"))
					&& type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				{
					value = Activator.CreateInstance(type, true);
					InitSerializedDefaults(value, _depth + 1);
				}
				if (value != null)
				{
					field.SetValue(_target, value);
				}
			}
		}

		private static void Fill(object _target, JsonElement _json)
		{
			if (_json.ValueKind != JsonValueKind.Object)
			{
				return;
			}
			foreach (FieldInfo field in SerializedFields(_target.GetType()))
			{
				if (!TryGetProperty(_json, field, out JsonElement value))
				{
					continue;
				}
				if (s_prefabReferences != null && (IsPrefabReference(value)
					|| value.ValueKind == JsonValueKind.Array && value.GetArrayLength() > 0 && value.EnumerateArray().All(IsPrefabReference)))
				{
					s_prefabReferences.Add((_target, field, value));
					continue;
				}
				try
				{
					field.SetValue(_target, Convert(value, field.FieldType, field.GetValue(_target)));
				}
				catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException || e is ArgumentException)
				{
					Debug.LogWarning("Resources: field " + field.DeclaringType.Name + "." + field.Name + " could not be read: " + e.Message);
				}
			}
		}

		private static bool TryGetProperty(JsonElement _json, FieldInfo _field, out JsonElement _value)
		{
			if (_json.TryGetProperty(_field.Name, out _value))
			{
				return true;
			}
			foreach (FormerlySerializedAsAttribute former in _field.GetCustomAttributes<FormerlySerializedAsAttribute>())
			{
				if (_json.TryGetProperty(former.oldName, out _value))
				{
					return true;
				}
			}
			return false;
		}

		private static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
		{
			IncludeFields = true,
			Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() },
			NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString,
		};

		// A value for a field: engine objects are named by their Resources path, lists, arrays and
		// [Serializable] classes are filled field by field, the rest goes through System.Text.Json.
		private static object Convert(JsonElement _json, Type _type, object _current)
		{
			if (_json.ValueKind == JsonValueKind.Null)
			{
				return _type.IsValueType ? Activator.CreateInstance(_type) : null;
			}
			if (typeof(Object).IsAssignableFrom(_type))
			{
				return _json.ValueKind == JsonValueKind.String ? Load(_json.GetString(), _type) : null;
			}
			if (_type.IsArray && _json.ValueKind == JsonValueKind.Array)
			{
				Type element = _type.GetElementType();
				object[] items = _json.EnumerateArray().Select(e => Convert(e, element, null)).ToArray();
				Array array = Array.CreateInstance(element, items.Length);
				for (int i = 0; i < items.Length; i++)
				{
					array.SetValue(items[i], i);
				}
				return array;
			}
			if (_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(List<>) && _json.ValueKind == JsonValueKind.Array)
			{
				Type element = _type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(_type);
				foreach (JsonElement item in _json.EnumerateArray())
				{
					list.Add(Convert(item, element, null));
				}
				return list;
			}
			bool plainData = _json.ValueKind == JsonValueKind.Object && !_type.IsPrimitive && _type != typeof(string)
				&& (_type.Namespace == null || !_type.Namespace.StartsWith("System"))
				&& (_type.IsValueType || _type.GetCustomAttribute<SerializableAttribute>() != null);
			if (plainData)
			{
				// Like Unity's serializer, a class without a parameterless constructor is made without running one.
				object target = _current ?? (_type.IsValueType
					? Activator.CreateInstance(_type)
					: _type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
						? Activator.CreateInstance(_type, true)
						: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(_type));
				Fill(target, _json);
				(target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
				return target;
			}
			return _json.Deserialize(_type, s_options);
		}
	}
}
