// Stand-in for LitJson's JsonWriter, written from this project's calls; the text is written by Newtonsoft.Json.
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace LitJson
{
	/// <summary>
	/// Unlike LitJson's JsonWriter, which can also be built on a given TextWriter, this stub writes
	/// only into a StringBuilder, and ToString returns that text.
	/// </summary>
	public class JsonWriter
	{
		private readonly StringBuilder builder;
		private readonly TextWriter textWriter;
		private readonly JsonTextWriter writer;

		public JsonWriter() : this(new StringBuilder())
		{
		}

		public JsonWriter(StringBuilder sb)
		{
			builder = sb;
			textWriter = new StringWriter(sb, CultureInfo.InvariantCulture);
			writer = new JsonTextWriter(textWriter) { Culture = CultureInfo.InvariantCulture, Formatting = Formatting.None };
		}

		public bool PrettyPrint
		{
			get { return writer.Formatting == Formatting.Indented; }
			set
			{
				writer.Formatting = value ? Formatting.Indented : Formatting.None;
				writer.Indentation = 4;
			}
		}

		public void Write(bool boolean) { writer.WriteValue(boolean); }
		public void Write(int number) { writer.WriteValue(number); }
		public void Write(long number) { writer.WriteValue(number); }
		public void Write(ulong number) { writer.WriteValue(number); }
		public void Write(float number) { writer.WriteValue(number); }
		public void Write(double number) { writer.WriteValue(number); }
		public void Write(decimal number) { writer.WriteValue(number); }

		public void Write(string str)
		{
			if (str == null)
				writer.WriteNull();
			else
				writer.WriteValue(str);
		}

		public void WriteArrayStart() { writer.WriteStartArray(); }
		public void WriteArrayEnd() { writer.WriteEndArray(); }
		public void WriteObjectStart() { writer.WriteStartObject(); }
		public void WriteObjectEnd() { writer.WriteEndObject(); }
		public void WritePropertyName(string propertyName) { writer.WritePropertyName(propertyName); }

		public override string ToString()
		{
			writer.Flush();
			return builder.ToString();
		}
	}
}
