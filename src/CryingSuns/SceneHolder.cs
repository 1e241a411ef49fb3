using HutongGames.PlayMaker;
using UnityEngine;

namespace CryingSuns
{
	/// <summary>
	/// Sends the events of a scene's controllers to the state machine that holds the scene: the PlayMakerFSM of the
	/// owner's GameObject, or else of its nearest parent.
	/// </summary>
	public static class SceneHolder
	{
		/// <summary>
		/// A provider's own state machine takes precedence over the GameObject's; a provider
		/// returning null falls back to the GameObject lookup.
		/// </summary>
		public static void TriggerEvent(Component _owner, string _eventName)
		{
			if (_owner == null)
			{
				Debug.LogWarning("SceneHolder: no owner to send '" + _eventName + "' for");
				return;
			}

			// A listener may follow another state machine than its GameObject's one.
			IFiniteStateMachineProvider provider = _owner as IFiniteStateMachineProvider;
			Fsm fsm = (provider != null) ? provider.FiniteStateMachine : null;
			if (fsm != null)
			{
				fsm.Event(_eventName);
				return;
			}

			TriggerEvent(_owner.gameObject, _eventName);
		}

		public static void TriggerEvent(GameObject _owner, string _eventName)
		{
			// Passing true includes inactive objects; the search starts at _owner itself, then
			// goes up its parents.
			PlayMakerFSM fsm = (_owner != null) ? _owner.GetComponentInParent<PlayMakerFSM>(true) : null;
			if (fsm == null)
			{
				Debug.LogWarning("SceneHolder: no state machine holds '" + (_owner != null ? _owner.name : "null") + "' to send '" + _eventName + "' to");
				return;
			}

			fsm.SendEvent(_eventName);
		}
	}
}
