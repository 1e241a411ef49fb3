/*
 * Database asset of boss super-power definitions; it only adds a Create menu entry to
 * GenericDatabase.
 */
using UnityEngine;
using CryingSuns.Fight;

namespace CryingSuns
{

    [CreateAssetMenu(fileName = "BossSuperPowerDatabase.asset", menuName = "Crying Suns/Definitions/Databases/BossSuperPower Database")]
    public class BossSuperPowerDatabase : GenericDatabase<BossSuperPowerDefinition>
    {
    }
}
