/*
 * Pushes rim-light data into this object's renderer property block whenever the base class calls
 * UpdateLights, and does nothing while rims are disabled in GameOptions. FillBuffers, from the
 * base class, fills the three ten-entry arrays and returns the count that becomes _RimLightCount.
 */
using UnityEngine;

namespace CryingSuns.Rendering
{
    /// <summary>
    /// Behaviour managing lighting synchronisation with <see cref="RimGenerator"/>.
    /// </summary>
    public class RimLights : AbstractFakeLightConsumerBehaviour
    {
        [SerializeField]
        [Range(0f, 1f)]
        private float rimIntensity = 1.0f;

        [System.NonSerialized]
        public float rimIntensityMultiplier = 1.0f;

        [SerializeField]
        [Range(0f, 1f)]
        private float rimGlobalAlpha = 1.0f;

        private MaterialPropertyBlock block;

        private Vector4[] rimLightPositions = new Vector4[10];

        private Vector4[] rimLightAttenuations = new Vector4[10];

        private Vector4[] rimLightColorsAndIntensities = new Vector4[10];

        protected override void UpdateLights()
        {
            if (!GameOptions.RimEnabled)
            {
                return;
            }

            if (this.block == null)
            {
                this.block = new MaterialPropertyBlock();
            }
            
            this.Renderer.GetPropertyBlock(this.block);

            int actualLightsCount = this.FillBuffers(this.rimLightPositions, this.rimLightAttenuations, this.rimLightColorsAndIntensities, false);
            // The arrays are set only when the count is positive; the count itself is always set,
            // so the shader receives 0 when there are none.
            if (actualLightsCount > 0)
            {
                this.block.SetVectorArray("_RimLightPositions", this.rimLightPositions);
                this.block.SetVectorArray("_RimLightAttenuations", this.rimLightAttenuations);
                this.block.SetVectorArray("_RimLightColorsAndIntensities", this.rimLightColorsAndIntensities);                
            }
            this.block.SetFloat("_RimLightCount", actualLightsCount);
            this.block.SetFloat("_RimGlobalIntensity", this.rimIntensity * this.rimIntensityMultiplier);
            this.block.SetFloat("_RimGlobalAlpha", this.rimGlobalAlpha);
            this.Renderer.SetPropertyBlock(this.block);
        }
    }
}
