// Stand-in for Unity's UnityAction delegates and UnityEvent (listeners called in order), written from this project's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 _arg0);

	public delegate void UnityAction<T0, T1>(T0 _arg0, T1 _arg1);

	public delegate void UnityAction<T0, T1, T2>(T0 _arg0, T1 _arg1, T2 _arg2);

	public delegate void UnityAction<T0, T1, T2, T3>(T0 _arg0, T1 _arg1, T2 _arg2, T3 _arg3);

	// The listeners added at run time; Invoke calls each in the order added, on a copy of the list.
	[Serializable]
	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> m_listeners = new List<Delegate>();

		protected void AddDelegate(Delegate _call)
		{
			if (_call != null)
			{
				m_listeners.Add(_call);
			}
		}

		protected void RemoveDelegate(Delegate _call)
		{
			int index = m_listeners.FindIndex(d => Equals(d, _call));
			if (index >= 0)
			{
				m_listeners.RemoveAt(index);
			}
		}

		public void RemoveAllListeners() => m_listeners.Clear();

		protected void InvokeAll(Action<Delegate> _call)
		{
			foreach (Delegate listener in m_listeners.ToArray())
			{
				try
				{
					_call(listener);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction _call) => AddDelegate(_call);

		public void RemoveListener(UnityAction _call) => RemoveDelegate(_call);

		public void Invoke() => InvokeAll(d => ((UnityAction)d)());
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> _call) => AddDelegate(_call);

		public void RemoveListener(UnityAction<T0> _call) => RemoveDelegate(_call);

		public void Invoke(T0 _arg0) => InvokeAll(d => ((UnityAction<T0>)d)(_arg0));
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> _call) => AddDelegate(_call);

		public void RemoveListener(UnityAction<T0, T1> _call) => RemoveDelegate(_call);

		public void Invoke(T0 _arg0, T1 _arg1) => InvokeAll(d => ((UnityAction<T0, T1>)d)(_arg0, _arg1));
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> _call) => AddDelegate(_call);

		public void RemoveListener(UnityAction<T0, T1, T2> _call) => RemoveDelegate(_call);

		public void Invoke(T0 _arg0, T1 _arg1, T2 _arg2) => InvokeAll(d => ((UnityAction<T0, T1, T2>)d)(_arg0, _arg1, _arg2));
	}
}
