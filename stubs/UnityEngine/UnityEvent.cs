// Stand-in for Unity's UnityAction delegates and UnityEvent (persistent calls, then listeners, called in order), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 _arg0);

	public delegate void UnityAction<T0, T1>(T0 _arg0, T1 _arg1);

	public delegate void UnityAction<T0, T1, T2>(T0 _arg0, T1 _arg1, T2 _arg2);

	public delegate void UnityAction<T0, T1, T2, T3>(T0 _arg0, T1 _arg1, T2 _arg2, T3 _arg3);

	// A call that a scene or a prefab holds: the method of that name, without arguments, of its target's component of the named type
	// (a prefab names its target "#Path", the object at that path); found when the event is invoked, on the instantiated copy.
	[Serializable]
	internal class PersistentCall
	{
		[SerializeField] private Object m_Target;
		[SerializeField] private string m_TargetAssemblyTypeName;
		[SerializeField] private string m_MethodName;

		internal void Invoke()
		{
			Type type = Resources.FindType(m_TargetAssemblyTypeName);
			Object target = m_Target is GameObject go && type != null ? go.GetComponent(type) : m_Target;
			MethodInfo method = target?.GetType().GetMethod(m_MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (method == null)
			{
				Debug.LogError("UnityEvent: no method " + m_MethodName + " on " + m_Target);
				return;
			}
			try
			{
				method.Invoke(target, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}
	}

	// The persistent calls (held by the scene or prefab), then the listeners added at run time; Invoke calls each in order, the
	// listeners on a copy of their list.
	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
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
			foreach (PersistentCall call in m_PersistentCalls)
			{
				call.Invoke();
			}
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
