// Stand-in for Unity's Material, written from this project's calls.
using System.Collections.Generic;

namespace UnityEngine
{
	// A shader and the values set for it: what is set is what is read back.
	public class Material : Object
	{
		private static readonly int s_ColorId = Shader.PropertyToID("_Color");
		private static readonly int s_MainTexId = Shader.PropertyToID("_MainTex");

		internal readonly ShaderPropertySheet properties = new ShaderPropertySheet();
		private readonly HashSet<string> m_Keywords = new HashSet<string>();
		private int m_RenderQueue = -1;
		private readonly Dictionary<int, Vector2> m_TextureScales = new Dictionary<int, Vector2>();
		private readonly Dictionary<int, Vector2> m_TextureOffsets = new Dictionary<int, Vector2>();

		public Material(Shader shader)
		{
			this.shader = shader;
			name = string.Empty;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			properties.CopyFrom(source.properties);
			foreach (string k in source.m_Keywords) m_Keywords.Add(k);
			m_RenderQueue = source.m_RenderQueue;
			foreach (var kv in source.m_TextureScales) m_TextureScales[kv.Key] = kv.Value;
			foreach (var kv in source.m_TextureOffsets) m_TextureOffsets[kv.Key] = kv.Value;
		}

		public Shader shader { get; set; }

		public int renderQueue { get => m_RenderQueue; set => m_RenderQueue = value; }

		public Color color { get => GetColor(s_ColorId); set => SetColor(s_ColorId, value); }
		public Texture mainTexture { get => GetTexture(s_MainTexId); set => SetTexture(s_MainTexId, value); }

		public string[] shaderKeywords
		{
			get { string[] a = new string[m_Keywords.Count]; m_Keywords.CopyTo(a); return a; }
			set { m_Keywords.Clear(); if (value != null) foreach (string k in value) m_Keywords.Add(k); }
		}

		public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
		public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
		public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);

		// With no shader source to read, a material has the properties that were given a value.
		public bool HasProperty(string name) => properties.Has(Shader.PropertyToID(name));
		public bool HasProperty(int nameID) => properties.Has(nameID);

		public void SetFloat(string name, float value) => properties.SetFloat(Shader.PropertyToID(name), value);
		public void SetFloat(int nameID, float value) => properties.SetFloat(nameID, value);
		public float GetFloat(string name) => properties.GetFloat(Shader.PropertyToID(name));
		public float GetFloat(int nameID) => properties.GetFloat(nameID);

		public void SetInt(string name, int value) => properties.SetInt(Shader.PropertyToID(name), value);
		public void SetInt(int nameID, int value) => properties.SetInt(nameID, value);
		public int GetInt(string name) => properties.GetInt(Shader.PropertyToID(name));
		public int GetInt(int nameID) => properties.GetInt(nameID);

		public void SetColor(string name, Color value) => properties.SetColor(Shader.PropertyToID(name), value);
		public void SetColor(int nameID, Color value) => properties.SetColor(nameID, value);
		public Color GetColor(string name) => properties.GetColor(Shader.PropertyToID(name));
		public Color GetColor(int nameID) => properties.GetColor(nameID);

		public void SetVector(string name, Vector4 value) => properties.SetVector(Shader.PropertyToID(name), value);
		public void SetVector(int nameID, Vector4 value) => properties.SetVector(nameID, value);
		public Vector4 GetVector(string name) => properties.GetVector(Shader.PropertyToID(name));
		public Vector4 GetVector(int nameID) => properties.GetVector(nameID);

		public void SetTexture(string name, Texture value) => properties.textures[Shader.PropertyToID(name)] = value;
		public void SetTexture(int nameID, Texture value) => properties.textures[nameID] = value;
		public Texture GetTexture(string name) => properties.GetTexture(Shader.PropertyToID(name));
		public Texture GetTexture(int nameID) => properties.GetTexture(nameID);

		// Tiling and offset of a texture property: (1, 1) and (0, 0) until set.
		public void SetTextureScale(string name, Vector2 value) => m_TextureScales[Shader.PropertyToID(name)] = value;
		public Vector2 GetTextureScale(string name) => m_TextureScales.TryGetValue(Shader.PropertyToID(name), out Vector2 v) ? v : Vector2.one;
		public void SetTextureOffset(string name, Vector2 value) => m_TextureOffsets[Shader.PropertyToID(name)] = value;
		public Vector2 GetTextureOffset(string name) => m_TextureOffsets.TryGetValue(Shader.PropertyToID(name), out Vector2 v) ? v : Vector2.zero;

		public void SetMatrix(string name, Matrix4x4 value) => properties.matrices[Shader.PropertyToID(name)] = value;
		public Matrix4x4 GetMatrix(string name) => properties.GetMatrix(Shader.PropertyToID(name));

		public void SetFloatArray(string name, float[] values) => properties.floatArrays[Shader.PropertyToID(name)] = (float[])values.Clone();
		public void SetVectorArray(string name, Vector4[] values) => properties.vectorArrays[Shader.PropertyToID(name)] = (Vector4[])values.Clone();

		public void CopyPropertiesFromMaterial(Material mat)
		{
			properties.CopyFrom(mat.properties);
			m_TextureScales.Clear();
			m_TextureOffsets.Clear();
			foreach (var kv in mat.m_TextureScales) m_TextureScales[kv.Key] = kv.Value;
			foreach (var kv in mat.m_TextureOffsets) m_TextureOffsets[kv.Key] = kv.Value;
			m_Keywords.Clear();
			foreach (string k in mat.m_Keywords) m_Keywords.Add(k);
		}
	}
}
