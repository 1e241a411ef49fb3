/*
 * Declares a Unity asset type that stores OutcomeDefinition assets through the shared
 * GenericDatabase base.
 */
using UnityEngine;

using CryingSuns.Tools.Internationalization;

namespace CryingSuns.Outcomes
{
    [CreateAssetMenu(fileName = "OutcomeDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Outcome Database")]
    public class OutcomeDatabase : GenericDatabase<OutcomeDefinition>
    { }
}
