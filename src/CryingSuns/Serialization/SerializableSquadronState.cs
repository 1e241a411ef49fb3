/*
 * Serializable squadron save record: a key tagged as a Squadrons database id, a wrecked flag, a
 * dock index and a seed.
 */
using CryingSuns.PlayerStatus;
using UnityEngine;

namespace CryingSuns.Serialization
{
	[System.Serializable]
    public struct SerializableSquadronState
    {
        [GenericDatabaseId(DatabaseType.Squadrons, true)]
        public string squadronKey;

        public bool isWrecked;

        public int dockIndex;

        public int seed;
	}
}
