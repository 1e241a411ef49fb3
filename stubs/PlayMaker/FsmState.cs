// Stand-in for PlayMaker's FsmState, written from this project's calls.
namespace HutongGames.PlayMaker
{
	/// <summary>A state of an FSM: its actions and its outgoing transitions.</summary>
	public class FsmState
	{
		private FsmStateAction[] actions = new FsmStateAction[0];

		public string Name { get; set; }
		public Fsm Fsm { get; internal set; }
		public FsmTransition[] Transitions { get; set; } = new FsmTransition[0];

		public FsmState(Fsm _fsm, string _name)
		{
			Fsm = _fsm;
			Name = _name;
		}

		/// <summary>The state's actions, run in order. Setting them binds each one to this state.</summary>
		public FsmStateAction[] Actions
		{
			get { return actions; }
			set
			{
				actions = value ?? new FsmStateAction[0];
				foreach (FsmStateAction action in actions)
				{
					if (action != null)
						action.Init(this);
				}
			}
		}

		public FsmTransition GetTransition(string _eventName)
		{
			foreach (FsmTransition transition in Transitions)
			{
				if (transition != null && transition.EventName == _eventName)
					return transition;
			}
			return null;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
