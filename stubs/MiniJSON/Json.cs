// Stand-in for MiniJSON's Json.Deserialize, written from this project's calls: JSON text to Dictionary<string, object>, List<object>, string, long, double, bool and null, parsed by System.Text.Json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Returns null when the text is null or not valid JSON.
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
					return ToObject(document.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static object ToObject(JsonElement _json)
		{
			switch (_json.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> result = new Dictionary<string, object>();
					foreach (JsonProperty property in _json.EnumerateObject())
						result[property.Name] = ToObject(property.Value);
					return result;
				case JsonValueKind.Array:
					return _json.EnumerateArray().Select(ToObject).ToList();
				case JsonValueKind.String:
					return _json.GetString();
				case JsonValueKind.Number:
					return _json.TryGetInt64(out long integer) ? integer : (object)_json.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
