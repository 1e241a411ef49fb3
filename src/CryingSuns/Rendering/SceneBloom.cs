/*
 * Adds bloom as an image effect on this camera. OnRenderImage filters the frame through the
 * luminance shader into a downscaled texture and blurs it in repeated paired passes. It then
 * blends the result back through the mix shader over one or more full-size passes before writing
 * to the destination.
 */
using System;
using UnityEngine;
using CryingSuns.Tools;

namespace CryingSuns.Rendering
{
    [RequireComponent(typeof(Camera))]
    public class SceneBloom : MonoBehaviour
    {
        [Header("Bloom Parameters")]
        [SerializeField]
        [Range(0.0f, 16.0f)]
        int blurIterations;

        [SerializeField]
        [Range(0.0f, 16.0f)]
        float blurSize;

        [SerializeField]
        [Range(0.0f, 16.0f)]
        int glowIterations;

        [SerializeField]
        [Range(0.0f, 2.0f)]
        float threshold;

        [SerializeField]
        [Range(1, 10)]
        int downScale = 4;

        [Header("Shaders & Profile")]

        [SerializeField]
        Shader luminanceShader;

        [SerializeField]
        Shader mixShader;

        [SerializeField]
        private Shader blurShader;

        Material mixMaterial;

        Material blurMaterial;

        Material filterMaterial;

        void Awake()
        {
            mixMaterial = new Material(mixShader);
            // DontSave keeps these runtime materials out of saved scenes and assets.
            mixMaterial.hideFlags = HideFlags.DontSave;

            blurMaterial = new Material(blurShader);
            blurMaterial.hideFlags = HideFlags.DontSave;

            filterMaterial = new Material(luminanceShader);
            filterMaterial.hideFlags = HideFlags.DontSave;
        }

        void ApplyBlur(ref RenderTexture _sourceRT, int _materialPass)
        {
            this.blurMaterial.SetTexture("_MainTex", _sourceRT);
            RenderTexture tempRenderTexture = RenderTexture.GetTemporary(_sourceRT.width, _sourceRT.height, 0, _sourceRT.format);
            tempRenderTexture.filterMode = FilterMode.Bilinear;
            Graphics.Blit(_sourceRT, tempRenderTexture, this.blurMaterial, _materialPass);
            // The source is released and the reference swapped to the new texture, so the caller
            // always holds the latest result and only one blur texture is alive between passes.
            RenderTexture.ReleaseTemporary(_sourceRT);
            _sourceRT = tempRenderTexture;
        }

        void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            // With all three settings at zero, the frame is copied unchanged and no temporary
            // textures are taken.
            if (this.blurSize == 0.0f && this.blurIterations == 0 && this.glowIterations == 0)
            {
                Graphics.Blit(src, dest);
                return;
            }

            // Integer division: 1920 by 1080 at downScale 4 gives 480 by 270.
            int rtW = src.width / this.downScale;
            int rtH = src.height / this.downScale;
            RenderTexture tempFilterRT = RenderTexture.GetTemporary(rtW, rtH, 0, src.format);
            tempFilterRT.filterMode = FilterMode.Bilinear;

            var oldRT = RenderTexture.active;
            RenderTexture.active = tempFilterRT;
            // The downscaled target is cleared before the filter pass, and the previously active
            // texture is restored after it.
            GL.Clear(false, true, Color.black.EWithAlpha(0.0f));

            this.filterMaterial.SetFloat("_Threshold", this.threshold);

            Graphics.Blit(src, tempFilterRT, this.filterMaterial);
            RenderTexture.active = oldRT;

            for (int i = 0; i < this.blurIterations; i++)
            {

                // The blur radius widens each iteration: blurSize 1 with 3 iterations uses 1, 2
                // and 3.
                this.blurMaterial.SetVector("_Parameter", new Vector4(this.blurSize + i, 0.0f, 0.0f, 0.0f));
                //Vertical
                this.ApplyBlur(ref tempFilterRT, 1);

                //Horizontal
                this.ApplyBlur(ref tempFilterRT, 2);
            }
            this.mixMaterial.SetTexture("_BloomTex", tempFilterRT);

            RenderTexture currentGlowRT = src;

            // Each glow pass blends the bloom texture over the previous result, and the source
            // frame is never released. With zero glow iterations the blurred bloom is still built,
            // but src reaches dest unchanged.
            for (int i = 0; i < this.glowIterations; i++)
            {
                RenderTexture tempGlowRT = RenderTexture.GetTemporary(src.width, src.height, 0, src.format);
                tempGlowRT.filterMode = FilterMode.Bilinear;
                Graphics.Blit(currentGlowRT, tempGlowRT, this.mixMaterial);
                if (currentGlowRT != src)
                {
                    RenderTexture.ReleaseTemporary(currentGlowRT);
                }
                currentGlowRT = tempGlowRT;
            }
            Graphics.Blit(currentGlowRT, dest);
            if (currentGlowRT != src)
            {
                RenderTexture.ReleaseTemporary(currentGlowRT);
            }

            RenderTexture.ReleaseTemporary(tempFilterRT);
        }
    }
}
