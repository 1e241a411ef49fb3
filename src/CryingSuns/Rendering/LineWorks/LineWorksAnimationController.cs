/*
 * Links a LineWorks canvas's graphics to LineWorksAnimatedElement components by a key taken from
 * each graphic's name. Every painted element then gets its own copy of a shared material. At Start
 * the graphic tree is walked recursively: each matched element receives its graphic and is
 * reordered among its siblings to mirror the graphic order. Only after that are materials
 * assigned, because the element's Material setter pushes the material into the graphic it already
 * holds.
 */
using System.Collections.Generic;
using UnityEngine;
using LineWorks;
using System.Text.RegularExpressions;

namespace CryingSuns.Rendering.LineWorks
{
[ExecuteInEditMode]
[RequireComponent(typeof(LW_Canvas))]
[DisallowMultipleComponent]
public class LineWorksAnimationController : MonoBehaviour
{
    /// <summary>
    /// Matches a name ending in whitespace, '#' and eight lowercase hex digits. For "Hull
    /// #0a1b2c3d", group 2 captures "0a1b2c3d", which is then looked up as an element key.
    /// </summary>
    public static Regex keyNameRegex = new Regex(@"^(.+)\s#([0-9a-f]{8})$");

    [SerializeField]
    List<LineWorksAnimatedElement> animatedElements;
    [SerializeField]
    Material material;

    LW_Canvas canvas;
    Animator animator;

    public LW_Canvas Canvas {
        get {
            if(canvas == null) {
                canvas = GetComponent<LW_Canvas>();
            }
            return canvas;
        }
    }
    public Animator Animator {
        get {
            if (animator == null) {
                animator = GetComponent<Animator>();
            }
            if (animator == null && transform.parent != null) {
                animator = transform.parent.GetComponent<Animator>();
            }
            return animator;
        }
    }

    public Material CanvasMaterial => Canvas.material;

    #region STATIC METHODS

    /// <summary>
    /// Returns:
    /// - If _graphic is LW_Group: returns false if the LW_Group does not contain any LW_PaintStyle
    /// - else true
    /// </summary>
    public static bool IsPaintedGraphic(LW_Graphic _graphic)
    {
        bool isPaintedGraphic;

        // A null graphic is not an LW_Group, so it is reported as painted.
        if(_graphic is LW_Group) {
            isPaintedGraphic = false;
            foreach(LW_Style style in _graphic.styles.list) {
                if(style is LW_PaintStyle) {
                    isPaintedGraphic = true;
                    break;
                }
            }
        }
        else {
            isPaintedGraphic = true;
        }

        return isPaintedGraphic;
    }

    #endregion

    void Start()
    {
        CheckLWGraphics(Canvas.graphics, transform);
        UpdateMaterial();
    }

    public void SetVertexColor(Color _color)
    {
        Canvas.color = _color;
    }

    void UpdateMaterial()
    {
        if (material != null) {
            foreach (LineWorksAnimatedElement element in animatedElements) {
                if (element != null && IsPaintedGraphic(element.graphic)) {
                    // Each element gets a separate copy so its _UVAnimationPhase writes don't
                    // affect other elements or the canvas, which keeps the original.
                    element.Material = new Material(material);
                }
            }

            Canvas.material = material;
        }
    }

    void CheckLWGraphics(LW_Group _parentGroup, Transform _parent)
    {
        for(int i = 0; i < _parentGroup.list.Count; i++) {
            LW_Graphic graphic = _parentGroup.list[i];
            LineWorksAnimatedElement lwElement = GetElementFromLWGraphic(graphic);

            if (lwElement != null && IsPaintedGraphic(graphic)) {
                lwElement.graphic = graphic;
            }

            if (lwElement != null) {
                // Recursion enters only groups that have a matching element, and their children
                // are ordered under that element's transform.
                lwElement.transform.SetSiblingIndex(i);
                if (graphic is LW_Group) {
                    CheckLWGraphics(graphic as LW_Group, lwElement.transform);
                }
            }
        }
    }

    LineWorksAnimatedElement GetElementFromLWGraphic(LW_Graphic _graphic)
    {
        LineWorksAnimatedElement lwElement = null;
        Match match = keyNameRegex.Match(_graphic.name);

        if (match.Success) {
            string key = match.Groups[2].Captures[0].Value;
            lwElement = GetElementFromKey(key);
        }

        return lwElement;
    }

    LineWorksAnimatedElement GetElementFromKey(string _key) {
        // When keys repeat, the first element with an equal key wins.
        foreach (LineWorksAnimatedElement element in animatedElements) {
            if (element.key == _key) {
                return element;
            }
        }

        return null;
    }
}
}
