/*
 * Serializable value struct of three float shield settings: maximum, recover delay and recover
 * amount.
 */
using UnityEngine;
using DG.Tweening;

namespace CryingSuns.Fight
{
    [System.Serializable]
    public struct ShieldParameters
    {
        public float maxValue;
        public float recoverDelay;
        public float recoverAmount;
    }
}
