/*
 * A serializable pair of a resource type and an amount.
 */
using UnityEngine;

namespace CryingSuns.PlayerStatus
{
    [System.Serializable]
    public class Resource
    {
        public ResourceType resourceType;
        public int amount;

        public Resource(ResourceType _type, int _amount)
        {
            amount = _amount;
            resourceType = _type;
        }
    }
}
