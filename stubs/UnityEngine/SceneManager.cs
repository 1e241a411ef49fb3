// Stand-in for Unity's SceneManagement (named scenes of root objects, loaded by a builder the host registers), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1,
	}

	// What a scene holds: its name and its root objects in order.
	internal sealed class SceneData
	{
		private static int s_nextHandle = 1;

		internal readonly string m_name;
		internal readonly int m_handle = s_nextHandle++;
		internal readonly List<GameObject> m_roots = new List<GameObject>();
		internal bool m_loaded = true;

		internal SceneData(string _name)
		{
			m_name = _name;
		}
	}

	public struct Scene : IEquatable<Scene>
	{
		private readonly SceneData m_data;

		internal Scene(SceneData _data)
		{
			m_data = _data;
		}

		public string name => m_data?.m_name;

		internal int handle => m_data?.m_handle ?? 0;

		public bool isLoaded => m_data != null && m_data.m_loaded;

		public bool IsValid() => m_data != null;

		public GameObject[] GetRootGameObjects() => m_data?.m_roots.Where(g => !g.m_destroyed).ToArray() ?? Array.Empty<GameObject>();

		public bool Equals(Scene _other) => ReferenceEquals(m_data, _other.m_data);

		public override bool Equals(object _other) => _other is Scene s && Equals(s);

		public override int GetHashCode() => handle;

		public static bool operator ==(Scene _a, Scene _b) => _a.Equals(_b);

		public static bool operator !=(Scene _a, Scene _b) => !_a.Equals(_b);
	}

	public static class SceneManager
	{
		private const string FirstSceneName = "Root";

		private static readonly List<SceneData> s_loaded = new List<SceneData>();
		private static SceneData s_active;
		private static SceneData s_dontDestroyOnLoad;

		public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

		internal static SceneData ActiveSceneData
		{
			get
			{
				// Before any scene is loaded, the active scene is an empty one named "Root", made
				// on first use. Unity starts in the first scene of its build list.
				if (s_active == null)
				{
					s_active = new SceneData(FirstSceneName);
					s_loaded.Add(s_active);
				}
				return s_active;
			}
		}

		internal static SceneData DontDestroyOnLoadScene => s_dontDestroyOnLoad ??= new SceneData("DontDestroyOnLoad");

		public static Scene GetActiveScene() => new Scene(ActiveSceneData);

		public static Scene GetSceneByName(string _name)
		{
			_ = ActiveSceneData;
			return new Scene(s_loaded.FirstOrDefault(s => s.m_name == _name));
		}

		// Unity loads the scene at the next frame; so does this.
		public static void LoadScene(string _sceneName) => LoadScene(_sceneName, LoadSceneMode.Single);

		public static void LoadScene(string _sceneName, LoadSceneMode _mode) => LoadSceneAsync(_sceneName, _mode);

		public static AsyncOperation LoadSceneAsync(string _sceneName) => LoadSceneAsync(_sceneName, LoadSceneMode.Single);

		public static AsyncOperation LoadSceneAsync(string _sceneName, LoadSceneMode _mode)
		{
			AsyncOperation operation = new AsyncOperation();
			operation.m_finish = () => LoadNow(_sceneName, _mode);
			Runtime.AddOperation(operation);
			return operation;
		}

		// Unloads the loaded scene of that name, its objects destroyed, when the operation runs (at the next frame).
		public static AsyncOperation UnloadSceneAsync(string _sceneName)
		{
			AsyncOperation operation = new AsyncOperation();
			operation.m_finish = () =>
			{
				// Unity refuses to unload the last loaded scene. This unloads it, which leaves no
				// active scene until ActiveSceneData makes a new "Root".
				SceneData data = s_loaded.FirstOrDefault(s => s.m_name == _sceneName);
				if (data != null)
				{
					Unload(data);
				}
			};
			Runtime.AddOperation(operation);
			return operation;
		}

		// Builds the scene: an empty named scene, filled by the builder registered for its name on Engine.SceneBuilders.
		private static void LoadNow(string _sceneName, LoadSceneMode _mode)
		{
			_ = ActiveSceneData;
			if (_mode == LoadSceneMode.Single)
			{
				foreach (SceneData old in s_loaded.ToArray())
				{
					Unload(old);
				}
			}
			SceneData data = new SceneData(_sceneName);
			s_loaded.Add(data);
			SceneData previousActive = s_active;
			if (_mode == LoadSceneMode.Single || previousActive == null)
			{
				s_active = data;
			}
			if (Engine.SceneBuilders.TryGetValue(_sceneName, out Action<Scene> builder))
			{
				// Objects the builder creates belong to the new scene.
				SceneData keep = s_active;
				s_active = data;
				try
				{
					builder(new Scene(data));
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				finally
				{
					s_active = keep;
				}
			}
			else
			{
				// A name with no builder still gives a loaded, empty scene and raises sceneLoaded.
				// Unity logs an error for a scene missing from the build and loads nothing.
				Debug.LogWarning("Scene '" + _sceneName + "' has no builder registered: it is loaded empty.");
			}
			sceneLoaded?.Invoke(new Scene(data), _mode);
		}

		private static void Unload(SceneData _data)
		{
			foreach (GameObject root in _data.m_roots.ToArray())
			{
				Runtime.DestroyNow(root);
			}
			_data.m_loaded = false;
			s_loaded.Remove(_data);
			if (s_active == _data)
			{
				s_active = s_loaded.FirstOrDefault();
			}
		}

		internal static void Reset()
		{
			s_loaded.Clear();
			s_active = null;
			s_dontDestroyOnLoad = null;
		}
	}
}
