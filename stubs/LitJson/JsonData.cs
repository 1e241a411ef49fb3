// Stand-in for LitJson's JsonData (a JSON value: object, array, string, number or boolean), written from this project's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace LitJson
{
	public class JsonData : IJsonWrapper, IEnumerable, IEquatable<JsonData>
	{
		private JsonType type;
		private bool boolValue;
		private int intValue;
		private long longValue;
		private double doubleValue;
		private string stringValue;
		private List<JsonData> array;
		// Objects keep their properties in the order they were set.
		private List<string> keys;
		private Dictionary<string, JsonData> properties;

		public JsonData()
		{
		}

		public JsonData(bool boolean)
		{
			type = JsonType.Boolean;
			boolValue = boolean;
		}

		public JsonData(int number)
		{
			type = JsonType.Int;
			intValue = number;
		}

		public JsonData(long number)
		{
			type = JsonType.Long;
			longValue = number;
		}

		public JsonData(double number)
		{
			type = JsonType.Double;
			doubleValue = number;
		}

		public JsonData(string str)
		{
			type = JsonType.String;
			stringValue = str;
		}

		public bool IsArray => type == JsonType.Array;
		public bool IsBoolean => type == JsonType.Boolean;
		public bool IsDouble => type == JsonType.Double;
		public bool IsInt => type == JsonType.Int;
		public bool IsLong => type == JsonType.Long;
		public bool IsObject => type == JsonType.Object;
		public bool IsString => type == JsonType.String;

		public int Count
		{
			get
			{
				if (type == JsonType.Array)
					return array.Count;
				if (type == JsonType.Object)
					return keys.Count;
				throw new InvalidOperationException("Instance of JsonData is not a collection");
			}
		}

		public ICollection<string> Keys
		{
			get
			{
				EnsureObject();
				return keys.AsReadOnly();
			}
		}

		public JsonData this[string prop_name]
		{
			get
			{
				EnsureObject();
				return properties[prop_name];
			}
			set
			{
				EnsureObject();
				if (!properties.ContainsKey(prop_name))
					keys.Add(prop_name);
				properties[prop_name] = value;
			}
		}

		public JsonData this[int index]
		{
			get
			{
				if (type == JsonType.Object)
					return properties[keys[index]];
				EnsureArray();
				return array[index];
			}
			set
			{
				if (type == JsonType.Object)
				{
					properties[keys[index]] = value;
					return;
				}
				EnsureArray();
				array[index] = value;
			}
		}

		public bool ContainsKey(string key)
		{
			EnsureObject();
			return properties.ContainsKey(key);
		}

		public int Add(JsonData value)
		{
			EnsureArray();
			array.Add(value);
			return array.Count - 1;
		}

		public void RemoveAt(int index)
		{
			if (type == JsonType.Object)
			{
				properties.Remove(keys[index]);
				keys.RemoveAt(index);
				return;
			}
			EnsureArray();
			array.RemoveAt(index);
		}

		/// <summary>
		/// A value that is neither an array nor an object throws here, while LitJson's Clear does
		/// nothing for such a value.
		/// </summary>
		public void Clear()
		{
			if (type == JsonType.Object)
			{
				keys.Clear();
				properties.Clear();
			}
			else if (type == JsonType.Array)
				array.Clear();
			else
				throw new InvalidOperationException("Instance of JsonData is not a collection");
		}

		public JsonType GetJsonType()
		{
			return type;
		}

		public void SetJsonType(JsonType _type)
		{
			if (type == _type)
				return;

			type = _type;
			array = null;
			keys = null;
			properties = null;
			stringValue = null;
			boolValue = false;
			intValue = 0;
			longValue = 0;
			doubleValue = 0;

			if (type == JsonType.Array)
				array = new List<JsonData>();
			else if (type == JsonType.Object)
			{
				keys = new List<string>();
				properties = new Dictionary<string, JsonData>();
			}
		}

		private void EnsureObject()
		{
			if (type == JsonType.None)
				SetJsonType(JsonType.Object);
			else if (type != JsonType.Object)
				throw new InvalidOperationException("Instance of JsonData is not a dictionary");
		}

		private void EnsureArray()
		{
			if (type == JsonType.None)
				SetJsonType(JsonType.Array);
			else if (type != JsonType.Array)
				throw new InvalidOperationException("Instance of JsonData is not a list");
		}

		// Arrays enumerate their elements, objects their KeyValuePair<string, JsonData> entries.
		public IEnumerator GetEnumerator()
		{
			if (type == JsonType.Array)
				return array.GetEnumerator();
			if (type == JsonType.Object)
				return Entries().GetEnumerator();
			throw new InvalidOperationException("Instance of JsonData is not a collection");
		}

		private IEnumerable<KeyValuePair<string, JsonData>> Entries()
		{
			foreach (string key in keys)
				yield return new KeyValuePair<string, JsonData>(key, properties[key]);
		}

		#region Conversions

		public static implicit operator JsonData(bool data) { return new JsonData(data); }
		public static implicit operator JsonData(int data) { return new JsonData(data); }
		public static implicit operator JsonData(long data) { return new JsonData(data); }
		public static implicit operator JsonData(double data) { return new JsonData(data); }
		/// <summary>
		/// A null string converts to a null reference here, while LitJson builds a JsonData of type
		/// String that holds null.
		/// </summary>
		public static implicit operator JsonData(string data) { return data == null ? null : new JsonData(data); }

		public static explicit operator bool(JsonData data)
		{
			if (data.type != JsonType.Boolean)
				throw new InvalidCastException("Instance of JsonData doesn't hold a boolean");
			return data.boolValue;
		}

		public static explicit operator int(JsonData data)
		{
			if (data.type == JsonType.Int)
				return data.intValue;
			if (data.type == JsonType.Long && data.longValue >= int.MinValue && data.longValue <= int.MaxValue)
				return (int)data.longValue;
			throw new InvalidCastException("Instance of JsonData doesn't hold an int");
		}

		public static explicit operator long(JsonData data)
		{
			if (data.type == JsonType.Long)
				return data.longValue;
			if (data.type == JsonType.Int)
				return data.intValue;
			throw new InvalidCastException("Instance of JsonData doesn't hold a long");
		}

		public static explicit operator double(JsonData data)
		{
			if (data.type == JsonType.Double)
				return data.doubleValue;
			if (data.type == JsonType.Int)
				return data.intValue;
			if (data.type == JsonType.Long)
				return data.longValue;
			throw new InvalidCastException("Instance of JsonData doesn't hold a double");
		}

		public static explicit operator string(JsonData data)
		{
			if (data.type != JsonType.String)
				throw new InvalidCastException("Instance of JsonData doesn't hold a string");
			return data.stringValue;
		}

		#endregion

		#region Json text

		public string ToJson()
		{
			JsonWriter writer = new JsonWriter();
			ToJson(writer);
			return writer.ToString();
		}

		public void ToJson(JsonWriter writer)
		{
			WriteTo(this, writer);
		}

		internal static void WriteTo(JsonData data, JsonWriter writer)
		{
			if (data == null)
			{
				writer.Write((string)null);
				return;
			}

			switch (data.type)
			{
				case JsonType.Object:
					writer.WriteObjectStart();
					foreach (string key in data.keys)
					{
						writer.WritePropertyName(key);
						WriteTo(data.properties[key], writer);
					}
					writer.WriteObjectEnd();
					break;
				case JsonType.Array:
					writer.WriteArrayStart();
					foreach (JsonData element in data.array)
						WriteTo(element, writer);
					writer.WriteArrayEnd();
					break;
				case JsonType.String:
					writer.Write(data.stringValue);
					break;
				case JsonType.Int:
					writer.Write(data.intValue);
					break;
				case JsonType.Long:
					writer.Write(data.longValue);
					break;
				case JsonType.Double:
					writer.Write(data.doubleValue);
					break;
				case JsonType.Boolean:
					writer.Write(data.boolValue);
					break;
				default:
					writer.Write((string)null);
					break;
			}
		}

		#endregion

		#region Equality

		/// <summary>
		/// This stub compares arrays and objects element by element, and an int or long equals a
		/// double of the same value, so 1 equals 1.0. LitJson's Equals compares the inner
		/// collections of two arrays or two objects by reference, and it treats a double and an int
		/// as unequal.
		/// </summary>
		public bool Equals(JsonData x)
		{
			if (x == null)
				return false;
			if (ReferenceEquals(this, x))
				return true;

			if (IsNumber && x.IsNumber)
			{
				if (type == JsonType.Double || x.type == JsonType.Double)
					return (double)this == (double)x;
				return (long)this == (long)x;
			}

			if (type != x.type)
				return false;

			switch (type)
			{
				case JsonType.None:
					return true;
				case JsonType.Boolean:
					return boolValue == x.boolValue;
				case JsonType.String:
					return stringValue == x.stringValue;
				case JsonType.Array:
					if (array.Count != x.array.Count)
						return false;
					for (int i = 0; i < array.Count; i++)
					{
						if (!SameValue(array[i], x.array[i]))
							return false;
					}
					return true;
				case JsonType.Object:
					if (keys.Count != x.keys.Count)
						return false;
					foreach (string key in keys)
					{
						JsonData other;
						if (!x.properties.TryGetValue(key, out other) || !SameValue(properties[key], other))
							return false;
					}
					return true;
			}
			return false;
		}

		private static bool SameValue(JsonData a, JsonData b)
		{
			return a == null ? b == null : a.Equals(b);
		}

		private bool IsNumber => type == JsonType.Int || type == JsonType.Long || type == JsonType.Double;

		public override bool Equals(object obj)
		{
			return Equals(obj as JsonData);
		}

		public override int GetHashCode()
		{
			switch (type)
			{
				case JsonType.Boolean: return boolValue.GetHashCode();
				case JsonType.Int:
				case JsonType.Long:
				case JsonType.Double: return ((double)this).GetHashCode();
				case JsonType.String: return stringValue == null ? 0 : stringValue.GetHashCode();
				case JsonType.Array: return array.Count;
				case JsonType.Object: return keys.Count + 7919;
				default: return 0;
			}
		}

		#endregion

		public override string ToString()
		{
			switch (type)
			{
				case JsonType.Boolean: return boolValue.ToString();
				case JsonType.Int: return intValue.ToString(CultureInfo.InvariantCulture);
				case JsonType.Long: return longValue.ToString(CultureInfo.InvariantCulture);
				// This stub formats doubles with the invariant culture, while LitJson's ToString
				// uses the current culture, so the two differ on systems that write a decimal
				// comma.
				case JsonType.Double: return doubleValue.ToString(CultureInfo.InvariantCulture);
				case JsonType.String: return stringValue;
				case JsonType.Array: return "JsonData array";
				case JsonType.Object: return "JsonData object";
				default: return "Uninitialized JsonData";
			}
		}
	}
}
