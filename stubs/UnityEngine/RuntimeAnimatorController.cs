// Stand-in for Unity's RuntimeAnimatorController (an animator controller asset and its state graph), written from this project's calls.
using System;
using System.Text.Json;

namespace UnityEngine
{
	// An Animator's controller, read from data/Resources/Animators/<name>.json: its layers, each a list of states (the
	// first is where the layer starts). Without layers, it is only the clips its states play (a state plays the clip of its name).
	public class RuntimeAnimatorController : Object
	{
		private AnimatorControllerLayer[] layers;

		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];

		internal AnimatorControllerLayer[] Layers => layers;

		internal bool HasGraph => layers != null && layers.Length > 0;
	}

	[Serializable]
	internal class AnimatorControllerLayer
	{
		public string name = "Base Layer";
		public AnimatorControllerState[] states = new AnimatorControllerState[0];
		// Transitions taken from whatever state the layer is in ("Any State").
		public AnimatorControllerTransition[] anyState = new AnimatorControllerTransition[0];
	}

	[Serializable]
	internal class AnimatorControllerState
	{
		public string name;
		// The length in seconds of the clip it plays.
		public float length;
		public AnimatorControllerTransition[] transitions = new AnimatorControllerTransition[0];
		// The StateMachineBehaviours on it: {"$type": "<class>", "<serialized field>": value...}; each Animator gets its own.
		public JsonElement[] behaviours = new JsonElement[0];
		// The clip's animation events: at "time" seconds, the method "function" of the Animator's object is called.
		public AnimatorControllerEvent[] events = new AnimatorControllerEvent[0];
	}

	[Serializable]
	internal class AnimatorControllerEvent
	{
		public float time;
		public string function;
	}

	// To "to": on a trigger, on a bool parameter equal to "value", or, with neither, once the clip has played past its end.
	[Serializable]
	internal class AnimatorControllerTransition
	{
		public string to;
		public string trigger;
		public string @bool;
		public bool value;
		// The transition's name, as AnimatorTransitionInfo.IsName sees it; by default "<layer>.<from> -> <layer>.<to>".
		public string name;
	}
}
