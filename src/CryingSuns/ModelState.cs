/*
 * Holds a model's current state of type T and forwards each change to registered PlayMaker FSMs as
 * events. ChangeState raises OnStateChanged. OnStateChangeCallback is subscribed when a provider
 * registers and the list is empty. For each provider it sends "model_leave_<old>" and then
 * "model_<new>", after asserting that the FSM handles the entry event. Removals are buffered and
 * flushed both before and after each dispatch, so a provider can unregister while an event is
 * being handled.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Assertions;
using System;

namespace CryingSuns
{
	public class ModelState<T>
	{
		/// <summary>
		/// Providers whose FSMs receive the model events.
		/// </summary>
		[NonSerialized]
		List<IFiniteStateMachineProvider> fsmProviders = new List<IFiniteStateMachineProvider>();
		/// <summary>
		/// Pending removals, applied only by EffectivelyRemoveBufferedFsm.
		/// </summary>
		[NonSerialized]
		List<IFiniteStateMachineProvider> fsmProvidersToRemove = new List<IFiniteStateMachineProvider>();

		public T State
		{
			get ;
			private set;
		}

		public event UnityAction<ModelState<T>, T, T> OnStateChanged;

		/// <summary>
		/// Raises OnStateChanged even when _state equals the current State.
		/// </summary>
		public void ChangeState(T _state)
		{
			T prevS = State;
			State = _state;

			if(OnStateChanged != null)
				OnStateChanged(this, prevS, _state);
		}

		/// <summary>
		/// Changes State only when the current value is in _stateIfs. Example: with State A,
		/// ChangeStateIf(C, A, B) moves to C; with State D the assertion fails and State stays D.
		/// </summary>
		public void ChangeStateIf(T _state, params T[] _stateIfs)
		{
			T prevS = State;
			if(Array.IndexOf(_stateIfs, prevS)>=0)
			{
				State = _state;

				if(OnStateChanged != null)
					OnStateChanged(this, prevS, _state);
			}
			else
			{
				Assert.IsTrue(false, 
				           "Upon changing State of "+this+" To \""+_state+"\", previousState "+
				           "\""+prevS+ "\" is not handled. PreviousState should be among "+Tools.ListTools.ToString(_stateIfs));
			}

		}

		/// <summary>
		/// Searches global transitions first, then the active state's, for one named _event; if
		/// neither has it, asserts that the provider silences it. A null active state only logs a
		/// warning.
		/// </summary>
		public void CheckEventOk(IFiniteStateMachineProvider _fsmProvider, string _event, T _previousState)
		{
			bool eventFound = false;
			// A destroyed Unity object compares equal to null only through the MonoBehaviour ==
			// operator, hence the cast.
			if(_fsmProvider is MonoBehaviour)
				Assert.IsFalse((_fsmProvider as MonoBehaviour)==null,
				               "fsmProvider was null when checking event \""+_event+"\" from state \""+_previousState+"\" of "+this);
			else
				Assert.IsNotNull(_fsmProvider,
				                 "fsmProvider was null when checking event \""+_event+"\" from state \""+_previousState+"\" of "+this);
			
			HutongGames.PlayMaker.Fsm fsm = _fsmProvider.FiniteStateMachine;
			foreach(var t in fsm.GlobalTransitions)
			{
				eventFound = (t.EventName==_event);
				if(eventFound) break;
			}
			
			if(!eventFound)
			{
				HutongGames.PlayMaker.FsmState fsmState = fsm.ActiveState;
				if(fsmState == null)
				{
					Debug.LogWarning("Current State is null for state machine : "+fsm.Name+ " for event : "+_event);
					return; //No transition found for event
				}
				foreach(var t in fsmState.Transitions)
				{
					eventFound = (t.EventName==_event);
					if(eventFound) break;
				}
			}
			
			if(!eventFound)
			{
				Assert.IsTrue(_fsmProvider.ShouldSilenceTransition( _event, fsm.ActiveStateName),
				              "No transition found for event \""+_event+"\" in State \""+fsm.ActiveStateName+"\" model state was \""+_previousState+"\" in StateMachine \""+fsm.Name+"\"");
			}
		}

		void OnStateChangeCallback(ModelState<T> model, T _oldState, T _newState)
		{
			// Example: going from Idle to Combat sends "model_leave_Idle" then "model_Combat";
			// only the entry event is checked.
			string fsmEvent1 = "model_leave_"+_oldState.ToString();
			string fsmEvent2 = "model_"+_newState.ToString();


			//Remove before sending event as new state machine may register
			EffectivelyRemoveBufferedFsm();

			// Iterates a copy, so providers added by the events don't alter the loop.
			foreach(IFiniteStateMachineProvider fsmP in fsmProviders.ToArray())
			{
				CheckEventOk(fsmP, fsmEvent2, _oldState);
				HutongGames.PlayMaker.Fsm fsm = fsmP.FiniteStateMachine;
				
				// FSMs on inactive GameObjects only get events they declare, queued through
				// DelayedEvent with zero delay.
				if(fsm.GameObject ==null || fsm.GameObject.activeInHierarchy)
				{
					fsm.Event(fsmEvent1);
					fsm.Event(fsmEvent2);
				}
				else
				{
					if(fsm.HasEvent(fsmEvent1))
					{
						HutongGames.PlayMaker.FsmEvent fsmEvt = HutongGames.PlayMaker.FsmEvent.GetFsmEvent(fsmEvent1);
						fsm.DelayedEvent(fsmEvt, 0);
					}
					
					if(fsm.HasEvent(fsmEvent2))
					{
						HutongGames.PlayMaker.FsmEvent fsmEvt = HutongGames.PlayMaker.FsmEvent.GetFsmEvent(fsmEvent2);
						fsm.DelayedEvent(fsmEvt, 0);
					}
				}
			}

			EffectivelyRemoveBufferedFsm();
		}

		public void RegisterToStateMachineProvider(IFiniteStateMachineProvider _fsmProvider)
		{
			// Removing before adding keeps the handler subscribed only once.
			if(fsmProviders.Count==0)
			{
				this.OnStateChanged -= OnStateChangeCallback;
				this.OnStateChanged += OnStateChangeCallback;
			}
			fsmProviders.Add(_fsmProvider);
		}

		/// <summary>
		/// The removal is buffered; cleanImmediately flushes it now instead of at the next state
		/// change.
		/// </summary>
		public void UnRegisterFromStateMachineProvider(IFiniteStateMachineProvider _fsmProvider, bool cleanImmediately=false)
		{
			fsmProvidersToRemove.Add(_fsmProvider);

			if(fsmProviders.Count==0)
				this.OnStateChanged -= OnStateChangeCallback;

			if(cleanImmediately)
				EffectivelyRemoveBufferedFsm();
		}

		/// <summary>
		/// Removes the first match of each buffered provider, then empties the buffer.
		/// </summary>
		public void EffectivelyRemoveBufferedFsm()
		{
			foreach(var fsmProvider in fsmProvidersToRemove)
			{
				fsmProviders.Remove(fsmProvider);
			}

			fsmProvidersToRemove.Clear();
		}
	}
}
