// Stand-in for Unity's Shader, written from this project's calls.
using System.Collections.Generic;

namespace UnityEngine
{
	// A shader known by its name, the ids of property names, and the global shader values and keywords.
	public class Shader : Object
	{
		private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
		private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		private static readonly ShaderPropertySheet s_Globals = new ShaderPropertySheet();
		private static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();

		// There is no shader compiler: Find answers a shader of that name, the same one each time.
		public static Shader Find(string name)
		{
			if (name == null) return null;
			if (!s_Shaders.TryGetValue(name, out Shader shader) || shader == null)
			{
				shader = new Shader();
				shader.name = name;
				s_Shaders[name] = shader;
			}
			return shader;
		}

		public int maximumLOD { get; set; }
		public bool isSupported => true;

		// One id per name, the same for the whole run.
		public static int PropertyToID(string name)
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
		public static void SetGlobalFloat(int nameID, float value) => s_Globals.SetFloat(nameID, value);
		public static float GetGlobalFloat(string name) => s_Globals.GetFloat(PropertyToID(name));
		public static float GetGlobalFloat(int nameID) => s_Globals.GetFloat(nameID);
		public static void SetGlobalInt(string name, int value) => s_Globals.SetInt(PropertyToID(name), value);
		public static int GetGlobalInt(string name) => s_Globals.GetInt(PropertyToID(name));
		public static void SetGlobalColor(string name, Color value) => s_Globals.SetColor(PropertyToID(name), value);
		public static Color GetGlobalColor(string name) => s_Globals.GetColor(PropertyToID(name));
		public static void SetGlobalVector(string name, Vector4 value) => s_Globals.SetVector(PropertyToID(name), value);
		public static Vector4 GetGlobalVector(string name) => s_Globals.GetVector(PropertyToID(name));
		public static void SetGlobalTexture(string name, Texture value) => s_Globals.textures[PropertyToID(name)] = value;
		public static Texture GetGlobalTexture(string name) => s_Globals.GetTexture(PropertyToID(name));
		public static void SetGlobalVectorArray(string name, Vector4[] values) => s_Globals.vectorArrays[PropertyToID(name)] = (Vector4[])values.Clone();
		public static void SetGlobalFloatArray(string name, float[] values) => s_Globals.floatArrays[PropertyToID(name)] = (float[])values.Clone();

		public static void EnableKeyword(string keyword) => s_GlobalKeywords.Add(keyword);
		public static void DisableKeyword(string keyword) => s_GlobalKeywords.Remove(keyword);
		public static bool IsKeywordEnabled(string keyword) => s_GlobalKeywords.Contains(keyword);
	}
}
