/*
 * Adds faction helpers. One checks a string against FactionName member names, and the others look
 * up a faction's event chance, icon and color in the game configuration.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns
{
    public static class FactionNameExtensions
    {
        public static bool IsValid(this string _factionAsString)
        {
            // Matches member names exactly and case-sensitively, so "church" passes while "Church"
            // fails. A null string makes Enum.IsDefined throw ArgumentNullException.
            return Enum.IsDefined(typeof(FactionName), _factionAsString);
        }

        public static float GetNotMainFactionEventPercent(this FactionName _factionName)
        {
            EventsConfiguration eventsConfiguration = GameConfig.ProdConfiguration.EventsConfiguration;
            // Six factions each map to their own configured value. Any other value trips the
            // assertion and yields 0.
            switch (_factionName)
            {
                case FactionName.church:
                    return eventsConfiguration.NotMainChurch;
                case FactionName.empire:
                    return eventsConfiguration.NotMainEmpire;
                case FactionName.houseas:
                    return eventsConfiguration.NotMainHouseAS;
                case FactionName.housekb:
                    return eventsConfiguration.NotMainHouseKB;
                case FactionName.pirate:
                    return eventsConfiguration.NotMainPirate;
                case FactionName.scrapper:
                    return eventsConfiguration.NotMainScrapper;
                default:
                    Assert.IsFalse(true, "Unimplemented GetNotMainPercent for fation: " + _factionName);
                    return 0f;
            }
        }

        public static Sprite GetIconVecto(this FactionName _factionName)
        {
            // Reads the production configuration, while GetColor reads GameConfig.Configuration
            // instead.
            IconsConfiguration iconsConfig = GameConfig.ProdConfiguration.IconsConfiguration;
            return iconsConfig.GetIconForFaction(_factionName);
        }

        public static Color GetColor(this FactionName _factionName)
        {
            return GameConfig.Configuration.ColorsConfiguration.GetColorForFaction(_factionName);
        }
    }
}
