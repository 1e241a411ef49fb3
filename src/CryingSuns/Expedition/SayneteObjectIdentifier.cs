/*
 * Turns its GameObject on only when the given saynete type is in the serialized eligible list, and
 * off otherwise.
 */
using System;
using UnityEngine;

namespace CryingSuns.Expedition
{
    public class SayneteObjectIdentifier : MonoBehaviour {

        [SerializeField]
        private SayneteType[] eligibleSayneteTypes;

        public void Init(SayneteType _type)
        {
            bool isEligible = Array.IndexOf(eligibleSayneteTypes, _type) >= 0;
            gameObject.SetActive(isEligible);
        }
    }
}
