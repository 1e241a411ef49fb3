/*
 * Drives the UV animation of one LineWorks graphic. Each frame the serialized uvAnimationPhase is
 * written into the element's material as _UVAnimationPhase. Assigning Material hands that material
 * to every paint style of the graphic. In play mode the component turns itself off when its
 * graphic carries no paint style, since there is nothing to animate.
 */
using UnityEngine;
using LineWorks;
using System;

namespace CryingSuns.Rendering.LineWorks
{
[ExecuteInEditMode]
public class LineWorksAnimatedElement : MonoBehaviour
{
    private const string MATERIAL_PROPERTY = "_UVAnimationPhase";

    public string key;
    public Vector2 uvAnimationPhase = Vector2.one;

    [NonSerialized]
    public LW_Graphic graphic;

    private Material material;
    public Material Material
    {
        get
        {
            return material;
        }

        set
        {
            // Only a new reference reaches the styles, so reassigning the same material does not
            // dirty them again.
            if (material != value)
            {
                material = value;
                UpdateGraphicMaterial();
            }
        }
    }

    private void Update()
    {
        // A null graphic is not a group, so IsPaintedGraphic reports it as painted and the
        // component stays on. Disabling here still lets this frame's UpdateElement run.
        if (Application.isPlaying && !LineWorksAnimationController.IsPaintedGraphic(graphic))
        {
            enabled = false;
        }

        // Update object
        UpdateElement();
    }

    private void UpdateElement()
    {
        if (LineWorksAnimationController.IsPaintedGraphic(graphic) && material != null)
        {
            Vector4 uvAnimationPhaseMaterial = material.GetVector(MATERIAL_PROPERTY);
            // The material is written only when either component differs, so unchanged frames skip
            // the write. The Vector2 becomes a Vector4 with z and w at zero.
            if (!Mathf.Approximately(uvAnimationPhaseMaterial.x, uvAnimationPhase.x) ||
                !Mathf.Approximately(uvAnimationPhaseMaterial.y, uvAnimationPhase.y)) {
                material.SetVector(MATERIAL_PROPERTY, uvAnimationPhase);
            }
        }
    }

    void UpdateGraphicMaterial(bool _setDirtyOnly = false)
    {
        if (graphic != null)
        {
            foreach (LW_Style style in graphic.styles.list)
            {
                if (style is LW_PaintStyle)
                {
                    (style as LW_PaintStyle).uvMode = UvMode.Stretched;
                    (style as LW_PaintStyle).material = material;
                    (style as LW_PaintStyle).SetElementDirty();
                }
            }
        }
    }
}
}
