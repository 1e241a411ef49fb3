/*
 * Keeps a rolling log of the last ten actions the AI took, skipping NoCombatAction, and renders it
 * as text; each entry stores the action and the member's name as it was at log time.
 */
using CryingSuns.Fight.AI.Actions;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CryingSuns.Fight.AI
{
	public struct CombatLogEntry
	{
		private AbstractCombatAction action;
		private string relatedFleetMemberName;
		public CombatLogEntry(AbstractCombatAction action, IFleetMember relatedFleetMember)
		{
			this.action = action;
			// The name is copied when the entry is logged, so a later change to the member does
			// not alter the entry.
			relatedFleetMemberName = (relatedFleetMember != null)? relatedFleetMember.Name : "No related fleet member";
		}

		public override string ToString()
		{
			if(action.SaveAPForLater)
			{
				return $"Save AP for later for action : {action.Situation.Parameters.SituationType}:{action.ToString()}\n-> {relatedFleetMemberName}";
			}
			return $"{action.Situation.Parameters}:{action.ToString()}\n-> {relatedFleetMemberName}";
		}
	}

	public static class CombatLogger
	{
		private const int MAX_ENTRIES = 10;
		/// <summary>
		/// Every read of Entries refills this same list, so a wrapper returned by an earlier read
		/// shows the latest contents.
		/// </summary>
		private static List<CombatLogEntry> entriesList = new List<CombatLogEntry>(MAX_ENTRIES);
		private static LinkedList<CombatLogEntry> entries = new LinkedList<CombatLogEntry>();

		public static ReadOnlyCollection<CombatLogEntry> Entries
		{
			get
			{
				entriesList.Clear();
				entriesList.AddRange(entries);
				return entriesList.AsReadOnly();
			}
		}

		public static void LogAction(AbstractCombatAction action, IFleetMember relatedFleetMember) 
		{
			if(action.ActionType != AICombatActionType.NoCombatAction)
			{
				// Drops the oldest entry first so the log never exceeds MAX_ENTRIES.
				if(entries.Count >= MAX_ENTRIES)
				{
					entries.RemoveFirst();
				}
				entries.AddLast(new CombatLogEntry(action, relatedFleetMember));
			}
		}

		public static string GetLogContent()
		{
			// Returns null when the log is empty; otherwise it returns the entries joined by
			// newlines.
			string content = null;
			foreach (CombatLogEntry entry in entries)
			{
				if(content != null)
				{
					content += "\n";
				}
				content += entry;
			}
			return content;
		}
	}
}
