// Stand-in for PlayMaker's FsmTransition, written from this project's calls.
namespace HutongGames.PlayMaker
{
	/// <summary>An edge of the graph: on the event, go to ToState.</summary>
	public class FsmTransition
	{
		public FsmEvent FsmEvent { get; set; }
		public string ToState { get; set; }

		public FsmTransition()
		{
		}

		public FsmTransition(string _eventName, string _toState)
		{
			FsmEvent = FsmEvent.GetFsmEvent(_eventName);
			ToState = _toState;
		}

		public string EventName
		{
			get { return FsmEvent != null ? FsmEvent.Name : string.Empty; }
		}

		public override string ToString()
		{
			return EventName + " -> " + ToState;
		}
	}
}
