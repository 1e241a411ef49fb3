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
		public static void Start(params Assembly[] _assemblies)
		{
			MethodInfo[] hooks = (_assemblies ?? Array.Empty<Assembly>())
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

		// One frame: Start of new behaviours, Update, Invoke and coroutines, Ticking, LateUpdate,
		// end-of-frame coroutines, then the deferred Destroy calls.
		public static void Step(float _deltaTime = 1f / 60f)
		{
			Runtime.Frame(_deltaTime, Ticking);
		}

		public static void Run(int _frames, float _deltaTime = 1f / 60f)
		{
			for (int i = 0; i < _frames; i++)
			{
				Step(_deltaTime);
			}
		}

		// For tests: destroys every object and resets Time, Input, the scenes and PlayerPrefs' memory (the hooks stay run).
		public static void Reset()
		{
			Runtime.Reset();
			SceneManager.Reset();
			Time.Reset();
			Input.Reset();
			PlayerPrefs.Reload();
		}
	}
}
