// Stand-in for Unity's coroutine handle and yield instructions, written from this project's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_routine;
		internal readonly string m_methodName;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal object m_wait;
		internal int m_waitFrame;
		internal float m_resumeAt;
		internal bool m_endOfFrame;
		internal bool m_done;

		internal Coroutine(MonoBehaviour _owner, IEnumerator _routine, string _methodName)
		{
			m_owner = _owner;
			m_routine = _routine;
			m_methodName = _methodName;
			m_stack.Push(_routine);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float _seconds)
		{
			m_Seconds = _seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	// A yield that keeps its coroutine waiting while keepWaiting is true.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current => null;

		public bool MoveNext() => keepWaiting;

		public virtual void Reset()
		{
		}
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private float m_waitUntil = -1f;

		public float waitTime { get; set; }

		public WaitForSecondsRealtime(float _time)
		{
			waitTime = _time;
		}

		public override bool keepWaiting
		{
			get
			{
				if (m_waitUntil < 0f)
				{
					m_waitUntil = Time.realtimeSinceStartup + waitTime;
				}
				bool wait = Time.realtimeSinceStartup < m_waitUntil;
				if (!wait)
				{
					m_waitUntil = -1f;
				}
				return wait;
			}
		}

		public override void Reset()
		{
			m_waitUntil = -1f;
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> m_predicate;

		public WaitUntil(Func<bool> _predicate)
		{
			m_predicate = _predicate;
		}

		public override bool keepWaiting => !m_predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> m_predicate;

		public WaitWhile(Func<bool> _predicate)
		{
			m_predicate = _predicate;
		}

		public override bool keepWaiting => m_predicate();
	}

	// An operation that completes over frames (scene loads here); the engine advances it each frame.
	public class AsyncOperation : YieldInstruction
	{
		private bool m_allowSceneActivation = true;
		private Action<AsyncOperation> m_completed;

		internal Action m_finish;
		internal int m_startFrame;

		public bool isDone { get; internal set; }

		public float progress { get; internal set; }

		public bool allowSceneActivation
		{
			get => m_allowSceneActivation;
			set => m_allowSceneActivation = value;
		}

		public event Action<AsyncOperation> completed
		{
			add
			{
				if (isDone)
				{
					value(this);
				}
				else
				{
					m_completed += value;
				}
			}
			remove => m_completed -= value;
		}

		internal void Complete()
		{
			if (isDone)
			{
				return;
			}
			progress = 1f;
			isDone = true;
			m_completed?.Invoke(this);
		}
	}
}
