// Stand-in for the game's LitJson fork's JsonIgnore attribute (members JsonMapper skips), written from this project's calls.
using System;

namespace LitJson
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class JsonIgnoreAttribute : Attribute
	{
	}
}
