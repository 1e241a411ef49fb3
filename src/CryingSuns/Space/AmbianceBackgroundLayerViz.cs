/*
 * Moves one background Image with the mouse to give a parallax effect. Init copies a layer's name,
 * sprite, color, material, rotation and start position and places the Image once. Update then
 * recomputes the position every frame around that start position.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Space
{
    [RequireComponent(typeof(RectTransform))]
    public class AmbianceBackgroundLayerViz : MonoBehaviour
    {
        [SerializeField] private Vector2 strength = new Vector2(0.5f, 0.5f);

        private Vector2 startPosition;

        public void Init(AmbianceBackgroundLayer _backgroundLayer)
        {
            this.gameObject.name = _backgroundLayer.Name;
            startPosition = _backgroundLayer.StartPosition;
            strength = new Vector2(_backgroundLayer.ParallaxStrength, _backgroundLayer.ParallaxStrength);

            Image image = GetComponent<Image>();
            image.sprite = _backgroundLayer.LayerSprite;
            image.color = _backgroundLayer.LayerColor;
            image.material = _backgroundLayer.LayerMaterial;

            RectTransform rectTransform = transform as RectTransform;
            rectTransform.anchoredPosition = ComputeParallaxPositionFromMousePosition();
            rectTransform.eulerAngles = new Vector3(0, 0, _backgroundLayer.Rotation);
        }

        private void Update()
        {
            (transform as RectTransform).anchoredPosition = ComputeParallaxPositionFromMousePosition();
        }

        /// <summary>
        /// Maps the mouse to an offset that goes from +strength at the left or bottom edge to
        /// -strength at the right or top edge. Mathf.Lerp clamps, so a cursor outside the window
        /// keeps the edge value. For example, with strength 0.5 and the mouse at three quarters of
        /// the width, the offset is 0.5 - 0.75 × 1 = -0.25.
        /// </summary>
        private Vector2 ComputeParallaxPositionFromMousePosition()
        {
            Vector2 position = Vector2.zero;
            Vector2 mousePosition = Input.mousePosition;
            Vector2 mouseRatio = new Vector2(mousePosition.x / Screen.width, mousePosition.y / Screen.height);

            position.x = Mathf.Lerp(strength.x, -strength.x, mouseRatio.x);
            position.y = Mathf.Lerp(strength.y, -strength.y, mouseRatio.y);

            return startPosition + position;
        }
    }
}
