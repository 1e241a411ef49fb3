/*
 * Database asset of tag filter definitions, created from the editor's asset menu.
 */
using UnityEngine;

namespace CryingSuns
{
    [CreateAssetMenu(fileName = "TagFilterDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Tag Filter Database")]
    public class TagFilterDatabase : GenericDatabase<TagFilterDefinition>
    {
    }
}
