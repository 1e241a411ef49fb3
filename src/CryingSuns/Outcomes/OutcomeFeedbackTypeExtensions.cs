/*
 * Maps outcome feedback categories to display colors. ToColor returns a Unity Color, reading the
 * positive, danger and warning colors from the game's color configuration, and
 * ToAlternativeTextColor returns a hex color string.
 */
using UnityEngine;

namespace CryingSuns.Outcomes
{
    public static class OutcomeFeedbacktypeExtensions
    {
        public static Color ToColor(this OutcomeFeedbackType _type)
        {
            switch (_type)
            {
                case OutcomeFeedbackType.None: return Color.white;
                case OutcomeFeedbackType.Positive: return GameConfig.Configuration.ColorsConfiguration.DefaultPositive;
                case OutcomeFeedbackType.Negative: return GameConfig.Configuration.ColorsConfiguration.DefaultDanger;
                case OutcomeFeedbackType.Warning: return GameConfig.Configuration.ColorsConfiguration.DefaultWarning;
                // Any value not listed logs a warning and falls back to white, so an unexpected
                // category still renders instead of throwing.
                default:
                    Debug.LogWarning("Unkown outcome type : " + _type.ToString());
                    return Color.white;
            }
        }

        public static string ToAlternativeTextColor(this OutcomeFeedbackType _type)
		{
            switch (_type)
            {
                case OutcomeFeedbackType.Negative: return "#FF9494";
                case OutcomeFeedbackType.Warning: return "#FFE37C";
            }

            // None, Positive and any other value give an empty string, so callers must handle the
            // no-color result themselves.
            return "";
        }
    }
}
