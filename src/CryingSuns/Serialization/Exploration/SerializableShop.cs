/*
 * Serializable records of a shop and its items; each item keeps ids, a stock count, a seed for its
 * generic officer and an integer type code.
 */
using System;

namespace CryingSuns.Serialization.Exploration
{
    [Serializable]
    public class SerializableShopItem
    {
        public string filterId;
        public string definitionId;
        public int genericOfficerSeed;
        public int stock;
        public int type;
    }

    [Serializable]
    public class SerializableShop
    {
        public string definitionId;
        public string name;
        public bool isContentGenerated;
        public SerializableShopItem[] shopItems;
    }
}
