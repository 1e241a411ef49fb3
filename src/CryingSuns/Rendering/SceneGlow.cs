/*
 * Adds a glow to the camera's image in two stages. After the main camera renders, a hidden camera
 * copies its settings and re-renders the scene through a replacement shader into a full-size
 * texture on black, with a global high-pass keyword on. OnRenderImage then downsamples that
 * texture, blurs it, and composites it over the frame glowIterations times with the image-effect
 * material. The hidden camera and both materials are created in Awake. The glow texture is
 * reallocated whenever the camera's pixel size changes.
 */
using UnityEngine;

namespace CryingSuns.Rendering
{
[RequireComponent(typeof(Camera))]
public class SceneGlow : MonoBehaviour
{
    //=============================================================
    //	VARIABLES
    //=============================================================

    [SerializeField]
    [Range(1, 10)]
    int downScale = 4;
    [Header("Blur Parameters")]
    [SerializeField]
    [Range(0, 4)]
    int blurIterations;
    [SerializeField]
    [Range(0, 10)]
    float blurSize;
    [SerializeField]
    [Range(0, 10)]
    int glowIterations;
    [Header("Shaders")]
    [SerializeField]
    bool useDepth;
    [SerializeField]
    Shader replacementShader, imageEffectShader, glowBlurShader;
    RenderTexture glowBaseRenderTexture;
    Camera renderCamera;
    Material imageEffectMaterial;
    Material blurMaterial;

    // To avoid complete black textures
    static int MIN_WIDTH = 640;

    //=============================================================
    //	MONOBEHAVIOUR METHODS
    //=============================================================

    void Awake()
    {
        GameObject go = new GameObject("[SceneGlow Camera]");
        renderCamera = go.AddComponent<Camera>();
        // Kept disabled so that it renders only when called from OnPostRender.
        renderCamera.enabled = false;

        imageEffectMaterial = new Material(imageEffectShader);
        imageEffectMaterial.hideFlags = HideFlags.DontSave;

        blurMaterial = new Material(glowBlurShader);
        blurMaterial.hideFlags = HideFlags.DontSave;
    }

    void OnDestroy()
    {
        if (renderCamera != null) {
            Destroy(renderCamera.gameObject);
        }
        if (glowBaseRenderTexture != null) {
            glowBaseRenderTexture.Release();
        }
    }

    // Copy the camera depending on size change, create the base image texture
    void OnPostRender()
    {
        if (renderCamera == null) return;

        Camera mainCamera = GetComponent<Camera>();

        if (glowBaseRenderTexture == null || glowBaseRenderTexture.width != mainCamera.pixelWidth || glowBaseRenderTexture.height != mainCamera.pixelHeight) {
            if (glowBaseRenderTexture != null) {
                glowBaseRenderTexture.Release();
            }
            glowBaseRenderTexture = new RenderTexture(mainCamera.pixelWidth, mainCamera.pixelHeight, useDepth ? 16 : 0, RenderTextureFormat.ARGB32);

            // Change downScale value to have a minimal width value
            while ((glowBaseRenderTexture.width / downScale) < MIN_WIDTH && downScale > 1) {
                // For a 1280-pixel width and downScale 4, 1280/4 = 320 and 1280/3 = 426 are under
                // 640, but 1280/2 = 640 is not. So downScale ends at 2, and the field stays
                // lowered for later frames.
                downScale--;
            }
        }

        // Copying every frame follows changes to the main camera. The lines below then restore
        // what the glow pass needs: disabled, black solid clear, the glow texture as target and
        // the full viewport.
        renderCamera.CopyFrom(mainCamera);
        renderCamera.enabled = false;
        renderCamera.clearFlags = CameraClearFlags.SolidColor;
        renderCamera.backgroundColor = Color.black;
        renderCamera.targetTexture = glowBaseRenderTexture;
        renderCamera.rect = new Rect(0, 0, 1, 1);

        // setup the scene with the replacement shader
        Shader.EnableKeyword("COLOR_HIGH_PASS_FILTER");
        // The keyword is enabled only around this call, so it applies to the glow render and not
        // to other rendering.
        CameraTools.NoCanvasRenderWithShader(renderCamera, replacementShader, "Glow");
        Shader.DisableKeyword("COLOR_HIGH_PASS_FILTER");
    }

    /// <summary>
    /// Replaces _sourceRT with its blurred copy and frees the old one, so the caller's texture must
    /// come from GetTemporary. The blur shader reads the source as _GlowTex.
    /// </summary>
    void ApplyBlur(ref RenderTexture _sourceRT, int _materialPass)
    {
        blurMaterial.SetTexture("_GlowTex", _sourceRT);
        RenderTexture destRT = RenderTexture.GetTemporary(_sourceRT.width, _sourceRT.height, 0, _sourceRT.format);
        destRT.filterMode = FilterMode.Bilinear;
        Graphics.Blit(_sourceRT, destRT, blurMaterial, _materialPass);
        RenderTexture.ReleaseTemporary(_sourceRT);
        _sourceRT = destRT;
    }

    // Render to destination for each iteration, change the final result into dest RT
    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        // With every blur and glow setting at zero, the frame passes through untouched.
        if (renderCamera == null || (blurSize == 0 && blurIterations == 0 && glowIterations == 0)) {
            Graphics.Blit(src, dest);
            return;
        }

        int rtW = glowBaseRenderTexture.width / downScale;
        int rtH = glowBaseRenderTexture.height / downScale;
        RenderTexture blurRT1 = RenderTexture.GetTemporary(rtW, rtH, 0, glowBaseRenderTexture.format);
        blurRT1.filterMode = FilterMode.Bilinear;
        // Copy the image rendered by the 2nd camera into this blurRT
        Graphics.Blit(glowBaseRenderTexture, blurRT1);

        // Blur pass
        for (int iteration = 0; iteration < blurIterations; iteration++) {
            // The blur widens per iteration: blurSize 1 with two iterations uses 1, then 2. Each
            // iteration runs passes 1 and 2 of the blur shader.
            blurMaterial.SetVector("_Parameter", new Vector4(blurSize + iteration, 0f, 0f, 0f));
            ApplyBlur(ref blurRT1, 1);
            ApplyBlur(ref blurRT1, 2);
        }

        // Apply final image effect
        imageEffectMaterial.SetTexture("_GlowTex", blurRT1);
        // The chain starts at src, which belongs to the caller and is never released, and each
        // pass frees the previous temporary. With glowIterations at 0 the frame is copied out
        // without the glow.
        RenderTexture currentRT = src;
        for (int iteration = 0; iteration < glowIterations; iteration++) {
            RenderTexture rt = RenderTexture.GetTemporary(src.width, src.height, 0, src.format);
            rt.filterMode = FilterMode.Bilinear;
            Graphics.Blit(currentRT, rt, imageEffectMaterial);
            if (currentRT != src) {
                RenderTexture.ReleaseTemporary(currentRT);
            }
            currentRT = rt;
        }

        Graphics.Blit(currentRT, dest);

        if (currentRT != src) {
            RenderTexture.ReleaseTemporary(currentRT);
        }

        RenderTexture.ReleaseTemporary(blurRT1);
    }
}

}
