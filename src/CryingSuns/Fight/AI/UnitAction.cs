using System;

namespace CryingSuns.Fight.AI
{
	/// <summary>
	/// Signature of UnitAction.actionEndedCb, given the member the action concerns.
	/// </summary>
	public delegate bool EndConditionCheck(IFleetMember _fleetMember);

	public enum RuntimePauseType
	{
		/// <summary>
		/// NoPause is 0, so an unset setting pauses nothing.
		/// </summary>
		NoPause,
		PauseAtNextReflectionPhase,
		PauseAtEachReflectionPhase,
		PauseNextDecision,
		PauseAtEachDifferentDecision,
		PauseAtEachDecision
	}

	/// <summary>
	/// Structure holding the data generated during IA decision-making experience.
	/// </summary>
	public struct UnitAction
	{
		/// <summary>
		/// Reference to the fleet member subject of the action.
		/// </summary>
		public IFleetMember member;
		/// <summary>
		/// Delegate to return true when the action is over.
		/// </summary>
		public EndConditionCheck actionEndedCb;
		/// <summary>
		/// Time the action got started.
		/// </summary>
		public float startedAt;
	}
}
