/*
 * Sends up to ten SpriteColorReplacement rules from the same object to the renderer's shader
 * through a MaterialPropertyBlock in each LateUpdate. Before rendering, it turns the
 * COLOR_REPLACEMENT keyword on the shared material on or off. When ShouldConsumeGroupBlock is
 * true, the base class handles the block instead and the keyword is enabled. ModifyBlock is also
 * the IMaterialPropertyBlockProvider entry point.
 */
using UnityEngine;

namespace CryingSuns.Rendering
{
[DisallowMultipleComponent]
public class SpriteColorReplacer : MaterialPropertyBlockConsumer, IMaterialPropertyBlockProvider
{
    private const string MATERIAL_KEYWORD = "COLOR_REPLACEMENT";

    private SpriteColorReplacement[] replacements;
    private int countReplacements;
    private MaterialPropertyBlock block;

    /// <summary>
    /// Shared by every instance and refilled before each upload. Colours are stored in pairs,
    /// reference at 2i and replacement at 2i+1, so this buffer is twice the size of the threshold
    /// buffer.
    /// </summary>
    private static Vector4[] referenceAndReplacementColorsBuffer = new Vector4[20];
    private static float[] referenceThresholdsBuffer = new float[10];

    void Start()
    {
        replacements = GetComponents<SpriteColorReplacement>();
        // Rules are read once at Start, and any beyond ten are ignored so they fit the buffers.
        countReplacements = Mathf.Min(10, replacements.Length);
    }

    protected override void LateUpdate()
    {
        if (ShouldConsumeGroupBlock)
        {
            base.LateUpdate();
        }
        else
        {
            if (countReplacements > 0 && Renderer != null)
            {
                if (block == null)
                {
                    block = new MaterialPropertyBlock();
                }

                // Reading the current block first keeps properties that other code set on the
                // renderer.
                Renderer.GetPropertyBlock(block);
                ModifyBlock(block);
                Renderer.SetPropertyBlock(block);
            }
        }
    }

    void OnWillRenderObject()
    {
        if (Renderer != null && Renderer.sharedMaterial != null)
        {
            if (countReplacements > 0 || ShouldConsumeGroupBlock)
            {
                Renderer.sharedMaterial.EnableKeyword(MATERIAL_KEYWORD);
            }
            else
            {
                Renderer.sharedMaterial.DisableKeyword(MATERIAL_KEYWORD);
            }
        }
    }

    public void ModifyBlock(MaterialPropertyBlock _block)
    {
        if (countReplacements > 0)
        {
            for (int i = 0; i < countReplacements; i++)
            {
                SpriteColorReplacement replacement = replacements[i];
                referenceAndReplacementColorsBuffer[i * 2] = replacement.ReferenceColor;
                // For example, Intensity 0.25 between black and white gives a replacement of grey
                // at 0.25 with alpha 1.
                referenceAndReplacementColorsBuffer[i * 2 + 1] = Color.Lerp(replacement.MinColor, replacement.MaxColor, replacement.Intensity);
                referenceThresholdsBuffer[i] = replacement.ReferenceThreshold;
            }
            _block.SetVectorArray("_ReferenceAndReplacementColors", referenceAndReplacementColorsBuffer);
            _block.SetFloatArray("_ReferenceThresholds", referenceThresholdsBuffer);
            _block.SetFloat("_ColorReplacementsCount", (float)countReplacements);
        }
    }
}

}
