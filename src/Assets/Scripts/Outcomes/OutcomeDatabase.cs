using UnityEngine;

using CryingSuns.Tools.Internationalization;
using CryingSuns.Tools.NodeEditing;

namespace CryingSuns.Outcomes
{
    [CreateAssetMenu(fileName = "OutcomeDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Outcome Database")]
    public class OutcomeDatabase : GenericDatabase<OutcomeDefinition>
    { }
}
