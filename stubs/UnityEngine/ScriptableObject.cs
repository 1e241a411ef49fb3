// Stand-in for Unity's ScriptableObject (data objects made by CreateInstance, with Awake and OnEnable), written from this project's calls.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type _type)
		{
			ScriptableObject instance = Create(_type);
			Enliven(instance);
			return instance;
		}

		// Built without its messages, so that a loader can fill the fields before Awake and OnEnable.
		internal static ScriptableObject Create(Type _type)
		{
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(_type, true);
			Resources.InitSerializedDefaults(instance);
			Runtime.Register(instance);
			return instance;
		}

		internal static void Enliven(ScriptableObject _instance)
		{
			Messages.Call(_instance, "Awake");
			Messages.Call(_instance, "OnEnable");
		}
	}
}
