// Stand-in for PlayMaker's FsmEvent, written from this project's calls.
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
	/// <summary>A named event; events are shared by name across every FSM.</summary>
	public class FsmEvent
	{
		private static readonly Dictionary<string, FsmEvent> events = new Dictionary<string, FsmEvent>();

		public const string FinishedName = "FINISHED";

		public string Name { get; private set; }

		public FsmEvent(string _name)
		{
			Name = _name;
		}

		public static FsmEvent Finished
		{
			get { return GetFsmEvent(FinishedName); }
		}

		public static FsmEvent GetFsmEvent(string _name)
		{
			if (_name == null)
				return null;

			lock (events)
			{
				FsmEvent fsmEvent;
				if (!events.TryGetValue(_name, out fsmEvent))
				{
					fsmEvent = new FsmEvent(_name);
					events[_name] = fsmEvent;
				}
				return fsmEvent;
			}
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
