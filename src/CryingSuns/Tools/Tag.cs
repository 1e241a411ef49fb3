using System;
using UnityEngine;

namespace CryingSuns.Tools
{
	/// <summary>
	/// A tag of a definition: a name ("procedural"), or a name and a value ("faction=empire").
	/// </summary>
	[Serializable]
	public struct Tag
	{
		private const char VALUE_SEPARATOR = '=';

		public static readonly Tag tier = new Tag("tier");
		public static readonly Tag procedural = new Tag("procedural");

		[SerializeField]
		private string tag;

		public Tag(string _tag)
		{
			// Null becomes empty and spaces are trimmed, so " faction=empire " and
			// "faction=empire" are the same tag.
			tag = _tag == null ? string.Empty : _tag.Trim();
		}

		/// <summary>
		/// The name of the tag, without its value.
		/// </summary>
		public string Id
		{
			get
			{
				// A default Tag, never built through the constructor, holds null, hence the
				// fallback here and in the conversions below.
				string fullTag = tag ?? string.Empty;
				// Only the first '=' splits: "a=b=c" has Id "a" and value "b=c".
				int separatorIndex = fullTag.IndexOf(VALUE_SEPARATOR);
				return separatorIndex < 0 ? fullTag : fullTag.Substring(0, separatorIndex);
			}
		}

		/// <summary>
		/// The value of the tag, null when it has none.
		/// </summary>
		public string specifiedValue
		{
			get
			{
				string fullTag = tag ?? string.Empty;
				int separatorIndex = fullTag.IndexOf(VALUE_SEPARATOR);
				// "faction=" gives an empty value, not null, so it still counts as having a value.
				return separatorIndex < 0 ? null : fullTag.Substring(separatorIndex + 1);
			}
		}

		public bool HasSpecifiedValue
		{
			get { return specifiedValue != null; }
		}

		/// <summary>
		/// Whether _tag is of this tag's name and, when this tag has a value, of this value ("faction" matches
		/// "faction=empire", "faction=empire" matches only itself). Case is ignored.
		/// </summary>
		public bool Matches(Tag _tag)
		{
			if (!string.Equals(Id, _tag.Id, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			return !HasSpecifiedValue || string.Equals(specifiedValue, _tag.specifiedValue, StringComparison.OrdinalIgnoreCase);
		}

		public static implicit operator Tag(string _tag)
		{
			return new Tag(_tag);
		}

		public static implicit operator string(Tag _tag)
		{
			return _tag.tag ?? string.Empty;
		}

		public override string ToString()
		{
			return tag ?? string.Empty;
		}
	}
}
