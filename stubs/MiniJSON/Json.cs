// Stand-in for MiniJSON's Json.Deserialize, written from this project's calls: JSON text to Dictionary<string, object>, List<object>, string, long, double, bool and null.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiniJSON
{
	public static class Json
	{
		// Returns null when the text is null or not valid JSON.
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;

			Parser parser = new Parser(json);
			object value;
			if (!parser.TryParseValue(out value))
				return null;
			parser.SkipWhitespace();
			return parser.AtEnd ? value : null;
		}

		private sealed class Parser
		{
			private readonly string text;
			private int position;

			public Parser(string _text)
			{
				text = _text;
			}

			public bool AtEnd => position >= text.Length;

			public void SkipWhitespace()
			{
				while (position < text.Length && char.IsWhiteSpace(text[position]))
					position++;
			}

			public bool TryParseValue(out object value)
			{
				value = null;
				SkipWhitespace();
				if (AtEnd)
					return false;

				char c = text[position];
				switch (c)
				{
					case '{':
						return TryParseObject(out value);
					case '[':
						return TryParseArray(out value);
					case '"':
						string str;
						bool ok = TryParseString(out str);
						value = str;
						return ok;
					case 't':
						value = true;
						return Expect("true");
					case 'f':
						value = false;
						return Expect("false");
					case 'n':
						value = null;
						return Expect("null");
					default:
						if (c == '-' || char.IsDigit(c))
							return TryParseNumber(out value);
						return false;
				}
			}

			private bool Expect(string word)
			{
				if (string.CompareOrdinal(text, position, word, 0, word.Length) != 0)
					return false;
				position += word.Length;
				return true;
			}

			private bool TryParseObject(out object value)
			{
				Dictionary<string, object> result = new Dictionary<string, object>();
				value = result;
				position++;
				SkipWhitespace();
				if (!AtEnd && text[position] == '}')
				{
					position++;
					return true;
				}

				while (true)
				{
					SkipWhitespace();
					if (AtEnd || text[position] != '"')
						return false;
					string key;
					if (!TryParseString(out key))
						return false;
					SkipWhitespace();
					if (AtEnd || text[position] != ':')
						return false;
					position++;
					object element;
					if (!TryParseValue(out element))
						return false;
					result[key] = element;
					SkipWhitespace();
					if (AtEnd)
						return false;
					if (text[position] == ',')
					{
						position++;
						continue;
					}
					if (text[position] == '}')
					{
						position++;
						return true;
					}
					return false;
				}
			}

			private bool TryParseArray(out object value)
			{
				List<object> result = new List<object>();
				value = result;
				position++;
				SkipWhitespace();
				if (!AtEnd && text[position] == ']')
				{
					position++;
					return true;
				}

				while (true)
				{
					object element;
					if (!TryParseValue(out element))
						return false;
					result.Add(element);
					SkipWhitespace();
					if (AtEnd)
						return false;
					if (text[position] == ',')
					{
						position++;
						continue;
					}
					if (text[position] == ']')
					{
						position++;
						return true;
					}
					return false;
				}
			}

			private bool TryParseString(out string value)
			{
				value = null;
				StringBuilder builder = new StringBuilder();
				position++;
				while (position < text.Length)
				{
					char c = text[position++];
					if (c == '"')
					{
						value = builder.ToString();
						return true;
					}
					if (c != '\\')
					{
						builder.Append(c);
						continue;
					}
					if (AtEnd)
						return false;
					char escaped = text[position++];
					switch (escaped)
					{
						case '"': builder.Append('"'); break;
						case '\\': builder.Append('\\'); break;
						case '/': builder.Append('/'); break;
						case 'b': builder.Append('\b'); break;
						case 'f': builder.Append('\f'); break;
						case 'n': builder.Append('\n'); break;
						case 'r': builder.Append('\r'); break;
						case 't': builder.Append('\t'); break;
						case 'u':
							int code;
							if (position + 4 > text.Length
								|| !int.TryParse(text.Substring(position, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
								return false;
							builder.Append((char)code);
							position += 4;
							break;
						default:
							return false;
					}
				}
				return false;
			}

			private bool TryParseNumber(out object value)
			{
				value = null;
				int start = position;
				bool isFloat = false;
				while (position < text.Length && "+-0123456789.eE".IndexOf(text[position]) >= 0)
				{
					if (text[position] == '.' || text[position] == 'e' || text[position] == 'E')
						isFloat = true;
					position++;
				}

				string number = text.Substring(start, position - start);
				if (!isFloat)
				{
					long integer;
					if (long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
					{
						value = integer;
						return true;
					}
				}

				double real;
				if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
					return false;
				value = real;
				return true;
			}
		}
	}
}
