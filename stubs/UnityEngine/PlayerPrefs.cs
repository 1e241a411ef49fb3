// Stand-in for Unity's PlayerPrefs (kept in memory, written by Save and when the game quits to PlayerPrefs.json under Application.persistentDataPath), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private const string FileName = "PlayerPrefs.json";

		// Each value is kept with its kind: "i" int, "f" float, "s" string.
		private sealed class Entry
		{
			public string Kind { get; set; }
			public string Value { get; set; }
		}

		private static Dictionary<string, Entry> s_entries;

		private static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

		private static Dictionary<string, Entry> Entries
		{
			get
			{
				if (s_entries == null)
				{
					s_entries = new Dictionary<string, Entry>();
					try
					{
						if (File.Exists(FilePath))
						{
							// Unity keeps prefs in the platform's own store, such as the registry
							// on Windows; this stub reads them all from one JSON file on first
							// use, and a file that fails to parse is only logged, leaving the
							// prefs empty.
							s_entries = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(FilePath)) ?? s_entries;
						}
					}
					catch (Exception e)
					{
						Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message);
					}
				}
				return s_entries;
			}
		}

		private static void Set(string _key, string _kind, string _value) => Entries[_key] = new Entry { Kind = _kind, Value = _value };

		private static Entry Get(string _key, string _kind) => Entries.TryGetValue(_key, out Entry e) && e.Kind == _kind ? e : null;

		public static void SetInt(string _key, int _value) => Set(_key, "i", _value.ToString(CultureInfo.InvariantCulture));

		public static void SetFloat(string _key, float _value) => Set(_key, "f", _value.ToString("R", CultureInfo.InvariantCulture));

		public static void SetString(string _key, string _value) => Set(_key, "s", _value ?? "");

		public static int GetInt(string _key, int _defaultValue)
		{
			Entry e = Get(_key, "i");
			return e != null ? int.Parse(e.Value, CultureInfo.InvariantCulture) : _defaultValue;
		}

		public static float GetFloat(string _key, float _defaultValue)
		{
			Entry e = Get(_key, "f");
			return e != null ? float.Parse(e.Value, CultureInfo.InvariantCulture) : _defaultValue;
		}

		public static string GetString(string _key) => GetString(_key, "");

		public static string GetString(string _key, string _defaultValue)
		{
			Entry e = Get(_key, "s");
			return e != null ? e.Value : _defaultValue;
		}

		public static bool HasKey(string _key) => Entries.ContainsKey(_key);

		public static void DeleteKey(string _key) => Entries.Remove(_key);

		public static void Save()
		{
			try
			{
				File.WriteAllText(FilePath, JsonSerializer.Serialize(Entries));
			}
			catch (Exception e)
			{
				Debug.LogWarning("PlayerPrefs: could not write " + FilePath + ": " + e.Message);
			}
		}

		// Forgets what is in memory; the next read loads the saved file again.
		internal static void Reload()
		{
			s_entries = null;
		}
	}
}
