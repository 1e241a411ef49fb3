// Stand-in for Unity's StateMachineBehaviour, written from this project's calls.
using System;
using System.Text.Json;

namespace UnityEngine
{
	// A script on an Animator state, told when the state is entered, updated and left.
	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }

		// One behaviour as a controller's state holds it: {"$type": "<class name>", "<serialized field>": value...},
		// filled as the Resources stand-in fills an asset. Null (and an error logged) for an unknown class.
		internal static StateMachineBehaviour Create(JsonElement _json)
		{
			string typeName = _json.ValueKind == JsonValueKind.Object && _json.TryGetProperty("$type", out JsonElement named) ? named.GetString() : null;
			Type type = Resources.FindType(typeName);
			if (type == null || type.IsAbstract || !typeof(StateMachineBehaviour).IsAssignableFrom(type))
			{
				Debug.LogError("StateMachineBehaviour: no class named " + typeName);
				return null;
			}
			return (StateMachineBehaviour)Resources.CreateFrom(type, _json);
		}
	}
}
