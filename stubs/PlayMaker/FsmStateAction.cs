// Stand-in for PlayMaker's FsmStateAction, written from this project's calls.
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// A unit of behaviour of a state. When its state is entered it gets OnEnter, then OnUpdate every frame until
	/// it calls Finish, and OnExit when the state is left. When every action of a state has finished, the state
	/// sends FINISHED.
	/// </summary>
	public abstract class FsmStateAction
	{
		private bool enabled = true;

		public Fsm Fsm { get; private set; }
		public FsmState State { get; private set; }
		public bool Finished { get; internal set; }

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		/// <summary>The GameObject that owns the FSM.</summary>
		public GameObject Owner
		{
			get { return Fsm != null ? Fsm.GameObject : null; }
		}

		internal void Init(FsmState _state)
		{
			State = _state;
			Fsm = _state != null ? _state.Fsm : null;
		}

		/// <summary>Sets the action's fields to their defaults (called when it is built from data).</summary>
		public virtual void Reset()
		{
		}

		public virtual void OnEnter()
		{
		}

		public virtual void OnUpdate()
		{
		}

		public virtual void OnExit()
		{
		}

		/// <summary>The action is done for this visit of its state: it stops updating.</summary>
		public void Finish()
		{
			Finished = true;
		}
	}
}
