// Stand-in for PlayMaker's Fsm, written from this project's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// A finite state machine: states with transitions on named events, plus global transitions.
	/// An event follows the active state's transition for it, else a global one: the old state's actions get
	/// OnExit, the new state's actions get OnEnter in order. Events sent while a state is being switched (from
	/// OnEnter/OnExit) are queued and handled right after. The active state's unfinished actions get OnUpdate
	/// every frame; when all of them have finished, the state sends FINISHED.
	/// </summary>
	public class Fsm
	{
		private struct QueuedEvent
		{
			public FsmEvent fsmEvent;
			public int entry; // for FINISHED: the visit of the state that sent it; 0 otherwise
		}

		private class Delayed
		{
			public FsmEvent fsmEvent;
			public float remaining;
		}

		private const int MaxTransitionsPerEvent = 1000;

		private readonly Queue<QueuedEvent> queue = new Queue<QueuedEvent>();
		private readonly List<Delayed> delayedEvents = new List<Delayed>();
		private bool processing;
		private int entry;
		private bool finishedSent;

		public string Name { get; set; } = "FSM";
		public MonoBehaviour Owner { get; private set; }
		public FsmState[] States { get; private set; } = new FsmState[0];
		public FsmTransition[] GlobalTransitions { get; private set; } = new FsmTransition[0];
		public string StartState { get; set; }
		public FsmState ActiveState { get; private set; }
		public FsmState PreviousActiveState { get; private set; }
		public bool IsSwitchingState { get; private set; }
		public bool Started { get; private set; }

		public Fsm(MonoBehaviour _owner)
		{
			Owner = _owner;
		}

		public GameObject GameObject
		{
			get { return Owner != null ? Owner.gameObject : null; }
		}

		public bool Active
		{
			get { return Started && ActiveState != null; }
		}

		public string ActiveStateName
		{
			get { return ActiveState != null ? ActiveState.Name : string.Empty; }
		}

		/// <summary>Replaces the graph: its states, transitions and start state. The FSM is stopped.</summary>
		public void SetGraph(string _startState, FsmState[] _states, FsmTransition[] _globalTransitions)
		{
			States = _states ?? new FsmState[0];
			foreach (FsmState state in States)
			{
				state.Fsm = this;
				state.Actions = state.Actions;
			}
			GlobalTransitions = _globalTransitions ?? new FsmTransition[0];
			StartState = _startState;
			ActiveState = null;
			PreviousActiveState = null;
			Started = false;
		}

		public FsmState GetState(string _name)
		{
			foreach (FsmState state in States)
			{
				if (state.Name == _name)
					return state;
			}
			return null;
		}

		/// <summary>Enters the start state (once), then handles the events sent before.</summary>
		public void Start()
		{
			if (Started)
				return;

			FsmState startState = GetState(StartState);
			if (startState == null && States.Length > 0)
				startState = States[0];
			if (startState == null)
				return;

			Started = true;
			processing = true;
			try
			{
				SwitchState(startState);
			}
			finally
			{
				processing = false;
			}
			ProcessQueue();
		}

		public void Event(string _eventName)
		{
			Event(FsmEvent.GetFsmEvent(_eventName));
		}

		/// <summary>Sends the event named after the enum value (the game sends its controllers' events as enums).</summary>
		public void Event(Enum _event)
		{
			Event(_event.ToString());
		}

		public void Event(FsmEvent _fsmEvent)
		{
			if (_fsmEvent == null || States.Length == 0)
				return;

			queue.Enqueue(new QueuedEvent { fsmEvent = _fsmEvent });
			ProcessQueue();
		}

		/// <summary>Sends the event after that many seconds of frames of the owner.</summary>
		public void DelayedEvent(FsmEvent _fsmEvent, float _delay)
		{
			if (_fsmEvent == null)
				return;

			delayedEvents.Add(new Delayed { fsmEvent = _fsmEvent, remaining = _delay });
		}

		/// <summary>True when a state transition or a global transition is taken on that event.</summary>
		public bool HasEvent(string _eventName)
		{
			foreach (FsmTransition transition in GlobalTransitions)
			{
				if (transition.EventName == _eventName)
					return true;
			}
			foreach (FsmState state in States)
			{
				if (state.GetTransition(_eventName) != null)
					return true;
			}
			return false;
		}

		public GameObject GetOwnerDefaultTarget(FsmOwnerDefault _ownerDefault)
		{
			if (_ownerDefault == null)
				return null;
			if (_ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner)
				return GameObject;
			return _ownerDefault.GameObject != null ? _ownerDefault.GameObject.Value : null;
		}

		/// <summary>One frame: the delayed events that are due, then OnUpdate of the active state's unfinished actions.</summary>
		public void Update()
		{
			if (!Started)
				return;

			if (delayedEvents.Count > 0)
			{
				float deltaTime = Time.deltaTime;
				foreach (Delayed delayed in delayedEvents.ToArray())
				{
					delayed.remaining -= deltaTime;
					if (delayed.remaining <= 0f)
					{
						delayedEvents.Remove(delayed);
						Event(delayed.fsmEvent);
					}
				}
			}

			FsmState state = ActiveState;
			if (state == null)
				return;

			int updatedEntry = entry;
			foreach (FsmStateAction action in state.Actions)
			{
				if (action == null || !action.Enabled || action.Finished)
					continue;

				action.OnUpdate();

				if (entry != updatedEntry)
					return;
			}
			CheckFinished();
		}

		private void ProcessQueue()
		{
			if (processing || !Started)
				return;

			processing = true;
			try
			{
				int transitions = 0;
				while (queue.Count > 0)
				{
					QueuedEvent queued = queue.Dequeue();
					if (queued.entry != 0 && queued.entry != entry)
						continue;

					FsmTransition transition = ActiveState != null ? ActiveState.GetTransition(queued.fsmEvent.Name) : null;
					if (transition == null)
					{
						foreach (FsmTransition global in GlobalTransitions)
						{
							if (global.EventName == queued.fsmEvent.Name)
							{
								transition = global;
								break;
							}
						}
					}
					if (transition == null)
						continue;

					FsmState toState = GetState(transition.ToState);
					if (toState == null)
					{
						Debug.LogError("FSM '" + Name + "': transition '" + transition.EventName + "' goes to unknown state '" + transition.ToState + "'");
						continue;
					}

					if (++transitions > MaxTransitionsPerEvent)
					{
						Debug.LogError("FSM '" + Name + "': more than " + MaxTransitionsPerEvent + " transitions in a row, stopped at state '" + ActiveStateName + "'");
						queue.Clear();
						break;
					}

					SwitchState(toState);
				}
			}
			finally
			{
				processing = false;
			}
		}

		private void SwitchState(FsmState _toState)
		{
			IsSwitchingState = true;
			try
			{
				FsmState fromState = ActiveState;
				if (fromState != null)
				{
					foreach (FsmStateAction action in fromState.Actions)
					{
						if (action != null && action.Enabled)
							action.OnExit();
					}
				}

				PreviousActiveState = fromState;
				ActiveState = _toState;
				entry++;
				finishedSent = false;

				FsmStateAction[] actions = _toState.Actions;
				foreach (FsmStateAction action in actions)
				{
					if (action != null)
						action.Finished = false;
				}
				foreach (FsmStateAction action in actions)
				{
					if (action != null && action.Enabled)
						action.OnEnter();
				}
			}
			finally
			{
				IsSwitchingState = false;
			}
			CheckFinished();
		}

		private void CheckFinished()
		{
			FsmState state = ActiveState;
			if (state == null || finishedSent)
				return;

			foreach (FsmStateAction action in state.Actions)
			{
				if (action != null && action.Enabled && !action.Finished)
					return;
			}

			finishedSent = true;
			queue.Enqueue(new QueuedEvent { fsmEvent = FsmEvent.Finished, entry = entry });
			ProcessQueue();
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
