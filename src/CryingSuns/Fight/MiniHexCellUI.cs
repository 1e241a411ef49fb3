/*
 * Colours one cell of a small hex preview: Init sizes and places the RectTransform and stores the
 * colour ResetColor returns to, while ChangeColor overrides it until the next reset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Fight
{

    [RequireComponent(typeof(Image))]
    public class MiniHexCellUI : MonoBehaviour
    {

        /// <summary>
        /// Colour set by Init and restored by ResetColor.
        /// </summary>
        private Color defaultColor;

        public void Init(Vector3 _position, Vector2 _spriteSize, Color _newColor)
        {
            defaultColor = _newColor;
            ((RectTransform)transform).sizeDelta = _spriteSize;
            ((RectTransform)transform).anchoredPosition = _position;
            ResetColor();
        }

        public void ResetColor()
        {
            GetComponent<Image>().color = defaultColor;
        }

        public void ChangeColor(Color _color)
        {
            GetComponent<Image>().color = _color;
        }

    }

}
