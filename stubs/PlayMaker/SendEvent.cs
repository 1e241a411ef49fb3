// Stand-in for PlayMaker's SendEvent action and its FsmEventTarget, written from this project's graphs (the fight's defeat handed on to the root FSM).
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>Where an action sends its event: its own FSM, or every FSM of the loaded scenes.</summary>
	public class FsmEventTarget
	{
		public enum EventTarget
		{
			Self,
			BroadcastAll
		}

		public EventTarget target;
	}
}

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>Sends an event to its target when its state is entered; the FSMs with a transition on it take it.</summary>
	public class SendEvent : FsmStateAction
	{
		public FsmEventTarget eventTarget;
		public FsmEvent sendEvent;

		public override void Reset()
		{
			eventTarget = null;
			sendEvent = null;
		}

		public override void OnEnter()
		{
			if (eventTarget != null && eventTarget.target == FsmEventTarget.EventTarget.BroadcastAll)
			{
				foreach (PlayMakerFSM fsm in Object.FindObjectsOfType<PlayMakerFSM>())
					fsm.Fsm.Event(sendEvent);
			}
			else
			{
				Fsm.Event(sendEvent);
			}
			Finish();
		}
	}
}
