/*
 * Models one selectable answer under a dialog entry: its text, a display type and a list of
 * conditions that gate it. The text is looked up by fullPathId in the event translation table,
 * except when the language is English or the parent dialog carries the test tag. When no
 * translation comes back it falls back to the serialized English text. parentEntry and fullPathId
 * are not serialized and are assigned by DialogDefinition when it is enabled, and the extension
 * class maps each display type to a configured color.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using CryingSuns.Expedition;

namespace CryingSuns.Dialogs
{
    public static class DialogChoiceEntryTypeExtention
    {
        /// <summary>
        /// Risky uses the warning color and Positive the primary color; Neutral, Exit and any other
        /// value share the neutral color.
        /// </summary>
        public static Color GetColor(this DialogChoiceEntryType _type)
        {
            switch (_type) {
                case DialogChoiceEntryType.Risky:
                    return GameConfig.Configuration.ColorsConfiguration.DefaultWarning;
                case DialogChoiceEntryType.Positive:
                    return GameConfig.Configuration.ColorsConfiguration.PrimaryColor;
                default:
                case DialogChoiceEntryType.Neutral:
                case DialogChoiceEntryType.Exit:
                    return GameConfig.Configuration.ColorsConfiguration.DefaultNeutral;
            }
        }
    }

    [System.Serializable]
    public class DialogChoiceEntry : AbstractDialogElement, IDefinitionSubItem
    {
        /// <summary>
        /// Not serialized; rebuilt by the owning DialogDefinition on enable. Both GetChoiceIndex
        /// and the test-tag check in LocalizedRawText depend on it.
        /// </summary>
        [System.NonSerialized] public DialogEntry parentEntry;
        /// <summary>
        /// Key into the event translation table, made of the dialog id, the bookmark and
        /// "dialogchoice-entry." plus this choice's index.
        /// </summary>
        [System.NonSerialized] public string fullPathId;

        [SerializeField]
        [Multiline]
        string text;
        public override string RawText => LocalizedRawText();

        public string OriginaEnText => text;

        public string LocalizedRawText()
        {
            bool hasParentEntry = this.parentEntry != null && this.parentEntry.parentDefinition != null;
            bool isTestEvent = hasParentEntry ? this.parentEntry.parentDefinition.HasTestTag : false;

            if ((GameConfig.Configuration.EventsI18n.LanguageKey == SupportedLanguages.EN.ToString()) || isTestEvent) {
                return this.text;
            }

            // A missing key only trips the assertion; if translate returns null, the English text
            // below is still used.
            Assert.IsTrue(GameConfig.Configuration.EventsI18n.HasTranslation(fullPathId),
                "translation value for event dialog subentry should not be missing : " + fullPathId);
            string localizedText = GameConfig.Configuration.EventsI18n.translate(fullPathId);
            if(localizedText == null) {
                localizedText = this.text;
            }
            return localizedText;
        }

        public override string FormattedText => RawText;

        public bool Risky => entryType == DialogChoiceEntryType.Risky;
        /// <summary>
        /// Any Skill condition makes the choice display as Positive, whatever its serialized type.
        /// </summary>
        public DialogChoiceEntryType Type => IsSkillCondition ? DialogChoiceEntryType.Positive : entryType; // display 'positive' for skill conditions

        [SerializeField]
        List<DialogChoiceCondition> conditions;
        /// <summary>
        /// Created empty on demand, so a choice deserialized without conditions counts as
        /// unconditional instead of throwing.
        /// </summary>
        public List<DialogChoiceCondition> Conditions { get {
                if(conditions == null) {
                    conditions = new List<DialogChoiceCondition>();
                }
                return conditions; } }
        public bool IsConditional => Conditions.Count > 0;

        [SerializeField]
        DialogChoiceEntryType entryType;
        public bool IsSkillCondition => HasConditionOfType(DialogChoiceConditionType.Skill);

        /// <summary>
        /// Compares by reference against the parent's choices and returns the matching position, or
        /// -1 if absent; parentEntry must already be set.
        /// </summary>
        public int GetChoiceIndex()
        {
            int choiceIndex = -1;
            for (int c = 0; c < parentEntry.ChoiceEntryCount; c++) {
                if (parentEntry.ChoiceEntries[c] == this) {
                    choiceIndex = c;
                }
            }
            return choiceIndex;
        }

        public DialogChoiceEntry(string _text, DialogEntry _parentEntry, 
                                 List<DialogChoiceCondition> _conditions,
                                 DialogChoiceEntryType _entryType = DialogChoiceEntryType.Neutral)
        {
            text = _text;
            parentEntry = _parentEntry;
            conditions = _conditions;
            entryType = _entryType;
        }

        public bool HasConditionOfType(DialogChoiceConditionType _dialogConditionType)
        {
            return GetFirstConditionOfType(_dialogConditionType) != null; 
        }

        public DialogChoiceCondition GetFirstConditionOfType(DialogChoiceConditionType _dialogConditionType)
        {
            DialogChoiceCondition resultConditionType = null;

            foreach(DialogChoiceCondition choiceCondition in this.Conditions) {
                if(choiceCondition.ConditionType == _dialogConditionType) {
                    resultConditionType = choiceCondition;
                    break;
                }
            }
            return resultConditionType;
        }

        /// <summary>
        /// Stops at the first failing condition; with no conditions the result stays false, so an
        /// unconditional choice reports false here.
        /// </summary>
        public bool AllConditionsAreFullfilled(RunState _runstate, List<string> _seenTriggers = null)
        {
            bool fullfilled = false;
            foreach (DialogChoiceCondition condition in Conditions) {
                fullfilled = condition.IsFullfilled(_runstate, _seenTriggers);
                if (!fullfilled) {
                    break;
                }
            }
            return fullfilled;
        }
    }
}
