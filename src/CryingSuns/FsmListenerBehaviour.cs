/*
 * Lets a MonoBehaviour attach its own methods to states of the PlayMaker FSM on its GameObject,
 * declared through attributes. On registration, reflection finds methods marked with
 * FsmListenerMethodAttribute and checks that they take (FsmListenerPhase, string, string). Each
 * one goes to a FsmListenerMethodCaller action on every state whose name matches; a caller is
 * inserted first in the state's actions if none exists. A built-in callback is also attached on
 * entry to every state so OnStateChanged can fire. Registration runs at most once until OnDestroy
 * removes this listener from each state's caller and clears the flag.
 */
using UnityEngine;
using UnityEngine.Events;
using HutongGames.PlayMaker;
using System.Text.RegularExpressions;
using System.Reflection;
using System;

namespace CryingSuns
{
	/// <summary>
	/// AllowMultiple lets one method bind to several states or patterns; each attribute is
	/// registered on its own.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class FsmListenerMethodAttribute:Attribute
	{
		/// <summary>
		/// Flag set; each of OnEntered, OnUpdate and OnExited that is present registers the method
		/// for that phase.
		/// </summary>
		public readonly FsmListenerPhase phases;
		public readonly string stateOrPattern;
		/// <summary>
		/// When true, stateOrPattern is a regex and every matching state gets the method; when
		/// false, only the first state whose name equals it exactly.
		/// </summary>
		public bool usesRegex = false;
		/// <summary>
		/// Passed unchanged with every registration to the caller action.
		/// </summary>
		public int priority=0;

		public FsmListenerMethodAttribute(string _stateOrPattern, FsmListenerPhase _phases = FsmListenerPhase.OnEntered)
		{
			stateOrPattern = _stateOrPattern;
			phases = _phases;
		}
	}

	public abstract class FsmListenerBehaviour : MonoBehaviour, IFiniteStateMachineProvider
	{
		/// <summary>
		/// When false, a subclass must call RegisterToFsm itself.
		/// </summary>
		[SerializeField]
		private bool registerOnAwake=true;

		/// <summary>
		/// Stops RegisterToFsm from attaching methods twice; UnregisterFromFsm resets it.
		/// </summary>
		private bool registered =false;
		/// <summary>
		/// Arguments are (previous state, current state).
		/// </summary>
		public event UnityAction<string, string> OnStateChanged;

		protected bool RegisterOnAwake
		{
			get { return registerOnAwake; }
		}

		/// <summary>
		/// Null when the GameObject has no PlayMakerFSM; overridable so a subclass can supply
		/// another FSM.
		/// </summary>
		public virtual Fsm FiniteStateMachine
		{
			get {
				PlayMakerFSM fsm = this.GetComponent<PlayMakerFSM>();
				return (fsm != null)? fsm.Fsm:null;
			}
		}

		/// <summary>
		/// Returning true makes ModelState.CheckEventOk accept an event that has no transition from
		/// _fromState.
		/// </summary>
		public virtual bool ShouldSilenceTransition(string _transition, string _fromState)
		{
			return false;
		}


		/// <summary>
		/// Reads ActiveState without a null check, so it throws when FiniteStateMachine is null.
		/// </summary>
		public virtual FsmState CurrentState
		{
			get{ return FiniteStateMachine.ActiveState; }
		}

		public virtual string CurrentStateStr
		{
			get{ return (CurrentState == null)?null:CurrentState.Name; }
		}

		protected virtual void Awake()
		{
			if(registerOnAwake)
				RegisterToFsm();

		}

		protected virtual void OnDestroy()
		{
			UnregisterFromFsm();
		}

		/// <summary>
		/// Has the (phase, string, string) shape so it registers like any attributed method; it
		/// forwards the states to OnStateChanged in reversed order.
		/// </summary>
		private void OnCurrentStateChangedCb(FsmListenerPhase _phase, string _currentState, string _previousState)
		{
			if(OnStateChanged != null)
				OnStateChanged(_previousState, _currentState);
			
		}


		/// <summary>
		/// Returns true if any state matched, which RegisterToFsm requires. Example: "Idle" without
		/// regex stops at the first state named Idle, while ".*" with regex visits every state.
		/// </summary>
		private bool RegisterMethodToFSM(MethodInfo _method, FsmListenerMethodAttribute _attribute)
		{
			int count = 0;
			foreach(FsmState state in FiniteStateMachine.States)
			{
				
				bool match = _attribute.usesRegex? Regex.IsMatch(state.Name, _attribute.stateOrPattern):
					(state.Name == _attribute.stateOrPattern);
				
				if(match)
				{
					PlayMakerActions.FsmListenerMethodCaller fsmListener = GetFsmCallerActionFromState(state, true);

					// Phases are tested separately, so OnEntered | OnExited registers the method
					// twice on the same caller.
					if((_attribute.phases & FsmListenerPhase.OnEntered) == FsmListenerPhase.OnEntered)
						fsmListener.RegisterEnteredMethod( this, _method, _attribute.priority);
					
					if((_attribute.phases & FsmListenerPhase.OnUpdate)== FsmListenerPhase.OnUpdate)
						fsmListener.RegisterUpdateMethod( this, _method, _attribute.priority);
					
					if((_attribute.phases & FsmListenerPhase.OnExited)== FsmListenerPhase.OnExited)
						fsmListener.RegisterExitedMethod(this, _method, _attribute.priority);
					
					count++;

					if(!_attribute.usesRegex)
						break;

				}
			}

			return (count > 0);
		}

		protected void RegisterToFsm()
		{
			if(registered)
				return;
			
			if(FiniteStateMachine != null)
			{
				Type thisType = this.GetType();
				//First, handle  OnStateChangedCb from Fsm
				RegisterMethodToFSM(typeof(FsmListenerBehaviour).GetMethod("OnCurrentStateChangedCb", BindingFlags.Instance | BindingFlags.NonPublic), new FsmListenerMethodAttribute(".*", FsmListenerPhase.OnEntered) { usesRegex = true });
				foreach(MethodInfo methodInfo in thisType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic ))
				{
					foreach(object attrObj in methodInfo.GetCustomAttributes(true))
					{
						FsmListenerMethodAttribute attr = attrObj as FsmListenerMethodAttribute;
						if(attr != null)
						{
							ParameterInfo[] parametes = methodInfo.GetParameters();
							bool signatureOk = true;
							
							// Only an exact (FsmListenerPhase, string, string) parameter list
							// passes.
							if(parametes.Length != 3)
								signatureOk = false;
							else if(
								typeof(FsmListenerPhase) != parametes[0].ParameterType ||
								typeof(string) != parametes[1].ParameterType ||
								typeof(string) != parametes[2].ParameterType)
								signatureOk = false;
							
							if(!signatureOk)
								throw new InvalidOperationException("Method '"+methodInfo.DeclaringType.FullName+"."+methodInfo.Name+"' has not a valid signature. Should be (FsmListenerPhase, string, string).");
							
							
							// A pattern that matches no state throws here, leaving registered
							// false.
							if(!RegisterMethodToFSM(methodInfo, attr))
								throw new InvalidOperationException("State '"+attr.stateOrPattern+"' does not exists on '"+this.name+"'");
						}


					}
				}
				// Set only when an FSM exists, so a call made without one can be repeated later.
				registered = true;
			}


		}

		/// <summary>
		/// Passes false so states lacking a caller get no new action just to be cleaned.
		/// </summary>
		private void UnregisterFromFsm()
		{
			if(FiniteStateMachine != null)
			{
				foreach(FsmState state in FiniteStateMachine.States)
				{
					PlayMakerActions.FsmListenerMethodCaller fsmListener = GetFsmCallerActionFromState(state, false);
					
					if(fsmListener != null)
					{
						fsmListener.UnregisterListener(this);
					}

				}
			}
			registered = false;

		}


		/// <summary>
		/// Returns the first FsmListenerMethodCaller in the state's actions; if none exists and
		/// createIfNotExisting is true, builds one and rebuilds the action array with it at index
		/// 0, otherwise returns null.
		/// </summary>
		private PlayMakerActions.FsmListenerMethodCaller GetFsmCallerActionFromState(FsmState _state, bool createIfNotExisting)
		{
			PlayMakerActions.FsmListenerMethodCaller fsmListener =null;
			foreach(FsmStateAction action in _state.Actions)
			{
				fsmListener = action as PlayMakerActions.FsmListenerMethodCaller;
				if(fsmListener != null)
					break;
			}
			
			if(fsmListener == null&&createIfNotExisting)
			{
				fsmListener = new PlayMakerActions.FsmListenerMethodCaller();
				System.Collections.Generic.List<FsmStateAction> actionList = Tools.PoolList<FsmStateAction>.Reserve();
				actionList.AddRange(_state.Actions);
				actionList.Insert(0, fsmListener);
				_state.Actions = actionList.ToArray();
				Tools.PoolList<FsmStateAction>.Free(actionList);
			}

			return fsmListener;
		}


		/// <summary>
		/// Throws if no FSM is available.
		/// </summary>
		public void SendEvent(string _eventName)
		{
			FiniteStateMachine.Event(_eventName);
		}

	}


}
