/*
 * Keeps three lists of listener methods, one each for entering, updating and exiting a PlayMaker
 * state, and calls them through reflection when the state machine reaches that phase. Each list
 * stays sorted by priority as methods are registered, so the call loop only walks the list in
 * order. Every call gets the same three arguments: the phase, the current state's name and the
 * previous active state's name. If a listener method throws, its own exception is rethrown rather
 * than the reflection wrapper.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using HutongGames.PlayMaker;

namespace CryingSuns.PlayMakerActions
{
	/// <summary>
	/// Action that FsmListenerBehaviour puts first in a state: calls the listeners' methods registered for the state,
	/// (FsmListenerPhase, state name, name of the state the fsm came from), highest priority first.
	/// </summary>
	public class FsmListenerMethodCaller : FsmStateAction
	{
		/// <summary>
		/// One registered listener method, with the priority that sets its place in its list.
		/// </summary>
		private class Registration
		{
			public FsmListenerBehaviour listener;
			public MethodInfo method;
			public int priority;
		}

		private readonly List<Registration> enteredMethods = new List<Registration>();
		private readonly List<Registration> updateMethods = new List<Registration>();
		private readonly List<Registration> exitedMethods = new List<Registration>();

		public void RegisterEnteredMethod(FsmListenerBehaviour _listener, MethodInfo _method, int _priority)
		{
			Register(enteredMethods, _listener, _method, _priority);
		}

		public void RegisterUpdateMethod(FsmListenerBehaviour _listener, MethodInfo _method, int _priority)
		{
			Register(updateMethods, _listener, _method, _priority);
		}

		public void RegisterExitedMethod(FsmListenerBehaviour _listener, MethodInfo _method, int _priority)
		{
			Register(exitedMethods, _listener, _method, _priority);
		}

		public void UnregisterListener(FsmListenerBehaviour _listener)
		{
			enteredMethods.RemoveAll(_registration => _registration.listener == _listener);
			updateMethods.RemoveAll(_registration => _registration.listener == _listener);
			exitedMethods.RemoveAll(_registration => _registration.listener == _listener);
		}

		public override void OnEnter()
		{
			CallMethods(enteredMethods, FsmListenerPhase.OnEntered);

			// Finish stops PlayMaker from calling OnUpdate on this action, so it is only called
			// when no update method is registered.
			if (updateMethods.Count == 0)
				Finish();
		}

		public override void OnUpdate()
		{
			CallMethods(updateMethods, FsmListenerPhase.OnUpdate);
		}

		public override void OnExit()
		{
			CallMethods(exitedMethods, FsmListenerPhase.OnExited);
		}

		private static void Register(List<Registration> _registrations, FsmListenerBehaviour _listener, MethodInfo _method, int _priority)
		{
			// A null method is ignored, so a listener can pass a lookup result without checking it
			// first.
			if (_method == null)
				return;

			// Highest priority first; same priority in registration order.
			int index = _registrations.FindIndex(_registration => _registration.priority < _priority);
			// When no entry has a lower priority the new one goes last. With priorities [5, 3, 3],
			// registering 3 appends after both 3s, while registering 4 inserts at index 1.
			if (index < 0)
				index = _registrations.Count;

			_registrations.Insert(index, new Registration { listener = _listener, method = _method, priority = _priority });
		}

		private void CallMethods(List<Registration> _registrations, FsmListenerPhase _phase)
		{
			if (_registrations.Count == 0)
				return;

			string stateName = State != null ? State.Name : null;
			// Either name is null when there is no state or no previous active state, and
			// listeners get that null as is.
			string fromStateName = (Fsm != null && Fsm.PreviousActiveState != null) ? Fsm.PreviousActiveState.Name : null;
			object[] parameters = { _phase, stateName, fromStateName };

			// Iterating a copy lets a called method register or unregister listeners without
			// breaking the loop.
			foreach (Registration registration in _registrations.ToArray())
			{
				if (registration.listener == null)
					continue;

				try
				{
					registration.method.Invoke(registration.listener, parameters);
				}
				catch (TargetInvocationException exception)
				{
					// Rethrowing the inner exception keeps its original stack trace.
					ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
				}
			}
		}
	}
}
