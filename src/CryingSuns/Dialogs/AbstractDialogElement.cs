/*
 * Base for dialog elements that keeps a serialized name, a list of end triggers and an ends-dialog
 * flag, and answers queries over those triggers. Callers can sort the triggers into pre and post
 * queues, ask whether the dialog must wait, or look triggers up by type. AddEndTrigger keeps a
 * Waiting trigger at the end of the list by dropping Waiting triggers whenever a trigger of
 * another type is added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Dialogs
{
	public abstract class AbstractDialogElement : IDialogElement
	{
		#region Reference

		[SerializeField]
		[HideInInspector]
		protected string name;

		[SerializeField]
		protected List<DialogTrigger> endTriggers;
		public List<DialogTrigger> EndTriggers { get { return endTriggers; } }
		public abstract string RawText { get; }
		public abstract string FormattedText { get; }

        [SerializeField]
		private  bool endsDialog;
		public bool EndsDialog { get { return endsDialog; } }

        #endregion



        #region public_interface

        public virtual void FillWithTriggersNeedingProcessing(Queue<DialogTrigger> _preQueue, Queue<DialogTrigger> _postQueue)
        {
            FillWithTriggersNeedingProcessing(_preQueue, DialogTriggerProcessingPhase.Pre);
            FillWithTriggersNeedingProcessing(_postQueue, DialogTriggerProcessingPhase.Post);
        }

        /// <summary>
        /// Clears the queue first, so a reused queue holds only this element's triggers for the
        /// given phase, in list order.
        /// </summary>
        private void FillWithTriggersNeedingProcessing(Queue<DialogTrigger> _queue, DialogTriggerProcessingPhase _phase)
        {
            _queue.Clear();
            foreach (DialogTrigger trigger in EndTriggers)
            {
                if (trigger.NeedsProcessingForPhase(_phase))
                {
                    _queue.Enqueue(trigger);
                }
            }
        }

		/// <summary>
		/// Stops at the first trigger whose ShouldWait returns true. The flag passed is true only
		/// for the final index: with three triggers, only i == 2 passes true.
		/// </summary>
		public bool ShouldWaitForTrigger()
		{
			bool shouldWait = false;

			//The wait trigger must be the last one.
			for(int i = 0 ; i < EndTriggers.Count ; i++)
			{
				DialogTrigger endTrigger = EndTriggers[i];

				//If the trigger is the last one, we don't care about wantDelayed.
				bool wantDelayed = (i == EndTriggers.Count - 1);
				if(endTrigger.ShouldWait(wantDelayed))
				{
					shouldWait = true;
					break;
				}
			}

			return shouldWait;
		}

		/// <summary>
		/// Appends matches to the given list without clearing it, so one list can gather triggers
		/// from several elements. A new list is created only when none is passed.
		/// </summary>
		public List<DialogTrigger> FillWithTriggersOfType(DialogTriggerType _triggerType, List<DialogTrigger> _listToFill = null)
		{
			List<DialogTrigger> result = _listToFill ?? new List<DialogTrigger>();

			foreach(DialogTrigger trigger in EndTriggers)
			{
				if(trigger.TriggerType == _triggerType)
				{
					result.Add(trigger);
				}
			}

			return result;
		}

		public DialogTrigger GetFirstTriggerOfType(DialogTriggerType _triggerType)
		{
			foreach(DialogTrigger trigger in EndTriggers)
			{
				if(trigger.TriggerType == _triggerType)
				{
					return trigger;
				}
			}

			return null;
		}

		/// <summary>
		/// Creates the list on first use, because a serialized element may not have one yet.
		/// </summary>
		public void AddEndTrigger(DialogTrigger _endTrigger)
		{
			if(EndTriggers == null)
			{
				endTriggers = new List<DialogTrigger>();
			}

			// Adding any non-Waiting trigger removes the Waiting triggers already present. A
			// Waiting trigger therefore survives only if it is added after the others, which keeps
			// it last.
			if(_endTrigger.TriggerType != DialogTriggerType.Waiting)
				EndTriggers.RemoveAll((DialogTrigger trigger) => { return trigger.TriggerType == DialogTriggerType.Waiting; });

			EndTriggers.Add(_endTrigger);	
		}

		public void SetEndsDialog(bool _endsDialog)
		{
			endsDialog = _endsDialog;
		}

		public override string ToString()
		{
			return GetType().Name + "_" + name;
		}
		#endregion
	}
}
