// Stand-in helper behind Unity's Material and MaterialPropertyBlock (a sheet of named shader values), written from this project's calls.
using System.Collections.Generic;

namespace UnityEngine
{
	// Shader values by property id: numbers, colours and vectors, textures and arrays.
	internal sealed class ShaderPropertySheet
	{
		internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		internal readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
		internal readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
		internal readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
		internal readonly Dictionary<int, float[]> floatArrays = new Dictionary<int, float[]>();
		internal readonly Dictionary<int, Vector4[]> vectorArrays = new Dictionary<int, Vector4[]>();

		internal bool Has(int id)
			=> floats.ContainsKey(id) || colors.ContainsKey(id) || vectors.ContainsKey(id)
			|| textures.ContainsKey(id) || floatArrays.ContainsKey(id) || vectorArrays.ContainsKey(id);

		// Unity keeps one numeric slot per property: an int set is read back as a float and the other way round.
		internal void SetFloat(int id, float value) => floats[id] = value;
		internal void SetInt(int id, int value) => floats[id] = value;
		internal float GetFloat(int id) => floats.TryGetValue(id, out float f) ? f : 0f;
		internal int GetInt(int id) => (int)GetFloat(id);

		// Colours and vectors share a slot as well.
		internal void SetColor(int id, Color value) { colors[id] = value; vectors.Remove(id); }
		internal void SetVector(int id, Vector4 value) { vectors[id] = value; colors.Remove(id); }
		internal Color GetColor(int id) => colors.TryGetValue(id, out Color c) ? c : vectors.TryGetValue(id, out Vector4 v) ? (Color)v : new Color(0f, 0f, 0f, 0f);
		internal Vector4 GetVector(int id) => vectors.TryGetValue(id, out Vector4 v) ? v : colors.TryGetValue(id, out Color c) ? (Vector4)c : Vector4.zero;

		internal Texture GetTexture(int id) => textures.TryGetValue(id, out Texture t) ? t : null;

		internal void Clear()
		{
			floats.Clear(); colors.Clear(); vectors.Clear();
			textures.Clear(); floatArrays.Clear(); vectorArrays.Clear();
		}

		internal void CopyFrom(ShaderPropertySheet other)
		{
			Clear();
			foreach (var kv in other.floats) floats[kv.Key] = kv.Value;
			foreach (var kv in other.colors) colors[kv.Key] = kv.Value;
			foreach (var kv in other.vectors) vectors[kv.Key] = kv.Value;
			foreach (var kv in other.textures) textures[kv.Key] = kv.Value;
			foreach (var kv in other.floatArrays) floatArrays[kv.Key] = (float[])kv.Value.Clone();
			foreach (var kv in other.vectorArrays) vectorArrays[kv.Key] = (Vector4[])kv.Value.Clone();
		}
	}
}
