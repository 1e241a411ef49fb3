// Stand-in for Unity's Material, written from this project's calls.
using System.Collections.Generic;

namespace UnityEngine
{
	// A shader and the values set for it: what is set is what is read back.
	public class Material : Object
	{
		internal readonly ShaderPropertySheet properties = new ShaderPropertySheet();
		private readonly HashSet<string> m_Keywords = new HashSet<string>();

		public Material(Shader shader)
		{
			this.shader = shader;
			name = string.Empty;
		}

		// A material asset of the game's data, made by the Resources stand-in before its values are filled.
		private Material() : this((Shader)null)
		{
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}

		public Shader shader { get; set; }

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

		public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
		public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);

		public void SetFloat(string name, float value) => properties.SetFloat(Shader.PropertyToID(name), value);
		public float GetFloat(string name) => properties.GetFloat(Shader.PropertyToID(name));

		public void SetInt(string name, int value) => properties.SetInt(Shader.PropertyToID(name), value);
		public int GetInt(string name) => properties.GetInt(Shader.PropertyToID(name));

		public void SetColor(string name, Color value) => properties.SetColor(Shader.PropertyToID(name), value);
		public void SetColor(int nameID, Color value) => properties.SetColor(nameID, value);
		public Color GetColor(string name) => properties.GetColor(Shader.PropertyToID(name));

		// A texture's tiling and offset live in the vector "<texture>_ST" (scale in xy, offset in zw), (1, 1, 0, 0) until set.
		public void SetVector(string name, Vector4 value) => properties.SetVector(Shader.PropertyToID(name), value);
		public Vector4 GetVector(string name)
		{
			int id = Shader.PropertyToID(name);
			if (!properties.Has(id) && name.EndsWith("_ST")) return new Vector4(1f, 1f, 0f, 0f);
			return properties.GetVector(id);
		}

		public Vector2 GetTextureScale(string name)
		{
			Vector4 st = GetVector(name + "_ST");
			return new Vector2(st.x, st.y);
		}

		public Vector2 GetTextureOffset(string name)
		{
			Vector4 st = GetVector(name + "_ST");
			return new Vector2(st.z, st.w);
		}

		public void SetTexture(string name, Texture value) => properties.textures[Shader.PropertyToID(name)] = value;
		public Texture GetTexture(string name) => properties.GetTexture(Shader.PropertyToID(name));

		public void CopyPropertiesFromMaterial(Material mat)
		{
			properties.CopyFrom(mat.properties);
			m_Keywords.Clear();
			foreach (string k in mat.m_Keywords) m_Keywords.Add(k);
		}
	}
}
