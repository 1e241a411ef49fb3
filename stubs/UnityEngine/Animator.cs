// Stand-in for Unity's Animator, written from this project's calls.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	// An Animator without a state graph: it is in the state it was last told to play, per layer, and holds
	// its trigger and bool parameters. Nothing moves on by itself: no transitions, and normalizedTime stays where Play put it.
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

		private readonly Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();
		private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();

		public float speed { get; set; } = 1f;
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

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
		// normalizedTime -infinity means from the start.
		public void Play(string stateName, int layer, float normalizedTime)
		{
			if (stateName == null) return;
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
			if (!m_Layers.TryGetValue(layerIndex, out LayerState state)) return default;
			AnimationClip clip = ClipOf(state);
			return new AnimatorStateInfo(state.fullPathHash, state.shortNameHash, state.normalizedTime, clip != null ? clip.length : 0f);
		}

		// No transition is ever under way.
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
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
	}
}
