using System.Globalization;
using System.Text;
using UnityEngine;

namespace CryingSuns.Tools
{
	/// <summary>
	/// Extensions of strings.
	/// </summary>
	public static class StringExtension
	{
		/// <summary>
		/// _string written _count times in a row.
		/// </summary>
		public static string ERepeat(this string _string, int _count)
		{
			// A zero or negative _count gives an empty string.
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < _count; i++)
			{
				builder.Append(_string);
			}
			return builder.ToString();
		}

		public static string ECapitalize(this string _string)
		{
			return TextTools.Capitalize(_string);
		}

		/// <summary>
		/// The number of words: runs of characters between white spaces.
		/// </summary>
		public static int ECountWords(this string _string)
		{
			if (string.IsNullOrEmpty(_string))
			{
				return 0;
			}
			int count = 0;
			bool inWord = false;
			foreach (char c in _string)
			{
				// Any Unicode white space separates words, so tabs and line breaks count as
				// separators too.
				if (char.IsWhiteSpace(c))
				{
					inWord = false;
				}
				else if (!inWord)
				{
					inWord = true;
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// The string wrapped in a rich-text colour tag.
		/// </summary>
		public static string EColorize(this string _string, Color _color)
		{
			// The alpha is written as well: opaque white gives FFFFFFFF.
			return "<color=#" + ColorUtility.ToHtmlStringRGBA(_color) + ">" + _string + "</color>";
		}

		/// <summary>
		/// The string reduced to a form fit for sorting: trimmed, lower case, without accents (null stays null).
		/// </summary>
		public static string ExtStandardize(this string _string)
		{
			if (_string == null)
			{
				return null;
			}
			// FormD splits accented letters into a base letter and combining marks, for example é
			// into e and an acute mark, which the loop then drops.
			string decomposed = _string.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
			StringBuilder builder = new StringBuilder(decomposed.Length);
			foreach (char c in decomposed)
			{
				if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
				{
					builder.Append(c);
				}
			}
			// Recomposes what is left, so the result compares equal to other strings in FormC.
			return builder.ToString().Normalize(NormalizationForm.FormC);
		}
	}
}
