/*
 * Turns language names into SupportedLanguages values and cycles through the languages. UNKNOWN
 * stands for a name that did not parse and is left out of the list of choices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns
{
	public static class I18nConfiguration
	{

		public static SupportedLanguages GetLanguageValueFromString(string _lang)
		{
			// Parsing ignores case. A null, empty or unmatched string makes Enum.Parse throw, and
			// the catch turns that into UNKNOWN.
			SupportedLanguages result = SupportedLanguages.UNKNOWN;
			try
			{
				result = (SupportedLanguages)Enum.Parse(typeof(SupportedLanguages), _lang, true);
			}
			catch (Exception) // lang not found
			{
				return result;
			}
			return result;
		}

		public static List<SupportedLanguages> SupportedLanguagesList()
		{
			List<SupportedLanguages> result = new List<SupportedLanguages>((SupportedLanguages[])Enum.GetValues(typeof(SupportedLanguages)));
			result.Remove(SupportedLanguages.UNKNOWN);
			return result;
		}

		public static string GetNextLang(string _lang)
		{
			return GetNextLang(GetLanguageValueFromString(_lang)).ToString();
		}

		public static SupportedLanguages GetNextLang(SupportedLanguages _lang)
		{
			List<SupportedLanguages> available = SupportedLanguagesList();
			// IndexOf gives -1 for UNKNOWN or any absent value, so the increment starts the cycle
			// at the first language. Stepping past the last entry wraps back to index 0.
			int index = available.IndexOf(_lang);
			index++;
			index = index >= available.Count ? 0 : index;
			return available[index];
		}
	}
}
