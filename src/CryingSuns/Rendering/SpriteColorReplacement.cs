/*
 * Holds one colour-replacement rule for a sprite: a reference colour with its threshold, and a
 * replacement colour picked between MinColor and MaxColor by Intensity. SpriteColorReplacer reads
 * these values and sends them to the shader. The properties are virtual so that a proxy can
 * redirect them.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Rendering
{
public class SpriteColorReplacement : MonoBehaviour
{
    [Header("Reference")]
    [SerializeField]
    private Color referenceColor = Color.magenta;
    [SerializeField]
    [Range(0.0f, 2f)]
    private float referenceThreshold = 0.001f;

    [Header("Replacement")]
    [SerializeField]
    private Color minColor = Color.black;
    [SerializeField]
    private Color maxColor = Color.white;
    [SerializeField]
    [Range(0.0f, 1f)]
    private float intensity = 0.0f;

    public virtual Color ReferenceColor => referenceColor;
    public virtual float ReferenceThreshold => referenceThreshold;
    public virtual Color MinColor { get => minColor; set => minColor = value; }
    public virtual Color MaxColor { get => maxColor; set => maxColor = value; }
    public virtual float Intensity { get => intensity; set => intensity = value; }
    /// <summary>
    /// Fetches the SpriteRenderer again on each access.
    /// </summary>
    public Color SpriteColor { get => GetComponent<SpriteRenderer>().color; set => GetComponent<SpriteRenderer>().color = value; }
}
}
