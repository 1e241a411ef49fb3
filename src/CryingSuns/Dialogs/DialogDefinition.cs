/*
 * Dialog asset made of an ordered array of entries, each with sub-entries, optional alternative
 * sub-entries and choices. The links between these parts are not serialized, so OnEnable rebuilds
 * them on every enable and before every serialization. It restores parent pointers, the next-entry
 * and next-sub-entry chains, sibling indices and the dotted translation keys built by
 * GetFullPathIdForEntry. Lookups work by index or by bookmark, and TotalENCountWord sums the
 * English source words across all texts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using CryingSuns.Tools;

namespace CryingSuns.Dialogs
{
    [Serializable]
    [CreateAssetMenu(fileName = "DialogDefinition.asset", menuName = "Crying Suns/Definitions/Dialog Definition")]
    public class DialogDefinition : GenericDefinition, ISerializationCallbackReceiver
    {
        public override bool ShouldTestDatabasePresence => false;

        [SerializeField]
        string dialogSource;
        public string DialogSource => dialogSource;
        public bool HasDialogSource => !string.IsNullOrEmpty(this.DialogSource);

        /// <summary>
        /// Tags are matched as plain strings, such as "special=story".
        /// </summary>
        public bool HasStoryTag => this.HasTag("special=story");
        public bool HasQuestAndStoryTag => this.HasStoryTag && this.HasTag("special=quest");

        public bool HasSceneTag => this.HasTag("scene");
        public bool HasTestTag => this.HasTag("test");

        [SerializeField]
        SupportedLanguages locale;
        public SupportedLanguages Locale => locale;

        [SerializeField]
        int wordCount;
        public int WordCount => wordCount;

        [SerializeField]
        DialogEntry[] entries;
        public DialogEntry[] Entries => entries;

        /// <summary>
        /// Looks up the lowercase tag "boss".
        /// </summary>
        public bool IsBossDialog => HasTag("BOSS".ToLower());

        /// <summary>
        /// Not serialized, so it holds only for the instance that Init was called on.
        /// </summary>
        bool isGeneratedDuringEventImport;
        public bool IsGeneratedDuringEventImport => isGeneratedDuringEventImport;

        /// <summary>
        /// Runtime links are not built here; they are built when OnEnable or OnBeforeSerialize
        /// runs.
        /// </summary>
        public void Init(string _id, TagsList _tagsList, 
                         DialogEntry[] _entries, SupportedLanguages _locale, string _dialogSource = null, bool _isFromEventImporter = false)
        {
            base.Init(_id, _tagsList);
            this.entries = _entries;
            this.dialogSource = _dialogSource;
            this.locale = _locale;
            this.isGeneratedDuringEventImport = _isFromEventImporter;
        }

        /// <summary>
        /// For choices, parentEntry is assigned before the path id because GetChoiceIndex walks the
        /// parent's choice list. Sub-entries are read through DialogEntry.SubEntries, which returns
        /// the alternative array once the entry has been shown.
        /// </summary>
        void OnEnable()
        {
            for (int e = 0; e < EntryCount; e++) {
                DialogEntry entry = entries[e];
                entry.parentDefinition = this;

                bool hasNextEntry = e < EntryCount - 1;
                // The last entry gets null, which ends the chain.
                entry.nextEntry = hasNextEntry ? entries[e + 1] : null;

                for (int s = 0; s < entry.SubEntryCount; s++) {
                    DialogSubEntry subEntry = entry.SubEntries[s];
                    subEntry.fullPathId = GetFullPathIdForEntry(entry, subEntry);
                    subEntry.parentEntry = entry;
                    subEntry.siblingIndex = s;

                    bool hasNextSub = s < entry.SubEntryCount - 1;
                    subEntry.nextSubEntry = hasNextSub ? entry.SubEntries[s + 1] : null;
                }

                if (entry.AlternativeSubEntries != null) {
                    for (int a = 0; a < entry.AlternativeSubEntries.Length; a++) {
                        DialogSubEntry alternativeSubEntry = entry.AlternativeSubEntries[a];
                        // Alternatives get path ids only; their parent, sibling and next links are
                        // left as they are.
                        alternativeSubEntry.fullPathId = GetFullPathIdForEntry(entry, null, alternativeSubEntry);
                    }
                }

                // choice id formats are generated here the first time OnEnable is played
                if (entry.HasChoiceEntries) {
                    for (int i = 0; i < entry.ChoiceEntryCount; i++) {
                        var choiceEntry = entry.ChoiceEntries[i];
                        choiceEntry.parentEntry = entry;
                        choiceEntry.fullPathId = GetFullPathIdForEntry(entry, choiceEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the data of every end trigger of type Dialog, in entry order; the entry array
        /// must be non-null.
        /// </summary>
        public List<string> GetDialogTriggerValues()
        {
            List<string> dialogTriggers = new List<string>();
            foreach (DialogEntry entry in this.Entries) {
                foreach (DialogTrigger trigger in entry.EndTriggers) {
                    if (trigger.TriggerType == DialogTriggerType.Dialog)
                            dialogTriggers.Add(trigger.TriggerData);
                }
            }
            return dialogTriggers;
        }

        /// <summary>
        /// One of the two sub-entry arguments is expected; with neither, the assertion fails and
        /// the key ends in a bare dot. For example, id "d", bookmark "B" and the second sub-entry
        /// give "d.B.sub-entry.1".
        /// </summary>
        public string GetFullPathIdForEntry(DialogEntry _dialogEntry, DialogSubEntry _dialogSubEntry = null, DialogSubEntry _alternativeDialogSubEntry = null)
        {
            string suffix = "";
            if (_dialogSubEntry != null) {
                suffix = "sub-entry." + GetSubEntryIndex(_dialogEntry, _dialogSubEntry);
            }
            else if(_alternativeDialogSubEntry != null) {
                // IndexOf returns -1 when the alternative is not in this entry's array.
                suffix = "alternative-subentry." + Array.IndexOf(_dialogEntry.AlternativeSubEntries, _alternativeDialogSubEntry);
            }
            else {
                Assert.IsTrue(false, "should provide at least one value for either _dialogSubEntry or _alternativeDialogSubEntry");
            }
            return GetFullPathIdForEntry(_dialogEntry, suffix);
        }

        public string GetFullPathIdForEntry(DialogEntry _dialogEntry, DialogChoiceEntry _dialogChoiceEntry)
        {
            return this.GetFullPathIdForEntry(_dialogEntry, "dialogchoice-entry." + _dialogChoiceEntry.GetChoiceIndex());
        }

        string GetFullPathIdForEntry(DialogEntry _dialogEntry, string _suffix)
        {
            // A null bookmark concatenates as empty text, giving "id..suffix".
            return this.Id + "." + _dialogEntry.Bookmark + "." + _suffix;
        }

        /// <summary>
        /// Compares by reference over the in-use sub-entries; returns -1 when not found.
        /// </summary>
        int GetSubEntryIndex(DialogEntry _dialogEntry, DialogSubEntry _dialogSubEntry)
        {
            for (int s = 0; s < _dialogEntry.SubEntryCount; s++) {
                if (_dialogEntry.SubEntries[s] == _dialogSubEntry)
                    return s;
            }
            return -1;
        }

        public int EntryCount {
            get {
                return entries == null ? 0 : entries.Length;
            }
        }

        /// <summary>
        /// An out-of-range index or a missing array fails the assertion and returns null rather
        /// than throwing.
        /// </summary>
        public DialogEntry this[int _index] {
            get {
                bool indexIsValid = entries != null && _index >= 0 && _index < entries.Length;
                Assert.IsTrue(indexIsValid, "Index must be positive or zero and strictly inferior to the number of entries.");
                return indexIsValid ? entries[_index] : null;
            }
        }

        /// <summary>
        /// Same as GetBookmarkedEntry but asserts when the bookmark is absent, with a message
        /// naming the dialog by id and asset name.
        /// </summary>
        public DialogEntry this[string _bookmark] {
            get {
                DialogEntry entry = GetBookmarkedEntry(_bookmark);
                string id = this.Id + "/" + this.name;
                Assert.IsNotNull(entry, "Bookmark '" + _bookmark + "' unfound in " + id);
                return entry;
            }
        }

        /// <summary>
        /// Returns the first entry whose bookmark equals the argument, or null.
        /// </summary>
        public DialogEntry GetBookmarkedEntry(string _bookmark)
        {
            DialogEntry bookmarkedEntry = null;
            foreach (DialogEntry entry in entries) {
                if (entry.Bookmark == _bookmark) {
                    bookmarkedEntry = entry;
                    break;
                }
            }
            return bookmarkedEntry;
        }

        public bool BookmarkExists(string _bookmark)
        {
            return GetBookmarkedEntry(_bookmark) != null;
        }

        /// <summary>
        /// Counts words with ECountWords on the untranslated text of sub-entries, alternatives and
        /// choices; a null entry array gives 0.
        /// </summary>
        public int TotalENCountWord()
        {
            int wc = 0;
            if (Entries != null) {
                foreach (var e in Entries) {
                    foreach (DialogSubEntry s in e.SubEntries) {
                        int sc = s.OriginaEnText.ECountWords();
                        wc += sc;
                    }

                    if (e.HasAlternativeEntries) {
                        foreach (DialogSubEntry s in e.AlternativeSubEntries) {
                            int sc = s.OriginaEnText.ECountWords();
                            wc += sc;
                        }
                    }

                    if (e.HasChoiceEntries) {
                        foreach (var c in e.ChoiceEntries) {
                            int cc = c.OriginaEnText.ECountWords();
                            wc += cc;
                        }
                    }
                }
            }
            return wc;
        }

        #region Serialization

        /// <summary>
        /// Rebuilding the links before each save keeps path ids and chains current in the editor,
        /// since none of them are written out.
        /// </summary>
        public void OnBeforeSerialize()
        {
            OnEnable();
        }

        /// <summary>
        /// Nothing to do here; the links are rebuilt by OnEnable.
        /// </summary>
        public void OnAfterDeserialize() { }

        #endregion
    }
}
