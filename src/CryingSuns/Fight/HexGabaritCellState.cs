/*
 * Eight HexGabaritCellState values; NoEffect is 0 and the default.
 */
using UnityEngine;

namespace CryingSuns.Fight
{
	public enum HexGabaritCellState
	{
		NoEffect,
		AllyCruiserRange,
		EnemyCruiserRange,
		StandardBSWeapon,
		PersistantBSWeapon,
		Deploy,
		Teleport,
		Heal
	}
}
