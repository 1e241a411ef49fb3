/*
 * Extension methods map each POICategory (Sun, Planet, Station, Beacon) to its localized texts,
 * its ambiance and middleground prefab picks, and the event-filter expression used to choose
 * events for it. Random choices go through the caller's SeededRandomizer, so the same seed and
 * call order give the same picks. The two ambiance index helpers work as a pair: use the same
 * category and SystemAmbianceDefinition for both, so that a stored index resolves to the same
 * definition. Most switches end in a Unity assertion for unhandled categories and then return null
 * or -1; the filter builder returns the given filter unchanged.
 */
using System;
using CryingSuns;
using CryingSuns.Events;
using CryingSuns.Space;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Navigation
{
    public static class POICategoryExtensions
    {
        /// <summary>
        /// Builds the localization key from the lowercased enum name, e.g. Station gives
        /// "cs.poi.category.station.name".
        /// </summary>
        public static string i18nName(this POICategory _category)
        {
            return i18n.t("cs.poi.category." + _category.ToString().ToLower() + ".name");
        }

        /// <summary>
        /// Planet gives "P"; any other category gives the first two letters of its enum name, e.g.
        /// Sun gives "Su", Station "St" and Beacon "Be". Substring(0, 2) throws on a name shorter
        /// than two characters.
        /// </summary>
        public static string ShortName(this POICategory _category)
        {
            if (_category == POICategory.Planet)
            {
                return "P";
            }
            else
            {
                return _category.ToString().Substring(0, 2);
            }
        }

        /// <summary>
        /// Sun and Beacon get a fixed label and Planet and Station get a random population. Only
        /// those last two cases draw from _randomizer, so the category decides whether this call
        /// takes a value from the seeded sequence.
        /// </summary>
        public static string GeneratePOIInformationDescription(
                this POICategory _category,
                SeededRandomizer _randomizer)
        {
            switch (_category)
            {
                case POICategory.Sun:
                    return i18n.t("global.units.inhabitants.uninhabited");

                case POICategory.Planet:
                    // Joins the population label, the separator, the rolled number, a space and
                    // the short millions unit; a roll of 420 yields the label, the separator, "420
                    // " and the unit.
                    return i18n.t("global.metrics.population.short")
                            + i18n.t("global.separators.column")
                            + _randomizer.Range(1, 900) + " " + i18n.t("global.units.millions.short");

                case POICategory.Station:
                    return i18n.t("global.metrics.population.short")
                            + i18n.t("global.separators.column")
                            + _randomizer.Range(1000, 10000) + " " + i18n.t("global.units.inhabitants.short");

                case POICategory.Beacon:
                    return i18n.t("cs.system.poi.beacon");

                default:
                    // Unity compiles assertions out when UNITY_ASSERTIONS is not defined, so in
                    // those builds callers simply get null for an unhandled category.
                    Assert.IsTrue(false, "GetInformationDescription: Unable to identify poi category " + _category);
                    return null;
            }
        }

        /// <summary>
        /// Returns the type label shown for a POI. Sun, Planet and Station map straight to their
        /// names. Beacon reads the POI's middleground type, so _poi must be non-null for Beacon.
        /// </summary>
        public static string GeneratePOItypeDescription(
                this POICategory _category,
                SeededRandomizer _randomizer,
                POI _poi)
        {
            switch (_category)
            {
                case POICategory.Sun:
                    return i18n.t("cs.navigation.poi.star.name");

                case POICategory.Planet:
                    return i18n.t("cs.navigation.poi.planet.name");

                case POICategory.Station:
                    return i18n.t("cs.navigation.poi.station.name");

                case POICategory.Beacon:

                    // A beacon's label follows what sits in its middleground. A station
                    // middleground reuses the station name key.
                    switch (_poi.GetMiddleGroundType())
                    {
                        case POIMiddleGroundType.satellite:
                            return i18n.t("cs.system.poi.satellite");

                        case POIMiddleGroundType.beacon:
                            return i18n.t("cs.system.poi.beacon");

                        case POIMiddleGroundType.containers:
                            return i18n.t("cs.system.poi.containers");

                        case POIMiddleGroundType.escapePod:
                            return i18n.t("cs.system.poi.escapePod");
                            
                        case POIMiddleGroundType.station:
                            return i18n.t("cs.navigation.poi.station.name");

                        case POIMiddleGroundType.none:
                            return i18n.t("cs.navigation.poi.planet.name");

                        case POIMiddleGroundType.undiscovered:
                            return i18n.t("cs.system.poi.undiscovered");
        
                        case POIMiddleGroundType.unknown:
                            return i18n.t("cs.system.poi.unkown");

                        // Unlike the outer default, an unmapped middleground type still returns
                        // usable text: the undiscovered label, after the assertion.
                        default:
                            Assert.IsTrue(false, "Missing translation for middlegroundType: " + _poi.GetMiddleGroundType());
                            return i18n.t("cs.system.poi.undiscovered");
                    }

                default:
                    Assert.IsTrue(false, "GeneratePOItypeDescription: Unable to identify poi category " + _category);
                    return null;
            }
        }

        /// <summary>
        /// Suns draw from the system's sun ambiances, while Planet, Station and Beacon share the
        /// stellar object pool. The category only chooses which of the two lists is sampled.
        /// </summary>
        public static StellarObjectAmbianceDefinition PickStellarAmbiance(
                this POICategory _category,
                SystemAmbianceDefinition _systemAmbiance,
                SeededRandomizer _randomizer)
        {
            switch (_category)
            {
                case POICategory.Sun:
                    return _systemAmbiance.GetRandomSunAmbiance(_randomizer, "");

                case POICategory.Planet:
                case POICategory.Station:
                case POICategory.Beacon:
                    return _systemAmbiance.GetRandomPlanetAmbiance(_randomizer);

                default:
                    Assert.IsTrue(false, "GenerateStellarAmbiance: Unable to identify poi category " + _category);
                    return null;
            }
        }

        /// <summary>
        /// Inverse of GetStellarAmbianceByIndex. The index is a position in the sun list for Sun
        /// and in the shared list for the other three categories, so the index must be resolved
        /// again with the same category.
        /// </summary>
        public static int GetStellarAmbianceIndex(
                this POICategory _category,
                SystemAmbianceDefinition _systemAmbiance,
                StellarObjectAmbianceDefinition _ambiance)
        {
            switch (_category)
            {
                case POICategory.Sun:
                    // The as cast yields null when a Sun is given a non-sun ambiance, and that
                    // null is what the sun index lookup receives.
                    return _systemAmbiance.GetSunAmbianceDefinitionIndex(_ambiance as SunAmbianceDefinition);

                case POICategory.Planet:
                case POICategory.Station:
                case POICategory.Beacon:
                    return _systemAmbiance.GetStellarObjectAmbianceDefinitionIndex(_ambiance);

                default:
                    Assert.IsTrue(false, "GenerateStellarAmbiance: Unable to identify poi category " + _category);
                    // -1 marks an unhandled category in builds where the assertion does not stop
                    // execution.
                    return -1;
            }
        }

        /// <summary>
        /// Turns an index from GetStellarAmbianceIndex back into a definition, reading the sun list
        /// for Sun and the stellar object list for the other categories.
        /// </summary>
        public static StellarObjectAmbianceDefinition GetStellarAmbianceByIndex(
                this POICategory _category,
                SystemAmbianceDefinition _systemAmbiance,
                int _index)
        {
            switch (_category)
            {
                case POICategory.Sun:
                    return _systemAmbiance.GetSunAmbianceDefinitionByIndex(_index);

                case POICategory.Planet:
                case POICategory.Station:
                case POICategory.Beacon:
                    return _systemAmbiance.GetStellarObjectAmbianceDefinitionByIndex(_index);

                default:
                    Assert.IsTrue(false, "GenerateStellarAmbiance: Unable to identify poi category " + _category);
                    return null;
            }
        }

        /// <summary>
        /// Only Sun and Station delegate to PickMiddleObjectPrefab, so Planet and Beacon always get
        /// null here, although PickMiddleObjectPrefab can return a prefab for Beacon. A Sun still
        /// gets null unless the system is GUARDIAN.
        /// </summary>
        public static PrefabDefinition PickForcedMiddleObjectPrefab(
                this POICategory _category,
                SystemType _systemType,
                SeededRandomizer _randomizer)
        {
            PrefabDefinition definition = null;

            switch (_category)
            {
                case POICategory.Sun:
                case POICategory.Station:
                    definition = PickMiddleObjectPrefab(_category, _systemType, _randomizer);
                    break;

                case POICategory.Planet:
                case POICategory.Beacon:
                    break;

                default:
                    Assert.IsTrue(false, "GenerateMiddleObjectPrefab: Unable to get prefab from poi category " + _category);
                    break;
            }

            return definition;
        }

        /// <summary>
        /// Converts a middleground tag value to a filter id, then lets GameConfig pick a random
        /// matching Prefabs entry with _randomizer. Sun gets a prefab only in GUARDIAN systems,
        /// Station and Beacon always try, and Planet never does. Any case that does not pick leaves
        /// definition null.
        /// </summary>
        public static PrefabDefinition PickMiddleObjectPrefab(
                this POICategory _category,
                SystemType _systemType,
                SeededRandomizer _randomizer)
        {
            PrefabDefinition definition = null;
            String filterId;

            switch (_category)
            {
                case POICategory.Sun:
                    if (_systemType == SystemType.GUARDIAN)
                    {
                        filterId = EventDefinition.MiddlegroundTagValueToFilterId("neonfactory");
                        definition = GameConfig.GetDefinitionFromFilterId<PrefabDefinition>(DatabaseType.Prefabs, filterId, _randomizer, null);
                    }
                    break;

                case POICategory.Station:
                    filterId = EventDefinition.MiddlegroundTagValueToFilterId("station-any");
                    definition = GameConfig.GetDefinitionFromFilterId<PrefabDefinition>(DatabaseType.Prefabs, filterId, _randomizer, null);
                    break;

                case POICategory.Beacon:
                    filterId = EventDefinition.MiddlegroundTagValueToFilterId("unknown-object");
                    definition = GameConfig.GetDefinitionFromFilterId<PrefabDefinition>(DatabaseType.Prefabs, filterId, _randomizer, null);
                    break;

                case POICategory.Planet:
                    break;

                default:
                    Assert.IsTrue(false, "GenerateMiddleObjectPrefab: Unable to get prefab from poi category " + _category);
                    break;
            }

            return definition;
        }

        /// <summary>
        /// Puts a category-specific boolean expression over event tags in front of
        /// _filterToComplete, joined with &amp;&amp;. Only events whose background, foreground and
        /// middleground tags suit this kind of POI pass. An unhandled category adds nothing and
        /// returns _filterToComplete unchanged.
        /// </summary>
        public static String GetEventFilter(this POICategory _Category, string _filterToComplete)
        {
            String filter = "";
            switch (_Category)
            {
                // To pass the SUN filter
                //  (sun background or no background) and not both foreground and middleground
                case POICategory.Sun:
                    // The three disjuncts cover every foreground/middleground combination except
                    // both being set, so an event may use at most one of them. The first clause
                    // accepts any sun background or no background at all.
                    filter += string.Format("({0} || !{1}) && (({2} && !{3}) || (!{2} && {3}) || (!{2} && !{3}))", EventDatabase.TAG_BACKGROUND_SUN_ANY, "background", "foreground", "middleground");
                    break;
                    
                // To pass the PLANET filter : 
                // !background
                // or any background whose value contains "planet"
                case POICategory.Planet:
                    filter += "!background";
                    // Appends one " || background=value" term for each known background value
                    // containing "planet". Two such values v1 and v2 give "!background ||
                    // background=v1 || background=v2".
                    foreach (string value in EventDatabase.TAG_VALUES_BACKGROUND_ALL)
                    {
                        if (value.Contains("planet"))
                        {
                            filter += " || background=" + value;
                        }
                    }
                    break;
                    
                // To pass the STATION filter
                // no sun background and not both foreground and middleground
                case POICategory.Station:
                    // Same foreground/middleground rule as Sun, but here a sun background is
                    // rejected instead of accepted.
                    filter += string.Format("!{0} && (({1} && !{2}) || (!{1} && {2}) || (!{1} && !{2}))", EventDatabase.TAG_BACKGROUND_SUN_ANY, "foreground", "middleground");
                    break;
                    
                // To pass the BEACON filter
                // no sun background
                case POICategory.Beacon:
                    filter += string.Format("!{0}", EventDatabase.TAG_BACKGROUND_SUN_ANY);
                    break;

                default:
                    Assert.IsTrue(false, "GetCategory: No filter for poi category " + _Category);
                    break;
            }

            // The parentheses make an OR chain such as the planet filter combine with
            // _filterToComplete as a whole, not just through its last term.
            if (filter != "")
            {
                filter = "(" + filter + ") && " + _filterToComplete;
            }
            else
            {
                filter = _filterToComplete;
            }

            return filter;
        }
        
        private static string BuildPlanetFilter()
        {
            String filter = "!background";
            foreach (string value in EventDatabase.TAG_VALUES_BACKGROUND_ALL)
            {
                if (value.Contains("planet"))
                {
                    filter += " || background-" + value;
                }
            }
            
            return filter;
        }
    }
}
