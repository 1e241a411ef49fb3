/*
 * Fills a SerializableRunState from a LitJson tree by reading the fields of one run: randomizers,
 * sector and chapter numbers, the sector navigation map, ship loadout, resources and counters.
 * Load is the entry point. It reads top-level values through the reading helpers it inherits and
 * hands nested objects and arrays to private loaders. The navigation loaders go down the tree from
 * model to graph, then to systems, points of interest, shops and expeditions. Every loader builds
 * fresh objects and returns them, so no state is shared between calls except through the inherited
 * helpers. Any exception thrown along the way ends up in the single catch block in Load.
 */
namespace CryingSuns.Serialization {
    using System.Collections.Generic;
    using CryingSuns.Fight;
    using CryingSuns.PlayerStatus;
    using CryingSuns.Serialization.Expedition;
    using CryingSuns.Serialization.Exploration;
    using CryingSuns.Serialization.Navigation;

    /// <summary>
    /// Maps JSON attribute names onto the fields of the serializable run-state classes. The reading
    /// helpers and LogError come from the base class.
    /// </summary>
    public class SerializableRunStateLoader : AbstractSerializableStateLoader {
        /// <summary>
        /// These constants are the JSON keys. Each one must match, character for character, the
        /// name the writer used for that field. Renaming a constant without changing the saved data
        /// makes its field fall back to whatever the helper returns for a missing key.
        /// </summary>
        private const string ATTNAME_RUN_RANDOMIZER = "runRandomizer";

        private const string ATTNAME_SECTOR_RANDOMIZER = "sectorRandomizer";

        private const string ATTNAME_SECTOR_NUMBER = "sectorNumber";

        private const string ATTNAME_SECTOR_NAVIGATION_MODEL = "sectorNavigationModel";

        private const string ATTNAME_ALERT_CHANGE_REGISTERED = "alertChangesRegistered";

        private const string ATTNAME_CURRENT_SYSTEM_INDEX = "currentSystemIndex";

        private const string ATTNAME_CURRENT_POI_INDEX = "currentPOIIndex";

        private const string ATTNAME_EXISTING_OFFICER_FILTER = "existingOfficerFilter";

        private const string ATTNAME_TIER2_OFFICER_GOT_COUNT = "tier2OfficerGotCount";

        private const string ATTNAME_BATTLESHIP_ID = "battleshipId";

        private const string ATTNAME_SQUADRONS = "squadrons";

        private const string ATTNAME_WEAPONS = "weapons";

        private const string ATTNAME_OFFICERS = "officers";

        private const string ATTNAME_UPGRADES = "upgrades";

        private const string ATTNAME_AUXILIARY_SYSTEMS = "auxiliarySystems";

        /// <summary>
        /// The auxiliary-system keys are read from each element of the auxiliarySystems array, not
        /// from the run root.
        /// </summary>
        private const string ATTNAME_AUXILIARY_SYSTEM_KEY = "auxSysKey";

        private const string ATTNAME_AUXILIARY_SYSTEM_PARAMINT1 = "paramInt1";

        private const string ATTNAME_QUESTS_IN_PROGRESS = "questsInProgress";

        private const string ATTNAME_FUEL_AMOUNT = "fuelAmount";

        private const string ATTNAME_SCRAP_AMOUNT = "scrapAmount";

        private const string ATTNAME_COMMANDO_AMOUNT = "commandoAmount";

        private const string ATTNAME_HULL_BAR_LOST = "hullBarLost";

        private const string ATTNAME_DOCK_INITIALIZED = "docksInitialized";

        private const string ATTNAME_HAS_UPGRADED_FUEL = "hasUpgradedFuel";

        private const string ATTNAME_TOTAL_SECTOR_POI_VISITED = "totalSectorDifferentPoiVisited";

        private const string ATTNAME_LAST_SHOPS_SEEN = "lastShopsSeen";

        private const string ATTNAME_LAST_NEG_EVENT = "eventCountSinceLastNegativeEvent";

        private const string ATTNAME_LAST_NEG_EVENT_ANOMALY = "anomalyEventCountSinceLastNegativeEvent";

        private const string ATTNAME_DIFFICULTY = "difficulty";

        private const string ATTNAME_CHAPTER_NUMBER = "chapterNumber";

        private const string ATTNAME_FIGHT_WON_COUNT = "fightWonCount";

        /// <summary>
        /// The squadron, weapon and officer keys are read inside each element of their arrays.
        /// "seed" and "dockIndex" are shared by squadrons and officers, and "dockIndex" is also
        /// used by weapons.
        /// </summary>
        private const string ATTNAME_SQUADRON_KEY = "squadronKey";

        private const string ATTNAME_IS_WRECKED = "isWrecked";

        private const string ATTNAME_WEAPON_KEY = "weaponKey";

        private const string ATTNAME_OFFICER_KEY = "officerKey";

        private const string ATTNAME_IS_INJURED = "isInjured";

        /// <summary>
        /// This same "seed" key is read from both squadron and officer elements.
        /// </summary>
        private const string ATTNAME_SEED = "seed";

        private const string ATTNAME_DOCKINDEX = "dockIndex";

        private const string ATTNAME_DOCKTYPE = "dockType";

        private const string ATTNAME_ITEMS = "items";

        private const string ATTNAME_UPGRADE_KEY = "upgradeKey";

        private const string ATTNAME_UPGRADE_LEVEL = "upgradeLevel";

        private const string ATTNAME_MAX_UPGRADE_LEVEL = "maxUpgradeLevel";

        private const string ATTNAME_CURRENT_TURN = "currentTurn";

        private const string ATTNAME_GRAPH = "graph";

        private const string ATTNAME_SYSTEMS = "systems";

        private const string ATTNAME_SYSTEM_CONNECTIONS = "systemConnections";

        private const string ATTNAME_FROM_SYSTEM = "fromSystem";

        private const string ATTNAME_TO_SYSTEM = "toSystem";

        private const string ATTNAME_NORMALIZED_POSITION = "normalizedPosition";

        /// <summary>
        /// The "name" key is reused at three levels: navigation system, point of interest and shop.
        /// </summary>
        private const string ATTNAME_NAME = "name";

        private const string ATTNAME_SYSTEM_AMBIANCE_DEFINTION_ID = "systemAmbianceDefinitionId";

        private const string ATTNAME_POINTS_OF_INTEREST = "pointsOfInterest";

        private const string ATTNAME_THREAT_COUNT_AT_CREATION = "threatCountAtCreation";

        private const string ATTNAME_HIDDEN_FOR_TUTORIAL = "hiddenForTutorial";

        private const string ATTNAME_ELAPSED_TURN_SINCE_ALERT_CHANGE = "elapsedTurnSinceAlertChange";

        private const string ATTNAME_HOSTILE_FIGHT_COMPLETED = "hostileFightCompleted";

        private const string ATTNAME_ALERT_LEVEL = "alertLevel";

        private const string ATTNAME_GENERATION_STATUS = "generationStatus";

        /// <summary>
        /// "randomizer" is read from the graph, each system, each point of interest and the
        /// expedition model. Each read is relative to the JsonData node passed in, so the same key
        /// does not clash between levels.
        /// </summary>
        private const string ATTNAME_RANDOMIZER = "randomizer";

        private const string ATTNAME_FOREGROUND_RANDOMIZER = "foregroundRandomizer";

        private const string ATTNAME_SYSTEM_VISUALIZATION_RANDOMIZER = "systemVisualizationRandomizer";

        private const string ATTNAME_SYSTEM_LOCAL_VISUALIZATION_RANDOMIZER = "localNavigationSystemVisualizationRandomizer";

        /// <summary>
        /// "type" is read from both navigation systems and shop items. "generationStatus" is
        /// likewise read from both systems and points of interest.
        /// </summary>
        private const string ATTNAME_TYPE = "type";

        private const string ATTNAME_IS_VISITED = "isVisited";

        private const string ATTNAME_VISIBILITY = "visibility";

        private const string ATTNAME_ADDITIONAL_VISUAL = "additionalVisual";

        private const string ATTNAME_EVENT_TYPE = "eventType";

        private const string ATTNAME_EVENT_ID = "eventId";

        private const string ATTNAME_EVENT_WAS_DONE = "eventWasDone";

        private const string ATTNAME_HAS_SHOP = "hasShop";

        private const string ATTNAME_SHOP = "shop";

        private const string ATTNAME_INFORMATION_DESCRIPTION = "informationDescription";

        private const string ATTNAME_TYPE_DESCRIPTION = "typeDescription";

        private const string ATTNAME_CATEGORY = "category";

        private const string ATTNAME_THREAT_IS_PRESENT = "threatIsPresent";

        private const string ATTNAME_THREAT_WAS_OVERCOME = "threatWasOvercome";

        /// <summary>
        /// The constant's name says stellar object index, but the JSON key and the target field are
        /// stellarAmbianceDefinitionIndex.
        /// </summary>
        private const string ATTNAME_POI_STELLAR_OBJECT_INDEX = "stellarAmbianceDefinitionIndex";

        private const string ATTNAME_VISITED = "visited";

        private const string ATTNAME_LOCKED_FOR_TUTORIAL = "lockedForTutorial";

        private const string ATTNAME_EXPEDITION_MODEL = "expeditionModel";

        private const string ATTNAME_EXPEDITION_IS_DONE = "expeditionIsDone";

        private const string ATTNAME_HAS_EXPEDITION = "hasExpedition";

        private const string ATTNAME_GENERATED_FUEL = "generatedFuel";

        private const string ATTNAME_FUEL_GENERATED_BY_UPGRADE = "fuelGeneratedByUpgrade";

        private const string ATTNAME_MIDDLE_OBJECT_PREFAB_DEF_ID = "middleObjectPrefabDefId";

        private const string ATTNAME_MIDDLE_OBJECT_PREFAB_DEF_ID2 = "middleObjectPrefabDefId2";

        private const string ATTNAME_FOREGROUND_ITEM_PREFAB_DEF_ID = "foregroundItemPrefabDefId";

        private const string ATTNAME_BATTLESHIP_DAMAED = "foregroundBattleshipIsDamaged";

        private const string ATTNAME_FIGHT_DID_OCCUR_HERE = "fightDidOccurHere";

        /// <summary>
        /// "definitionId" is read from both the shop object and each shop item.
        /// </summary>
        private const string ATTNAME_DEFINITION_ID = "definitionId";

        private const string ATTNAME_SHOP_ITEMS = "shopItems";

        private const string ATTNAME_FILTER_ID = "filterId";

        private const string ATTNAME_GENERIC_OFFICE_SEED = "genericOfficerSeed";

        private const string ATTNAME_STOCK = "stock";

        private const string ATTNAME_EXPEDITION_TYPE = "expeditionType";

        private const string ATTNAME_EXPEDITION_MODIFIERS = "expeditionModifiers";

        /// <summary>
        /// Assigns every field of _runStateData in sequence, then calls FinalizeCondition. All of
        /// this runs inside one try block, so a throw at any step skips the rest. Fields assigned
        /// before the failure keep their new values, and later ones keep whatever _runStateData
        /// already held. The error goes to LogError instead of reaching the caller, so the caller
        /// gets no exception.
        /// </summary>
        public void Load(SerializableRunState _runStateData, LitJson.JsonData _data) {
            try {
                // The run and sector randomizers are restored first. The navigation graph, every
                // system, every point of interest and every expedition also carry their own
                // randomizer state, each restored by the same helper.
                _runStateData.runRandomizer = LoadSerializableSeededRandomizer(GetJsonData(_data, ATTNAME_RUN_RANDOMIZER));
                _runStateData.sectorRandomizer = LoadSerializableSeededRandomizer(GetJsonData(_data, ATTNAME_SECTOR_RANDOMIZER));
                // The third argument is the fallback value passed to the helper. Here the sector,
                // current system and current POI indices fall back to 0.
                _runStateData.sectorNumber = GetInt(_data, ATTNAME_SECTOR_NUMBER, 0);
                _runStateData.sectorNavigationModel = LoadSerializableNavigationModel(GetJsonData(_data, ATTNAME_SECTOR_NAVIGATION_MODEL));
                // alertChangesRegistered and several other counters use the two-argument GetInt,
                // so any fallback for them comes from the helper, not from this file.
                _runStateData.alertChangesRegistered = GetInt(_data, ATTNAME_ALERT_CHANGE_REGISTERED);
                // Uses a different helper from the plain GetInt calls, with Difficulty.Normal cast
                // to int as its fallback. The result is cast back to the Difficulty enum without a
                // range check.
                _runStateData.difficulty = (Difficulty)GetIntIfNotNull(_data, ATTNAME_DIFFICULTY, (int)Difficulty.Normal);
                // The chapter falls back to 1, not 0, unlike the sector number above.
                _runStateData.chapterNumber = GetInt(_data, ATTNAME_CHAPTER_NUMBER, 1);
                _runStateData.fightWonCount = GetInt(_data, ATTNAME_FIGHT_WON_COUNT);
                _runStateData.currentSystemIndex = GetInt(_data, ATTNAME_CURRENT_SYSTEM_INDEX, 0);
                _runStateData.currentPOIIndex = GetInt(_data, ATTNAME_CURRENT_POI_INDEX, 0);
                _runStateData.existingOfficerFilter = GetString(_data, ATTNAME_EXISTING_OFFICER_FILTER);
                _runStateData.tier2OfficerGotCount = GetInt(_data, ATTNAME_TIER2_OFFICER_GOT_COUNT);
                _runStateData.battleshipId = GetString(_data, ATTNAME_BATTLESHIP_ID);
                // Each collection is handed the JsonData node under its key. The loaders below
                // iterate that node directly.
                _runStateData.squadrons = LoadSquadrons(GetJsonData(_data, ATTNAME_SQUADRONS));
                _runStateData.weapons = LoadWeapons(GetJsonData(_data, ATTNAME_WEAPONS));
                _runStateData.officers = LoadOfficers(GetJsonData(_data, ATTNAME_OFFICERS));
                _runStateData.upgrades = LoadSerializableUpgradeState(GetJsonData(_data, ATTNAME_UPGRADES));
                _runStateData.auxiliarySystems = LoadAuxiliarySystems(GetJsonData(_data, ATTNAME_AUXILIARY_SYSTEMS));
                _runStateData.questsInProgress = LoadQuestsInProgress(GetJsonData(_data, ATTNAME_QUESTS_IN_PROGRESS));
                _runStateData.lastShopsSeen = GetStringList(_data, ATTNAME_LAST_SHOPS_SEEN);
                _runStateData.docksInitialized = GetBool(_data, ATTNAME_DOCK_INITIALIZED);
                _runStateData.hasUpgradedFuel = GetBool(_data, ATTNAME_HAS_UPGRADED_FUEL);
                _runStateData.totalSectorDifferentPoiVisited = GetInt(_data, ATTNAME_TOTAL_SECTOR_POI_VISITED);
                _runStateData.eventCountSinceLastNegativeEvent = GetInt(_data, ATTNAME_LAST_NEG_EVENT);
                _runStateData.anomalyEventCountSinceLastNegativeEvent = GetInt(_data, ATTNAME_LAST_NEG_EVENT_ANOMALY);
                _runStateData.fuelAmount = GetInt(_data, ATTNAME_FUEL_AMOUNT, 0);
                _runStateData.scrapAmount = GetInt(_data, ATTNAME_SCRAP_AMOUNT, 0);
                _runStateData.commandoAmount = GetInt(_data, ATTNAME_COMMANDO_AMOUNT, 0);
                _runStateData.hullBarLost = GetInt(_data, ATTNAME_HULL_BAR_LOST, 0);
                // Called only after every field has been read without an exception. A failed load
                // never reaches it.
                FinalizeCondition();
            } catch(System.Exception exp) {
                // All exceptions, whatever their cause, are reported with
                // SerializationErrorType.UnknownErrorType.
                LogError("Loading error", exp, SerializationErrorType.UnknownErrorType);
            }
        }

        /// <summary>
        /// Builds one SerializableSquadronState per array element, keeping the JSON order.
        /// dockIndex and seed fall back to 0. An empty array yields an empty list.
        /// </summary>
        private List<SerializableSquadronState> LoadSquadrons(LitJson.JsonData _squadronData) {
            List<SerializableSquadronState> list = new List<SerializableSquadronState>();
            // Enumerates the JsonData node itself. Any exception here propagates up to the catch
            // in Load.
            foreach(LitJson.JsonData element in _squadronData) {
                SerializableSquadronState serializable = new SerializableSquadronState {
                    squadronKey = GetString(element, ATTNAME_SQUADRON_KEY),
                    isWrecked = GetBool(element, ATTNAME_IS_WRECKED),
                    dockIndex = GetInt(element, ATTNAME_DOCKINDEX, 0),
                    seed = GetInt(element, ATTNAME_SEED, 0)
                };
                list.Add(serializable);
            }
            return list;
        }

        /// <summary>
        /// Same pattern as LoadSquadrons, but reads only the weapon key and dock index. dockIndex
        /// uses the two-argument GetInt, unlike squadrons.
        /// </summary>
        private List<SerializableWeaponState> LoadWeapons(LitJson.JsonData _weaponData) {
            List<SerializableWeaponState> list = new List<SerializableWeaponState>();
            foreach(LitJson.JsonData element in _weaponData) {
                SerializableWeaponState serializable = new SerializableWeaponState {
                    weaponKey = GetString(element, ATTNAME_WEAPON_KEY),
                    dockIndex = GetInt(element, ATTNAME_DOCKINDEX)
                };
                list.Add(serializable);
            }
            return list;
        }

        /// <summary>
        /// Builds the officer list in JSON order, delegating each element to LoadOfficer.
        /// </summary>
        private List<SerializableOfficerState> LoadOfficers(LitJson.JsonData _officersData) {
            List<SerializableOfficerState> list = new List<SerializableOfficerState>();
            foreach(LitJson.JsonData element in _officersData) {
                list.Add(LoadOfficer(element));
            }
            return list;
        }

        /// <summary>
        /// The dock type is stored as an int and cast to DockType. No check is made that the value
        /// names a defined member.
        /// </summary>
        private SerializableOfficerState LoadOfficer(LitJson.JsonData _officerData) {
            return new SerializableOfficerState {
                officerKey = GetString(_officerData, ATTNAME_OFFICER_KEY),
                isInjured = GetBool(_officerData, ATTNAME_IS_INJURED),
                seed = GetInt(_officerData, ATTNAME_SEED),
                dockIndex = GetInt(_officerData, ATTNAME_DOCKINDEX),
                dockType = (DockType)GetInt(_officerData, ATTNAME_DOCKTYPE)
            };
        }

        /// <summary>
        /// Upgrades are stored as an object with an "items" array, not as a bare array. The state
        /// always gets a fresh list, so items is empty rather than unset when the array has no
        /// entries.
        /// </summary>
        private SerializableUpgradeState LoadSerializableUpgradeState(LitJson.JsonData _data) {
            SerializableUpgradeState state = new SerializableUpgradeState() {
                items = new List<SerializableUpgradeItemState>()
            };
            // Each element becomes one SerializableUpgradeItemState, appended in JSON order.
            foreach(LitJson.JsonData o in GetJsonData(_data, ATTNAME_ITEMS)) {
                SerializableUpgradeItemState item = LoadSerializableUpgradeItemState(o);
                state.items.Add(item);
            }
            return state;
        }

        /// <summary>
        /// upgradeKey is stored as an int and cast to UpgradeType, falling back to 0. The level and
        /// the maximum level are copied as they are, with no check that one does not exceed the
        /// other.
        /// </summary>
        private SerializableUpgradeItemState LoadSerializableUpgradeItemState(LitJson.JsonData _data) {
            return new SerializableUpgradeItemState {
                upgradeKey = (UpgradeType)GetInt(_data, ATTNAME_UPGRADE_KEY, 0),
                upgradeLevel = GetInt(_data, ATTNAME_UPGRADE_LEVEL),
                maxUpgradeLevel = GetInt(_data, ATTNAME_MAX_UPGRADE_LEVEL)
            };
        }

        /// <summary>
        /// Walks the array by index through the GetJsonData(data, int) overload instead of foreach.
        /// Each element yields its key and one integer parameter.
        /// </summary>
        private List<SerializableAuxSysState> LoadAuxiliarySystems(LitJson.JsonData _data) {
            List<SerializableAuxSysState> list = new List<SerializableAuxSysState>();
            // The loop bound is _data.Count, so an empty array yields an empty list.
            for(int i = 0; i < _data.Count; ++i) {
                LitJson.JsonData element = GetJsonData(_data, i);
                SerializableAuxSysState auxSys = new SerializableAuxSysState() {
                    auxSysKey = GetString(element, ATTNAME_AUXILIARY_SYSTEM_KEY),
                    paramInt1 = GetInt(element, ATTNAME_AUXILIARY_SYSTEM_PARAMINT1)
                };
                list.Add(auxSys);
            }
            return list;
        }

        /// <summary>
        /// Collects quest entries as plain strings, in order.
        /// </summary>
        private List<string> LoadQuestsInProgress(LitJson.JsonData _data) {
            List<string> list = new List<string>();
            for(int i = 0; i < _data.Count; ++i) {
                string questState = GetString(_data, i);
                // Null or empty entries are dropped, so ["a", "", "b"] loads as ["a", "b"]. The
                // list can therefore be shorter than the JSON array.
                if(!string.IsNullOrEmpty(questState)) {
                    list.Add(questState);
                }
            }
            return list;
        }

        /// <summary>
        /// The sector map is a turn counter (fallback 0) plus a graph loaded by
        /// LoadSerializableNavigationGraph.
        /// </summary>
        private SerializableNavigationModel LoadSerializableNavigationModel(LitJson.JsonData _data) {
            return new SerializableNavigationModel {
                currentTurn = GetInt(_data, ATTNAME_CURRENT_TURN, 0),
                graph = LoadSerializableNavigationGraph(GetJsonData(_data, ATTNAME_GRAPH))
            };
        }

        /// <summary>
        /// The graph holds the systems array, the connections between systems and the graph's own
        /// randomizer state.
        /// </summary>
        private SerializableNavigationGraph LoadSerializableNavigationGraph(LitJson.JsonData _data) {
            return new SerializableNavigationGraph {
                systems = LoadSerializableNavigationSystems(GetJsonData(_data, ATTNAME_SYSTEMS)),
                systemConnections = LoadSystemConnections(GetJsonData(_data, ATTNAME_SYSTEM_CONNECTIONS)),
                randomizer = LoadSerializableSeededRandomizer(GetJsonData(_data, ATTNAME_RANDOMIZER))
            };
        }

        /// <summary>
        /// Returns one SerializableNavigationSystem per element. Slot i holds element i, so array
        /// indices match the JSON order. This matters because currentSystemIndex in Load is stored
        /// as a plain index.
        /// </summary>
        private SerializableNavigationSystem[] LoadSerializableNavigationSystems(LitJson.JsonData _data) {
            // The array is sized from Count before filling, so every slot is assigned by the loop
            // below.
            SerializableNavigationSystem[] systems = new SerializableNavigationSystem[_data.Count];
            for(int i = 0; i < _data.Count; ++i) {
                LitJson.JsonData element = GetJsonData(_data, i);
                // normalizedPosition is converted in one step by ToObject instead of field by
                // field. The points of interest are loaded recursively. Three separate randomizer
                // states are restored for each system.
                systems[i] = new SerializableNavigationSystem {
                    normalizedPosition = ToObject<SerializableNavigationSystem.Position>(element, ATTNAME_NORMALIZED_POSITION),
                    name = GetString(element, ATTNAME_NAME),
                    systemAmbianceDefinitionId = GetString(element, ATTNAME_SYSTEM_AMBIANCE_DEFINTION_ID),
                    pointsOfInterest = LoadSerializablePOIs(GetJsonData(element, ATTNAME_POINTS_OF_INTEREST)),
                    threatCountAtCreation = GetInt(element, ATTNAME_THREAT_COUNT_AT_CREATION),
                    hiddenForTutorial = GetBool(element, ATTNAME_HIDDEN_FOR_TUTORIAL),
                    elapsedTurnSinceAlertChange = GetInt(element, ATTNAME_ELAPSED_TURN_SINCE_ALERT_CHANGE),
                    hostileFightCompleted = GetBool(element, ATTNAME_HOSTILE_FIGHT_COMPLETED),
                    alertLevel = GetInt(element, ATTNAME_ALERT_LEVEL),
                    generationStatus = GetInt(element, ATTNAME_GENERATION_STATUS),
                    randomizer = LoadSerializableSeededRandomizer(GetJsonData(element, ATTNAME_RANDOMIZER)),
                    systemVisualizationRandomizer = LoadSerializableSeededRandomizer(GetJsonData(element, ATTNAME_SYSTEM_VISUALIZATION_RANDOMIZER)),
                    localNavigationSystemVisualizationRandomizer = LoadSerializableSeededRandomizer(GetJsonData(element, ATTNAME_SYSTEM_LOCAL_VISUALIZATION_RANDOMIZER)),
                    type = GetInt(element, ATTNAME_TYPE),
                    isVisited = GetBool(element, ATTNAME_IS_VISITED),
                    visibility = GetInt(element, ATTNAME_VISIBILITY)
                };
            }
            return systems;
        }

        /// <summary>
        /// Returns one SerializablePOI per element, in JSON order, so currentPOIIndex in Load keeps
        /// pointing at the same entry.
        /// </summary>
        private SerializablePOI[] LoadSerializablePOIs(LitJson.JsonData _data) {
            // The array is sized from Count before filling.
            SerializablePOI[] pois = new SerializablePOI[_data.Count];
            for(int i = 0; i < _data.Count; ++i) {
                LitJson.JsonData element = GetJsonData(_data, i);
                // The shop and the expedition model are read with GetJsonDataIfNotNull, and their
                // loaders accept null. A POI without those objects gets null for them, independent
                // of the hasShop and hasExpedition flags read alongside.
                pois[i] = new SerializablePOI {
                    name = GetString(element, ATTNAME_NAME),
                    randomizer = LoadSerializableSeededRandomizer(GetJsonData(element, ATTNAME_RANDOMIZER)),
                    foregroundRandomizer = LoadSerializableSeededRandomizer(GetJsonData(element, ATTNAME_FOREGROUND_RANDOMIZER)),
                    eventType = GetInt(element, ATTNAME_EVENT_TYPE),
                    eventWasDone = GetBool(element, ATTNAME_EVENT_WAS_DONE),
                    eventId = GetString(element, ATTNAME_EVENT_ID),
                    hasShop = GetBool(element, ATTNAME_HAS_SHOP),
                    shop = LoadSerializableShop(GetJsonDataIfNotNull(element, ATTNAME_SHOP)),
                    informationDescription = GetString(element, ATTNAME_INFORMATION_DESCRIPTION),
                    typeDescription = GetString(element, ATTNAME_TYPE_DESCRIPTION),
                    category = GetInt(element, ATTNAME_CATEGORY),
                    threatIsPresent = GetBool(element, ATTNAME_THREAT_IS_PRESENT),
                    threatWasOvercome = GetBool(element, ATTNAME_THREAT_WAS_OVERCOME),
                    visited = GetBool(element, ATTNAME_VISITED),
                    stellarAmbianceDefinitionIndex = GetInt(element, ATTNAME_POI_STELLAR_OBJECT_INDEX),
                    lockedForTutorial = GetBool(element, ATTNAME_LOCKED_FOR_TUTORIAL),
                    generationStatus = GetInt(element, ATTNAME_GENERATION_STATUS),
                    expeditionModel = LoadSerializableExpeditionModel(GetJsonDataIfNotNull(element, ATTNAME_EXPEDITION_MODEL)),
                    expeditionIsDone = GetBool(element, ATTNAME_EXPEDITION_IS_DONE),
                    hasExpedition = GetBool(element, ATTNAME_HAS_EXPEDITION),
                    generatedFuel = GetInt(element, ATTNAME_GENERATED_FUEL),
                    fuelGeneratedByUpgrade = GetInt(element, ATTNAME_FUEL_GENERATED_BY_UPGRADE),
                    middleObjectPrefabDefId = GetString(element, ATTNAME_MIDDLE_OBJECT_PREFAB_DEF_ID),
                    middleObjectPrefabDefId2 = GetString(element, ATTNAME_MIDDLE_OBJECT_PREFAB_DEF_ID2),
                    foregroundItemPrefabDefId = GetString(element, ATTNAME_FOREGROUND_ITEM_PREFAB_DEF_ID),
                    foregroundBattleshipIsDamaged = GetBool(element, ATTNAME_BATTLESHIP_DAMAED),
                    fightDidOccurHere = GetBool(element, ATTNAME_FIGHT_DID_OCCUR_HERE)
                };
            }
            return pois;
        }

        /// <summary>
        /// Returns null when no shop node was passed. Otherwise it reads the definition id, the
        /// name and the item array.
        /// </summary>
        private SerializableShop LoadSerializableShop(LitJson.JsonData _data) {
            SerializableShop shop = null;
            // This null check is what makes a point of interest without a shop load cleanly.
            if(_data != null) {
                shop = new SerializableShop {
                    definitionId = GetString(_data, ATTNAME_DEFINITION_ID),
                    name = GetString(_data, ATTNAME_NAME),
                    shopItems = LoadSerializableShopItems(GetJsonData(_data, ATTNAME_SHOP_ITEMS))
                };
            }
            return shop;
        }

        /// <summary>
        /// Builds one shop item per element, sized from Count and filled by index, keeping the JSON
        /// order.
        /// </summary>
        private SerializableShopItem[] LoadSerializableShopItems(LitJson.JsonData _data) {
            SerializableShopItem[] array = new SerializableShopItem[_data.Count];
            for(int i = 0; i < _data.Count; ++i) {
                LitJson.JsonData element = GetJsonData(_data, i);
                array[i] = new SerializableShopItem {
                    filterId = GetString(element, ATTNAME_FILTER_ID),
                    genericOfficerSeed = GetInt(element, ATTNAME_GENERIC_OFFICE_SEED),
                    definitionId = GetString(element, ATTNAME_DEFINITION_ID),
                    stock = GetInt(element, ATTNAME_STOCK),
                    type = GetInt(element, ATTNAME_TYPE)
                };
            }
            return array;
        }

        /// <summary>
        /// Returns null for a missing node. Otherwise it reads the expedition type, its randomizer
        /// and its modifier list, and makes sure the type appears among the modifiers.
        /// </summary>
        private SerializableExpeditionModel LoadSerializableExpeditionModel(LitJson.JsonData _data) {
            SerializableExpeditionModel model = null;
            if(_data != null) {
                model = new SerializableExpeditionModel {
                    expeditionType = GetString(_data, ATTNAME_EXPEDITION_TYPE),
                    randomizer = LoadSerializableSeededRandomizer(GetJsonData(_data, ATTNAME_RANDOMIZER)),
                    expeditionModifiers = GetStringList(_data, ATTNAME_EXPEDITION_MODIFIERS)
                };
                // If the type is not already listed, it is inserted at the front. For example,
                // type "T" with modifiers ["A", "B"] becomes ["T", "A", "B"], while ["A", "T"] is
                // left unchanged, so loading the same data again does not add a duplicate.
                if(!model.expeditionModifiers.Contains(model.expeditionType)) {
                    model.expeditionModifiers.Insert(0, model.expeditionType);
                }
            }
            return model;
        }

        /// <summary>
        /// Each connection is converted whole by ToObject, not field by field. The fromSystem and
        /// toSystem constants are not used by this method.
        /// </summary>
        private SerializableNavigationGraph.SystemConnection[] LoadSystemConnections(LitJson.JsonData _data) {
            SerializableNavigationGraph.SystemConnection[] systemConnections = new SerializableNavigationGraph.SystemConnection[_data.Count];
            for(int i = 0; i < _data.Count; ++i) {
                // Element i of the JSON array fills slot i, so the order of the connections is
                // preserved.
                systemConnections[i] = ToObject<SerializableNavigationGraph.SystemConnection>(_data, i);
            }
            return systemConnections;
        }
    }
}
