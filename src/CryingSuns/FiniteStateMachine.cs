/*
 * Declares listener phase flags, a provider of a PlayMaker Fsm, and exit conditions in a second
 * namespace.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using System;

namespace CryingSuns
{
	/// <summary>
	/// Each phase is its own bit, so phases combine, e.g. OnEntered | OnExited is 5.
	/// </summary>
	[Flags]
	public enum FsmListenerPhase
	{
		OnEntered = 1 << 0,
		OnUpdate = 1 << 1,
		OnExited = 1 << 2
	}

	public interface IFiniteStateMachineProvider
	{
		Fsm FiniteStateMachine { get; }
		bool ShouldSilenceTransition(string _transition, string _fromState);
	}
}

namespace CryingSuns.PlayMakerActions
{
	public enum ExitCondition
	{
		exitState,
		exitTime,
		exitNormalizedTime
	}
}
