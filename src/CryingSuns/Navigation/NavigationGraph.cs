/*
 * Builds, tunes and saves the star map of one sector: a root entry system and an end exit system
 * joined by several parallel chains of systems, plus random cross links between neighbouring
 * chains. The public constructor runs a fixed pipeline: endpoints, chains with positions and
 * per-system POI, shop, expedition and threat counts, cross links, holes cut into stretches of
 * chains, pruning of overlong and crossing links, content generation, threat balancing and quest
 * insertion. All randomness comes from the injected SeededRandomizer and children derived from it,
 * so the order of these steps fixes which numbers each step receives. Systems live in one array
 * with the root at index 0, each chain's systems next in chain order and the end last;
 * CreateFromData depends on that order to recover chain indices from saved positions. Both
 * constructors attach to the save state's story progression, so the story premise setup of the
 * system next to the root is refreshed whenever progression changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CryingSuns.Serialization.Navigation;
using CryingSuns.Tools;
using CryingSuns.Space;
using UnityEngine.Events;
using UnityEngine.Assertions;
using System.Collections.ObjectModel;
using System.Linq;
using CryingSuns.PlayerStatus;
using CryingSuns.Events;
using CryingSuns.Tools.Internationalization;

namespace CryingSuns.Navigation
{
    /// <summary>
    /// This class represents the graph containing systems and linking them by being the 'Model'.
    /// We can use the "NavigationGraph.CreateFromData(_serializedNavigationGraph)" and
    /// "navigationGraph.toSerializableData()"  method to respectively load and save a graph.
    /// It also provide a link to distance getter between systems.
    /// </summary>
    public class NavigationGraph : IEnumerable<NavigationSystem>
    {
        /// <summary>
        /// Records one hole cut by GenerateHoles: pathIndex selects the chain in basePaths,
        /// fromSystemIndex is the first affected slot in that chain, and countSystems is how many
        /// consecutive slots from there had their breakable links queued for removal.
        /// </summary>
        public struct HoleDescriptor {
            public int pathIndex;
            public int fromSystemIndex;
            public int countSystems;
            
            
            public HoleDescriptor(int _pathIndex, int _fromSystem, int _count) {
                pathIndex = _pathIndex;
                fromSystemIndex = _fromSystem;
                countSystems = _count;
            }
        }

        /// <summary>
        /// Float so it can be compared directly with the integer POICount in
        /// RefreshPremisesStoryState's assertion; it is the POI count the premise system must hold
        /// after setup.
        /// </summary>
        public const float STORY_PREMISE_POI_COUNT = 5f;
        /// <summary>
        /// Horizontal inset, in position units, that ComputeSystemExtremityPosition applies to
        /// chain ends, scaled by how close the chain's row is to the middle.
        /// </summary>
        public const float EXTREMITY_HORIZONTAL_LIBERTY = 2f;
        private NavigationConfiguration parameters;
        /// <summary>
        /// Counts the root and end systems, which sit outside every chain but share the systems
        /// array with chain systems.
        /// </summary>
        public const int NUMBER_OF_EXITS_OR_ENTRIES = 2;
        /// <summary>
        /// Valid only once systems is filled; generation and CreateFromData both keep the entry at
        /// index 0 and the exit at the last index.
        /// </summary>
        public NavigationSystem RootSystem { get { return systems[0]; } }
        public NavigationSystem EndSystem { get { return systems[systems.Length - 1]; } }
        public NavigationConfiguration Parameters { get { return parameters; } }
        /// <summary>
        /// Read from the current randomizer, so a graph loaded with CreateFromData reports the seed
        /// of the randomizer restored from the save.
        /// </summary>
        public int Seed { get { return Randomizer.Seed; } }

        private Vector2 size;
        /// <summary>
        /// Static, so every graph instance shares this scratch list; RemoveLongDistanceLinks and
        /// RemoveIntersections clear it before and after use so nothing carries over between calls
        /// or graphs.
        /// </summary>
        private static List<Pair<NavigationSystem, NavigationSystem>> linksToRemove = new List<Pair<NavigationSystem, NavigationSystem>>();
        /// <summary>
        /// Drawing area inside size with a 5% margin on each side, set only by the public
        /// constructor; chain systems are placed from it.
        /// </summary>
        private Rect innerLimits;
        private NavigationSystem[] systems;
        /// <summary>
        /// One array per chain, each holding that chain's systems in order from the root side;
        /// built only by BuildBasePaths, so it stays null on graphs created by CreateFromData.
        /// </summary>
        private NavigationSystem[][] basePaths;
        private HoleDescriptor[] generatedHoles;
        public ReadOnlyCollection<HoleDescriptor> GeneratedHoles {
            get {
                // Loaded graphs never run GenerateHoles, so an empty array replaces null here;
                // each call wraps the array in a fresh read-only view.
                if (generatedHoles == null) {
                    generatedHoles = new HoleDescriptor[0];
                }
                return new ReadOnlyCollection<HoleDescriptor>(generatedHoles);
            }
        }
        private SeededRandomizer randomizerForSystems;
        private SeededRandomizer randomizerForPosition;
        /// <summary>
        /// Root and end plus the floored chain total: pathCount 3 and AverageSystemCountByPath 4.5
        /// give floor(2 + 13.5) = 15 slots, and BuildBasePaths fills slots 1 to 13 when its chain
        /// lengths add up to floor(13.5) = 13.
        /// </summary>
        private int ParametersSystemCount {
            get { return Mathf.FloorToInt(NUMBER_OF_EXITS_OR_ENTRIES + parameters.pathCount * parameters.AverageSystemCountByPath); }
        }
        public int SystemCount { get { return systems.Length; } }
        public SeededRandomizer Randomizer { get; private set; }
        public bool StoryPremisesIsInitialized { get; private set; }

        /// <summary>
        /// Constructor for usual game
        /// </summary>
        public NavigationGraph(NavigationConfiguration _parms, Vector2 _size, SeededRandomizer _randomizer) {
            this.parameters = _parms;
            this.size = _size;
            this.Randomizer = _randomizer;
            // Two child streams with distinct ids: one for creating systems and placing quests,
            // one for layout, so draws spent on positions come from a different stream than those
            // spent on systems.
            this.randomizerForSystems = Randomizer.CreateChild(0);
            this.randomizerForPosition = Randomizer.CreateChild(1);
            
            // Example: size (100, 60) gives a rectangle from (5, 3) with size (90, 54), keeping
            // chain systems 5% away from every edge.
            innerLimits = new Rect(size * 0.05f, size * 0.9f);
            systems = new NavigationSystem[ParametersSystemCount];
            
            // stepY splits the height into thirds; root and end get y = (Randomizer.Value + 1) *
            // stepY, which lies in the middle third when Value is between 0 and 1, while the root
            // sits at x 0 and the end at x size.x.
            var stepY = size.y / 3f;

            var startPosition = Vector2.up * (Randomizer.Value + 1f) * stepY;
            var endPosition = new Vector2(size.x, (Randomizer.Value + 1f) * stepY);

            var systemRandomizer = randomizerForSystems.CreateChild(0);

            var enterPoiName = i18n.t("cs.navigation.system.entry");
            // The first sector uses a different localized entry name; the last sector of a chapter
            // likewise swaps the exit name below.
            if (GameState.CurrentRunState.SectorNumber == 1) {
                enterPoiName = i18n.t("cs.navigation.system.entry.sector.1");
            }
            // The root must exist before BuildBasePaths, because every chain's first system links
            // back to RootSystem; its sun name comes from a separate child of the same system
            // randomizer.
            systems[0] = new NavigationSystem(this,
                systemRandomizer.CreateChild(0), 0, 0,
                enterPoiName, SystemType.Enter);
            RootSystem.Sun.name = NameGenerator.GetRandomPOIName(POICategory.Sun, RootSystem, systemRandomizer.CreateChild(1));
            RootSystem.position = startPosition;

            var exitPoiName = i18n.t("cs.navigation.system.exit");
            if (GameState.CurrentRunState.IsLastSectorOfChapter) {
                exitPoiName = i18n.t("cs.navigation.system.exit.sector.4");
            }
            // The exit gets ceil(AverageSystemCountByPath) + 1 in the argument slot where chain
            // systems receive their 1-based place along the chain, one past an average chain; an
            // average of 4.5 gives 6.
            var exitPosIndex = Mathf.CeilToInt(parameters.AverageSystemCountByPath) + 1;
            // The end system must exist before BuildBasePaths, which links each chain's last
            // system to EndSystem.
            systems[systems.Length - 1] = new NavigationSystem(this,
                systemRandomizer.CreateChild(2), exitPosIndex, 0,
                exitPoiName, SystemType.Exit);
            systems[systems.Length - 1].position = endPosition;
            systems[systems.Length - 1].Sun.name = NameGenerator.GetRandomPOIName(POICategory.Sun, systems[systems.Length - 1], systemRandomizer.CreateChild(3));

            // Order matters: ApplyConnectedness and GenerateHoles read basePaths, the two pruning
            // steps compare positions set inside BuildBasePaths, and content generation needs the
            // final links and counts.
            BuildBasePaths();
            ApplyConnectedness();

            GenerateHoles();

            RemoveLongDistanceLinks();
            RemoveIntersections();

            this.FullyGenerateSystems();
            
            // Threat balancing reads the threat flags created by FullyGenerateSystems; quest
            // insertion then overwrites one POI's event per quest and clears that POI's threat.
            this.BalanceThreatsOnInteractivePOIs();
            
            this.InsertQuestsInProgress();

            // The subscription below needs both the save state and its story progression to exist.
            Assert.IsNotNull(GameState.CurrentSaveState, "CurrentSaveState must not be null when creating NavigationGraph");
            Assert.IsNotNull(GameState.CurrentSaveState.StoryProgression, "StoryProgression must not be null when creating NavigationGraph");
            
            GameState.CurrentSaveState.StoryProgression.OnStoryProgressionChanged += OnStoryProgressionChangedCb;
        }

        /// <summary>
        /// swap some POIs to ensure general threat presence percentage while preserving visible POIs (beacons without threats)
        /// </summary>
        private void BalanceThreatsOnInteractivePOIs() {
            // Works chain by chain, so threats only move within a chain, and root and end, which
            // are not in basePaths, are never touched.
            foreach (var path in basePaths) {
                List<POI> visibleNoThreatPOIs = new List<POI>();
                List<POI> visibleThreatPOIs = new List<POI>();
                foreach (var system in path) {
                    foreach (var poi in system.PointsOfInterest) {
                        // Two pools: threat-free beacons can receive a threat, and any POI with a
                        // threat, beacon or not, can give its threat away.
                        if (poi.Category == POICategory.Beacon && !poi.HasPotentialThreat()) {
                            visibleNoThreatPOIs.Add(poi);
                        } else if (poi.HasPotentialThreat()) {
                            visibleThreatPOIs.Add(poi);
                        }
                    }
                }
                
                foreach (var visibleThreat in visibleThreatPOIs) {
                    // Each threatened POI, with probability
                    // relativeThreatPresenceProbabilityInteractivePOI, hands its threat to a
                    // random threat-free beacon of the same chain, so the chain's total stays
                    // unchanged; both parent systems' threatCountAtCreation move by one, and the
                    // receiving beacon leaves the pool so it is not picked twice. Once the pool is
                    // empty, remaining threats stay where they are.
                    if (Randomizer.TestPercent(parameters.relativeThreatPresenceProbabilityInteractivePOI) && visibleNoThreatPOIs.Count > 0) {
                        visibleThreat.SetPotentialThreat(false);
                        visibleThreat.ParentSystem.threatCountAtCreation--;
                        var poiToSwap = Randomizer.PickFrom(visibleNoThreatPOIs);
                        poiToSwap.SetPotentialThreat(true);
                        poiToSwap.ParentSystem.threatCountAtCreation++;
                        visibleNoThreatPOIs.Remove(poiToSwap);
                    }
                }
            }
        }

        /// <summary>
        /// Default constructor for serialization
        /// </summary>
        private NavigationGraph(Vector2 _size) {
            // Used only by CreateFromData, which fills systems, links and Randomizer afterwards;
            // parameters, basePaths, innerLimits and the child randomizers stay unset, so members
            // reading them expect a generated graph.
            this.size = _size;
            
            Assert.IsNotNull(GameState.CurrentSaveState, "CurrentSaveState must not be null when creating NavigationGraph");
            Assert.IsNotNull(GameState.CurrentSaveState.StoryProgression, "StoryProgression must not be null when creating NavigationGraph");
            GameState.CurrentSaveState.StoryProgression.OnStoryProgressionChanged += OnStoryProgressionChangedCb;
        }

        /// <summary>
        /// Runs after all link pruning, so each system generates its content with its final links
        /// and counts.
        /// </summary>
        private void FullyGenerateSystems() {
            foreach (var sys in systems) {
                sys.FullyGenerateContent();
            }
        }

        /// <summary>
        /// Linear search; returns -1 for a system not in this graph.
        /// </summary>
        public int GetSystemIndex(NavigationSystem _system){
            return Array.IndexOf(systems, _system);
        }
    
        /// <summary>
        /// No bounds check; 0 is RootSystem and SystemCount - 1 is EndSystem.
        /// </summary>
        public NavigationSystem GetSystemByIndex(int _index){
            return systems[_index];
        }

        private void InsertQuestsInProgress() {
            // questIds is the run state's own list, so ids merged in below stay in the run state.
            var questIds = GameState.CurrentRunState.questsInProgress;

            // Adds each id the story progression expects that is not listed yet, so no id is added
            // twice.
            var expectingIds = GameState.CurrentSaveState.StoryProgression.GetQuestIdsToInsert();
            foreach (var id in expectingIds) {
                if (!questIds.Contains(id)) {
                    questIds.Add(id);
                }
            }

            foreach (var id in questIds) {
                var questEvent = GameConfig.GetDefinition<EventDefinition>(DatabaseType.Events, id);
                // A missing definition fails the assertion and is skipped, so the remaining quests
                // are still placed.
                if (questEvent == null) {
                    Assert.IsNotNull(questEvent, "Quest should exist. faulty id: " + id);
                    continue;
                }
                
                Assert.IsTrue(questEvent.HasTag("special=quest"), "Quest event definition should have the right tag");
                // The candidate list is rebuilt for every quest, so several quests can land in the
                // same system; root and end never receive one.
                var candidateSystems = PoolList<NavigationSystem>.Reserve();
                candidateSystems.AddRange(systems);
                candidateSystems.Remove(RootSystem);
                candidateSystems.Remove(EndSystem);
            
                var chosenSystem = randomizerForSystems.PickFrom(candidateSystems);
                candidateSystems.Remove(chosenSystem);
            
                // Index 0 is never picked, so the system's first POI keeps its content; the chosen
                // POI loses any threat and takes the quest event.
                var idx = randomizerForSystems.Range(1, chosenSystem.PointsOfInterest.Count);
                var poi = chosenSystem.PointsOfInterest[idx];
                poi.SetPotentialThreat(false);
                poi.SetEventId(id, questEvent);
            
                PoolList<NavigationSystem>.Free(candidateSystems);
            }

            GameState.CurrentRunState.CleanQuests();
        }

        /// <summary>
        /// Attached in both constructors, so any story progression change reruns the premise setup
        /// with _fromSave left false.
        /// </summary>
        private void OnStoryProgressionChangedCb() {
            RefreshPremisesStoryState();
        }

        /// <summary>
        /// Works on the root's second-to-last connected system, so the root needs at least two
        /// links. While the save is in story premises, the first call hides every other system,
        /// rebuilds that system's POIs and sets StoryPremisesIsInitialized; every call then
        /// regenerates POI content and locks or unlocks POIs by story progress. Leaving the
        /// premises undoes the hiding and locking once.
        /// </summary>
        public void RefreshPremisesStoryState(bool _fromSave = false) {
            // set root system POIs to story premise state
            var oneSystemFromRoot = RootSystem.ConnectedSystems[RootSystem.ConnectedSystems.Count - 2];
            
            if (GameState.CurrentSaveState.StoryProgression.IsInStoryPremises) {
                // Setup runs once per premise phase; StoryPremisesIsInitialized blocks repeats
                // until the else branch clears it.
                if (!StoryPremisesIsInitialized) {
                    var ambiance = GameConfig.GetDefinitionFromFilter<SystemAmbianceDefinition>(DatabaseType.SystemAmbiances, "story-premises", oneSystemFromRoot.Randomizer);
                    oneSystemFromRoot.systemAmbiance = ambiance;

                    // Hide everything first, then reveal only the root and the premise system.
                    foreach (var sys in this) {
                        sys.HiddenForTuto = true;
                    }
                    oneSystemFromRoot.HiddenForTuto = false;
                    RootSystem.HiddenForTuto = false;
                    // The player's POI index in the premise system is recorded before the POIs are
                    // rebuilt so the player can be moved to the POI at the same index afterwards;
                    // it is -1 when the player is elsewhere.
                    var loadingFromSave = ReloadingScreenController.reloadingStrategy == ReloadingStrategy.ContinueGame;
                    var alreadyInTuto = GameState.PlayerState.CurrentSystemIsInitialized && GameState.PlayerState.CurrentSystem == oneSystemFromRoot;
                    int poiIndexOnTutoSystemBefore = alreadyInTuto ? GameState.PlayerState.CurrentSystem.PointsOfInterest.IndexOf(GameState.PlayerState.CurrentPOI) : -1;
                    
                    // With _fromSave true the loaded POIs are kept as they are and only the
                    // locking below is applied.
                    if (!_fromSave) {
                        // remove above story poi from oneSystemFromRoot
                        oneSystemFromRoot.ResetPointsOfInterest();

                        // force the first poi to be the sun
                        oneSystemFromRoot.Sun.forcedFuelToGenerate = 1;

                        // There are : 
                        // 1. a Beacon
                        // 2. a Station
                        // 3. a visible Beacon with a threat
                        // 4. a Planet with Artefact
                        
                        // 1. add above a new poi : a Beacon
                        POI poi = new POI(POICategory.Beacon, oneSystemFromRoot, oneSystemFromRoot.Randomizer.CreateChild(-1));
                        oneSystemFromRoot.AddPointOfInterest(poi);
                        
                        // 2. add above a new poi : a Station
                        poi = new POI(POICategory.Station, oneSystemFromRoot, oneSystemFromRoot.Randomizer.CreateChild(-1));
                        oneSystemFromRoot.AddPointOfInterest(poi);

                        // 3. add above a new poi : a Beacon with a threat
                        poi = new POI(POICategory.Beacon, oneSystemFromRoot, oneSystemFromRoot.Randomizer.CreateChild(-1));
                        poi.SetPotentialThreat(true);
                        oneSystemFromRoot.AddPointOfInterest(poi);
                        
                        // 4. add above a new poi : a Planet
                        poi = new POI(POICategory.Planet, oneSystemFromRoot, oneSystemFromRoot.Randomizer.CreateChild(-1), null, true);                        
                        oneSystemFromRoot.AddPointOfInterest(poi);
                    }
                    
                    // entering new poi when reloading from save
                    if (loadingFromSave && alreadyInTuto && poiIndexOnTutoSystemBefore >= 0) {
                        GameState.PlayerState.ChangeCurrentPOI(oneSystemFromRoot.PointsOfInterest[poiIndexOnTutoSystemBefore]);
                    }

                    StoryPremisesIsInitialized = true;
                }
                // Expects exactly STORY_PREMISE_POI_COUNT POIs: the four added above plus what the
                // reset leaves.
                Assert.IsTrue(oneSystemFromRoot.POICount == STORY_PREMISE_POI_COUNT, "Story premise system doesn't have the expected poir count");

                // Example: EndedEventsCount 3 gives 2, so POIs 0 and 1 are marked processed and
                // fought, all are locked, and POI 2 is then unlocked; a count of 1 gives 0, which
                // processes and unlocks none, and 6 or more gives 5 or more, which also unlocks
                // none.
                var premisesPOICount = GameState.CurrentSaveState.StoryProgression.EndedEventsCount - 1;
                for (int i = 0; i < oneSystemFromRoot.POICount; i++) {
                    var poi = oneSystemFromRoot.PointsOfInterest[i];
                    // Content is regenerated on every refresh, not only during first setup.
                    poi.GeneratePOIContent();

                    if (i < premisesPOICount) {
                        poi.EventProcessed();
                        poi.FightOccured();
                    }

                    poi.lockedForTuto = true;
                }

                if (premisesPOICount > 0 && premisesPOICount < oneSystemFromRoot.PointsOfInterest.Count) {
                    oneSystemFromRoot.PointsOfInterest[premisesPOICount].lockedForTuto = false;
                }
            } else {
                // The undo runs only if setup ran, unhiding every system and unlocking the premise
                // system's POIs.
                if (StoryPremisesIsInitialized) {
                    foreach (var sys in this) {
                        sys.HiddenForTuto = false;
                    }
                    foreach (var poi in oneSystemFromRoot) {
                        poi.lockedForTuto = false;
                    }
                    StoryPremisesIsInitialized = false;
                }
            }
        }

        /// <summary>
        /// This method will build the base paths of the graph, the purpose is to guarantee
        /// full connectedness. The end result of this method will produce an array,
        /// length = path count
        /// elements of this array 'b' are themselves arrays, with a distinct length.
        /// we are then able to access "b[e][d]" where b is the base path and e is the index of a path
        /// and d the is index of a system on a given path.
        /// </summary>
        private void BuildBasePaths() {
            // Creates pathCount chains into basePaths and systems, then runs positioning and the
            // per-chain Populate steps, all of which read basePaths.
            basePaths = new NavigationSystem[parameters.pathCount][];

            // we need to generate a random array of path length with a number 'pathCount' of elements
            // also we should guarantee that average 'pathCount' * avgSystemByCount is matched
            var randomDistributor = RandomDistributor.Request(
                parameters.pathCount, 
                Mathf.FloorToInt(parameters.pathCount * parameters.AverageSystemCountByPath), 
                parameters.minAverageSystemCountByPath, 
                parameters.maxAverageSystemCountByPath, 
                Randomizer.IntValue
            );
            
            int[] pathLengthes = new int[parameters.pathCount];
            
            for (int i = 0; i < pathLengthes.Length; i++) {
                pathLengthes[i] = randomDistributor.GenerateInt();
            }

            randomDistributor.Release();

            //  move the longest path first, then the longest of the others last

            int minPathLengthIndex = 0;
            // Tracks the largest length, the first one winning ties, and swaps it into slot 0.
            int minPathLength = 0;
            for (int i = 0; i < pathLengthes.Length; i++) {
                if (pathLengthes[i] > minPathLength) {
                    minPathLengthIndex = i;
                    minPathLength = pathLengthes[i];
                }
            }
            if (minPathLengthIndex != 0) {
                var tempSwap = pathLengthes[minPathLengthIndex];
                pathLengthes[minPathLengthIndex] = pathLengthes[0];
                pathLengthes[0] = tempSwap;
            }
            
            // This scan starts at 1, so the chain just moved to slot 0 is excluded, and the
            // largest of the rest moves to the last slot. Example: [3, 5, 4, 2] becomes [5, 3, 4,
            // 2] after the first swap and [5, 3, 2, 4] after the second.
            int maxPathLengthIndex = 0;
            int maxPathLength = 0;
            for (int i = 1; i < pathLengthes.Length; i++) {
                if (pathLengthes[i] > maxPathLength) {
                    maxPathLengthIndex = i;
                    maxPathLength = pathLengthes[i];
                }
            }
            if (maxPathLengthIndex != 0) {
                var tempSwap = pathLengthes[maxPathLengthIndex];
                pathLengthes[maxPathLengthIndex] = pathLengthes[pathLengthes.Length - 1];
                pathLengthes[pathLengthes.Length - 1] = tempSwap;
            }

            // iSystem starts at 1 because slot 0 holds the root; chains fill consecutive slots in
            // order, the layout that CreateFromData relies on.
            var iSystem = 1;
            for (int i = 0; i < pathLengthes.Length; i++) {
                var pathLength = pathLengthes[i];
                basePaths[i] = new NavigationSystem[pathLength];
                
                //  init each path of systems
                var pathIndex = 0;
                NavigationSystem prev = RootSystem;
                for (int j = 0; j < pathLength; j++) {
                    var systemRand = randomizerForSystems.CreateChild(iSystem);
                    // Each system gets its own child randomizer keyed by its slot in systems, plus
                    // j + 1 and the chain index i.
                    NavigationSystem nSys = new NavigationSystem(this, systemRand, j + 1, i);
                    // Each system links back to its predecessor with true as the flag, starting
                    // from the root, and the chain's last system links to EndSystem the same way;
                    // cross links added later use false.
                    nSys.AddConnectedSystem(prev, true);
                    basePaths[i][pathIndex++] = nSys;
                    prev = nSys;
                    systems[iSystem++] = nSys;
                }
                prev.AddConnectedSystem(EndSystem, true);
            }

            ComputeSystemsPositions();
            PopulateExpeditions();
            PopulateShops();
            PopulatePoi();
            PopulateThreats();
        }

        /// <summary>
        /// compute the default position of target system
        /// </summary>
        /// <param name="_indices">target base path indices</param>
        /// <param name="_length">to use if we want to compute virtual systems base positions</param>
        private Vector3 ComputeSystemDefaultPosition(Vector2Int _indices, int _length = -1) {
            // get the length of the row we want to room in complete base path
            int length = _length == -1 ? basePaths[_indices.y].Length : _length;

            // get position
            Vector2 k = new Vector2(innerLimits.width / length, innerLimits.height / basePaths.Length);
            // Each chain is a row of height innerLimits.height / pathCount and each system a cell
            // of width innerLimits.width / length; w and h are fractional column and row. The
            // offset inside a cell runs from centerZoneOffset to centerZoneOffset +
            // centralSystemZoneAdjustment as the ratio grows: with adjustment 0.5 and length 4,
            // column 0 sits 0.25 of a cell in and column 2 at 2.5 cells, while adjustment 0 puts
            // every system at its cell centre.
            float w = (float)_indices.x / length;
            float h = (float)_indices.y / basePaths.Length;

            var centerZoneOffset = (1f - parameters.centralSystemZoneAdjustment) / 2f;
            var hOffsetByY = centerZoneOffset + parameters.centralSystemZoneAdjustment * h;
            var hOffsetByX = centerZoneOffset + parameters.centralSystemZoneAdjustment * w;

            return new Vector3(
                innerLimits.xMin + k.x * (_indices.x + hOffsetByX),
                innerLimits.yMin + k.y * (_indices.y + hOffsetByY),
                0
            );
        }

        /// <summary>
        /// Compute the centroid of a list of position indices
        /// </summary>
        private Vector2 ComputeCentroid(List<Vector2Int> _pointsIndices, int _lengthForVirtual) {
            // Plain mean of the listed positions; an empty list would divide by zero and give NaN,
            // which ComputeSystemPositionFromNeighbour avoids because its left and right lists
            // always hold one entry each.
            Vector2 centroid = Vector2.zero;
            foreach (var id in _pointsIndices) {
                centroid += GetPosition(id, _lengthForVirtual);
            }
            return centroid/_pointsIndices.Count;
        }

        /// <summary>
        /// Get Position of given index
        /// </summary>
        /// <param name="_indices">given index, the row of the virtual row can be -1</param>
        /// <param name="_lengthForVirtual">to use when ask for a virtual point, width to try before and after</param>
        private Vector2 GetPosition(Vector2Int _indices, int _lengthForVirtual) {
            // Indices one step outside the grid (row -1 or pathCount, column -1 or the row length)
            // have no system, so a default position is computed for them with _lengthForVirtual as
            // the row length, since basePaths has no row -1 or pathCount; other indices read the
            // system's current, possibly already adjusted, position.
            var pos = Vector2.zero;
            if (_indices.y == -1 || _indices.y == basePaths.Length || _indices.x == -1 || _indices.x == basePaths[_indices.y].Length) {
                pos = ComputeSystemDefaultPosition(_indices, _lengthForVirtual);
            } else {
                pos = basePaths[_indices.y][_indices.x].position;
            }
            return pos;
        }

        /// <summary>
        /// Pulls an inner system toward its neighbours: x becomes a randomly weighted mean of the
        /// left and right neighbour x, and y a randomly weighted mean of the nearest top and
        /// nearest bottom neighbour y, each weight drawn between 1 and maxAttractionFactor.
        /// Example: left x 10 and right x 20 with weights 1 and 3 give x = (10 + 60) / 4 = 17.5.
        /// </summary>
        private Vector3 ComputeSystemPositionFromNeighbour(Vector2Int _indices, List<Vector2Int> _topNeighbors, List<Vector2Int> _rightNeighbors, List<Vector2Int> _bottomNeighbors, List<Vector2Int> _leftNeighbors) {
            var sum = 0f;
            var randomness = 0f;
            int lengthOfLine = basePaths[_indices.y].Length;

            var currentPos = (Vector2)basePaths[_indices.y][_indices.x].position;
            Vector2 avg = Vector2.zero;

            #region Horizontal Computing
            // compute horizontal positions

            // right side
            randomness = randomizerForPosition.Range(1f, parameters.maxAttractionFactor);
            sum += randomness;
            avg += randomness * ComputeCentroid(_rightNeighbors, basePaths[_indices.y].Length);
            // left side
            randomness = randomizerForPosition.Range(1f, parameters.maxAttractionFactor);
            sum += randomness;
            avg += randomness * ComputeCentroid(_leftNeighbors, basePaths[_indices.y].Length);
            
            avg /= sum;
            // x is updated before the vertical search, so the nearest top and bottom neighbours
            // are measured from the new x.
            currentPos.x = avg.x;
            #endregion

            #region Vertical Computing
            // Compute vertical positions
            var vminDist = Mathf.Infinity;
            // With no top neighbour vmin stays at the current position, so that side pulls y
            // toward itself; the bottom side below works the same way.
            var vmin = currentPos;
            // top side
            foreach (var v in _topNeighbors) {
                var vPos = GetPosition(v, lengthOfLine);
                var dist = Vector2.Distance(currentPos, vPos);
                if (dist < vminDist) {
                    vminDist = dist;
                    vmin = vPos;
                }
            }

            // bottom side
            var hminDist = Mathf.Infinity;
            var hmin = currentPos;
            foreach (var h in _bottomNeighbors) {
                var hPos = GetPosition(h, lengthOfLine);
                var dist = Vector2.Distance(currentPos, hPos);
                if (dist < hminDist) {
                    hminDist = dist;
                    hmin = hPos;
                }
            }

            Vector2 verticalAvg = Vector2.zero;
            sum = 0;
            // top random
            randomness = randomizerForPosition.Range(1f, parameters.maxAttractionFactor);
            sum += randomness;
            verticalAvg += randomness * vmin;
            // bottom random
            randomness = randomizerForPosition.Range(1f, parameters.maxAttractionFactor);
            sum += randomness;
            verticalAvg += randomness * hmin;

            verticalAvg /= sum;
            // Only the y of the vertical mean is kept, just as only the x of the horizontal mean
            // was.
            currentPos.y = verticalAvg.y;

            #endregion

            return currentPos;
        }

        /// <summary>
        /// Compute system position an system on top of the row on a conical left/right mapping
        /// we use the full size of the innerLimit because the central system will be much longer than the other on the column
        /// </summary>
        private Vector3 ComputeSystemExtremityPosition(Vector2Int _indices) {
            // Places a chain's first or last system: x is pinned EXTREMITY_HORIZONTAL_LIBERTY *
            // diffFromLine inside the inner limits, then the point is pulled toward the root
            // (first) or the end (last) by a random 0 to 20%. With 4 chains, rows 0, 1, 2 and 3
            // give diffFromLine 0, 0.5, 1 and 0.5. A one-system chain takes the first branch.
            Vector2 pos = ComputeSystemDefaultPosition(_indices);
            Vector2 mul = Vector2.zero;
            var diffFromLine = 1 - Mathf.Abs((((float)_indices.y / basePaths.Length)) - .5f) / 0.5f;
            if (_indices.x == 0) {
                pos.x = innerLimits.xMin + EXTREMITY_HORIZONTAL_LIBERTY * diffFromLine;
                mul = systems[0].position;
            } else if (_indices.x == basePaths[_indices.y].Length - 1) {
                pos.x = innerLimits.xMax - EXTREMITY_HORIZONTAL_LIBERTY * diffFromLine;
                mul = systems[systems.Length - 1].position;
            }

            var difftoCenter = pos - mul;
            difftoCenter *= randomizerForPosition.Range(0.8f, 1f);

            return mul + difftoCenter;
        }

        /// <summary>
        /// The lists are cleared first so callers can reuse pooled lists. Left and right are always
        /// x - 1 and x + 1, even past the row ends. Top and bottom come from mapping the span (x -
        /// 1) / length to (x + 1) / length, clamped to 0..1, onto the adjacent row; with
        /// _includeVirtual, a missing row above or below yields one virtual index in row -1 or
        /// pathCount.
        /// </summary>
        private void fillWithNeighbours(Vector2Int _indices, List<Vector2Int> _topNeighborsToFill, List<Vector2Int> _rightNeighborsToFill, List<Vector2Int> _bottomNeighborsToFill, List<Vector2Int> _leftNeighborsToFill, bool _includeVirtual = false) {
            _topNeighborsToFill.Clear();
            _rightNeighborsToFill.Clear();
            _leftNeighborsToFill.Clear();
            _bottomNeighborsToFill.Clear();

            //  init lengthes
            var lengthOfLine = basePaths[_indices.y].Length;
            var lengthOfUpLine = _indices.y > 0 ? basePaths[_indices.y - 1].Length : 0;
            var lengthOfDownLine = _indices.y < basePaths.Length - 1 ? basePaths[_indices.y + 1].Length : 0;
            
            // right and left sides
            _leftNeighborsToFill.Add(new Vector2Int(_indices.x - 1, _indices.y));
            _rightNeighborsToFill.Add(new Vector2Int(_indices.x + 1, _indices.y));

            // up and down sides
            var startRatioX = Mathf.Max(0f, ((float)(_indices.x - 1)) / lengthOfLine);
            var endRatioX = Mathf.Min(1f, ((float)(_indices.x + 1)) / lengthOfLine);

            if (lengthOfUpLine > 0) {
                // Example: length 4, x 1 and a row above of length 6 give start 0 and end 3,
                // adding columns 0 to 3; when the span reaches 1, end equals the row length and
                // the check inside the loop adds nothing.
                var start = startRatioX * lengthOfUpLine;
                var end = endRatioX * lengthOfUpLine;
                for (var i = start; i <= end; i++) {
                    if (end < lengthOfUpLine) {
                        _topNeighborsToFill.Add(new Vector2Int(Mathf.FloorToInt(i), _indices.y - 1));
                    }
                }
            } else if (_includeVirtual) {
                _topNeighborsToFill.Add(new Vector2Int(_indices.x, -1));
            }

            if (lengthOfDownLine > 0) {
                // This loop stops before end: the same example with a row below of length 6 adds
                // columns 0 to 2.
                var start = startRatioX * lengthOfDownLine;
                var end = endRatioX * lengthOfDownLine;
                for (var i = start; i < end; i++) {
                    _bottomNeighborsToFill.Add(new Vector2Int(Mathf.FloorToInt(i), _indices.y + 1));
                }
            } else {
                if (_includeVirtual) {
                    _bottomNeighborsToFill.Add(new Vector2Int(_indices.x, basePaths.Length));
                }
            }
        }

        /// <summary>
        /// We want to build positions of systems considering neighbours
        /// </summary>
        private void ComputeSystemsPositions() {
            // Two passes: chain ends get their extremity position and inner systems their grid
            // default, with inner indices queued; then queued systems are taken in random order
            // and each is moved toward its neighbours' current positions, so systems adjusted
            // earlier shape later ones. Chain ends are never adjusted.
            List<Vector2Int> indicesToAdjust = PoolList<Vector2Int>.Reserve();
            List<Vector2Int> topNeighbors = PoolList<Vector2Int>.Reserve();
            List<Vector2Int> rightNeighbors = PoolList<Vector2Int>.Reserve();
            List<Vector2Int> bottomNeighbors = PoolList<Vector2Int>.Reserve();
            List<Vector2Int> leftNeighbors = PoolList<Vector2Int>.Reserve();


            for (int r = 0; r < basePaths.Length; r++) {
                for (int c = 0; c < basePaths[r].Length; c++) {
                    var id = new Vector2Int(c, r);
                    if (c == 0 || c == basePaths[r].Length - 1) {
                        basePaths[r][c].position = ComputeSystemExtremityPosition(id);
                    } else {
                        basePaths[r][c].position = ComputeSystemDefaultPosition(id);
                        indicesToAdjust.Add(id);
                    }
                }
            }

            while (indicesToAdjust.Count > 0) {
                var idx = randomizerForPosition.Range(0, indicesToAdjust.Count - 1);
                var indices = indicesToAdjust[idx];
                indicesToAdjust.RemoveAt(idx);
                
                fillWithNeighbours(indices, topNeighbors, rightNeighbors, bottomNeighbors, leftNeighbors, true);
                var newPos = ComputeSystemPositionFromNeighbour(indices, topNeighbors, rightNeighbors, bottomNeighbors, leftNeighbors);
                // z gets a random offset in -1..1; the distance and intersection checks work on
                // Vector2 and drop it.
                basePaths[indices.y][indices.x].position = new Vector3(newPos.x, newPos.y, randomizerForPosition.Range(-1f, 1f));
            }
            PoolList<Vector2Int>.Free(topNeighbors);
            PoolList<Vector2Int>.Free(rightNeighbors);
            PoolList<Vector2Int>.Free(bottomNeighbors);
            PoolList<Vector2Int>.Free(leftNeighbors);
            PoolList<Vector2Int>.Free(indicesToAdjust);
        }

        /// <summary>
        /// For each chain, a distributor seeded from the main randomizer spreads
        /// averageExpeditionCountByPath over the chain's systems, 0 to maxExpeditionCountBySystem
        /// each, and each system gets that many expedition POIs.
        /// </summary>
        private void PopulateExpeditions() {
            // Randomize expedition access
            foreach (var path in basePaths) {
                var pathRndSeed = Randomizer.IntValue;
                var rd = RandomDistributor.Request(path.Length, parameters.averageExpeditionCountByPath, 0, parameters.maxExpeditionCountBySystem, pathRndSeed);
                for (int j = 0; j < path.Length; j++) {
                    var questCountInSystem = rd.GenerateInt();
                    for (int i = 0; i < questCountInSystem; i++) {
                        path[j].AddExpeditionPOI();
                    }
                }

                rd.Release();
            }
        }

        /// <summary>
        /// Same scheme as expeditions, using the shop average and per-system maximum.
        /// </summary>
        private void PopulateShops() {
            // Randomize shop access
            foreach (var path in basePaths) {
                var pathRndSeed = Randomizer.IntValue;
                var rd = RandomDistributor.Request(path.Length, parameters.averageShopCountByPath, 0, parameters.maxShopCountBySystem, pathRndSeed);
                for (int j = 0; j < path.Length; j++) {
                    var shopCountInSystem = rd.GenerateInt();
                    for (int i = 0; i < shopCountInSystem; i++) {
                        path[j].AddShopPOI();
                    }
                }

                rd.Release();
            }
        }

        /// <summary>
        /// Targets averagePOICountBySystem times chain length, rounded, with 1 to
        /// maxPOICountBySystem per system; 2.5 over 4 systems gives 10.
        /// </summary>
        private void PopulatePoi() {
            // Randomize poi number
            foreach (var path in basePaths) {
                var poiCount = Mathf.RoundToInt(parameters.averagePOICountBySystem * path.Length);
                var pathRndSeed = Randomizer.IntValue;
                var rd = RandomDistributor.Request(path.Length, poiCount, 1, parameters.maxPOICountBySystem, pathRndSeed);
                for (int j = 0; j < path.Length; j++) {
                    path[j].SetPoiCount(rd.GenerateInt());
                }

                rd.Release();
            }
        }

        /// <summary>
        /// One 0 or 1 draw per POI of the chain, with overallThreatPresenceProbability of the chain
        /// total as target (0.3 of 10 POIs gives 3), and each Normal system's draws summed into
        /// threatCountAtCreation. A chain with no POIs is skipped, and the end system always gets 1
        /// after the loop.
        /// </summary>
        private void PopulateThreats() {
            // Randomize threat placement
            foreach (var path in basePaths) {
                var totalPoiCount = 0;
                foreach (var sys in path) {
                    totalPoiCount += sys.POICount;
                }

                if (totalPoiCount > 0) {
                    var threatCount = Mathf.RoundToInt(parameters.overallThreatPresenceProbability * totalPoiCount);
                    var pathRndSeed = Randomizer.IntValue;
                    var rd = RandomDistributor.Request(totalPoiCount, threatCount, 0, 1, pathRndSeed);

                    // compute threat count for each system
                    foreach (var sys in path) {
                        // For a system that is not Normal, no draws are taken and its count is
                        // left as it was.
                        if (sys.Type == SystemType.Normal) {
                            int systemThreatCount = 0;
                            for (int j = 0; j < sys.POICount; j++) {
                                systemThreatCount += rd.GenerateInt();
                            }

                            sys.threatCountAtCreation = systemThreatCount;
                        }
                    }
                }
            }

            this.EndSystem.threatCountAtCreation = 1;
        }

        /// <summary>
        /// A non-positive minimumDistanceBetweenSystems disables the check; null slots are skipped,
        /// so it works while systems is partly filled, and _exclude leaves one system out of the
        /// comparison.
        /// </summary>
        private bool IsPositionValid(Vector2 _position, NavigationSystem _exclude = null) {
            if (parameters.minimumDistanceBetweenSystems > 0) {
                foreach (var system in systems) {
                    if (_exclude == null || system != _exclude) {
                        if (system != null && Vector2.Distance(system.position, _position) < parameters.minimumDistanceBetweenSystems) {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Adds random cross links from each chain system to systems of the chain above. The first
        /// pass counts candidates and the second visits them in the same order with one 0 or 1 draw
        /// each and total * connectedness as target, e.g. 20 candidates at 0.4 aim for 8 links.
        /// Pairs where both systems are first in their chains are skipped in both passes so the
        /// counts match.
        /// </summary>
        private void ApplyConnectedness() {
            // apply connectedness between systems
            List<Vector2Int> topNeighbors = PoolList<Vector2Int>.Reserve();
            List<Vector2Int> rightNeighbors = PoolList<Vector2Int>.Reserve();
            List<Vector2Int> bottomNeighbors = PoolList<Vector2Int>.Reserve();
            List<Vector2Int> leftNeighbors = PoolList<Vector2Int>.Reserve();

            var total = 0;

            // compute nb pool total
            for (int i = 0; i < basePaths.Length; i++) {
                for (int j = 0; j < basePaths[i].Length; j++) {
                    fillWithNeighbours(new Vector2Int(j, i), topNeighbors, rightNeighbors, bottomNeighbors, leftNeighbors);
                    foreach (var v in topNeighbors) {
                        if (j == 0 && v.x == 0) {
                            continue;
                        }
                        total++;
                    }
                }
            }

            var randomDistributor = RandomDistributor.Request(total, total * parameters.connectedness, 0, 1, Randomizer.IntValue);

            // defined random surfers
            var pathsAreConnected = false;
            for (int i = 0; i < basePaths.Length; i++) {
                for (int j = 0; j < basePaths[i].Length; j++) {
                    var sys = basePaths[i][j];
                    fillWithNeighbours(new Vector2Int(j, i), topNeighbors, rightNeighbors, bottomNeighbors, leftNeighbors);
                    foreach (var v in topNeighbors) {
                        if (j == 0 && v.x == 0) {
                            continue;
                        }

                        if (randomDistributor.GenerateBool()) {
                            // Records whether any added link goes straight up, joining the same
                            // column of two chains.
                            pathsAreConnected = pathsAreConnected || v.x == j;
                            Assert.IsTrue(v.y < basePaths.Length, "path index too high: " + v.y);
                            Assert.IsTrue(v.x < basePaths[v.y].Length, "path system index too high: " + v.x);
                            var vSys = basePaths[v.y][v.x];
                            sys.AddConnectedSystem(vSys, false);
                        }
                    }
                }
            }
            
            // If no straight vertical edge was created, force adjacency between basePaths[1][2] and basePaths[2][2]
            if (!pathsAreConnected) {
                // Without such a link, basePaths[1][2] is joined to basePaths[2][2] with true as
                // the flag, which requires at least three chains and at least three systems in
                // chains 1 and 2.
                var from = basePaths[1][2];
                var to = basePaths[2][2];
                from.AddConnectedSystem(to, true);
            }

            PoolList<Vector2Int>.Free(topNeighbors);
            PoolList<Vector2Int>.Free(rightNeighbors);
            PoolList<Vector2Int>.Free(bottomNeighbors);
            PoolList<Vector2Int>.Free(leftNeighbors);
        }
        
        /// <summary>
        /// Picks up to holeCount chains, capped at pathCount, and on each a stretch of consecutive
        /// systems whose breakable links are removed, recording each stretch in generatedHoles.
        /// Example: 4 chains and holeCount 2 give a per-chain cap of ceil(0.5) = 1, and a chain of
        /// 5 systems gives holeMaxLength RoundToInt(3) = 3.
        /// </summary>
        private void GenerateHoles() {
            var actualHoleCount = Mathf.Min(parameters.pathCount, parameters.holeCount);
            generatedHoles = new HoleDescriptor[actualHoleCount];
            var holeIndex = 0;

            // Links are collected during the loops and removed after them, so ConnectedSystems is
            // not changed while it is enumerated.
            List<Pair<NavigationSystem, NavigationSystem>> linkToRemove = new List<Pair<NavigationSystem, NavigationSystem>>();
            if (parameters.holeCount > 0) {
                // compute number of path to use
                float holeCountPerPath = (float)actualHoleCount / (float)parameters.pathCount;
                holeCountPerPath = Mathf.CeilToInt(holeCountPerPath);
                var rd = RandomDistributor.Request(parameters.pathCount, actualHoleCount, 0, holeCountPerPath, Randomizer.IntValue);

                for (int i = 0; i < basePaths.Length; i++) {
                    var n = rd.GenerateInt();
                    if (n > 0) {
                        var numberOfSystemsInPath = basePaths[i].Length;
                        
                        // compute the length of the hole
                        var holeMaxLength = Mathf.RoundToInt(0.5f * (numberOfSystemsInPath + 1));
                        var holeLength = Randomizer.Range(1, holeMaxLength);
                        var holeFromIndex = Randomizer.Range(0, numberOfSystemsInPath - holeLength);

                        // foreach system in hole start point computes a new connexion
                        for (int j = holeFromIndex; j < holeFromIndex + holeLength; j++) {
                            var fromSystem = basePaths[i][j];

                            // Disconnect Base Path systems only
                            foreach (var connectedSystem in fromSystem.ConnectedSystems) {
                                // Links that IsLinkUnbreakable reports are kept; only the other
                                // links of the stretch's systems are queued.
                                if(!fromSystem.IsLinkUnbreakable(connectedSystem)){
                                    linkToRemove.Add(new Pair<NavigationSystem, NavigationSystem>(fromSystem, connectedSystem));
                                }
                            }
                        }

                        HoleDescriptor holeDescriptor = new HoleDescriptor(i, holeFromIndex, holeLength);
                        generatedHoles[holeIndex++] = holeDescriptor;
                    }
                }

                rd.Release();
            }

            foreach (var rem in linkToRemove) {
                rem.first.DisconnectFrom(rem.second);
            }
        }

        /// <summary>
        /// Queues every link that is not unbreakable and is longer than
        /// maximumDistanceBetweenSystems, then removes them after the scan.
        /// </summary>
        private void RemoveLongDistanceLinks() {
            linksToRemove.Clear();
            // Compute long distance links to remove
            foreach (var system in systems) {
                foreach (var neighbour in system.ConnectedSystems) {
                    if(!system.IsLinkUnbreakable(neighbour) && Vector2.Distance(system.position, neighbour.position) > parameters.maximumDistanceBetweenSystems) {
                        linksToRemove.Add(new Pair<NavigationSystem, NavigationSystem>(system, neighbour));
                    }
                }
            }

            // detach all long distance links
            foreach (var rem in linksToRemove) {
                rem.first.DisconnectFrom(rem.second);
            }
            linksToRemove.Clear();
        }


        /// <summary>
        /// Compares every link with every other link that shares no endpoint with it. An
        /// unbreakable link against a breakable one removes the breakable one; two breakable links
        /// remove the longer, or the second on equal length; two unbreakable links both stay. Every
        /// choice uses the links present at the start, since removal waits until the scan ends, so
        /// one link can be queued by several crossings.
        /// </summary>
        private void RemoveIntersections() {
            linksToRemove.Clear();
            //  lets remove all intersections from the graph
            foreach (var system in systems) {
                foreach (var neighbour in system.ConnectedSystems) {
                    var listedSystemLinkUnbreakable = system.IsLinkUnbreakable(neighbour);
                    foreach (var system2 in systems) {
                        if (system != system2 && neighbour != system2) {
                            foreach (var neighbour2 in system2.ConnectedSystems) {
                                if(system != neighbour2 && neighbour != neighbour2 && Geometry.FasterLineSegmentIntersection(system.position, neighbour.position, system2.position, neighbour2.position)) {
                                    var list2SystemLinkUnbreakable = system2.IsLinkUnbreakable(neighbour2);
                                    bool canceling = listedSystemLinkUnbreakable && list2SystemLinkUnbreakable;
                                    if (!canceling) {
                                        if (listedSystemLinkUnbreakable) {
                                            // metal Vs wood fight - wood looses
                                            linksToRemove.Add(new Pair<NavigationSystem, NavigationSystem>(system2, neighbour2));
                                        } else if(list2SystemLinkUnbreakable){
                                            // metal Vs wood fight - wood looses
                                            linksToRemove.Add(new Pair<NavigationSystem, NavigationSystem>(system, neighbour));
                                        } else {
                                            // wood Vx wood fight - longest stick looses
                                            var distSqr1 = (system.position - neighbour.position).sqrMagnitude;
                                            var distSqr2 = (system2.position- neighbour2.position).sqrMagnitude;
                                            if (distSqr1 > distSqr2) {
                                                linksToRemove.Add(new Pair<NavigationSystem, NavigationSystem>(system, neighbour));
                                            } else {
                                                linksToRemove.Add(new Pair<NavigationSystem, NavigationSystem>(system2, neighbour2));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // detach intersections
            foreach (var rem in linksToRemove) {
                rem.first.DisconnectFrom(rem.second);
            }

            linksToRemove.Clear();
        }

        /// <summary>
        /// Tests every pair of systems with RouteExists and a pooled hint list sized to the system
        /// count, returning false at the first unreachable pair; cost grows with the square of the
        /// system count.
        /// </summary>
        public bool IsConnected() {
            // Is every system reachable from every other one
            for (int i = 0; i < systems.Length - 1; i++) {
                for (int j = i + 1; j < systems.Length; j++) {
                    var hints = NavigationSystemListPool.Request(systems.Length);
                    var connected = systems[i].RouteExists(systems[j], hints);
                    NavigationSystemListPool.Release(hints);
                    if (!connected) {
                        return false;
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// From scientific point of view the confort is a value of 1/distance
        /// we better use the distance, but we need to update the whole graph when player change system
        /// Or perhaps reimplement a falloff with the distance function from the system itself.
        /// well let's separate confort system from the graph for now, in case of an integration in player state
        /// we can update it then.
        /// </summary>
        public void UpdateSystemsDistanceFromUser() {
            // Walks the current run's sector graph, not necessarily this instance. For each
            // system, the path to the player's system is filled and its item count minus one
            // becomes DistanceFromPlayer, so an empty path would give -1. A system on another
            // graph only trips the assertion.
            if (GameState.HasPlayerState && GameState.PlayerState.CurrentSystemIsInitialized) {
                foreach (var g in GameState.CurrentRunState.CurrentSectorNavigationModel.Graph) {
                    if (g.graph == GameState.PlayerState.CurrentSystem.graph) {
                        var hints = PoolList<IPathItem>.Reserve();
                        Pathfinder.FillWithPath(hints, g, GameState.PlayerState.CurrentSystem, int.MaxValue);
                        g.DistanceFromPlayer = hints.Count - 1;
                        PoolList<IPathItem>.Free(hints);
                    } else {
                        Assert.IsTrue(false, "Graph and player current system are not on the same graph !");
                    }
                }
            }
        }

        /// <summary>
        /// Every pair is compared, root and end included; false at the first pair closer than
        /// minimumDistanceBetweenSystems.
        /// </summary>
        public bool CheckMinimalDistance() {
            for (int i = 0; i < this.systems.Length - 1; i++) {
                NavigationSystem thisSystem = systems[i];
                for (int j = i + 1; j < systems.Length; j++) {
                    NavigationSystem nextSystem = systems[j];
                    if (Vector2.Distance(thisSystem.position, nextSystem.position) < parameters.minimumDistanceBetweenSystems) {
                        return false;
                    }
                }
            }
            return true;
        }

        public bool CheckMaximalDistance() {
            // The outer loop stops before the last system, so EndSystem's links are checked only
            // from their other end; unbreakable links may be any length.
            for (int i = 0; i < this.systems.Length - 1; i++) {
                NavigationSystem selectedSystem = systems[i];
                foreach (var neighbor in selectedSystem.ConnectedSystems) {
                    if(!selectedSystem.IsLinkUnbreakable(neighbor) && Vector2.Distance(selectedSystem.position, neighbor.position) > parameters.maximumDistanceBetweenSystems) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Counts root neighbours from which ComputeRouteToEnd reaches EndSystem along unbreakable
        /// links.
        /// </summary>
        public int CountStrictlyDifferentRoutes() {
            int count = 0;
            foreach(var entrySystem in this.RootSystem.ConnectedSystems) {
                if (ComputeRouteToEnd(entrySystem, this.RootSystem)) {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Follows only unbreakable links and returns true as soon as one leads to EndSystem;
        /// otherwise it descends into the first unbreakable child other than _from and returns that
        /// branch's result without trying later children.
        /// </summary>
        private bool ComputeRouteToEnd(NavigationSystem _system, NavigationSystem _from) {
            foreach(var child in _system.ConnectedSystems) {
                if (_system.IsLinkUnbreakable(child)) {
                    if (child == this.EndSystem) {
                        return true;
                    } else if (child != _from) {
                        // System should not be visited twice
                        return ComputeRouteToEnd(child, _system);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan as RemoveIntersections, but unbreakable links count too; returns true at the
        /// first crossing.
        /// </summary>
        public bool HasIntersections() {
            foreach (var system in systems) {
                foreach (var neighbour in system.ConnectedSystems) {
                    foreach (var system2 in systems) {
                        if (system != system2 && neighbour != system2) {
                            foreach (var neighbour2 in system2.ConnectedSystems) {
                                if(system != neighbour2 && neighbour != neighbour2 && Geometry.FasterLineSegmentIntersection(system.position, neighbour.position, system2.position, neighbour2.position)) {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts planets in every system, root and end included, divided by pathCount and rounded,
        /// e.g. 7 planets over 3 chains give 2.
        /// </summary>
        public int AveragePlanetCountByPath {
            get {
                var nbPlanet = 0;
                foreach (var system in systems) {
                    foreach (var poi in system) {
                        if (poi.Category == POICategory.Planet) {
                            nbPlanet++;
                        }
                    }
                }
                return Mathf.RoundToInt((float)nbPlanet / parameters.pathCount);
            }
        }

        /// <summary>
        /// Same count as AveragePlanetCountByPath, for stations.
        /// </summary>
        public int AverageStationCountByPath {
            get {
                var nbStation = 0;
                foreach (var system in systems) {
                    foreach (var poi in system) {
                        if (poi.Category == POICategory.Station) {
                            nbStation++;
                        }
                    }
                }
                return Mathf.RoundToInt((float)nbStation / parameters.pathCount);
            }
        }

        /// <summary>
        /// Only chain systems are counted, leaving root and end out; with no POIs at all the float
        /// division 0 / 0 gives NaN.
        /// </summary>
        public float ThreatPresenceRatio {
            get {
                var total = 0;
                var totalThreatful = 0;
                foreach (var path in this.basePaths) {
                    foreach (var system in path) {
                        total += system.POICount;
                        totalThreatful += system.ThreatCount;
                    }
                }
                return ((float)totalThreatful) / ((float)total);
            }
        }

        /// <summary>
        /// Both enumerators walk systems in array order: root, chains in order, then end.
        /// </summary>
        IEnumerator<NavigationSystem> IEnumerable<NavigationSystem>.GetEnumerator() {
            return ((IEnumerable<NavigationSystem>)systems).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return systems.GetEnumerator();
        }

        /// <summary>
        /// Mathf.InverseLerp clamps, so positions outside 0..size map to 0 or 1, and z is dropped.
        /// </summary>
        private Vector2 NormalizeSystemPosition(NavigationSystem _system) {
            var pos = (Vector2)_system.position;

            return new Vector2(Mathf.InverseLerp(0, size.x, pos.x), Mathf.InverseLerp(0, size.y, pos.y));
        }

        /// <summary>
        /// Reverses NormalizeSystemPosition for positions that were inside size.
        /// </summary>
        public Vector2 UnnormalizeSystemPosition(Vector2 _normalizedPosition) {
            return Vector2.Scale(_normalizedPosition, size);
        }

        /// <summary>
        /// Systems are saved in array order with normalized positions, and each link as a pair of
        /// indices.
        /// </summary>
        public SerializableNavigationGraph ToSerializableData() {
            SerializableNavigationGraph serializedGraph = new SerializableNavigationGraph();

            serializedGraph.systems = new SerializableNavigationSystem[systems.Length];
            for (int i = 0; i < systems.Length; i++) {
                var system = systems[i];
                var normalized = NormalizeSystemPosition(system);
                serializedGraph.systems[i] = system.ToSerializableData(normalized);
            }

            var links = new List<SerializableNavigationGraph.SystemConnection>();
            // Array.IndexOf here could be optimzed, but as it is only happening at save time, it's not a real performance impact 
            foreach (var s in systems) {
                var si = Array.IndexOf(systems, s);
                foreach (var n in s.ConnectedSystems) {
                    var ni = Array.IndexOf(systems, n);
                    // only add it for 1 direction
                    if (ni > si) {
                        SerializableNavigationGraph.SystemConnection link = new SerializableNavigationGraph.SystemConnection() { fromSystem = si, toSystem = ni };
                        links.Add(link);
                    }
                }
            }
            serializedGraph.systemConnections = links.ToArray();
            serializedGraph.randomizer = this.Randomizer.ToSerializableData(setCallCountToSelfValue: false);

            return serializedGraph;
        }

        /// <summary>
        /// Rebuilds systems in saved order. Each chain system's chain index and 1-based place are
        /// recovered from normalized x alone: a larger x than the previous system continues the
        /// chain, otherwise a new chain starts. The end system gets the longest chain length plus
        /// one, matching the exit's slot in generation.
        /// </summary>
        public static NavigationGraph CreateFromData(SerializableNavigationGraph _serializedGraph, Vector2 _size) {
            NavigationGraph graph = new NavigationGraph(_size);

            graph.systems = new NavigationSystem[_serializedGraph.systems.Length];
            int currentPathLength = 0;
            int currentWidth = 0;
            int maxWidthCount = 0;
            var prevPos = SerializableNavigationSystem.Position.zero;
            for (int i = 0; i < graph.systems.Length; i++) {
                var serializedSystem = _serializedGraph.systems[i];
                if (i == 0) {
                    currentWidth = 0;
                    currentPathLength = 0;
                } else if (i == graph.systems.Length - 1) {
                    // end system
                    currentWidth = 0;
                    currentPathLength = maxWidthCount + 1;
                } else {
                    // Example: root x 0.05, then 0.2, 0.4, 0.6, then 0.25: the first three get
                    // places 1, 2, 3 in chain 0 and the fourth starts chain 1 at place 1; if the
                    // first chain system's x were not above the root's, numbering would start at
                    // chain 1.
                    if (serializedSystem.normalizedPosition.x > prevPos.x) {
                        currentPathLength++;
                        maxWidthCount = Mathf.Max(maxWidthCount, currentPathLength);
                    } else {
                        currentWidth++;
                        currentPathLength = 1;
                    }
                }

                var system = NavigationSystem.CreateFromData(graph, serializedSystem, currentPathLength, currentWidth);
                graph.systems[i] = system;

                prevPos = serializedSystem.normalizedPosition;
            }

            foreach (var l in _serializedGraph.systemConnections) {
                var from = graph.systems[l.fromSystem];
                var to = graph.systems[l.toSystem];

                // Every saved link is re-added with false, the flag ApplyConnectedness uses for
                // cross links.
                from.AddConnectedSystem(to, false);
            }

            // Set after systems exist; Seed and Randomizer then read this restored randomizer.
            graph.Randomizer = _serializedGraph.randomizer.ToSeededRandomizer();

            return graph;
        }
    }
}
