// Stand-in for LitJson's JsonMapper (JSON text <-> JsonData and plain objects), written from this project's calls; the text is read by Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Reflection;
using Newtonsoft.Json;

namespace LitJson
{
	public static class JsonMapper
	{
		private const int MaxNesting = 100;

		private static readonly Dictionary<Type, List<PropertyMetadata>> typeMembers = new Dictionary<Type, List<PropertyMetadata>>();

		#region Reading

		/// <summary>
		/// Malformed text fails with Newtonsoft's JsonReaderException or an InvalidDataException,
		/// and mapping errors below raise InvalidCastException or InvalidOperationException.
		/// LitJson raises its own JsonException in these cases, so code that catches JsonException
		/// does not catch these.
		/// </summary>
		public static JsonData ToObject(string json)
		{
			using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
			{
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Double;
				reader.Culture = CultureInfo.InvariantCulture;

				if (!reader.Read())
					return null;
				JsonData data = ReadData(reader);
				if (reader.Read())
					throw new InvalidDataException("Unexpected content after the JSON value at " + reader.Path);
				return data;
			}
		}

		public static T ToObject<T>(string json)
		{
			return (T)ReadValue(typeof(T), ToObject(json), 0);
		}

		private static JsonData ReadData(JsonTextReader reader)
		{
			while (reader.TokenType == JsonToken.Comment)
				reader.Read();

			switch (reader.TokenType)
			{
				case JsonToken.StartObject:
				{
					JsonData data = new JsonData();
					data.SetJsonType(JsonType.Object);
					while (Next(reader) != JsonToken.EndObject)
					{
						string name = (string)reader.Value;
						Next(reader);
						data[name] = ReadData(reader);
					}
					return data;
				}
				case JsonToken.StartArray:
				{
					JsonData data = new JsonData();
					data.SetJsonType(JsonType.Array);
					while (Next(reader) != JsonToken.EndArray)
						data.Add(ReadData(reader));
					return data;
				}
				case JsonToken.Integer:
					if (reader.Value is BigInteger big)
						return new JsonData((double)big);
					long number = Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
					if (number >= int.MinValue && number <= int.MaxValue)
						return new JsonData((int)number);
					return new JsonData(number);
				case JsonToken.Float:
					return new JsonData(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture));
				case JsonToken.String:
					return new JsonData((string)reader.Value);
				case JsonToken.Boolean:
					return new JsonData((bool)reader.Value);
				case JsonToken.Null:
				case JsonToken.Undefined:
					return null;
				default:
					throw new InvalidDataException("Unexpected JSON token " + reader.TokenType + " at " + reader.Path);
			}
		}

		private static JsonToken Next(JsonTextReader reader)
		{
			do
			{
				if (!reader.Read())
					throw new InvalidDataException("Unexpected end of JSON text");
			}
			while (reader.TokenType == JsonToken.Comment);
			return reader.TokenType;
		}

		private static object ReadValue(Type type, JsonData data, int depth)
		{
			if (depth > MaxNesting)
				throw new InvalidOperationException("Max allowed object depth reached while trying to import to type " + type);

			Type underlying = Nullable.GetUnderlyingType(type);
			if (data == null)
			{
				if (type.IsValueType && underlying == null)
					throw new InvalidCastException("Can't assign null to an instance of type " + type);
				return null;
			}
			if (underlying != null)
				type = underlying;

			if (type == typeof(JsonData) || type == typeof(IJsonWrapper))
				return data;

			JsonType jsonType = data.GetJsonType();

			if (type == typeof(object))
				return PlainValue(data);

			if (type.IsEnum)
			{
				if (jsonType == JsonType.String)
					return Enum.Parse(type, (string)data);
				return Enum.ToObject(type, (long)data);
			}

			if (type == typeof(string))
				return (string)data;
			if (type == typeof(bool))
				return (bool)data;
			if (type == typeof(char))
				return ((string)data)[0];
			if (IsNumberType(type))
			{
				if (jsonType == JsonType.Double)
				{
					if (type != typeof(double) && type != typeof(float) && type != typeof(decimal))
						throw new InvalidCastException("Can't assign the double " + data + " to an instance of type " + type);
					return Convert.ChangeType((double)data, type, CultureInfo.InvariantCulture);
				}
				return Convert.ChangeType((long)data, type, CultureInfo.InvariantCulture);
			}

			if (jsonType == JsonType.Array)
			{
				if (type.IsArray)
				{
					Type elementType = type.GetElementType();
					Array result = Array.CreateInstance(elementType, data.Count);
					for (int i = 0; i < data.Count; i++)
						result.SetValue(ReadValue(elementType, data[i], depth + 1), i);
					return result;
				}

				Type listElement = ElementType(type);
				// When the target is a collection interface, this stub builds a List<> of its
				// element type. LitJson cannot create an instance of an interface type and fails.
				if (type.IsInterface)
					type = typeof(List<>).MakeGenericType(listElement);
				object collection = Activator.CreateInstance(type);
				MethodInfo add = type.GetMethod("Add", new[] { listElement });
				for (int i = 0; i < data.Count; i++)
					add.Invoke(collection, new[] { ReadValue(listElement, data[i], depth + 1) });
				return collection;
			}

			if (jsonType == JsonType.Object)
			{
				if (typeof(IDictionary).IsAssignableFrom(type) || IsGenericDictionaryInterface(type))
				{
					Type[] arguments = type.IsGenericType ? type.GetGenericArguments() : new[] { typeof(string), typeof(object) };
					// When the target is a dictionary interface, this stub builds a Dictionary<,>,
					// and ReadKey converts each key to the key type. LitJson fails on an interface
					// target.
					if (type.IsInterface)
						type = typeof(Dictionary<,>).MakeGenericType(arguments);
					IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
					foreach (string key in data.Keys)
						dictionary[ReadKey(arguments[0], key)] = ReadValue(arguments[1], data[key], depth + 1);
					return dictionary;
				}

				object instance = Activator.CreateInstance(type, true);
				List<PropertyMetadata> members = MembersOf(type);
				foreach (string key in data.Keys)
				{
					foreach (PropertyMetadata member in members)
					{
						if (member.Info.Name != key)
							continue;
						object value = ReadValue(member.Type, data[key], depth + 1);
						if (member.IsField)
							((FieldInfo)member.Info).SetValue(instance, value);
						else if (((PropertyInfo)member.Info).CanWrite)
							((PropertyInfo)member.Info).SetValue(instance, value);
						break;
					}
				}
				return instance;
			}

			throw new InvalidCastException("Can't assign a JSON " + jsonType + " to an instance of type " + type);
		}

		private static object ReadKey(Type keyType, string key)
		{
			if (keyType == typeof(string) || keyType == typeof(object))
				return key;
			if (keyType.IsEnum)
				return Enum.Parse(keyType, key);
			return Convert.ChangeType(key, keyType, CultureInfo.InvariantCulture);
		}

		private static object PlainValue(JsonData data)
		{
			switch (data.GetJsonType())
			{
				case JsonType.String: return (string)data;
				case JsonType.Int: return (int)data;
				case JsonType.Long: return (long)data;
				case JsonType.Double: return (double)data;
				case JsonType.Boolean: return (bool)data;
				default: return data;
			}
		}

		private static bool IsGenericDictionaryInterface(Type type)
		{
			return type.IsInterface && type.IsGenericType
				&& (type.GetGenericTypeDefinition() == typeof(IDictionary<,>) || type.GetGenericTypeDefinition() == typeof(IReadOnlyDictionary<,>));
		}

		private static Type ElementType(Type collectionType)
		{
			if (collectionType.IsGenericType && collectionType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				return collectionType.GetGenericArguments()[0];
			foreach (Type contract in collectionType.GetInterfaces())
			{
				if (contract.IsGenericType && contract.GetGenericTypeDefinition() == typeof(IEnumerable<>))
					return contract.GetGenericArguments()[0];
			}
			return typeof(object);
		}

		#endregion

		#region Writing

		public static string ToJson(object obj)
		{
			JsonWriter writer = new JsonWriter();
			WriteValue(obj, writer, 0);
			return writer.ToString();
		}

		private static void WriteValue(object obj, JsonWriter writer, int depth)
		{
			if (depth > MaxNesting)
				throw new InvalidOperationException("Max allowed object depth reached while trying to export from type " + obj.GetType());

			switch (obj)
			{
				case null:
					writer.Write((string)null);
					return;
				case JsonData data:
					data.ToJson(writer);
					return;
				case string str:
					writer.Write(str);
					return;
				case char character:
					writer.Write(character.ToString());
					return;
				case bool boolean:
					writer.Write(boolean);
					return;
				case double number:
					writer.Write(number);
					return;
				case float number:
					writer.Write(number);
					return;
				case decimal number:
					writer.Write(number);
					return;
				case int number:
					writer.Write(number);
					return;
				case long number:
					writer.Write(number);
					return;
				case ulong number:
					writer.Write(number);
					return;
				case Enum value:
					writer.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture));
					return;
				case byte or sbyte or short or ushort or uint:
					writer.Write(Convert.ToInt64(obj, CultureInfo.InvariantCulture));
					return;
				case IDictionary dictionary:
					writer.WriteObjectStart();
					foreach (DictionaryEntry entry in dictionary)
					{
						writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
						WriteValue(entry.Value, writer, depth + 1);
					}
					writer.WriteObjectEnd();
					return;
				case IEnumerable collection:
					writer.WriteArrayStart();
					foreach (object element in collection)
						WriteValue(element, writer, depth + 1);
					writer.WriteArrayEnd();
					return;
			}

			writer.WriteObjectStart();
			foreach (PropertyMetadata member in MembersOf(obj.GetType()))
			{
				if (!member.IsField && !((PropertyInfo)member.Info).CanRead)
					continue;
				writer.WritePropertyName(member.Info.Name);
				object value = member.IsField
					? ((FieldInfo)member.Info).GetValue(obj)
					: ((PropertyInfo)member.Info).GetValue(obj);
				WriteValue(value, writer, depth + 1);
			}
			writer.WriteObjectEnd();
		}

		#endregion

		private static bool IsNumberType(Type type)
		{
			return type == typeof(int) || type == typeof(long) || type == typeof(double) || type == typeof(float)
				|| type == typeof(decimal) || type == typeof(short) || type == typeof(ushort) || type == typeof(uint)
				|| type == typeof(ulong) || type == typeof(byte) || type == typeof(sbyte);
		}

		// The public instance fields and properties of a type, without the [JsonIgnore] ones and indexers.
		private static List<PropertyMetadata> MembersOf(Type type)
		{
			lock (typeMembers)
			{
				List<PropertyMetadata> members;
				if (typeMembers.TryGetValue(type, out members))
					return members;

				members = new List<PropertyMetadata>();
				foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					if (property.GetIndexParameters().Length > 0 || property.IsDefined(typeof(JsonIgnoreAttribute), true))
						continue;
					members.Add(new PropertyMetadata { Info = property, IsField = false, Type = property.PropertyType });
				}
				foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					if (field.IsDefined(typeof(JsonIgnoreAttribute), true) || field.IsDefined(typeof(NonSerializedAttribute), true))
						continue;
					members.Add(new PropertyMetadata { Info = field, IsField = true, Type = field.FieldType });
				}
				typeMembers[type] = members;
				return members;
			}
		}
	}
}
