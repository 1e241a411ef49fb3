// Stand-in for Unity's Shader, written from this project's calls.
using System.Collections.Generic;

namespace UnityEngine
{
	// A shader known by its name, and the global shader values and keywords.
	public class Shader : Object
	{
		private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
		private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		private static readonly ShaderPropertySheet s_Globals = new ShaderPropertySheet();
		private static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();

		// For Engine.Reset: forgets the global values and keywords.
		internal static void Reset()
		{
			s_Globals.Clear();
			s_GlobalKeywords.Clear();
		}

		// There is no shader compiler: Find answers a shader of that name, the same one each time.
		public static Shader Find(string name)
		{
			if (name == null) return null;
			if (!s_Shaders.TryGetValue(name, out Shader shader) || shader == null)
			{
				// Any name gets a shader here; Unity's Find gives null for an unknown one.
				shader = new Shader();
				shader.name = name;
				s_Shaders[name] = shader;
			}
			return shader;
		}

		// One id per property name, the same for the whole run.
		internal static int PropertyToID(string name)
		{
			if (name == null) name = string.Empty;
			lock (s_PropertyIds)
			{
				if (!s_PropertyIds.TryGetValue(name, out int id))
				{
					id = s_PropertyIds.Count + 1;
					s_PropertyIds[name] = id;
				}
				return id;
			}
		}

		public static void SetGlobalFloat(string name, float value) => s_Globals.SetFloat(PropertyToID(name), value);
		public static float GetGlobalFloat(string name) => s_Globals.GetFloat(PropertyToID(name));

		public static void EnableKeyword(string keyword) => s_GlobalKeywords.Add(keyword);
		public static void DisableKeyword(string keyword) => s_GlobalKeywords.Remove(keyword);
	}
}
