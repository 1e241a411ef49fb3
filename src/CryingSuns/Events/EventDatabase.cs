/*
 * Holds event definitions in a generic database asset and defines the tag vocabulary events use to
 * describe their scene and outcome. Tags follow a "key=value" shape: a key constant such as
 * "background" names the scene layer. A value constant such as "planet-ice" is what
 * EventDefinition reads back with GetTagValue and turns into prefab or filter ids. Some ready-made
 * full tags are stored as Tag objects for HasTag checks. Import mode is a static switch that also
 * makes Unity assertions throw, so InitBeforeImporting and CleanAfterImporting must bracket an
 * import.
 */
using System.Collections.Generic;
using CryingSuns.Dialogs;
using CryingSuns.Space;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Events {
    /// <summary>
    /// The asset menu entry lets a database asset of this type be created from the editor.
    /// </summary>
    [CreateAssetMenu(fileName = "EventDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Event Database")]
    public class EventDatabase : GenericDatabase<EventDefinition> {
        /// <summary>
        /// Static, so it is shared by every database instance and stays set until
        /// CleanAfterImporting resets it.
        /// </summary>
        public static bool isInImportMode = false;

        /// <summary>
        /// Serialized list of tag combinations with counts, each printed by
        /// SimulationEventStub.ToString.
        /// </summary>
        [SerializeField]
        public List<SimulationEventStub> eventSimulationStubs;

        #region BACKGROUND STUFF

        /// <summary>
        /// Tag key for the background layer. EventDefinition reads its value to build a
        /// "background-" filter id.
        /// </summary>
        public const string TAG_BACKGROUND = "background";
        /// <summary>
        /// Full "key=value" tags are built from strings, relying on an implicit conversion from
        /// string to Tag, so they can be passed straight to HasTag.
        /// </summary>
        public static readonly Tag TAG_BACKGROUND_SUN_ANY = "background=sun-any";
        public static readonly Tag TAG_BACKGROUND_NOTHING = "background=nothing";

        /// <summary>
        /// Background values. EventDefinition skips background lookups for "nothing", and turns any
        /// other value v into the filter id "background-v", for example "background-planet-ice".
        /// </summary>
        public const string TAG_VALUE_BACKGROUND_NOTHING = "nothing";
        public const string TAG_VALUE_BACKGROUND_SUN_ANY = "sun-any";
        public const string TAG_VALUE_BACKGROUND_PLANET_ANY = "planet-any";
        public const string TAG_VALUE_BACKGROUND_PLANET_HABITABLE_WITHOUT_CITY = "planet-habitable-without-city";
        public const string TAG_VALUE_BACKGROUND_PLANET_WITH_CITY = "planet-with-city";
        public const string TAG_VALUE_BACKGROUND_PLANET_MEGACITY = "planet-megacity";
        public const string TAG_VALUE_BACKGROUND_PLANET_ICE = "planet-ice";
        public const string TAG_VALUE_BACKGROUND_PLANET_SAND = "planet-sand";
        public const string TAG_VALUE_BACKGROUND_PLANET_VOLCANO = "planet-volcano";
        public const string TAG_VALUE_BACKGROUND_PLANET_WATER = "planet-water";
        public const string TAG_VALUE_BACKGROUND_PLANET_FOREST = "planet-forest";
        public const string TAG_VALUE_BACKGROUND_PLANET_GASEOUS = "planet-gaseous";
        public const string TAG_VALUE_BACKGROUND_PLANET_ROCK = "planet-rock";
        
        /// <summary>
        /// Lists every background value declared above, in declaration order.
        /// </summary>
        public static readonly List<string> TAG_VALUES_BACKGROUND_ALL = new List<string> {
            TAG_VALUE_BACKGROUND_NOTHING,
            TAG_VALUE_BACKGROUND_SUN_ANY,
            TAG_VALUE_BACKGROUND_PLANET_ANY,
            TAG_VALUE_BACKGROUND_PLANET_HABITABLE_WITHOUT_CITY,
            TAG_VALUE_BACKGROUND_PLANET_WITH_CITY,
            TAG_VALUE_BACKGROUND_PLANET_MEGACITY,
            TAG_VALUE_BACKGROUND_PLANET_ICE,
            TAG_VALUE_BACKGROUND_PLANET_SAND,
            TAG_VALUE_BACKGROUND_PLANET_VOLCANO,
            TAG_VALUE_BACKGROUND_PLANET_WATER,
            TAG_VALUE_BACKGROUND_PLANET_FOREST,
            TAG_VALUE_BACKGROUND_PLANET_GASEOUS,
            TAG_VALUE_BACKGROUND_PLANET_ROCK
        };

        /// <summary>
        /// Two event identifiers grouped under one list. This class only stores them.
        /// </summary>
        public static readonly List<string> EVENT_FORCING_BLUE_SYSTEMS_AFTER_FOLDER = new List<string>() {
            "invisible-folder_event",
            "invisible-folder-b_event"
        };

        #endregion

        #region MIDDLEGROUND STUFF

        /// <summary>
        /// Tag key for the middleground layer. A value v becomes the prefab filter id
        /// "middleground-v".
        /// </summary>
        public const string TAG_MIDDLEGROUND = "middleground";
        /// <summary>
        /// Ready-made full tags. "middleground=nothing" is the one
        /// EventDefinition.ForceNothingAtMiddleGround checks.
        /// </summary>
        public static readonly Tag TAG_MIDDLEGROUND_BEACON = "middleground=beacon";
        public static readonly Tag TAG_MIDDLEGROUND_NOTHING = "middleground=nothing";

        public const string TAG_VALUE_MIDDLEGROUND_NOTHING = "nothing";

        /// <summary>
        /// "nothing" and "hidden" are both skipped by EventDefinition.GetSpaceMiddleObjectPrefab,
        /// which then returns no prefab.
        /// </summary>
        public const string TAG_VALUE_MIDDLEGROUND_HIDDEN = "hidden";

        public const string TAG_VALUE_MIDDLEGROUND_BEACON = "beacon";

        public const string TAG_VALUE_MIDDLEGROUND_BEACON_DAMAGED = "beacon-damaged";
        public const string TAG_VALUE_MIDDLEGROUND_UNKNOWN_OBJECT = "unknown-object";

        /// <summary>
        /// Shared start of the ad-beacon values below, each of which begins with "ad-beacon".
        /// </summary>
        public const string TAG_VALUE_MIDDLEGROUND_AD_BEACON_PREFIX = "ad-beacon";
        /// <summary>
        /// Unlike the const values around them, these six are mutable static fields.
        /// </summary>
        public static string TAG_VALUE_MIDDLEGROUND_AD_BEACON_HOUSEKB = "ad-beacon-housekb";
        public static string TAG_VALUE_MIDDLEGROUND_AD_BEACON_HOUSEAS = "ad-beacon-houseas";
        public static string TAG_VALUE_MIDDLEGROUND_AD_BEACON_CHURCH = "ad-beacon-church";
        public static string TAG_VALUE_MIDDLEGROUND_AD_BEACON_EMPIRE = "ad-beacon-empire";
        public static string TAG_VALUE_MIDDLEGROUND_AD_BEACON_SCRAPPER = "ad-beacon-scrapper";
        public static string TAG_VALUE_MIDDLEGROUND_AD_BEACON_PIRATE = "ad-beacon-pirate";
        
        /// <summary>
        /// Values for satellites, pods, containers and stations. Several have a "-damaged" twin
        /// that is written out in full rather than built from DAMAGED_SUFFIX.
        /// </summary>
        public const string TAG_VALUE_MIDDLEGROUND_SATELLITE = "artificial-satellite";
        public const string TAG_VALUE_MIDDLEGROUND_SATELLITE_DAMAGED = "artificial-satellite-damaged";
        public const string TAG_VALUE_MIDDLEGROUND_POD_ESCAPE = "escape-pod";
        public const string TAG_VALUE_MIDDLEGROUND_CONTAINERS_DAMAGED = "containers-damaged";
        /// <summary>
        /// Full tag for any station, alongside the bare value "station-any" below.
        /// </summary>
        public static readonly Tag TAG_MIDDLEGROUND_STATION_ANY = "middleground=station-any";
        public const string TAG_VALUE_MIDDLEGROUND_STATION_ANY = "station-any";
        public const string TAG_VALUE_MIDDLEGROUND_STATION_ANY_DAMAGED = "station-any-damaged";
        public const string TAG_VALUE_MIDDLEGROUND_STATION_IMPERIAL = "station-imperial";
        public const string TAG_VALUE_MIDDLEGROUND_STATION_IMPERIAL_DAMAGED = "station-imperial-damaged";

        /// <summary>
        /// Collects middleground values, including the ad-beacon and damaged variants.
        /// </summary>
        public static readonly List<string> TAG_VALUES_MIDDLEGROUND_ALL = new List<string> {
            TAG_VALUE_MIDDLEGROUND_NOTHING,
            TAG_VALUE_MIDDLEGROUND_HIDDEN,
            TAG_VALUE_MIDDLEGROUND_BEACON,
            TAG_VALUE_MIDDLEGROUND_AD_BEACON_CHURCH,
            TAG_VALUE_MIDDLEGROUND_AD_BEACON_EMPIRE,
            TAG_VALUE_MIDDLEGROUND_AD_BEACON_PIRATE,
            TAG_VALUE_MIDDLEGROUND_AD_BEACON_HOUSEAS,
            TAG_VALUE_MIDDLEGROUND_AD_BEACON_HOUSEKB,
            TAG_VALUE_MIDDLEGROUND_AD_BEACON_SCRAPPER,
            TAG_VALUE_MIDDLEGROUND_SATELLITE,
            TAG_VALUE_MIDDLEGROUND_POD_ESCAPE,
            TAG_VALUE_MIDDLEGROUND_CONTAINERS_DAMAGED,
            TAG_VALUE_MIDDLEGROUND_STATION_ANY,
            TAG_VALUE_MIDDLEGROUND_STATION_ANY_DAMAGED,
            TAG_VALUE_MIDDLEGROUND_STATION_IMPERIAL,
            TAG_VALUE_MIDDLEGROUND_STATION_IMPERIAL_DAMAGED,
            TAG_VALUE_MIDDLEGROUND_SATELLITE_DAMAGED,
            TAG_VALUE_MIDDLEGROUND_BEACON_DAMAGED,
        };

        #endregion

        #region FOREGROUND STUFF

        /// <summary>
        /// Tag key for the foreground layer. EventDefinition turns its value v into the prefab id
        /// "foreground-v".
        /// </summary>
        public const string TAG_FOREGROUND = "foreground";
        public static readonly Tag TAG_FOREGROUND_NOTHING = "foreground=nothing";

        /// <summary>
        /// EventDefinition looks for this suffix in battleship values and strips every occurrence
        /// of it, for example "battleship-church-damaged" to "battleship-church", before building
        /// the prefab id.
        /// </summary>
        public const string DAMAGED_SUFFIX = "-damaged";
        /// <summary>
        /// Appended to faction battleship values, so "battleship-houseas" + "-boss" gives
        /// "battleship-houseas-boss".
        /// </summary>
        public const string BOSS_SUFFIX = "-boss";

        public const string TAG_VALUE_FOREGROUND_NOTHING = "nothing";
        public const string TAG_VALUE_FOREGROUND_HIDDEN = "hidden";

        /// <summary>
        /// Bare word "battleship". EventDefinition uses the same literal in a Contains check to
        /// spot battleship foreground values.
        /// </summary>
        public const string TAG_BATTLESHIP = "battleship";
        public const string TAG_VALUE_FOREGROUND_BATTLESHIP_HOUSEAS = "battleship-houseas";
        public const string TAG_VALUE_FOREGROUND_BATTLESHIP_HOUSEAS_BOSS = TAG_VALUE_FOREGROUND_BATTLESHIP_HOUSEAS + BOSS_SUFFIX;
        public const string TAG_VALUE_FOREGROUND_BATTLESHIP_HOUSKB = "battleship-housekb";
        public const string TAG_VALUE_FOREGROUND_BATTLESHIP_HOUSKB_BOSS = TAG_VALUE_FOREGROUND_BATTLESHIP_HOUSKB + BOSS_SUFFIX;
        public const string TAG_VALUE_FOREGROUND_BATTLESHIP_CHURCH = "battleship-church";
        public const string TAG_VALUE_FOREGROUND_BATTLESHIP_CHURCH_BOSS = TAG_VALUE_FOREGROUND_BATTLESHIP_CHURCH + BOSS_SUFFIX;
        public const string TAG_VALUE_FOREGROUND_BATTLESHIP_SCRAPPER = "battleship-scrapper";
        public const string TAG_VALUE_FOREGROUND_BATTLESHIP_SCRAPPER_BOSS = TAG_VALUE_FOREGROUND_BATTLESHIP_SCRAPPER + BOSS_SUFFIX;
        public const string TAG_VALUE_FOREGROUND_BATTLESHIP_PIRATE = "battleship-pirate";
        public const string TAG_VALUE_FOREGROUND_BATTLESHIP_EMPIRE = "battleship-empire";
        public const string TAG_VALUE_FOREGROUND_BATTLESHIP_EMPIRE_BOSS = TAG_VALUE_FOREGROUND_BATTLESHIP_EMPIRE + BOSS_SUFFIX;
        public const string TAG_VALUE_FOREGROUND_BATTLESHIP_PRAGMAH = "battleship-pragmah";
        public const string TAG_VALUE_FOREGROUND_BATTLESHIP_PHALANX = "battleship-phalanx";
        /// <summary>
        /// Wildcard value. Rather than being mapped directly, it is replaced by a random pick from
        /// TAG_VALUES_FOREGROUND_BATTLESHIP_ANY.
        /// </summary>
        public const string TAG_VALUE_FOREGROUND_BATTLESHIP_ANY = "battleship-any";

        public static readonly string[] TAG_VALUES_FOREGROUND_BATTLESHIP_ANY = new [] {
            TAG_VALUE_FOREGROUND_BATTLESHIP_HOUSEAS,
            TAG_VALUE_FOREGROUND_BATTLESHIP_HOUSKB,
            TAG_VALUE_FOREGROUND_BATTLESHIP_CHURCH,
            TAG_VALUE_FOREGROUND_BATTLESHIP_SCRAPPER,
            TAG_VALUE_FOREGROUND_BATTLESHIP_PIRATE,
            TAG_VALUE_FOREGROUND_BATTLESHIP_EMPIRE
        };

        /// <summary>
        /// Civilian values are built by appending suffixes, for example "civilianship" + "-cargo" +
        /// "-damaged" gives "civilianship-cargo-damaged". These do not contain "battleship", so
        /// EventDefinition maps them to prefab ids without stripping the damaged suffix.
        /// </summary>
        public const string TAG_VALUE_FOREGROUND_CIVILIAN = "civilianship";
        public const string TAG_VALUE_FOREGROUND_CIVILIAN_DAMAGED = TAG_VALUE_FOREGROUND_CIVILIAN + DAMAGED_SUFFIX;
        /// <summary>
        /// "-destroyed" is a literal here and has no shared constant like DAMAGED_SUFFIX.
        /// </summary>
        public const string TAG_VALUE_FOREGROUND_CIVILIAN_DESTROYED = TAG_VALUE_FOREGROUND_CIVILIAN + "-destroyed";

        public const string TAG_VALUE_FOREGROUND_CIVILIAN_CARGO = TAG_VALUE_FOREGROUND_CIVILIAN + "-cargo";
        public const string TAG_VALUE_FOREGROUND_CIVILIAN_CARGO_DAMAGED = TAG_VALUE_FOREGROUND_CIVILIAN_CARGO + DAMAGED_SUFFIX;

        public const string TAG_VALUE_FOREGROUND_CIVILIAN_TANKER = TAG_VALUE_FOREGROUND_CIVILIAN + "-tanker";
        public const string TAG_VALUE_FOREGROUND_CIVILIAN_TANKER_DAMAGED = TAG_VALUE_FOREGROUND_CIVILIAN_TANKER + DAMAGED_SUFFIX;

        /// <summary>
        /// Lists every foreground value declared above, including boss, wildcard and civilian
        /// variants.
        /// </summary>
        public static readonly string[] TAG_VALUES_FOREGROUND_ALL = new [] {
            TAG_VALUE_FOREGROUND_NOTHING,
            TAG_VALUE_FOREGROUND_HIDDEN,
            TAG_VALUE_FOREGROUND_BATTLESHIP_HOUSEAS,
            TAG_VALUE_FOREGROUND_BATTLESHIP_HOUSEAS_BOSS,
            TAG_VALUE_FOREGROUND_BATTLESHIP_HOUSKB,
            TAG_VALUE_FOREGROUND_BATTLESHIP_HOUSKB_BOSS,
            TAG_VALUE_FOREGROUND_BATTLESHIP_CHURCH,
            TAG_VALUE_FOREGROUND_BATTLESHIP_CHURCH_BOSS,
            TAG_VALUE_FOREGROUND_BATTLESHIP_SCRAPPER,
            TAG_VALUE_FOREGROUND_BATTLESHIP_SCRAPPER_BOSS,
            TAG_VALUE_FOREGROUND_BATTLESHIP_PIRATE,
            TAG_VALUE_FOREGROUND_BATTLESHIP_EMPIRE,
            TAG_VALUE_FOREGROUND_BATTLESHIP_EMPIRE_BOSS,
            TAG_VALUE_FOREGROUND_BATTLESHIP_PRAGMAH,
            TAG_VALUE_FOREGROUND_BATTLESHIP_PHALANX,
            TAG_VALUE_FOREGROUND_BATTLESHIP_ANY,
            TAG_VALUE_FOREGROUND_CIVILIAN,
            TAG_VALUE_FOREGROUND_CIVILIAN_DAMAGED,
            TAG_VALUE_FOREGROUND_CIVILIAN_DESTROYED,
            TAG_VALUE_FOREGROUND_CIVILIAN_CARGO,
            TAG_VALUE_FOREGROUND_CIVILIAN_CARGO_DAMAGED,
            TAG_VALUE_FOREGROUND_CIVILIAN_TANKER,
            TAG_VALUE_FOREGROUND_CIVILIAN_TANKER_DAMAGED
        };
        
        #endregion
    
        /// <summary>
        /// Bare keys and full "key=value" strings stored as plain const strings rather than Tag
        /// objects.
        /// </summary>
        public const string TAG_RISKY = "risky";
        public const string TAG_SPECIAL = "special";
        public const string TAG_NOTHING = "nothing";
        public const string TAG_SCENE = "scene";
        public const string TAG_BOSS = "boss";
        public const string TAG_FORCED_FIGHT = "forced-fight";
        public const string TAG_POSITIVE = "outcome=positive";
        public const string TAG_NEGATIVE = "outcome=negative";
        /// <summary>
        /// EventDefinition.HasStoryTag checks this full tag.
        /// </summary>
        public const string TAG_STORY = "special=story";
        public const string TAG_LOCAL_RULER_POLICE = "local-ruler=police";
        public const string TAG_FORCE_POI_NAME = "force-poi-name";
        /// <summary>
        /// Bare key shared by the skill condition tags below, each written as
        /// "condition=skill-&lt;name&gt;".
        /// </summary>
        public const string TAG_CONDITION = "condition";
        public const string TAG_CONDITION_DEMOLITION = "condition=skill-demolition";
        public const string TAG_CONDITION_FIGHT = "condition=skill-fight";
        public const string TAG_CONDITION_HACK = "condition=skill-hack";
        public const string TAG_CONDITION_ENGINEERING = "condition=skill-engineering";
        public const string TAG_CONDITION_ERUDITION = "condition=skill-erudition";
        public const string TAG_CONDITION_PERSUASION = "condition=skill-persuasion";
        public const string TAG_CONDITION_SHARPSENSES = "condition=skill-sharpsenses";
        public const string TAG_CONDITION_DISCRETION = "condition=skill-discretion";
        public const string TAG_CONDITION_PILOTING = "condition=skill-piloting";
        
        /// <summary>
        /// "with-quest" is a separate string from "special=quest". EventDefinition.IncludeQuest
        /// checks only the latter.
        /// </summary>
        public const string TAG_WITH_QUEST = "with-quest";
        public const string TAG_IS_QUEST = "special=quest";


        /// <summary>
        /// Besides the flag, this makes Unity assertions throw instead of only logging, so a failed
        /// Assert during import stops it.
        /// </summary>
        public static void InitBeforeImporting() {
            isInImportMode = true;
            Assert.raiseExceptions = true;
        }

        /// <summary>
        /// Sets both values to false whatever they were before InitBeforeImporting, so assertions
        /// go back to logging.
        /// </summary>
        public static void CleanAfterImporting() {
            isInImportMode = false;
            Assert.raiseExceptions = false;
        }

        /// <summary>
        /// Serializable so a list of these can be edited on the database asset.
        /// </summary>
        [System.Serializable]
        public struct SimulationEventStub {
            public TagsList tags;
            /// <summary>
            /// Number of events wanted for this tag combination. ToString puts it first.
            /// </summary>
            public int count;

            /// <summary>
            /// Produces the count, "x ", then the tags joined by " &amp;&amp; ". A count of 3
            /// prints as "3x " followed by that joined list.
            /// </summary>
            public override string ToString() {
                string tagDesc = tags.Join(" && ");
                return $"{count}x {tagDesc}";
            }
        }
    }
}
