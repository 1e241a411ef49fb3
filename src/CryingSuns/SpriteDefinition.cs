/*
 * Wraps a single inspector-assigned sprite as a tagged, identified definition that a sprite
 * database can hold.
 */
using UnityEngine;

namespace CryingSuns {
    [CreateAssetMenu(fileName = "SpriteDefinition.asset", menuName = "Crying Suns/Definitions/Sprite Definition")]
    public class SpriteDefinition : GenericDefinition {

#pragma warning disable 0649
        [SerializeField]
        private Sprite sprite;
#pragma warning restore 0649

        public Sprite Sprite {
            get {
                return this.sprite;
            }
        }
    }
}
