/*
 * A serializable pair of a trigger type and a raw data string, with helpers that read the string
 * by type and say how the dialog runner should treat the trigger. Each parser asserts the expected
 * type, then splits the data: WinFail on '|', Outcome on ',', Fight on '/'. ShouldWait and
 * NeedsProcessingForPhase decide waiting and phase handling. The GetConclusion extension maps a
 * type to the result of handling it.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Dialogs
{
    [Serializable]
    public class DialogTrigger : IDefinitionSubItem
    {
        [SerializeField]
        private DialogTriggerType triggerType;

        [SerializeField]
        private string triggerData;


        public DialogTriggerType TriggerType { get { return triggerType; } }
        public string TriggerData { get { return triggerData; } }

        /// <summary>
        /// Defaults to a Waiting trigger with empty data.
        /// </summary>
        public DialogTrigger(DialogTriggerType _triggerType = DialogTriggerType.Waiting, string _triggerData = "")
        {
            triggerType = _triggerType;
            triggerData = _triggerData;
        }

        public string GetWinFailBookmark(bool _win)
        {
            Assert.IsTrue(TriggerType == DialogTriggerType.WinFail, "Event type should be WinFail");
            // For example, "won|lost" yields "won" on a win and "lost" otherwise. Data with no '|'
            // splits into one element, so asking for the fail bookmark indexes past the array.
            string[] bookmarks = TriggerData.Split('|');
            Assert.IsTrue(bookmarks.Length == 2, "Event data for WinFail trigger should match winBookmark|failBookmark");
            if (_win) return bookmarks[0];

            return bookmarks[1];

        }

        public string[] GetOutcomeIds()
        {
            Assert.IsTrue(TriggerType == DialogTriggerType.Outcome, "Event type should be Outcome");
            // Null or empty data gives an empty array rather than one empty id; "a,b" gives ["a",
            // "b"].
            if (!String.IsNullOrEmpty(TriggerData))
                return TriggerData.Split(',');

            return new string[0];
        }

        public string[] GetFightData()
        {
            Assert.IsTrue(TriggerType == DialogTriggerType.Fight, "Event type should be Fight");
            // "x/y" gives ["x", "y"]; null or empty data gives an empty array.
            if (!String.IsNullOrEmpty(TriggerData))
                return TriggerData.Split('/');

            return new string[0];
        }

        public bool ShouldWait(bool _isLastTrigger)
        {
            bool _result = false;
            
            // Seen waits only when it is the last trigger; WinFail or any type not listed returns
            // false.
            switch(TriggerType)
            {
                case DialogTriggerType.Waiting:
                case DialogTriggerType.GoToBookmark:
                case DialogTriggerType.Outcome:
                case DialogTriggerType.Custom:
                case DialogTriggerType.Fight:
                case DialogTriggerType.Dialog:
                    _result = true;
                    break;
                case DialogTriggerType.Seen:
                    _result = _isLastTrigger;
                    break;
            }

            return _result;
        }

        public bool NeedsProcessingForPhase(DialogTriggerProcessingPhase _phase)
        {
            // By default only non-Waiting triggers are processed, and only in the Post phase;
            // Custom triggers leave the decision entirely to CustomTriggerController, keyed by
            // their data.
            bool _result = _phase == DialogTriggerProcessingPhase.Post && TriggerType != DialogTriggerType.Waiting;
            if (TriggerType == DialogTriggerType.Custom)
            {
                _result = CustomTriggerController.NeedProcessingForPhase(triggerData, _phase);
            }
            return _result;
        }
        
        public override string ToString()
        {
            // For example, "Outcome|a,b".
            return TriggerType + "|" + TriggerData;
        }
    }

    public static class DialogTriggerTypeExtensions
    {
        public static HandleTriggerConclusion GetConclusion(this DialogTriggerType _triggerType)
        {
            HandleTriggerConclusion _result;
            // GoToBookmark ends through a go-to; Outcome, Custom and Fight wait for a callback;
            // Seen and Dialog do not. Any other type, such as Waiting or WinFail, fails the
            // assertion and falls back to not waiting.
            switch (_triggerType)
            {
                case DialogTriggerType.GoToBookmark:
                    _result = HandleTriggerConclusion.EndedWithGoToTrigger;
                    break;
                case DialogTriggerType.Outcome:
                case DialogTriggerType.Custom:
                case DialogTriggerType.Fight:
                    _result = HandleTriggerConclusion.WaittingForTriggerCallback;
                    break;
                case DialogTriggerType.Seen:
                case DialogTriggerType.Dialog:
                    _result = HandleTriggerConclusion.NotWaittingForTriggerCallback;
                    break;
                default:
                    Assert.IsTrue(false, "DialogTriggerType " + _triggerType + " is not implemented for GetConclusion");
                    _result = HandleTriggerConclusion.NotWaittingForTriggerCallback;
                    break;
            }
            return _result;
        }
    }
}
