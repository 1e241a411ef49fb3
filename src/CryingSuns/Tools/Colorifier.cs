using CryingSuns.Tools.Internationalization;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Tools
{
    /// <summary>
    /// Put colorifier on a game object component parent and each graphics (Image, SpriteRenderer, possibly TMPText) and it will colorize them all at the same time.
    /// Not need to use a color or a shader anymore ! [In an UI context !]
    /// Colors are all configured with enumeration C# side (instead of Unity side).
    /// </summary>
    public class Colorifier : MonoBehaviour
    {
        #region save
        #endregion

        #region editor
        [SerializeField]
        private PredefinedColor color = new PredefinedColor();
        [SerializeField]
        private bool keepOriginalAlpha = false;
        [SerializeField]
        private bool dontLookInChildren = true;

        /// <summary>
        /// Conversions between Color and PredefinedColor are implicit in both directions.
        /// </summary>
        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
                // Setting the colour re-applies it immediately, not only in Awake.
                this.ApplyColor();
            }
        }
        #endregion

        #region variables
        #endregion

        #region mono behavior
        // Use this for initialization
        void Awake()
        {
            ApplyColor();
        }

        #endregion

        #region apis
        #endregion

        #region internals
        [ContextMenu("ApplyColor")]
        void ApplyColor()
        {
            // By default only this object is coloured, not its children.
            ApplyColorToGameObject(this.gameObject, !dontLookInChildren);
        }

        private void ApplyColorTo(Graphic _graphic)
        {
            if (_graphic != null)
            {
                Color finalColor = color.Color;
                if (keepOriginalAlpha)
                {
                    // Each target keeps its own current alpha, so fades made elsewhere survive
                    // recolouring.
                    finalColor = finalColor.EWithAlpha(_graphic.color.a);
                }
                
                _graphic.color = finalColor;
            }
        }

        private void ApplyColorTo(SpriteRenderer _renderer)
        {
            if (_renderer != null)
            {
                Color finalColor = color.Color;
                if (keepOriginalAlpha)
                {
                    finalColor = finalColor.EWithAlpha(_renderer.color.a);
                }

                _renderer.color = finalColor;
            }
        }

        private void ApplyColorToGameObject(GameObject _go, bool _lookInChildren)
        {
            // A missing Graphic or SpriteRenderer comes back as null and is skipped.
            ApplyColorTo(_go.GetComponent<Graphic>());
            ApplyColorTo(_go.GetComponent<SpriteRenderer>());
            if (_lookInChildren)
            {
                foreach (Transform child in _go.transform)
                {
                    // A child with its own Colorifier, and its whole subtree, is left to that
                    // Colorifier.
                    if (child.GetComponent<Colorifier>() == null)
                    {
                        ApplyColorToGameObject(child.gameObject, _lookInChildren);
                    }
                }
            }
        }
        #endregion
    }
}
