/*
 * Asset-menu-creatable GenericDatabase that stores FightDefinition entries.
 */
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns.Fight
{
    [CreateAssetMenu(fileName = "FightDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Fight Configurations Database")]
    public class FightDatabase : GenericDatabase<FightDefinition>
    {
    }
}
