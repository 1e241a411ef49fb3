// Stand-in for LitJson's IJsonWrapper (what WrapperFactory returns), written from this project's calls.
namespace LitJson
{
	public interface IJsonWrapper
	{
		bool IsArray { get; }
		bool IsBoolean { get; }
		bool IsDouble { get; }
		bool IsInt { get; }
		bool IsLong { get; }
		bool IsObject { get; }
		bool IsString { get; }

		JsonType GetJsonType();
		void SetJsonType(JsonType type);

		string ToJson();
		void ToJson(JsonWriter writer);
	}
}
