/*
 * Drives a glow-dimming shader property and two high-pass keywords on this object's renderer.
 * Update writes _DimGlow into the renderer's property block each frame, and OnWillRenderObject
 * switches the keywords on the material just before the object renders.
 */
using System;
using UnityEngine;

namespace CryingSuns.Rendering
{
    public class ObjectGlowDimmer : MonoBehaviour
    {
        /* PRIVATE MEMBERS */

        private const string HIGH_PASS_ONLY_KEYWORD = "COLOR_HIGH_PASS_FILTER_ONLY";

        private const string HIGH_PASS_DIRECT_COLOR_KEYWORD = "COLOR_HIGH_PASS_FILTER_DIRECT_COLOR";

        [SerializeField]
        [Range(0f, 1f)]
        private float dimGlow;

        [SerializeField]
        private bool glowOnly;

        [SerializeField]
        private bool glowDirectColor;
        
        private MaterialPropertyBlock block;
        
        /* PRIVATE METHODS */

        private void Update()
        {
            if(this.block == null)
            {
                this.block = new MaterialPropertyBlock();
            }
            var renderer = this.GetComponent<Renderer>();
            // The existing block is read first so properties written by other components survive
            // the SetPropertyBlock below.
            renderer.GetPropertyBlock(this.block);
            this.block.SetFloat("_DimGlow", this.dimGlow);
            renderer.SetPropertyBlock(this.block);
        }

        private void OnWillRenderObject()
        {
            var renderer = this.GetComponent<Renderer>();
            if(this.glowOnly)
            {
                // Reading renderer.material gives this renderer its own material instance, so the
                // keywords do not change other objects sharing the material.
                renderer.material.EnableKeyword(HIGH_PASS_ONLY_KEYWORD);
            } else
            {
                renderer.material.DisableKeyword(HIGH_PASS_ONLY_KEYWORD);
            }
            if(this.glowDirectColor)
            {
                renderer.material.EnableKeyword(HIGH_PASS_DIRECT_COLOR_KEYWORD);
            }
            else
            {
                renderer.material.DisableKeyword(HIGH_PASS_DIRECT_COLOR_KEYWORD);
            }
        }

        /* PUBLIC METHODS */

        public void Dim(float _dim) { this.dimGlow = Mathf.Clamp01(_dim); }
    }
}
