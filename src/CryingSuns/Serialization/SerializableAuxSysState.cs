/*
 * Serializable save record for an auxiliary system: a key tagged as an AuxiliarySystems database
 * id and one integer parameter.
 */
using UnityEngine;
using CryingSuns.PlayerStatus;
using Spine;

namespace CryingSuns.Serialization
{
	[System.Serializable]
	public struct SerializableAuxSysState
	{
		[GenericDatabaseId(DatabaseType.AuxiliarySystems, true)]
		public string auxSysKey;

		public int paramInt1;
	}
}
