using System;
using UnityEngine;

namespace CryingSuns.Tools
{
    /// <summary>
    /// A colour of the game's palette, named after one of the ColorsConfiguration's colours (e.g. "PrimaryColor"),
    /// or a colour of its own when no name is given. Converts to and from Color.
    /// </summary>
    [Serializable]
    public struct PredefinedColor
    {
        [SerializeField]
        private string colorName;
        [SerializeField]
        private Color customColor;

        public PredefinedColor(Color _color)
        {
            // With no name, Color always returns customColor.
            colorName = null;
            customColor = _color;
        }

        public Color Color
        {
            get
            {
                // customColor is used when there is no name, and also while no configuration or
                // colours configuration is loaded.
                if (string.IsNullOrEmpty(colorName))
                {
                    return customColor;
                }

                Configuration configuration = GameConfig.Configuration;
                if (configuration == null || configuration.ColorsConfiguration == null)
                {
                    return customColor;
                }
                // Read again on each access, so the colour follows the current palette.
                return configuration.ColorsConfiguration.GetByName(colorName);
            }
        }

        public static implicit operator Color(PredefinedColor _color)
        {
            return _color.Color;
        }

        /// <summary>
        /// A converted colour has no name, so it never follows the palette.
        /// </summary>
        public static implicit operator PredefinedColor(Color _color)
        {
            return new PredefinedColor(_color);
        }
    }
}
