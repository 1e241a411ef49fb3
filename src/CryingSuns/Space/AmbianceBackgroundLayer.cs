/*
 * A serializable description of one background layer, edited in the inspector and exposed through
 * get-only properties. AmbianceBackgroundViz and AmbianceBackgroundLayerViz read it to place,
 * size, rotate, tint and move an Image.
 */
using UnityEngine;

namespace CryingSuns.Space
{
    [System.Serializable]
    public class AmbianceBackgroundLayer
    {
        [SerializeField] private string name;
        [SerializeField] private Sprite layerSprite;
        [SerializeField] private Vector2 startPosition;
        [SerializeField] private Vector2 size;
        [SerializeField] private float rotation;
        [SerializeField] private Color layerColor = Color.white;
        [SerializeField] private Material layerMaterial;
        /// <summary>
        /// This is the largest offset, in anchored-position units, that the mouse parallax adds at
        /// a screen edge. A value of 0 keeps the layer still.
        /// </summary>
        [SerializeField] private float parallaxStrength = 0.5f;

        public string Name => name;
        public Sprite LayerSprite => layerSprite;
        public Vector2 StartPosition => startPosition;
        public Vector2 Size => size;
        public float Rotation => rotation;
        public Color LayerColor => layerColor;
        public Material LayerMaterial => layerMaterial;
        public float ParallaxStrength => parallaxStrength;
    }
}
