/*
 * Distorts the camera image with a swirl shader. Each frame the inspector values are pushed to the
 * material. The frame is then copied into a temporary texture set to repeat wrapping and point
 * filtering, and that copy is drawn through the material into the destination.
 */
using UnityEngine;

namespace CryingSuns.Rendering
{
[RequireComponent(typeof(Camera))]
public class SceneSwirl : MonoBehaviour {
    //=============================================================
    //	VARIABLES
    //=============================================================

    [Header("Swirl Parameters")]
    [SerializeField]
    [Range(0f,10f)]
    float swirlAmount;
    [SerializeField]
    [Range(0f,2f)]
    public float swirlRadius;
    [SerializeField]
    [Range(0f,1f)]
    public float fadingRadiusOut;
    [SerializeField]
    [Range(0f,1f)]
    public float fadingRadiusIn;
    [SerializeField]
    [Range(-100f, 100f)]
    float rotationSpeed;
    [SerializeField]
    public Color swirlColor;

    [Header("Shaders & Profile")]
    [SerializeField]
    Shader swirlShader;
    Material swirlMaterial;

    //=============================================================
    //	MONOBEHAVIOUR METHODS
    //=============================================================

    private void Awake() {
        swirlMaterial = new Material(swirlShader);
        swirlMaterial.hideFlags = HideFlags.DontSave;
    }
    
    void OnRenderImage(RenderTexture src, RenderTexture dest) {
        // A negative amount skips the effect and copies the frame as is; zero still runs the
        // shader.
        if(swirlAmount < 0f) {
            Graphics.Blit(src, dest);
            return;
        }

        swirlMaterial.SetFloat("_SwirlPercent", swirlAmount);
        swirlMaterial.SetFloat("_SwirlRadius", swirlRadius);
        // fadingRadiusOut is sent as _FadingRadius and fadingRadiusIn as _FadingCenter.
        swirlMaterial.SetFloat("_FadingRadius", fadingRadiusOut);
        swirlMaterial.SetFloat("_FadingCenter", fadingRadiusIn);
        swirlMaterial.SetFloat("_RotationSpeed", rotationSpeed);
        swirlMaterial.SetColor("_Color", swirlColor);
        RenderTexture rt1 = RenderTexture.GetTemporary(src.width, src.height, 0, src.format);
        // The copy lets the shader sample a texture whose wrap and filter modes are set here. With
        // Repeat, coordinates pushed past an edge read from the opposite side.
        rt1.wrapMode = TextureWrapMode.Repeat;
        rt1.filterMode = FilterMode.Point;
        Graphics.Blit(src, rt1);
        Graphics.Blit(rt1, dest, swirlMaterial);
        RenderTexture.ReleaseTemporary(rt1);
    }
}
}
