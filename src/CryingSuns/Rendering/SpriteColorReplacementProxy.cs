/*
 * Forwards every rule value to another SpriteColorReplacement, so one set of values can drive
 * several sprites. Its own serialized fields are bypassed.
 */
using UnityEngine;
using CryingSuns;

namespace CryingSuns.Rendering
{
public class SpriteColorReplacementProxy : SpriteColorReplacement
{
    public SpriteColorReplacement proxyElement;

    /// <summary>
    /// SpriteColor is not forwarded and still targets this object's own SpriteRenderer.
    /// </summary>
    public override Color ReferenceColor => proxyElement.ReferenceColor;
    public override float ReferenceThreshold => proxyElement.ReferenceThreshold;
    public override Color MinColor { get => proxyElement.MinColor; set => proxyElement.MinColor = value; }
    public override Color MaxColor { get => proxyElement.MaxColor; set => proxyElement.MaxColor = value; }
    public override float Intensity { get => proxyElement.Intensity; set => proxyElement.Intensity = value; }
}
}
