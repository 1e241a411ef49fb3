using UnityEngine;

namespace CryingSuns.Tools
{
    /// <summary>
    /// A configurable random value, drawn between a min and a max.
    /// </summary>
    [System.Serializable]
    public class RandomValueGenerator
    {
        [SerializeField] private float min = 0f;
        [SerializeField] private float max = 1f;

        /// <summary>
        /// A value in [min, max].
        /// </summary>
        public float GetValue()
        {
            // Draws from Unity's shared random state, not a SeededRandomizer, so the value cannot
            // be replayed from a seed.
            return Random.Range(min, max);
        }
    }
}
