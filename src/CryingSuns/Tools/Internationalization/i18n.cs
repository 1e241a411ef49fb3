/*
 * Resolves translation keys against one TranslationPack loaded from Unity Resources, chosen by a
 * language key and a folder path. A lazily created singleton backs the static helpers t, HasT and
 * SetLang. ChangeLanguage, ChangePath and SetDefaultLanguage update the settings and reload the
 * pack when needed. A lookup can append a plural suffix chosen from a count and then fill {{NAME}}
 * placeholders from that amount and from name/value pairs. Static utilities also build camelCase
 * key parts and collect numbered series of keys.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Tools.Internationalization
{
    public class i18n
    {
        public const string PREFS_SURROUNDWITHSTARS = "i18n.surroundTranslationsWithStarsInEditor";
        /// <summary>
        /// Group 1 is the name between double braces, which may not itself contain braces.
        /// </summary>
        public const string VARIABLE_REGEX = @"{{([^{}]+)}}";
        /// <summary>
        /// SanitizeKeyPart uses this with IgnoreCase, so it matches any run of characters other
        /// than ASCII letters and digits.
        /// </summary>
        public const string INVALID_CHAR_REGEX = "[^a-z0-9]+";
        private TranslationPack translationPack;
        private static i18n singleInstance = null;
        public static i18n Instance
        {
            get
            {
                // The instance is built on first access; CleanSingleton drops it so the next
                // access builds a new one.
                if (singleInstance == null)
                {
                    singleInstance = new i18n();
                }

                return singleInstance;
            }
        }

        /// <summary>
        /// Null means the static default applies, so SetDefaultLanguage also affects instances that
        /// never set a language.
        /// </summary>
        private string languageKey = null;
        private string packPath = null;
        /// <summary>
        /// Static, shared by all instances, and kept across CleanSingleton.
        /// </summary>
        private static string defaultLanguageKey = "EN";
        private static string defaultPackPath = "LanguagePacks/";
        public string LanguageKey
        {
            get
            {
                if (languageKey == null) 
                    return defaultLanguageKey;
                else
                    return languageKey;
            }
        }
        public string PackPath
        {
            get
            {
                if (packPath == null) 
                    return defaultPackPath;
                else
                    return packPath;
            }
        }

        public i18n(string _languageKey = null, string _packPath = null)
        {
            // The path is set without reloading, so the single load in ChangeLanguage sees both
            // values.
            ChangePath(_packPath, false);
            ChangeLanguage(_languageKey,true);
        }
        public bool HasPack()
        {
            return translationPack != null;
        }
        public bool PackExists(string _languageKey)
        {
            if (_languageKey == null)
            {
                _languageKey = defaultLanguageKey;
            }
            // Uses this instance's PackPath, unlike HasLanguagePack.
            return GetPack(_languageKey, PackPath) != null;
        }

        public void LoadOrUpdateTranslations()
        {
            // Loads only when no pack is held or the language differs from the pack's languageKey,
            // so changing just the path keeps the current pack.
            if (translationPack == null ||  LanguageKey != translationPack.languageKey)
            {

                translationPack = GetPack(LanguageKey, PackPath);
                if (translationPack == null)
                {
                    // translationPack stays null, and the load is tried again on the next call.
                    Debug.LogError("No translation pack found at \"" + PackPath + "\" path for language \"" + LanguageKey + "\"");
                }
            }
        }

        public void ChangeLanguage(string _languageKey, bool _reload = true)
        {
            // The key is uppercased so that "fr" and "FR" name the same asset; null falls back to
            // the default key.
            if (_languageKey != null)
                _languageKey = _languageKey.ToUpper();
            languageKey = _languageKey;
            if (_reload)
                LoadOrUpdateTranslations();
        }

        public void ChangePath(string _path, bool _reload = true)
        {
            packPath = _path;
            if (_reload)
                LoadOrUpdateTranslations();
        }

        public void SetDefaultLanguage(string _defaultLanguageKey)
        {
            // The default is static, but only this instance reloads here.
            defaultLanguageKey = _defaultLanguageKey.ToUpper();
            LoadOrUpdateTranslations();
        }

        public static void CleanSingleton()
        {
            // The next Instance access builds a fresh instance with null language and path, while
            // static defaults are kept.
            singleInstance = null;
        }

        /// <summary>
        /// Returns each placeholder's inner name in text order, keeping duplicates; "{{A}} and
        /// {{b}}" gives A, then b.
        /// </summary>
        public static List<string> GetAllReplacementsVarFromString(string _translation)
        {
            List<string> res = new List<string>();
            MatchCollection matchCollections = System.Text.RegularExpressions.Regex.Matches(_translation,VARIABLE_REGEX, RegexOptions.IgnoreCase);
            foreach (Match m in matchCollections)
            {
                string name = (m.Groups.Count > 0) ? m.Groups[1].Value : null;

                if (name != null)
                    res.Add(name);
            }
            return res;
        }



        public static string ReplaceVariables(string _input, string _amountName, int _amount, params string[] _transVars)
        {
            // Check for valid _transVars 
            if (_transVars != null)
            {
                // Pairs are laid out as a name at an even index followed by its value.
                Assert.IsTrue(_transVars.Length % 2 == 0, "_transVars must have an even count");
            }
            
            // Without an amount name or any pairs, the text is returned untouched, placeholders
            // included.
            if (_amountName != null || _transVars != null && _transVars.Length > 0)
            {
                // Replace matching regex keys
                _input = Regex.Replace(_input, VARIABLE_REGEX, m =>
                {
                    // The amount name is compared exactly, while pair names ignore case and the
                    // first matching pair wins. Unknown placeholders keep their braces. "{{COUNT}}
                    // {{item}}" with "COUNT", 3 and ("ITEM", "fuel") gives "3 fuel".
                    string key =  m.Groups[1].Value;
                    string res = m.Value;
                    // expr:: The replace var {{COUNT}} to count
                    if (_amountName == key)
                    {
                        res = _amount.ToString();
                    }
                    // regular expr.
                    else if(_transVars != null)
                    {
                        for (int i = 0; i < _transVars.Length; i += 2)
                        {
                            if (String.Equals(_transVars[i], m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                            {
                                res = _transVars[i + 1];
                                break;
                            }
                        }
                    }
                    return res;
                });
            }
            return _input;
        }

        public static bool HasLanguagePack(string _languageKey)
        {
            // Checks the default path, not this instance's PackPath.
            return GetPack(_languageKey,defaultPackPath) != null;
        }

        public static i18n SetLang(string _languageKey, string _packPath = null)
        {
            i18n i18nInstance = Instance;
            // The field is set directly, so the reload inside ChangeLanguage uses the new path.
            if (_packPath != null)
                i18nInstance.packPath = _packPath;
            i18nInstance.ChangeLanguage(_languageKey);
            return i18nInstance;
        }

        public static bool HasT(string key)
        {
            return Instance.HasTranslation(key);
        }
        public bool HasTranslation(string key)
        {
            // Needs a loaded pack.
            return translationPack.Exists(key);
        }
        public string translate(string _key, params string[] _transVars)
        {
            return translate(_key, null, 0, _transVars);
        }
        /// <summary>
        /// Fetch your translation,  
        /// </summary>
        /// <param name="_key">translations Id</param>
        /// <param name="_amountName">Add variable name if the translation using count</param>
        /// <param name="_amount">Value to replace count</param>
        /// <param name="_transVars">List of variable to replace </param>
        /// <returns></returns>
        public string translate(string _key,string _amountName, int _amount, params string[] _transVars)
        {
            if (_amountName != null)
            {
                // For example, "crew.size" with amount 1 becomes "crew.size.$one", and that
                // suffixed key must exist in the pack.
                _key = PluralKeyFromCount(_key, _amount);
            }

            string translationValue = translationPack.Translate(_key);
            
            Assert.IsNotNull(translationValue, string.Format("Unable to find key: '{0}' from language '{1}' in pack '{2}'", _key, LanguageKey, packPath));

            // A missing key yields "MT:" followed by the key, so the gap is visible on screen
            // instead of null.
            if (translationValue == null)
                translationValue = string.Format("MT:{0}", _key);

            translationValue = ReplaceVariables(translationValue, _amountName,  _amount, _transVars);
            
            return translationValue;
        }


        // Re:Translate with count and replace params
        public static string t(string _key, params string[] _transVars)
        {
            return t(_key, null, 0, _transVars);
        }
        // Re:Translate with count and replace params
        public static string t(string _key,string _amountName, int _amount, params string[] _transVars)
        {
            return Instance.translate(_key,_amountName,_amount, _transVars);
        }
        public static TranslationPack GetPack(string _languageKey = null, string _packPath = null)
        {
            string path = _packPath == null?defaultPackPath:_packPath;
            // A null language falls back to the singleton's current language and creates the
            // singleton if needed; the constructor path always passes non-null values here.
            string langKey = _languageKey == null?Instance.LanguageKey:_languageKey;

            // With default settings, "LanguagePacks/" plus "FR" loads
            // "LanguagePacks/FR_TranslationPack".
            return Resources.Load<TranslationPack>(path + langKey + "_TranslationPack");
        }
        private static string UpperCaseFirst(string _str)
        {
            if (string.IsNullOrEmpty(_str)) { return string.Empty; }
            return char.ToUpper(_str[0]) + _str.Substring(1);
        }
        private static string LowerCaseFirst(string _str)
        {
            if (string.IsNullOrEmpty(_str)) { return string.Empty; }
            return char.ToLower(_str[0]) + _str.Substring(1);
        }
        public static string SanitizeKeyPart(string _unsanitizedKeyPart)
        {
            Regex idRegex = new Regex(INVALID_CHAR_REGEX, RegexOptions.IgnoreCase);
            string sanitizedKeyPart = _unsanitizedKeyPart;
            Match matches;
            do
            {
                // Each pass removes the first invalid run. A leading run is dropped, and any other
                // run is removed with the next character uppercased. "Hello world-2x" becomes
                // "HelloWorld-2x", then "HelloWorld2x", and the final step returns "helloWorld2x";
                // empty input returns empty.
                matches = idRegex.Match(sanitizedKeyPart);
                if (matches.Success)
                {
                    Capture capture = matches.Captures[0];
                    if (capture.Index == 0)
                    {
                        sanitizedKeyPart = sanitizedKeyPart.Substring(capture.Length);
                    }
                    else
                    {
                        string before = sanitizedKeyPart.Substring(0, capture.Index);
                        string after = sanitizedKeyPart.Substring(capture.Index + capture.Length);
                        sanitizedKeyPart = before + UpperCaseFirst(after);
                    }
                }
            } while (matches.Success);
            return LowerCaseFirst(sanitizedKeyPart);
        }
        public static string PluralKeyFromCount(string _keyBase, int _count)
        {
            string key = _keyBase;
            // Negative counts are clamped to 0, so -3 gives ".$none", 1 gives ".$one", and 2 or
            // more give ".$plural".
            switch (Mathf.Max(0, _count))
            {
                case 0:
                    key += ".$none";
                    break;
                case 1:
                    key += ".$one";
                    break;
                default:
                    key += ".$plural";
                    break;
            }
            return key;
        }
        public static void FillWithIterativeKeys(string _keyFormat, List<string> _keysToFill)
        {
            // The list is cleared and filled with consecutive indices from 0 that exist in the
            // singleton's pack, stopping at the first gap. "tip.{0}" with tip.0, tip.1 and tip.3
            // gives tip.0 and tip.1. Without "{0}", the list is left untouched.
            if (_keyFormat.Contains("{0}"))
            {
                _keysToFill.Clear();
                int index = 0;
                string sanitizedKey = string.Format(_keyFormat, index);
                while (Instance.translationPack.Exists(sanitizedKey))
                {
                    _keysToFill.Add(sanitizedKey);
                    index++;
                    sanitizedKey = string.Format(_keyFormat, index);
                }
            }
            else
            {
                Assert.IsTrue(false, "String must contains \"{0}\" to use this method.");
            }
        }
    }
}
