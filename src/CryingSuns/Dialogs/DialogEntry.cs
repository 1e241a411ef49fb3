/*
 * One speaker's line in a dialog: an array of styled sub-entries, an optional alternative array
 * used once the entry has been shown, and optional choices. The text properties concatenate the
 * sub-entries in order. PrepareForRuntime rewrites the arrays so that each <hl>…</hl> span becomes
 * its own sub-entry in the primary color. It then relinks the pieces and marks them so that
 * DialogSubEntry skips the translation lookup. Bookmarks double as depth paths, which
 * IsChildOrSiblingOf compares by prefix.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Assertions;
using CryingSuns.Tools;

namespace CryingSuns.Dialogs
{
    [System.Serializable]
    public class DialogEntry : AbstractDialogElement, IDefinitionSubItem
    {
        /// <summary>
        /// Sentinel path id given to rebuilt sub-entries; for this id,
        /// DialogSubEntry.LocalizedRawText returns the stored text.
        /// </summary>
        public const string PREPARED_SUB_ENTRY_ID = "prepared_sub_entry";

        [System.NonSerialized]
        public DialogEntry nextEntry;
        [System.NonSerialized]
        public DialogDefinition parentDefinition;

        [SerializeField]
        string speaker;
        [SerializeField]
        string bookmark;
        /// <summary>
        /// Public and serialized; once true, SubEntries switches to the alternative array.
        /// </summary>
        public bool entryHasBeenShown;

        [SerializeField]
        protected DialogSubEntry[] subEntries;
        [SerializeField]
        protected DialogSubEntry[] alternativeSubEntries;

        [SerializeField, Header("Choices")]
        protected DialogChoiceEntry[] choiceEntries;

        public string Speaker => speaker;
        public string Bookmark => bookmark;
        public DialogSubEntry[] AlternativeSubEntries => alternativeSubEntries;

        /// <summary>
        /// When the entry has been shown and no alternatives exist, the main array itself is stored
        /// as the alternative, so both fields then point at the same array.
        /// </summary>
        public DialogSubEntry[] SubEntries {
            get {
                DialogSubEntry[] subEntriesInUse = subEntries;

                if (entryHasBeenShown) {
                    if (alternativeSubEntries==null || alternativeSubEntries.Length == 0)
                        // First time this dialog entry is played, the alternative dialog will inherit the main one.
                        alternativeSubEntries = subEntriesInUse;

                    // We will play the alternative version of the text from now on.
                    subEntriesInUse = alternativeSubEntries;
                }

                return subEntriesInUse;
            }
        }

        public DialogModelTextInfo InitialTextInfo {
            get {
                // TMPro initial info for dialog parsing
                return new DialogModelTextInfo(this, int.MaxValue) {displayedCharactersCount = 0};
            }
        }

        /// <summary>
        /// The speaker is stored uppercase, so it must not be null; every entry starts with a
        /// Waiting end trigger.
        /// </summary>
        public DialogEntry(string _speaker, string _bookmark = null, DialogChoiceEntry[] _choiceEntries = null)
        {
            bookmark = _bookmark;
            speaker = _speaker.ToUpper();
            choiceEntries= _choiceEntries;
            AddEndTrigger(new DialogTrigger(DialogTriggerType.Waiting, ""));
        }

        public void SetChoiceEntries(DialogChoiceEntry[] _choiceEntries)
        {
            this.choiceEntries = _choiceEntries;
        }

        public void SetSubEntries(DialogSubEntry[] _subEntries, DialogSubEntry[] _alternativeSubEntries = null)
        {
            subEntries = _subEntries;
            alternativeSubEntries = _alternativeSubEntries;
        }

        /// <summary>
        /// The pattern is non-greedy and does not match newlines. Each pair of tags is matched
        /// separately, an empty pair is not matched, and a span cannot cross a line break.
        /// </summary>
        static Regex highlightTagRegex = new Regex(@"<hl>(.+?)</hl>");

        public void PrepareForRuntime()
        {
            PrepareSubEntriesForRuntime(ref subEntries);
            if (alternativeSubEntries != null) {
                PrepareSubEntriesForRuntime(ref alternativeSubEntries);
            }
        }

        /// <summary>
        /// Leaves the array untouched when no sub-entry contains highlight tags. The list is
        /// created at the first match and back-filled with the earlier sub-entries, which keeps the
        /// order. For example, "Go &lt;hl&gt;now&lt;/hl&gt;!" becomes three sub-entries: "Go ",
        /// "now" in the primary color, and "!". All three keep the original italic flag.
        /// </summary>
        void PrepareSubEntriesForRuntime(ref DialogSubEntry[] _subEntries)
        {
            List<DialogSubEntry> preparedSubEntries = null;
            // go through all sub entries
            for (int subEntryIndex = 0; subEntryIndex < _subEntries.Length; subEntryIndex++) {
                DialogSubEntry subEntry = _subEntries[subEntryIndex];

                // check if sub entry has highlight text
                MatchCollection matches = highlightTagRegex.Matches(subEntry.RawText);
                if (matches.Count > 0) {
                    // create a new list if it doesn't exist
                    if (preparedSubEntries == null) {
                        preparedSubEntries = new List<DialogSubEntry>();

                        // copy previous sub entries
                        for (int i = 0; i < subEntryIndex; i++) {
                            preparedSubEntries.Add(_subEntries[i]);
                        }
                    }

                    int index = 0;
                    foreach (Match m in matches) {
                        if (m.Index > index) {
                            string textBefore = subEntry.RawText.Substring(index, m.Index - index);
                            AddNewSubEntryToList(preparedSubEntries, textBefore, subEntry.Italic);
                        }

                        Color color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor;
                        AddNewSubEntryToList(preparedSubEntries, m.Groups[1].Captures[0].Value, subEntry.Italic, color);

                        // Moves past the closing tag so the next gap starts after it.
                        index = m.Index + m.Length;
                    }
                    if (index < subEntry.RawText.Length) {
                        string textAfter = subEntry.RawText.Substring(index);
                        AddNewSubEntryToList(preparedSubEntries, textAfter, subEntry.Italic);
                    }
                }
                else {
                    if (preparedSubEntries != null) {
                        preparedSubEntries.Add(_subEntries[subEntryIndex]);
                    }
                }
            }

            if (preparedSubEntries != null) {
                // The ref parameter lets the rebuilt array replace the field that was passed in.
                _subEntries = preparedSubEntries.ToArray();

                for (int s = 0; s < _subEntries.Length; s++) {
                    // True on the last element, which gets null as its next sub-entry.
                    bool hasNextSub = s == _subEntries.Length - 1;
                    _subEntries[s].nextSubEntry = hasNextSub ? null : _subEntries[s + 1];
                    _subEntries[s].siblingIndex = s;
                    // Applies to every sub-entry in the rebuilt array, including those copied
                    // unchanged.
                    _subEntries[s].fullPathId = DialogEntry.PREPARED_SUB_ENTRY_ID;
                }
            }
        }

        void AddNewSubEntryToList(List<DialogSubEntry> _list, string _text, bool _italic, Color? _color = null)
        {
            // The new piece belongs to this entry but has no path id until the relink loop assigns
            // one.
            var newSubEntry = new DialogSubEntry(_text, this);
            newSubEntry.SetStyle(_italic, _color);
            _list.Add(newSubEntry);
        }

        public System.Collections.Generic.IList<DialogChoiceEntry> ChoiceEntries => choiceEntries;

        public override string RawText {
            get {
                string ret = "";
                for (int e = 0; e < SubEntries.Length; e++) {
                    ret += GetSubEntry(e).RawText;
                }
                return ret;
            }
        }

        /// <summary>
        /// The upper index is inclusive: passing 1 joins the text of the first two sub-entries.
        /// </summary>
        public string GetPartialRawText(int _subEntryLastIndex = int.MaxValue)
        {
            string ret = "";
            for (int e = 0; e < SubEntries.Length && e <= _subEntryLastIndex; e++) {
                ret += GetSubEntry(e).RawText;
            }
            return ret;
        }

        public override string FormattedText {
            get {
                string ret = "";
                for (int e = 0; e < SubEntries.Length; e++) {
                    ret += GetSubEntry(e).FormattedText;
                }
                return ret;
            }
        }

        public bool HasChoiceEntries => !(choiceEntries == null || choiceEntries.Length == 0);
        public bool HasAlternativeEntries => AlternativeSubEntries != null && AlternativeSubEntries.Length != 0;

        public int ChoiceEntryCount {
            get {
                return !HasChoiceEntries ? 0 : choiceEntries.Length;
            }
        }

        public int SubEntryCount => SubEntries.Length;

        public DialogSubEntry GetSubEntry(int _index)
        {
            bool entryIndexIsValid = _index >= 0 && _index < SubEntries.Length;
            Assert.IsTrue(entryIndexIsValid, "Index must be positive or zero and strictly inferior to the number of sub-entries.");
            return entryIndexIsValid ? SubEntries[_index] : null;
        }

        public override string ToString()
        {
            // The format is "SPEAKER: sub-entries #end triggers#".
            return string.Format("{0}: {1} #{2}#", speaker, SubEntries.EToReadableString(true, ",", null), EndTriggers.EToReadableString(false, ",", null));
        }

        /// <summary>
        /// Drops "DIALOG_" and everything from the first '#': "DIALOG_2.1#3" gives "2.1", and a
        /// null bookmark gives "".
        /// </summary>
        public string GetDepthPath()
        {
            string bookmarkDepth = (Bookmark ?? "").Replace("DIALOG_", "");
            if (bookmarkDepth.IndexOf("#") < 0)
                return bookmarkDepth;
            bookmarkDepth = bookmarkDepth.Replace(
                bookmarkDepth.Substring(
                    bookmarkDepth.IndexOf("#"), bookmarkDepth.Length - bookmarkDepth.IndexOf("#")), "");//replace from # to EOL >> means remove children paths
            return bookmarkDepth;
        }

        public bool IsChildOrSiblingOf(DialogEntry _dialogEntry)
        {
            var depthPath = GetDepthPath();
            var pashDepth2 = _dialogEntry.GetDepthPath();

            // A depth of "0" accepts any entry. Otherwise this path must start with the other one
            // as a plain string prefix, so "2.1" passes for "2".
            bool allow = pashDepth2 == "0" || depthPath.IndexOf(pashDepth2) == 0;

            return allow;
        }
    }
}
