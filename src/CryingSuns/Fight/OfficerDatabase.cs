/*
 * Editor-creatable asset that holds officer definitions and inherits all of its behavior from
 * GenericDatabase.
 */
using CryingSuns;

using UnityEngine;

namespace CryingSuns.Fight
{
    [CreateAssetMenu(fileName = "OfficerDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Officer Database")]
    public class OfficerDatabase : GenericDatabase<OfficerDefinition>
    {
    }
}
