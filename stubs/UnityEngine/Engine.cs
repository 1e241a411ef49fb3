// Stand-in-only engine (not part of Unity): starts the runtime and steps frames for the host and the tests, written for this project.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		private static readonly HashSet<Assembly> s_started = new HashSet<Assembly>();

		// The scenes' contents: SceneManager.LoadScene(name) builds an empty scene named so, then calls the builder
		// registered here under that name (Unity reads the scene from its build; here the host or a test fills it).
		public static readonly Dictionary<string, Action<Scene>> SceneBuilders = new Dictionary<string, Action<Scene>>();

		// Raised once per frame after Update and the coroutines, before LateUpdate (tweens advance here).
		public static event Action Ticking;

		// Runs the [RuntimeInitializeOnLoadMethod] hooks of the given assemblies, once per assembly for the process:
		// the before-scene kinds first, then the AfterSceneLoad ones.
		public static void Start(params Assembly[] assemblies)
		{
			MethodInfo[] hooks = (assemblies ?? Array.Empty<Assembly>())
				.Where(a => a != null && s_started.Add(a))
				.SelectMany(a => SafeTypes(a))
				.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null && m.GetParameters().Length == 0)
				.ToArray();
			foreach (MethodInfo hook in hooks.Where(h => h.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType != RuntimeInitializeLoadType.AfterSceneLoad))
			{
				Messages.Invoke(null, hook, null);
			}
			foreach (MethodInfo hook in hooks.Where(h => h.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == RuntimeInitializeLoadType.AfterSceneLoad))
			{
				Messages.Invoke(null, hook, null);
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

		// A prefab, as Unity keeps them among its assets: in no scene, never active in the hierarchy (so its behaviours
		// get no Awake, Start or Update and Find does not see them), ready for Object.Instantiate, whose copy lives.
		// With a parent (a prefab's own object), the object is placed under it before its components are added.
		public static GameObject CreatePrefab(string name, params Type[] components) => new GameObject(name, true, null, components);

		public static GameObject CreatePrefab(string name, Transform parent, params Type[] components) => new GameObject(name, false, parent, components);

		// What Unity's inspector does: sets a serialized field (public or [SerializeField], private ones of base
		// classes too) by name, so that the host and the tests can wire objects before they wake.
		public static void SetSerialized(object target, string fieldName, object value)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo field = t.GetField(fieldName, flags);
				if (field != null)
				{
					field.SetValue(target, value);
					return;
				}
			}
			throw new MissingFieldException(target.GetType().Name, fieldName);
		}

		// One frame: Start of new behaviours, Update, Invoke and coroutines, Ticking, LateUpdate,
		// end-of-frame coroutines, then the deferred Destroy calls.
		public static void Step(float deltaTime = 1f / 60f)
		{
			Runtime.Frame(deltaTime, Ticking);
		}

		public static void Run(int frames, float deltaTime = 1f / 60f)
		{
			for (int i = 0; i < frames; i++)
			{
				Step(deltaTime);
			}
		}

		// For tests: destroys every object, drops the running tweens and resets Time, Input, the scenes, PlayerPrefs' memory and the quit request (the hooks stay run).
		public static void Reset()
		{
			Runtime.Reset();
			SceneManager.Reset();
			Time.Reset();
			Input.Reset();
			PlayerPrefs.Reload();
			Application.Reset();
			Shader.Reset();
			RenderTexture.Reset();
			RenderSettings.Reset();
			Gizmos.Reset();
			DG.Tweening.TweenManager.Reset();
		}
	}
}
