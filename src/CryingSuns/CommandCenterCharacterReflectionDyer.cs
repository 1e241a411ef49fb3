/*
 * Every LateUpdate, writes the shared static tintColor and a fixed 0.25 alpha into this object's
 * renderer through a property block, so all instances take the same tint without editing the
 * shared material.
 */
using UnityEngine;

namespace CryingSuns {
    public class CommandCenterCharacterReflectionDyer : MonoBehaviour {
        public static Color tintColor;

        MaterialPropertyBlock block;

        private void LateUpdate() {
            if(block == null) {
                block = new MaterialPropertyBlock();
            }

            Renderer r = GetComponent<Renderer>();
            r.GetPropertyBlock(block);
            block.SetVector("_TintColor", tintColor);
            block.SetFloat("_Alpha", .25f);
            r.SetPropertyBlock(block);
        }
    }
}
