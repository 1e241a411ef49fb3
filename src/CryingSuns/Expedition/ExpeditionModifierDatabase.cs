namespace CryingSuns.Expedition {
    using UnityEngine;
    using global::System.Collections.Generic;

    /// <summary>
    /// Used to store a list at ExpeditionModifierDefinition that can be loaded trough GameConfig
    /// </summary>
    [CreateAssetMenu(fileName = "ExpeditionModifierDatabase.asset", menuName = "Crying Suns/Definitions/Databases/ExpeditionModifierDatabase")]
    public class ExpeditionModifierDatabase : GenericDatabase<ExpeditionModifierDefinition> { }
}
