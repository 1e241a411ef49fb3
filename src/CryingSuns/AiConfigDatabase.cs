/*
 * Database asset of AI configurations; GenericDatabase supplies all of its behaviour.
 */
using UnityEngine;

namespace CryingSuns
{
    [CreateAssetMenu(fileName = "AiConfigDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Ai Config Database")]
    public class AiConfigDatabase : GenericDatabase<Fight.AI.AIConfig>
    {
    }
}
