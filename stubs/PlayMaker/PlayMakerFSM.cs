// Stand-in for PlayMaker's PlayMakerFSM component, written from this project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// The component that runs an Fsm on its GameObject. In Unity the scene holds its graph; here the graph is a JSON
/// file of the game's data, Resources/Fsm/&lt;name&gt;.json (see FsmGraph), found by, in order: graphName, FsmName,
/// the GameObject's name, then the type name of each other component on the GameObject (looked up lazily, so that a
/// controller added after this component is found). A graph can also be given in code with Load(json).
/// The FSM enters its start state at Start, and updates its active state every frame.
/// </summary>
public class PlayMakerFSM : MonoBehaviour
{
	/// <summary>Name of the graph file under Resources/Fsm/ (without .json); empty to look it up by name.</summary>
	public string graphName;

	[NonSerialized]
	private Fsm fsm;
	[NonSerialized]
	private bool graphLoaded;
	[SerializeField]
	private string fsmName = "FSM";
	[NonSerialized]
	private bool started;

	public Fsm Fsm
	{
		get
		{
			EnsureFsm();
			if (!graphLoaded)
				TryLoadGraph(true);
			return fsm;
		}
	}

	public string FsmName
	{
		get { return fsm != null && fsm.Owner == this ? fsm.Name : fsmName; }
		set
		{
			fsmName = value;
			if (fsm != null && fsm.Owner == this)
				fsm.Name = value;
		}
	}

	public string ActiveStateName
	{
		get { return Fsm.ActiveStateName; }
	}

	/// <summary>True once a graph has been given to the FSM.</summary>
	public bool HasGraph
	{
		get { return graphLoaded; }
	}

	public void SendEvent(string _eventName)
	{
		Fsm.Event(_eventName);
	}

	/// <summary>Gives the FSM the graph of that JSON text (stand-in only).</summary>
	public void Load(string _json)
	{
		EnsureFsm();
		FsmGraph.Apply(fsm, _json);
		graphLoaded = true;
		if (started)
			fsm.Start();
	}

	/// <summary>Gives the FSM the graph of Resources/Fsm/&lt;_graphName&gt;.json (stand-in only).</summary>
	public void LoadGraph(string _graphName)
	{
		string json = FsmGraph.Read(_graphName);
		if (json == null)
			throw new FileNotFoundException("No FSM graph named '" + _graphName + "' (Resources/" + FsmGraph.PathOf(_graphName) + ".json)");

		graphName = _graphName;
		EnsureFsm();
		if (fsm.Name == "FSM")
			fsm.Name = _graphName;
		Load(json);
	}

	private void EnsureFsm()
	{
		// A clone made by Instantiate gets its own Fsm.
		if (fsm == null || fsm.Owner != this)
		{
			fsm = new Fsm(this);
			fsm.Name = fsmName;
			graphLoaded = false;
		}
	}

	private void TryLoadGraph(bool _withComponents)
	{
		List<string> names = new List<string>();
		if (!string.IsNullOrEmpty(graphName))
			names.Add(graphName);
		if (!string.IsNullOrEmpty(fsmName) && fsmName != "FSM")
			names.Add(fsmName);
		names.Add(gameObject.name);
		if (_withComponents)
		{
			foreach (Component component in GetComponents<Component>())
			{
				if (component != null && component != this)
					names.Add(component.GetType().Name);
			}
		}

		foreach (string name in names)
		{
			string json = FsmGraph.Read(name);
			if (json != null)
			{
				if (fsm.Name == "FSM")
					fsm.Name = name;
				FsmGraph.Apply(fsm, json);
				graphLoaded = true;
				return;
			}
		}
	}

	private void Awake()
	{
		EnsureFsm();
		if (!graphLoaded)
			TryLoadGraph(false);
		if (!graphLoaded && !string.IsNullOrEmpty(graphName))
			Debug.LogWarning("PlayMakerFSM on '" + gameObject.name + "': no graph Resources/" + FsmGraph.PathOf(graphName) + ".json");
	}

	private void Start()
	{
		started = true;
		Fsm.Start();
	}

	private void Update()
	{
		if (fsm != null && fsm.Owner == this)
			fsm.Update();
	}
}
