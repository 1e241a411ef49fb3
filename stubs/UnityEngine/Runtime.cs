// Stand-in for Unity's player loop internals (object registry, life cycle, coroutines, Invoke, deferred Destroy), written from this project's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	// Calls Unity's messages (Awake, Start, Update...) by name, private ones too, like Unity does.
	internal static class Messages
	{
		private static readonly Dictionary<(Type, string, int), MethodInfo> s_cache = new Dictionary<(Type, string, int), MethodInfo>();

		internal static MethodInfo Find(Type _type, string _name, int _parameterCount)
		{
			lock (s_cache)
			{
				if (s_cache.TryGetValue((_type, _name, _parameterCount), out MethodInfo cached))
				{
					return cached;
				}
				MethodInfo found = null;
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				for (Type t = _type; t is not null && t != typeof(Object) && found == null; t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(flags))
					{
						if (m.Name == _name && m.GetParameters().Length == _parameterCount && !m.IsGenericMethodDefinition)
						{
							found = m;
							break;
						}
					}
				}
				s_cache[(_type, _name, _parameterCount)] = found;
				return found;
			}
		}

		internal static bool Has(Object _target, string _name) => Find(_target.GetType(), _name, 0) != null;

		// Calls the message if the object declares it; an exception thrown by it is logged and the caller goes on.
		internal static void Call(Object _target, string _name)
		{
			MethodInfo method = Find(_target.GetType(), _name, 0);
			if (method == null)
			{
				return;
			}
			object result = Invoke(_target, method, null);
			if (result is IEnumerator routine && _target is MonoBehaviour behaviour && Object.IsAlive(behaviour))
			{
				Runtime.StartCoroutine(behaviour, routine, _name);
			}
		}

		internal static IEnumerator CallForEnumerator(MonoBehaviour _target, string _name, object _value)
		{
			MethodInfo method = Find(_target.GetType(), _name, 1) ?? Find(_target.GetType(), _name, 0);
			if (method == null)
			{
				return null;
			}
			object[] args = method.GetParameters().Length == 1 ? new[] { _value } : null;
			return Invoke(_target, method, args) as IEnumerator;
		}

		internal static object Invoke(object _target, MethodInfo _method, object[] _args)
		{
			try
			{
				return _method.Invoke(_target, _args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}
	}

	internal static class Runtime
	{
		private sealed class InvokeEntry
		{
			public MonoBehaviour Owner;
			public string Method;
			public float At;
			public float Repeat;
		}

		private sealed class PendingDestroy
		{
			public Object Target;
			public float At;
		}

		private static readonly object s_nextFrame = new object();

		private static List<Object> s_objects = new List<Object>();
		private static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		private static readonly List<PendingDestroy> s_destroys = new List<PendingDestroy>();
		private static readonly List<AsyncOperation> s_operations = new List<AsyncOperation>();

		// ---- registry ----

		internal static void Register(Object _obj)
		{
			s_objects.Add(_obj);
			if (_obj is MonoBehaviour behaviour)
			{
				s_behaviours.Add(behaviour);
			}
		}

		internal static IEnumerable<Object> FindObjects(Type _type)
		{
			List<Object> objects = s_objects;
			for (int i = 0; i < objects.Count; i++)
			{
				Object obj = objects[i];
				if (obj.m_destroyed || !_type.IsInstanceOfType(obj))
				{
					continue;
				}
				if (obj is GameObject go && !go.activeInHierarchy)
				{
					continue;
				}
				if (obj is Component c && (c.m_gameObject is null || !c.m_gameObject.activeInHierarchy))
				{
					continue;
				}
				yield return obj;
			}
		}

		// ---- life cycle ----

		internal static void Awaken(Component _component)
		{
			if (_component.m_awoken || _component.m_destroyed)
			{
				return;
			}
			_component.m_awoken = true;
			if (_component is MonoBehaviour)
			{
				Messages.Call(_component, "Awake");
			}
			if (_component is Behaviour behaviour && behaviour.enabled && !behaviour.m_destroyed
				&& behaviour.m_gameObject is not null && behaviour.m_gameObject.activeInHierarchy)
			{
				Enable(behaviour);
			}
		}

		internal static void Enable(Behaviour _behaviour)
		{
			if (!_behaviour.m_awoken)
			{
				Awaken(_behaviour);
				return;
			}
			if (_behaviour.m_enableCalled || _behaviour.m_destroyed)
			{
				return;
			}
			_behaviour.m_enableCalled = true;
			if (_behaviour is MonoBehaviour)
			{
				Messages.Call(_behaviour, "OnEnable");
			}
		}

		internal static void Disable(Behaviour _behaviour)
		{
			if (!_behaviour.m_enableCalled)
			{
				return;
			}
			_behaviour.m_enableCalled = false;
			if (_behaviour is MonoBehaviour)
			{
				Messages.Call(_behaviour, "OnDisable");
			}
		}

		// The objects below _root (itself included) whose own active flag lets the change reach them.
		private static List<GameObject> ReachedBy(GameObject _root)
		{
			List<GameObject> result = new List<GameObject>();
			Stack<GameObject> stack = new Stack<GameObject>();
			stack.Push(_root);
			while (stack.Count > 0)
			{
				GameObject go = stack.Pop();
				if (go.m_destroyed || !go.activeSelf && !ReferenceEquals(go, _root))
				{
					continue;
				}
				result.Add(go);
				List<Transform> children = go.transform.m_children;
				for (int i = children.Count - 1; i >= 0; i--)
				{
					stack.Push(children[i].m_gameObject);
				}
			}
			return result;
		}

		internal static void ActivationChanged(GameObject _root, bool _nowActive)
		{
			foreach (GameObject go in ReachedBy(_root))
			{
				foreach (Component component in go.m_components.ToArray())
				{
					if (component.m_destroyed || !ReferenceEquals(component.m_gameObject, go))
					{
						continue;
					}
					if (_nowActive)
					{
						if (!go.activeInHierarchy)
						{
							break;
						}
						if (!component.m_awoken)
						{
							Awaken(component);
						}
						else if (component is Behaviour behaviour && behaviour.enabled)
						{
							Enable(behaviour);
						}
					}
					else
					{
						if (go.activeInHierarchy)
						{
							break;
						}
						if (component is Behaviour behaviour)
						{
							Disable(behaviour);
						}
						if (component is MonoBehaviour mono)
						{
							StopAllCoroutines(mono);
						}
					}
				}
			}
		}

		// ---- destroy ----

		internal static void ScheduleDestroy(Object _obj, float _delay)
		{
			s_destroys.Add(new PendingDestroy { Target = _obj, At = _delay > 0f ? Time.time + _delay : float.NegativeInfinity });
		}

		// Unity's order: OnDisable, then OnDestroy, while the object still answers; then it equals null.
		internal static void DestroyNow(Object _obj)
		{
			if (_obj.m_destroyed || _obj.m_destroying)
			{
				return;
			}
			switch (_obj)
			{
				case GameObject go:
					DestroyGameObject(go);
					break;
				case Transform _:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component component:
					component.m_destroying = true;
					CallDestroyMessages(component);
					component.m_destroyed = true;
					component.m_gameObject?.RemoveComponent(component);
					break;
				case ScriptableObject so:
					so.m_destroying = true;
					Messages.Call(so, "OnDisable");
					Messages.Call(so, "OnDestroy");
					so.m_destroyed = true;
					break;
				default:
					_obj.m_destroyed = true;
					break;
			}
		}

		private static void CallDestroyMessages(Component _component)
		{
			if (_component is Behaviour behaviour)
			{
				Disable(behaviour);
			}
			if (_component is MonoBehaviour mono)
			{
				StopAllCoroutines(mono);
				CancelInvoke(mono, null);
				if (mono.m_awoken)
				{
					Messages.Call(mono, "OnDestroy");
				}
			}
		}

		private static void DestroyGameObject(GameObject _go)
		{
			List<GameObject> all = new List<GameObject>();
			Collect(_go, all);
			foreach (GameObject go in all)
			{
				go.m_destroying = true;
				foreach (Component component in go.m_components)
				{
					component.m_destroying = true;
				}
			}
			foreach (GameObject go in all)
			{
				foreach (Component component in go.m_components.ToArray())
				{
					if (component is Behaviour behaviour)
					{
						Disable(behaviour);
					}
				}
			}
			foreach (GameObject go in all)
			{
				foreach (Component component in go.m_components.ToArray())
				{
					CallDestroyMessages(component);
				}
			}
			Transform transform = _go.transform;
			if (transform.m_parent is not null)
			{
				transform.m_parent.m_children.Remove(transform);
				transform.m_parent = null;
			}
			else
			{
				_go.RemoveFromSceneRoots();
			}
			foreach (GameObject go in all)
			{
				foreach (Component component in go.m_components)
				{
					component.m_destroyed = true;
				}
				go.m_destroyed = true;
			}
		}

		private static void Collect(GameObject _go, List<GameObject> _into)
		{
			_into.Add(_go);
			foreach (Transform child in _go.transform.m_children.ToArray())
			{
				Collect(child.m_gameObject, _into);
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour _owner, IEnumerator _routine, string _methodName)
		{
			if (_routine == null)
			{
				return null;
			}
			if (!Object.IsAlive(_owner) || !_owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + _owner?.name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(_owner, _routine, _methodName);
			s_coroutines.Add(coroutine);
			Advance(coroutine);
			return coroutine;
		}

		// Runs the coroutine until its next wait that is not already over.
		private static void Advance(Coroutine _c)
		{
			while (!_c.m_done)
			{
				if (!Object.IsAlive(_c.m_owner))
				{
					Finish(_c);
					return;
				}
				IEnumerator top = _c.m_stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(_c);
					return;
				}
				if (_c.m_done)
				{
					return;
				}
				if (!more)
				{
					_c.m_stack.Pop();
					if (_c.m_stack.Count == 0)
					{
						Finish(_c);
						return;
					}
					continue;
				}
				object yielded = top.Current;
				_c.m_waitFrame = Time.frameCount;
				_c.m_endOfFrame = false;
				switch (yielded)
				{
					case null:
						_c.m_wait = s_nextFrame;
						return;
					case WaitForSeconds seconds:
						_c.m_wait = seconds;
						_c.m_resumeAt = Time.time + seconds.m_Seconds;
						return;
					case WaitForEndOfFrame _:
						_c.m_wait = yielded;
						_c.m_endOfFrame = true;
						return;
					case Coroutine other:
						if (other.m_done)
						{
							continue;
						}
						_c.m_wait = other;
						return;
					case AsyncOperation operation:
						_c.m_wait = operation;
						return;
					case CustomYieldInstruction custom:
						if (!custom.keepWaiting)
						{
							continue;
						}
						_c.m_wait = custom;
						return;
					case IEnumerator nested:
						_c.m_stack.Push(nested);
						continue;
					default:
						_c.m_wait = s_nextFrame;
						return;
				}
			}
		}

		private static void Finish(Coroutine _c)
		{
			if (_c.m_done)
			{
				return;
			}
			_c.m_done = true;
			_c.m_stack.Clear();
			s_coroutines.Remove(_c);
			foreach (Coroutine waiter in s_coroutines.ToArray())
			{
				if (!waiter.m_done && ReferenceEquals(waiter.m_wait, _c))
				{
					waiter.m_wait = null;
					Advance(waiter);
				}
			}
		}

		private static bool Ready(Coroutine _c)
		{
			if (Time.frameCount <= _c.m_waitFrame)
			{
				return false;
			}
			switch (_c.m_wait)
			{
				case WaitForSeconds _:
					return Time.time >= _c.m_resumeAt;
				case CustomYieldInstruction custom:
					return !custom.keepWaiting;
				case Coroutine other:
					return other.m_done;
				case AsyncOperation operation:
					return operation.isDone;
				default:
					return true;
			}
		}

		internal static void StopCoroutine(MonoBehaviour _owner, Coroutine _routine)
		{
			if (_routine != null && ReferenceEquals(_routine.m_owner, _owner))
			{
				Finish(_routine);
			}
		}

		internal static void StopCoroutine(MonoBehaviour _owner, IEnumerator _routine)
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (ReferenceEquals(c.m_owner, _owner) && ReferenceEquals(c.m_routine, _routine))
				{
					Finish(c);
				}
			}
		}

		internal static void StopCoroutine(MonoBehaviour _owner, string _methodName)
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (ReferenceEquals(c.m_owner, _owner) && c.m_methodName == _methodName)
				{
					Finish(c);
				}
			}
		}

		internal static void StopAllCoroutines(MonoBehaviour _owner)
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (ReferenceEquals(c.m_owner, _owner))
				{
					Finish(c);
				}
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour _owner, string _method, float _time, float _repeat)
		{
			if (Messages.Find(_owner.GetType(), _method, 0) == null)
			{
				Debug.LogError("Trying to Invoke method: " + _owner.GetType().Name + "." + _method + " couldn't be called.");
				return;
			}
			s_invokes.Add(new InvokeEntry { Owner = _owner, Method = _method, At = Time.time + Math.Max(0f, _time), Repeat = _repeat });
		}

		internal static void CancelInvoke(MonoBehaviour _owner, string _method)
		{
			s_invokes.RemoveAll(e => ReferenceEquals(e.Owner, _owner) && (_method == null || e.Method == _method));
		}

		internal static bool IsInvoking(MonoBehaviour _owner, string _method)
			=> s_invokes.Any(e => ReferenceEquals(e.Owner, _owner) && (_method == null || e.Method == _method));

		private static void RunInvokes()
		{
			foreach (InvokeEntry entry in s_invokes.ToArray())
			{
				if (!s_invokes.Contains(entry))
				{
					continue;
				}
				if (!Object.IsAlive(entry.Owner))
				{
					s_invokes.Remove(entry);
					continue;
				}
				if (Time.time < entry.At)
				{
					continue;
				}
				if (entry.Repeat > 0f)
				{
					entry.At += entry.Repeat;
				}
				else
				{
					s_invokes.Remove(entry);
				}
				Messages.Call(entry.Owner, entry.Method);
			}
		}

		// ---- async operations ----

		internal static void AddOperation(AsyncOperation _operation)
		{
			_operation.m_startFrame = Time.frameCount;
			s_operations.Add(_operation);
		}

		// A pending operation reaches 0.9 on the frame after it starts and completes once activation is allowed.
		private static void RunOperations()
		{
			foreach (AsyncOperation operation in s_operations.ToArray())
			{
				if (Time.frameCount <= operation.m_startFrame)
				{
					continue;
				}
				// Progress jumps straight to 0.9 on the first frame after the operation starts,
				// whatever is being loaded. In Unity, progress rises as the loading actually
				// proceeds and only holds at 0.9 while scene activation is not yet allowed.
				operation.progress = 0.9f;
				if (!operation.allowSceneActivation)
				{
					continue;
				}
				s_operations.Remove(operation);
				try
				{
					operation.m_finish?.Invoke();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				operation.Complete();
			}
		}

		// ---- the frame ----

		internal static void Frame(float _deltaTime, Action _ticking)
		{
			Time.Advance(_deltaTime);
			Input.BeginFrame();
			RunOperations();

			// Each frame here runs Start, Update, Invoke calls, coroutines, the ticking callback,
			// LateUpdate and end-of-frame coroutines, but never FixedUpdate or any physics step.
			// Unity calls FixedUpdate on its fixed timestep before Update.
			foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
			{
				if (!behaviour.m_started && behaviour.isActiveAndEnabled)
				{
					behaviour.m_started = true;
					Messages.Call(behaviour, "Start");
				}
			}
			foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
			{
				if (behaviour.m_started && behaviour.isActiveAndEnabled)
				{
					Messages.Call(behaviour, "Update");
				}
			}

			RunInvokes();
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (!c.m_done && !c.m_endOfFrame && Ready(c))
				{
					Advance(c);
				}
			}

			try
			{
				_ticking?.Invoke();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

			foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
			{
				if (behaviour.m_started && behaviour.isActiveAndEnabled)
				{
					Messages.Call(behaviour, "LateUpdate");
				}
			}

			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (!c.m_done && c.m_endOfFrame)
				{
					c.m_endOfFrame = false;
					Advance(c);
				}
			}

			RunDestroys();
			Compact();
		}

		private static void RunDestroys()
		{
			foreach (PendingDestroy pending in s_destroys.ToArray())
			{
				if (pending.At <= Time.time)
				{
					s_destroys.Remove(pending);
					DestroyNow(pending.Target);
				}
			}
		}

		private static void Compact()
		{
			if (s_objects.Any(o => o.m_destroyed))
			{
				s_objects = s_objects.Where(o => !o.m_destroyed).ToList();
				s_behaviours = s_behaviours.Where(o => !o.m_destroyed).ToList();
			}
		}

		// Destroys every object and forgets every pending call.
		internal static void Reset()
		{
			foreach (Object obj in s_objects.ToArray())
			{
				if (obj is GameObject go && !go.m_destroyed && go.transform.m_parent is null)
				{
					DestroyNow(go);
				}
			}
			foreach (Object obj in s_objects.ToArray())
			{
				if (!obj.m_destroyed)
				{
					DestroyNow(obj);
				}
			}
			s_objects = new List<Object>();
			s_behaviours = new List<MonoBehaviour>();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_destroys.Clear();
			s_operations.Clear();
		}
	}
}
