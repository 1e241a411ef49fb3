/*
 * Serializable wrapper around a list of unlock item records; a default instance holds a null list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Serialization
{
    [System.Serializable]
    public struct SerializableUnlocksModelData
    {
        public List<SerializableUnlockItemData> items;
    }
}
