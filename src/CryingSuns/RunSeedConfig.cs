/*
 * Holds the seed for the next run, set in the inspector. The value -1 asks for a random seed.
 */
using UnityEngine;

namespace CryingSuns
{
    public class RunSeedConfig : MonoBehaviour
    {
        public const string PREFNAME_SPECIFIC_SEED = "cryingsuns.debug.specificSeed";
        public const int SPECIFIC_SEED_PROD_VALUE = -1;

        [Tooltip("Chosen seed for the started run, -1 for random seed")]
        [SerializeField]
        public int specificSeed = SPECIFIC_SEED_PROD_VALUE;

        public int SpecificSeed
        {
            get
            {
                return specificSeed;
            }
        }
    }
}
