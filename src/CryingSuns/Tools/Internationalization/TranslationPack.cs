/*
 * A Unity asset holding one language's Translation entries, looked up by id. Translate, Exists and
 * AddTranslation compare ids ordinally while ignoring case, whereas TryGetTranslation needs an
 * exact match. Each lookup scans the list in order, and the first match wins. The private
 * enumerator lets foreach walk the entries as Translation objects, which CopyKeyFromPack uses to
 * seed this pack with another pack's ids and null texts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace CryingSuns.Tools.Internationalization
{
    [CreateAssetMenu]
    public class TranslationPack : ScriptableObject, System.Collections.IEnumerable
    {
        // Key for pack language - empty if it's a master language
        [SerializeField] private string masterLanguageKey = "EN";
        
        // Key for pack language
        [FormerlySerializedAs("mstr_language")]
        public string languageKey;
        public string MasterLanguageKey => masterLanguageKey;
        
        // Translation list
        [FormerlySerializedAs("ml_translations")]
        public List<Translation> translations = new List<Translation>();

        public bool HasMasterLanguage()
        {
            // A null or empty master key means this pack is the master itself.
            return !string.IsNullOrEmpty(masterLanguageKey);
        }
        
        /// <summary>
        /// HashSet's default comparer is case-sensitive, so ids that differ only by case both
        /// appear.
        /// </summary>
        public HashSet<string> GetAllIds()
        {
            HashSet<string> res = new HashSet<string>();
            foreach (Translation translation in translations)
            {
                res.Add(translation.Id);
            }
            return res;
        }
        
        // IEnumerable methods
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return new TranslationPackEnumerator(this);
        }
        
        // Try get tranlsation by Id, return null if it's not found
        public string Translate(string _key)
        {
            foreach (Translation trans in translations)
            {
                // Returns the first entry in list order whose id matches, or null when none does.
                if (String.Equals(trans.Id, _key, StringComparison.OrdinalIgnoreCase))
                {
                    return trans.Text;
                }
            }

            return null;
        }

        // Add Translation if it's not found within the pack
        public bool AddTranslation(Translation _translation)
        {
            bool added = false;
            // The duplicate test ignores case, so adding "Foo" when "foo" exists returns false and
            // leaves the list unchanged.
            if (!Exists(_translation.Id))
            {
                translations.Add(_translation);
                added = true;
            }

            return added;
        }

        // Check if Id exist in the translation pack
        public bool Exists(string _key)
        {
            foreach (Translation trans in translations)
            {
                if (String.Equals(trans.Id, _key, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        // Try to return Translation by id, return false if not found
        public bool TryGetTranslation(string _key, out Translation _translation)
        {

            _translation = null;
            foreach (Translation translation in translations)
            {
                // This is an exact, case-sensitive comparison, so it can miss a key that Translate
                // finds.
                if (translation.Id == _key)
                {
                    _translation = translation;
                    return true;
                }
            }

            return false;
        }

        
        
        // Copy key from another language pack and add empty translation
        public void CopyKeyFromPack(TranslationPack _translationPack)
        {
            // Unity's bool conversion is false for null and destroyed objects, and nothing is
            // copied in that case.
            if (_translationPack)
            {
                foreach(Translation trans in _translationPack)
                {
                    if (!Exists(trans.Id))
                    {
                        // The copy gets null text and a fresh timestamp.
                        Translation translationCopie = new Translation(trans.Id, null);
                        translations.Add(translationCopie);
                    }
                }
            }
        }


        // Personalize enumerator
        private class TranslationPackEnumerator : System.Collections.IEnumerator
        {
            public TranslationPack pack;
            /// <summary>
            /// -1 sits before the first entry, so the first MoveNext lands on index 0.
            /// </summary>
            public int position = -1;


            public TranslationPackEnumerator(TranslationPack _pack)
            {
                pack = _pack;
            }

            // IEnumerator
            public bool MoveNext()
            {
                position++;
                // Count is read on every call, so entries added during iteration are also visited.
                return (position < pack.translations.Count);
            }

            // IEnumerator
            public void Reset()
            {
                position = -1;
            }

            // IEnumerator
            object System.Collections.IEnumerator.Current
            {
                get {
                    return Current;
                }
            }

            // Iterator
            public Translation Current
            {
                get {
                    return pack.translations[position];
                }
            }
        }
    }
}
