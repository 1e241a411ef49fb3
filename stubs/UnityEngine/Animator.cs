// Stand-in for Unity's Animator, written from this project's calls.
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	// An Animator. With a controller that has a state graph, it runs it with the engine's frames (after Update): each
	// layer enters its first state; an entered state calls OnStateEnter on its StateMachineBehaviours, then each frame
	// advances its normalizedTime by deltaTime * speed / length and calls OnStateUpdate; it goes on to another state on a
	// trigger or bool parameter, or at the end of its clip, with no blend: the next state is entered (OnStateEnter), then
	// the left one is told (OnStateExit). Play goes to a state at the next frame (the left one gets OnStateExit, outside
	// any transition). A disabled or inactive Animator stops; back, it starts again from each layer's first state.
	// Without a graph, it is in the state it was last told to play, per layer, and holds its trigger and bool
	// parameters; nothing moves on by itself, and normalizedTime stays where Play put it.
	public class Animator : Behaviour
	{
		private const string BaseLayerName = "Base Layer";

		private struct LayerState
		{
			public string shortName;
			public int fullPathHash;
			public int shortNameHash;
			public float normalizedTime;
		}

		private sealed class StateRun
		{
			public AnimatorControllerState data;
			public int fullPathHash;
			public int shortNameHash;
			public string fullPath;
			public AnimationClip clip;
			public StateMachineBehaviour[] behaviours;
		}

		private sealed class LayerRun
		{
			public AnimatorControllerLayer data;
			public StateRun[] states;
			public StateRun current;
			public float normalizedTime;
			// Whether the current state's OnStateEnter has run.
			public bool entered;
			// A state left by Play, whose OnStateExit is due at the next frame, and its time then.
			public StateRun leaving;
			public float leavingTime;
			public AnimatorTransitionInfo transition;
		}

		private static readonly List<Animator> s_Animators = new List<Animator>();

		private readonly Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();
		private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();

		// The controller, set in the scene or the prefab: by the code that builds the scene, or in a prefab's JSON as
		// {"$type": "UnityEngine.Animator", "m_Controller": "Animators/<name>"} (its Resources path).
		private RuntimeAnimatorController m_Controller;
		[NonSerialized] private RuntimeAnimatorController m_Bound;
		[NonSerialized] private LayerRun[] m_Graph;
		[NonSerialized] private bool m_Rewind;

		static Animator()
		{
			Engine.Ticking += StepAll;
		}

		public Animator()
		{
			s_Animators.Add(this);
		}

		public float speed { get; set; } = 1f;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get => m_Controller;
			set => m_Controller = value;
		}

		// CRC-32 (IEEE) of the UTF-8 name: one stable hash per name.
		internal static int StringToHash(string name)
		{
			if (string.IsNullOrEmpty(name)) return 0;
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}

		public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);

		// stateName is a short name ("Idle") or a path ("Base Layer.Idle"); layer -1 is the first layer;
		// normalizedTime -infinity means from the start (with a graph: unless the state is already the current one).
		public void Play(string stateName, int layer, float normalizedTime)
		{
			if (stateName == null) return;
			LayerRun[] graph = Graph();
			if (graph != null)
			{
				int hash = StringToHash(stateName);
				PlayInGraph(graph, layer, s => s.fullPathHash == hash || s.shortNameHash == hash, stateName, normalizedTime);
				return;
			}
			int dot = stateName.LastIndexOf('.');
			string shortName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
			string fullPath = dot >= 0 ? stateName : BaseLayerName + "." + stateName;
			LayerState state = new LayerState
			{
				shortName = shortName,
				fullPathHash = StringToHash(fullPath),
				shortNameHash = StringToHash(shortName),
				normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime,
			};
			m_Layers[layer < 0 ? 0 : layer] = state;
		}


		// A state given by the hash of its short name or of its full path: it answers to both.
		// The state the layer is in keeps its names when it is played again by either hash.
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			LayerRun[] graph = Graph();
			if (graph != null)
			{
				PlayInGraph(graph, layer, s => s.fullPathHash == stateNameHash || s.shortNameHash == stateNameHash, stateNameHash.ToString(), normalizedTime);
				return;
			}
			int index = layer < 0 ? 0 : layer;
			if (!m_Layers.TryGetValue(index, out LayerState state) || (state.shortNameHash != stateNameHash && state.fullPathHash != stateNameHash))
			{
				state = new LayerState { shortName = null, fullPathHash = stateNameHash, shortNameHash = stateNameHash };
			}
			state.normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
			m_Layers[index] = state;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			LayerRun[] graph = Graph();
			if (graph != null)
			{
				return layerIndex >= 0 && layerIndex < graph.Length ? Info(graph[layerIndex].current, graph[layerIndex].normalizedTime) : default;
			}
			if (!m_Layers.TryGetValue(layerIndex, out LayerState state)) return default;
			AnimationClip clip = ClipOf(state);
			return new AnimatorStateInfo(state.fullPathHash, state.shortNameHash, state.normalizedTime, clip != null ? clip.length : 0f);
		}

		// With a graph, the transition being taken while its states are told of it; otherwise none.
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
		{
			LayerRun[] graph = Graph();
			return graph != null && layerIndex >= 0 && layerIndex < graph.Length ? graph[layerIndex].transition : default;
		}

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			LayerRun[] graph = Graph();
			if (graph != null)
			{
				return layerIndex >= 0 && layerIndex < graph.Length ? new[] { new AnimatorClipInfo(graph[layerIndex].current.clip) } : new AnimatorClipInfo[0];
			}
			if (!m_Layers.TryGetValue(layerIndex, out LayerState state)) return new AnimatorClipInfo[0];
			AnimationClip clip = ClipOf(state);
			return clip != null ? new[] { new AnimatorClipInfo(clip) } : new AnimatorClipInfo[0];
		}

		private AnimationClip ClipOf(LayerState state)
		{
			if (runtimeAnimatorController == null || runtimeAnimatorController.animationClips == null) return null;
			foreach (AnimationClip clip in runtimeAnimatorController.animationClips)
				if (clip != null && (clip.name == state.shortName || StringToHash(clip.name) == state.shortNameHash)) return clip;
			return null;
		}

		public void SetTrigger(string name) => m_Bools[StringToHash(name)] = true;

		public void SetBool(string name, bool value) => m_Bools[StringToHash(name)] = value;

		// ---- the graph ----

		// The controller's graph as this Animator runs it, built when the controller is first seen (each Animator has
		// its own StateMachineBehaviours); null without a graph.
		private LayerRun[] Graph()
		{
			if (!ReferenceEquals(m_Bound, m_Controller))
			{
				m_Bound = m_Controller;
				m_Graph = m_Controller != null && m_Controller.HasGraph ? Build(m_Controller.Layers) : null;
			}
			return m_Graph;
		}

		private static LayerRun[] Build(AnimatorControllerLayer[] _layers)
		{
			LayerRun[] graph = new LayerRun[_layers.Length];
			for (int i = 0; i < _layers.Length; i++)
			{
				AnimatorControllerLayer data = _layers[i];
				StateRun[] states = new StateRun[data.states.Length];
				for (int j = 0; j < states.Length; j++)
				{
					AnimatorControllerState state = data.states[j];
					string fullPath = data.name + "." + state.name;
					states[j] = new StateRun
					{
						data = state,
						fullPath = fullPath,
						fullPathHash = StringToHash(fullPath),
						shortNameHash = StringToHash(state.name),
						clip = new AnimationClip { name = state.name, length = state.length },
						behaviours = MakeBehaviours(state.behaviours),
					};
				}
				graph[i] = new LayerRun { data = data, states = states, current = states.Length > 0 ? states[0] : null };
			}
			return graph;
		}

		private static StateMachineBehaviour[] MakeBehaviours(JsonElement[] _behaviours)
			=> (_behaviours ?? new JsonElement[0]).Select(StateMachineBehaviour.Create).Where(b => b != null).ToArray();

		private static void StepAll()
		{
			foreach (Animator animator in s_Animators.ToArray())
			{
				if (animator.m_destroyed)
				{
					s_Animators.Remove(animator);
					continue;
				}
				animator.Step(Time.deltaTime);
			}
		}

		private void Step(float _deltaTime)
		{
			LayerRun[] graph = Graph();
			if (graph == null)
			{
				return;
			}
			if (!isActiveAndEnabled)
			{
				m_Rewind |= Array.Exists(graph, l => l.entered || l.leaving != null);
				return;
			}
			if (m_Rewind)
			{
				m_Rewind = false;
				foreach (LayerRun layer in graph)
				{
					layer.current = layer.states.Length > 0 ? layer.states[0] : null;
					layer.normalizedTime = 0f;
					layer.entered = false;
					layer.leaving = null;
				}
			}
			for (int i = 0; i < graph.Length && IsAlive(this); i++)
			{
				if (graph[i].current != null)
				{
					StepLayer(graph[i], i, _deltaTime);
				}
			}
		}

		private void StepLayer(LayerRun _layer, int _index, float _deltaTime)
		{
			if (_layer.leaving != null)
			{
				StateRun left = _layer.leaving;
				_layer.leaving = null;
				Tell(left, Info(left, _layer.leavingTime), (b, i) => b.OnStateExit(this, i, _index));
			}
			if (!_layer.entered)
			{
				_layer.entered = true;
				Tell(_layer.current, Info(_layer.current, _layer.normalizedTime), (b, i) => b.OnStateEnter(this, i, _index));
				if (!_layer.entered || _layer.leaving != null)
				{
					return;
				}
			}
			StateRun state = _layer.current;
			float length = state.clip.length;
			float from = _layer.normalizedTime * length;
			_layer.normalizedTime += length > 0f ? _deltaTime * speed / length : (speed != 0f && _deltaTime > 0f ? 1f : 0f);
			foreach (AnimatorControllerEvent clipEvent in state.data.events ?? new AnimatorControllerEvent[0])
			{
				if (clipEvent.time > from && clipEvent.time <= _layer.normalizedTime * length && IsAlive(this))
				{
					CallEvent(clipEvent.function);
				}
			}
			Tell(state, Info(state, _layer.normalizedTime), (b, i) => b.OnStateUpdate(this, i, _index));
			if (_layer.current != state || !_layer.entered || _layer.leaving != null)
			{
				return;
			}
			AnimatorControllerTransition next = NextTransition(_layer);
			if (next != null)
			{
				Take(_layer, _index, next);
			}
		}

		// The first transition whose condition holds: those from any state, then the current state's own.
		private AnimatorControllerTransition NextTransition(LayerRun _layer)
		{
			foreach (AnimatorControllerTransition t in _layer.data.anyState ?? new AnimatorControllerTransition[0])
			{
				if (t.to != _layer.current.data.name && (!string.IsNullOrEmpty(t.trigger) || !string.IsNullOrEmpty(t.@bool)) && Holds(t))
				{
					return t;
				}
			}
			foreach (AnimatorControllerTransition t in _layer.current.data.transitions ?? new AnimatorControllerTransition[0])
			{
				if (string.IsNullOrEmpty(t.trigger) && string.IsNullOrEmpty(t.@bool) ? _layer.normalizedTime > 1f : Holds(t))
				{
					return t;
				}
			}
			return null;
		}

		private bool Holds(AnimatorControllerTransition _transition)
		{
			if (!string.IsNullOrEmpty(_transition.trigger))
			{
				return m_Bools.TryGetValue(StringToHash(_transition.trigger), out bool set) && set;
			}
			m_Bools.TryGetValue(StringToHash(_transition.@bool), out bool value);
			return value == _transition.value;
		}

		// Enters the transition's state, then tells the left one, both while the transition is under way.
		private void Take(LayerRun _layer, int _index, AnimatorControllerTransition _transition)
		{
			StateRun to = Find(_layer, s => s.data.name == _transition.to);
			if (to == null)
			{
				Debug.LogWarning("Animator: " + name + " has no state " + _transition.to + " in " + _layer.data.name);
				return;
			}
			if (!string.IsNullOrEmpty(_transition.trigger))
			{
				m_Bools[StringToHash(_transition.trigger)] = false;
			}
			StateRun from = _layer.current;
			float fromTime = _layer.normalizedTime;
			_layer.transition = new AnimatorTransitionInfo(StringToHash(string.IsNullOrEmpty(_transition.name) ? from.fullPath + " -> " + to.fullPath : _transition.name));
			_layer.current = to;
			_layer.normalizedTime = 0f;
			_layer.entered = true;
			Tell(to, Info(to, 0f), (b, i) => b.OnStateEnter(this, i, _index));
			Tell(from, Info(from, fromTime), (b, i) => b.OnStateExit(this, i, _index));
			_layer.transition = default;
		}

		private void PlayInGraph(LayerRun[] _graph, int _layer, Predicate<StateRun> _match, string _name, float _normalizedTime)
		{
			int index = _layer < 0 ? 0 : _layer;
			StateRun state = index < _graph.Length ? Find(_graph[index], _match) : null;
			if (state == null)
			{
				Debug.LogWarning("Animator.Play: " + name + " has no state " + _name + " in layer " + index);
				return;
			}
			LayerRun layer = _graph[index];
			m_Rewind = false;
			if (state == layer.current)
			{
				if (!float.IsNegativeInfinity(_normalizedTime))
				{
					layer.normalizedTime = _normalizedTime;
				}
				return;
			}
			if (state == layer.leaving)
			{
				layer.leaving = null;
				layer.entered = true;
			}
			else
			{
				if (layer.entered && layer.leaving == null)
				{
					layer.leaving = layer.current;
					layer.leavingTime = layer.normalizedTime;
				}
				layer.entered = false;
			}
			layer.current = state;
			layer.normalizedTime = float.IsNegativeInfinity(_normalizedTime) ? 0f : _normalizedTime;
		}

		// An animation event: the method of that name, without parameters, on each behaviour of the Animator's object.
		private void CallEvent(string _function)
		{
			bool received = false;
			foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
			{
				MethodInfo method = behaviour.GetType().GetMethod(_function, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (method != null)
				{
					received = true;
					method.Invoke(behaviour, null);
				}
			}
			if (!received)
			{
				Debug.LogError("AnimationEvent '" + _function + "' on animator " + name + " has no receiver!");
			}
		}

		private static StateRun Find(LayerRun _layer, Predicate<StateRun> _match) => Array.Find(_layer.states, _match);

		private static AnimatorStateInfo Info(StateRun _state, float _normalizedTime)
			=> new AnimatorStateInfo(_state.fullPathHash, _state.shortNameHash, _normalizedTime, _state.clip.length);

		// Calls each behaviour of the state; an exception thrown by one is logged and the others are still called.
		private void Tell(StateRun _state, AnimatorStateInfo _info, Action<StateMachineBehaviour, AnimatorStateInfo> _call)
		{
			foreach (StateMachineBehaviour behaviour in _state.behaviours)
			{
				try
				{
					_call(behaviour, _info);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
