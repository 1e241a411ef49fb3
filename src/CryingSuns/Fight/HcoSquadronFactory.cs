/*
 * Builds squadrons, either from a definition key or from a definition object, places them on a hex
 * cell and registers them with the battlefield.
 */
using UnityEngine.Assertions;
using CryingSuns.PlayerStatus;

namespace CryingSuns.Fight {
public static class HcoSquadronFactory
{
	public static HcoSquadron CreateFromDefinition(Team _team, HexCell _cell, string _definitionKey, bool _isWrecked, float _life = -1f)
	{
		SquadronDefinition squadronDefinition = GameConfig.Definitions.Squadrons[_definitionKey];
		Assert.IsNotNull(squadronDefinition, "Cannot create a squadron from def " + _definitionKey + ", definition do not exists");
		// The key overload passes an empty name, so the generated name below is used.
		return CreateFromDefinition(_team, _cell, squadronDefinition, "", _isWrecked, _life);
	}

	public static HcoSquadron CreateFromDefinition(Team _team, HexCell _cell, SquadronDefinition _definition, string _name = "", bool _isWrecked = false, float _life = -1f)
	{
		HcoSquadron hcoSquadron = null;
		// When no name is given, one is built as "{id}_{team}_#{counter}", using HexCellObject's
		// shared CounterForId.
		hcoSquadron = new HcoSquadron((_name != "") ? _name : string.Format("{0}_{1}_#{2}", _definition.Id, _team, HexCellObject.CounterForId), _team, _definition, _isWrecked, _life);
		hcoSquadron.SetPosition(_cell);
		// This requires a Battlefield instance to exist when the squadron is created.
		Battlefield.Instance.HcoCreated(hcoSquadron);
		return hcoSquadron;
	}
}
}
