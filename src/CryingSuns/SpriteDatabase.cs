/*
 * Declares an asset database of sprite definitions, creatable from the editor asset menu.
 */
using UnityEngine;

namespace CryingSuns {
    [CreateAssetMenu(fileName = "SpriteDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Sprite Database")]
    public class SpriteDatabase : GenericDatabase<SpriteDefinition> {
    }
}
