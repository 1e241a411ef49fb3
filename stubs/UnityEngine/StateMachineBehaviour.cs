// Stand-in for Unity's StateMachineBehaviour, written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	// A script on an Animator state, told when the state is entered, updated and left.
	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }

		private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		private static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

		// One behaviour as a controller's state holds it: {"$type": "<class name>", "<serialized field>": value...};
		// a field holding an asset names its Resources path. Null (and an error logged) for an unknown class.
		internal static StateMachineBehaviour Create(JsonElement _json)
		{
			string typeName = _json.ValueKind == JsonValueKind.Object && _json.TryGetProperty("$type", out JsonElement named) ? named.GetString() : null;
			Type type = FindType(typeName);
			if (type == null)
			{
				Debug.LogError("StateMachineBehaviour: no class named " + typeName);
				return null;
			}
			ScriptableObject behaviour = Create(type);
			const BindingFlags fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != typeof(StateMachineBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(fields).Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
				{
					if (_json.TryGetProperty(field.Name, out JsonElement value))
					{
						field.SetValue(behaviour, typeof(Object).IsAssignableFrom(field.FieldType)
							? Resources.Load(value.GetString(), field.FieldType)
							: value.Deserialize(field.FieldType, s_Options));
					}
				}
			}
			Enliven(behaviour);
			return (StateMachineBehaviour)behaviour;
		}

		// By full name, else by class name, among the classes of StateMachineBehaviour.
		private static Type FindType(string _name)
		{
			if (string.IsNullOrEmpty(_name))
			{
				return null;
			}
			lock (s_Types)
			{
				if (!s_Types.TryGetValue(_name, out Type found))
				{
					Type[] all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)
						.Where(t => !t.IsAbstract && typeof(StateMachineBehaviour).IsAssignableFrom(t)).ToArray();
					found = all.FirstOrDefault(t => t.FullName == _name) ?? all.FirstOrDefault(t => t.Name == _name);
					s_Types[_name] = found;
				}
				return found;
			}
		}

		private static Type[] SafeTypes(Assembly _assembly)
		{
			try
			{
				return _assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null).ToArray();
			}
		}
	}
}
