// Stand-in for Unity's MaterialPropertyBlock, written from this project's calls.
namespace UnityEngine
{
	// Values a renderer draws with on top of its material's.
	public sealed class MaterialPropertyBlock
	{
		internal readonly ShaderPropertySheet properties = new ShaderPropertySheet();

		public void SetFloat(string name, float value) => properties.SetFloat(Shader.PropertyToID(name), value);
		public float GetFloat(string name) => properties.GetFloat(Shader.PropertyToID(name));

		public void SetColor(string name, Color value) => properties.SetColor(Shader.PropertyToID(name), value);
		public void SetColor(int nameID, Color value) => properties.SetColor(nameID, value);
		public Color GetColor(string name) => properties.GetColor(Shader.PropertyToID(name));

		public void SetVector(string name, Vector4 value) => properties.SetVector(Shader.PropertyToID(name), value);
		public Vector4 GetVector(string name) => properties.GetVector(Shader.PropertyToID(name));

		public void SetTexture(string name, Texture value) => properties.textures[Shader.PropertyToID(name)] = value;
		public Texture GetTexture(string name) => properties.GetTexture(Shader.PropertyToID(name));

		/// <summary>
		/// A later array of another length replaces this one here; Unity keeps the first length set
		/// and warns.
		/// </summary>
		public void SetFloatArray(string name, float[] values) => properties.floatArrays[Shader.PropertyToID(name)] = (float[])values.Clone();
		public void SetVectorArray(string name, Vector4[] values) => properties.vectorArrays[Shader.PropertyToID(name)] = (Vector4[])values.Clone();
	}
}
