using UnityEngine ;
using System.Collections.Generic ;
using System.Text.RegularExpressions;
using System.Threading;

namespace CryingSuns.Tools
{
	public static class TextTools
	{
		public static string Capitalize(string _textToCapitalize)
		{
			// This follows the current thread's culture, and words written entirely in capitals
			// are left unchanged.
			_textToCapitalize = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(_textToCapitalize);
			return _textToCapitalize;
		}

		/// <summary>
		/// Get all indexes of a substring inside of a base string
		/// </summary>
		/// <param name="str">base string</param>
		/// <param name="value">substring</param>
		/// <returns></returns>
		public static List<int> AllIndexesOf(this string str, string value) 
		{
		    List<int> indexes = new List<int>();
		    if(string.IsNullOrEmpty(value))
		    	return indexes;
		    int curIndex;
		    int lastIndex = 0;
		    while ((curIndex = str.IndexOf(value, lastIndex)) != -1)
		    {
		        indexes.Add(curIndex);
		        // Matches do not overlap: "aa" in "aaa" gives only index 0. IndexOf here uses the
		        // current culture.
		        lastIndex = curIndex + value.Length;
		    }
		    return indexes;
		}

		public static bool IsValidRichText(string _text)
		{
			bool valid = true;

			//Remove Template markup
			string textWithoutMarkup = _text;
			string markupPattern = "<([^>]+)>";//All patterns between < and >
			// Once every <...> span is removed, any leftover angle bracket is unmatched.
			textWithoutMarkup = Regex.Replace(textWithoutMarkup, markupPattern, string.Empty);

			//If there is not two closure markups "</" for each markup "<"
			//For example a line like this >3 <1 would come to fail
			int allMarkupsCount = _text.AllIndexesOf("<").Count;
			int allClosureMarkupsCount = _text.AllIndexesOf("</").Count;
			// Each tag pair has one opening and one closing "<". For example, "<b>hi</b>" has two
			// "<" and one "</". Unpaired or self-closing tags fail this check.
			if (allMarkupsCount != allClosureMarkupsCount*2)
			{
				return false;
			}
			//Any remaining caracter indicates a badly closed markup
			if (textWithoutMarkup.Contains(">") || textWithoutMarkup.Contains("<"))
			{
				return false;
			}
			return valid;
		}
	}
}
