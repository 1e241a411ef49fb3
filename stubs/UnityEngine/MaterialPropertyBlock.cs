// Stand-in for Unity's MaterialPropertyBlock, written from this project's calls.
namespace UnityEngine
{
	// Values a renderer draws with on top of its material's.
	public sealed class MaterialPropertyBlock
	{
		internal readonly ShaderPropertySheet properties = new ShaderPropertySheet();

		public bool isEmpty => properties.IsEmpty;

		public void Clear() => properties.Clear();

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

		public void SetFloatArray(string name, float[] values) => properties.floatArrays[Shader.PropertyToID(name)] = (float[])values.Clone();
		public void SetFloatArray(int nameID, float[] values) => properties.floatArrays[nameID] = (float[])values.Clone();
		public float[] GetFloatArray(string name) => properties.floatArrays.TryGetValue(Shader.PropertyToID(name), out float[] a) ? (float[])a.Clone() : null;

		public void SetVectorArray(string name, Vector4[] values) => properties.vectorArrays[Shader.PropertyToID(name)] = (Vector4[])values.Clone();
		public void SetVectorArray(int nameID, Vector4[] values) => properties.vectorArrays[nameID] = (Vector4[])values.Clone();
		public Vector4[] GetVectorArray(string name) => properties.vectorArrays.TryGetValue(Shader.PropertyToID(name), out Vector4[] a) ? (Vector4[])a.Clone() : null;
	}
}
