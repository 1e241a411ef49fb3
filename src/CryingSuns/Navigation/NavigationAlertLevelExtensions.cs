using UnityEngine;

namespace CryingSuns.Navigation
{
    public static class NavigationAlertLevelExtensions
    {
        /// <summary>
        /// True when a system at this alert level spreads it to a linked system at _other level:
        /// only a level above Suspicious spreads, only to a lower level, and never to an allied system.
        /// </summary>
        public static bool WillPropagateTo(this NavigationAlertLevel _alertLevel, NavigationAlertLevel _other)
        {
            return _alertLevel > NavigationAlertLevel.Suspicious
                && _other > NavigationAlertLevel.Allied
                && _other < _alertLevel;
        }

        /// <summary>
        /// Every level other than Suspicious and Hostile, Allied included, gets the neutral colour.
        /// </summary>
        public static Color GetColor(this NavigationAlertLevel _alertLevel)
        {
            ColorsConfiguration colors = GameConfig.Configuration.ColorsConfiguration;

            switch (_alertLevel)
            {
                case NavigationAlertLevel.Suspicious:
                    return colors.SuspiciousAlert;

                case NavigationAlertLevel.Hostile:
                    return colors.HostileAlert;

                default:
                    return colors.NeutralAlert;
            }
        }

        private static Color GetDarkColor(this NavigationAlertLevel _alertLevel)
        {
            ColorsConfiguration colors = GameConfig.Configuration.ColorsConfiguration;

            switch (_alertLevel)
            {
                case NavigationAlertLevel.Suspicious:
                    return colors.SuspiciousAlertDark;

                case NavigationAlertLevel.Hostile:
                    return colors.HostileAlertDark;

                default:
                    return colors.NeutralAlertDark;
            }
        }

        /// <summary>
        /// Color is a struct, so setting alpha here leaves the configured colour unchanged.
        /// </summary>
        public static Color GetDarkColorWithAlpha(this NavigationAlertLevel _alertLevel, float _alpha)
        {
            Color color = _alertLevel.GetDarkColor();
            color.a = _alpha;
            return color;
        }
    }
}
