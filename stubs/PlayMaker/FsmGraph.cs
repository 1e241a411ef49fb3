// Stand-in for the FSM graphs that Unity's scenes hold for PlayMaker (read from the game's JSON data), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// Reads an FSM graph from JSON:
	/// {"name": "...", "startState": "...",
	///  "states": [{"name": "...", "transitions": {"event": "toState"}, "actions": [{"type": "Namespace.Action", "fields": {"field": value}}]}],
	///  "globalTransitions": {"event": "toState"}}
	/// "name", "actions" and "globalTransitions" are optional. An action is built with its parameterless constructor,
	/// then Reset, then its fields are set from "fields".
	/// </summary>
	public static class FsmGraph
	{
		/// <summary>The resource path of the graph of that name: Resources/Fsm/&lt;name&gt;.json of the game's data.</summary>
		public static string PathOf(string _name)
		{
			return "Fsm/" + _name;
		}

		/// <summary>The JSON text of the graph of that name, or null when there is none.</summary>
		public static string Read(string _name)
		{
			if (string.IsNullOrEmpty(_name))
				return null;

			TextAsset asset = Resources.Load<TextAsset>(PathOf(_name));
			return asset != null ? asset.text : null;
		}

		public static void Apply(Fsm _fsm, string _json)
		{
			JObject root = JObject.Parse(_json);

			string name = (string)root["name"];
			if (!string.IsNullOrEmpty(name))
				_fsm.Name = name;

			List<FsmState> states = new List<FsmState>();
			JArray statesJson = root["states"] as JArray;
			if (statesJson != null)
			{
				foreach (JObject stateJson in statesJson)
				{
					FsmState state = new FsmState(_fsm, (string)stateJson["name"]);
					state.Transitions = ReadTransitions(stateJson["transitions"] as JObject);
					state.Actions = ReadActions(stateJson["actions"] as JArray);
					states.Add(state);
				}
			}

			_fsm.SetGraph((string)root["startState"], states.ToArray(), ReadTransitions(root["globalTransitions"] as JObject));
		}

		private static FsmTransition[] ReadTransitions(JObject _json)
		{
			List<FsmTransition> transitions = new List<FsmTransition>();
			if (_json != null)
			{
				foreach (JProperty property in _json.Properties())
					transitions.Add(new FsmTransition(property.Name, (string)property.Value));
			}
			return transitions.ToArray();
		}

		private static FsmStateAction[] ReadActions(JArray _json)
		{
			List<FsmStateAction> actions = new List<FsmStateAction>();
			if (_json == null)
				return actions.ToArray();

			foreach (JObject actionJson in _json)
			{
				string typeName = (string)actionJson["type"];
				Type type = Resources.FindType(typeName);
				if (type == null || !typeof(FsmStateAction).IsAssignableFrom(type))
				{
					Debug.LogError("FSM graph: unknown action type '" + typeName + "'");
					continue;
				}

				FsmStateAction action = (FsmStateAction)Activator.CreateInstance(type);
				action.Reset();

				JObject fields = actionJson["fields"] as JObject;
				if (fields != null)
				{
					foreach (JProperty property in fields.Properties())
					{
						FieldInfo field = type.GetField(property.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
						if (field == null)
						{
							Debug.LogError("FSM graph: action '" + typeName + "' has no field '" + property.Name + "'");
							continue;
						}
						field.SetValue(action, ToFieldValue(property.Value, field.FieldType));
					}
				}
				actions.Add(action);
			}
			return actions.ToArray();
		}

		private static object ToFieldValue(JToken _token, Type _type)
		{
			if (_type == typeof(FsmEvent))
				return FsmEvent.GetFsmEvent((string)_token);

			if (typeof(NamedVariable).IsAssignableFrom(_type) && _token is JValue)
			{
				NamedVariable variable = (NamedVariable)Activator.CreateInstance(_type);
				PropertyInfo value = _type.GetProperty("Value");
				value.SetValue(variable, _token.ToObject(value.PropertyType));
				return variable;
			}

			if (_type.IsArray && _token is JArray)
			{
				Type elementType = _type.GetElementType();
				JArray items = (JArray)_token;
				Array array = Array.CreateInstance(elementType, items.Count);
				for (int i = 0; i < items.Count; i++)
					array.SetValue(ToFieldValue(items[i], elementType), i);
				return array;
			}

			return _token.ToObject(_type);
		}
	}
}
