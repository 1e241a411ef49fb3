/*
 * Models one star system as a node of the navigation map. It holds an ordered list of points of
 * interest whose first entry is the sun, two-way links to other systems, an alert level kept
 * through the ModelState base, and a visibility level. Systems start partially generated and only
 * build their full POI content the first time their visibility becomes anything other than Hidden.
 * Alert changes are two-step: spreading or lowering writes a pending level into
 * nextTurnAlertLevel, and CommitAlertLevel applies it. ToSerializableData and CreateFromData save
 * and restore the state without re-running the constructor's random generation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using CryingSuns.Tools;
using CryingSuns.Serialization.Navigation;
using System;
using CryingSuns.Tools.Internationalization;
using UnityEngine.Assertions;

namespace CryingSuns.Navigation
{
    /// <summary>
    /// Also works as a path-finding node through IPathItem, and enumerating it yields its points of
    /// interest in list order.
    /// </summary>
    public class NavigationSystem : ModelState<NavigationAlertLevel> , IEnumerable<POI>, IPathItem
    {
        /// <summary>
        /// Plain delegate fields rather than events; every raise site checks for null and passes
        /// this system.
        /// </summary>
        public UnityEngine.Events.UnityAction<NavigationSystem> OnHiddenForTutoChanged;
        public UnityEngine.Events.UnityAction<NavigationSystem> OnVisibilityChanged;
        public UnityEngine.Events.UnityAction<NavigationSystem> OnThreatCountChanged;
        public UnityEngine.Events.UnityAction<NavigationSystem> OnHasExpeditionChanged;
        public UnityEngine.Events.UnityAction<NavigationSystem> OnTurnChanged;
        public UnityEngine.Events.UnityAction<NavigationSystem> OnDistFromPlayerChanged;

        public NavigationGraph graph;
        public Vector3 position;
        public Space.SystemAmbianceDefinition systemAmbiance;
        /// <summary>
        /// While the system is partially generated this is the threat count reported to the UI, and
        /// it is handed to the random distributor when threats are spread over the POIs.
        /// </summary>
        public int threatCountAtCreation;
        private bool hiddenForTuto;
        /// <summary>
        /// Incremented once per SpreadAlertLevel and reset to 0 whenever a committed alert level
        /// actually changes; TurnsBeforeSpreading subtracts it from the configured delay.
        /// </summary>
        private int elapsedTurnSinceAlertChange;
        public GenerationStatus generationStatus;
        /// <summary>
        /// Pending alert level for the next commit; null means nothing is pending, and
        /// NextTurnAlertLevel then falls back to the current level.
        /// </summary>
        private NavigationAlertLevel? nextTurnAlertLevel;

        /// <summary>
        /// Offset for the indices of child randomizers given to added POIs, past the children 1, 2
        /// and 3 taken in the constructor. For example, with only the sun present (count 1) the
        /// next POI gets child 4.
        /// </summary>
        private const int NUMBER_OF_GENERATION_AFTER_CONSTRUCTOR = 3;

        /// <summary>
        /// Lags behind Visibility until VisibilityAcknowledged copies it over; the Visible* getters
        /// read this value, so a visibility increase does not show in them before acknowledgement.
        /// </summary>
        public SystemVisibilityType LastVisibilitySeen { get; private set; }
        private SystemVisibilityType visibility;
        public SystemVisibilityType Visibility
        {
            get
            {
                return visibility;
            }
            set
            {
                // Only a real change does anything. Any non-Hidden value triggers full content
                // generation, which runs at most once. Generation happens before
                // OnVisibilityChanged, so listeners already see the generated POIs.
                if (visibility != value)
                {
                    visibility = value;
                    if (visibility != SystemVisibilityType.Hidden)
                    {
                        this.FullyGenerateContent();
                    }

                    if (this.OnVisibilityChanged != null)
                    {
                        this.OnVisibilityChanged(this);
                    }
                }
            }
        }

        public bool HasVisibleQuest
        {
            get { return this.QuestId != null; }
        }

        public string QuestId
        {
            get
            {
                // Returns the event id of the first POI carrying a quest. The scan ignores
                // visibility, so HasVisibleQuest is true whenever any POI has a quest.
                foreach (POI poi in this.pointsOfInterest)
                {
                    if (poi.IncludeQuest)
                    {
                        Assert.IsTrue(!string.IsNullOrEmpty(poi.EventId), "Quest event id should never be null if the poi includes a quest on : " + poi.name);
                        return poi.EventId;
                    }
                }

                return null;
            }                
        }

        public bool HasVisibleExpedition
        {
            // Expedition, shop, threat count and POI count are all masked the same way: they are
            // hidden when the acknowledged visibility is Hidden, when the system is not Normal, or
            // when it is Hostile.
            get { return this.LastVisibilitySeen != SystemVisibilityType.Hidden && this.Type == SystemType.Normal && this.AlertLevel != NavigationAlertLevel.Hostile ? this.HasExpedition : false; }
        }
        public bool HasVisibleShop
        {
            get { return this.LastVisibilitySeen != SystemVisibilityType.Hidden && this.Type == SystemType.Normal && this.AlertLevel != NavigationAlertLevel.Hostile ? this.HasShop : false; }
        }
        public int VisibleThreatCount
        {
            get { return this.LastVisibilitySeen != SystemVisibilityType.Hidden && this.Type == SystemType.Normal && this.AlertLevel != NavigationAlertLevel.Hostile ? this.ThreatCount : 0; }
        }
        public bool HasVisibleName
        {
            // Non-Normal systems always show their name; Normal ones show it only once the
            // acknowledged visibility is Known. Otherwise VisibleName uses the localized unknown
            // label.
            get { return Type != SystemType.Normal || LastVisibilitySeen == SystemVisibilityType.Known; }
        }
        public string VisibleName
        {
            get { return HasVisibleName ? Name : i18n.t("cs.navigation.system.name.unknown"); }
        }
        public bool HasVisiblePOICount
        {
            get { return this.LastVisibilitySeen != SystemVisibilityType.Hidden && this.Type == SystemType.Normal && this.AlertLevel != NavigationAlertLevel.Hostile; }
        }


        /// <summary>
        /// Raises OnVisibilityChanged even when the acknowledged value did not differ.
        /// </summary>
        public void VisibilityAcknowledged()
        {
            this.LastVisibilitySeen = this.visibility;
            if (this.OnVisibilityChanged != null)
            {
                this.OnVisibilityChanged(this);
            }
        }

        public void AddConnectedSystem(NavigationSystem _system, bool _unbreakable = false)
        {
            // Links are stored on both sides and added only once; the static helper also refuses
            // self-links.
            if (!IsConnectedTo(_system))
            {
                AddConnectedSystem(this, _system, _unbreakable);
                AddConnectedSystem(_system, this, _unbreakable);
            }
        }

        /// <summary>
        /// Unbreakable links are kept as a prefix of connectedSystems that ends at
        /// lastUnbreakableIndex. For example, with unbreakable links at 0 and 1 (index 1), the next
        /// one is inserted at 2, pushing ordinary links further back. Ordinary links are appended.
        /// </summary>
        private static void AddConnectedSystem(NavigationSystem _from, NavigationSystem _to, bool unbreakable)
        {
            if (_from == _to)
                return;

            if (unbreakable)
            {
                _from.lastUnbreakableIndex++;
                _from.connectedSystems.Insert(_from.lastUnbreakableIndex, _to);
            }
            else
            {
                _from.connectedSystems.Add(_to);
            }
        }

        public List<NavigationSystem> ConnectedSystems
        {
            get { return this.connectedSystems; }
        }
        public int ConnectedSystemsCount
        {
            get { return this.connectedSystems.Count; }
        }

        /// <summary>
        /// Removes the link in both directions.
        /// </summary>
        public void DisconnectFrom(NavigationSystem _system)
        {
            connectedSystems.Remove(_system);
            _system.connectedSystems.Remove(this);
        }

        public bool IsConnectedTo(NavigationSystem _system)
        {
            return this != _system && connectedSystems.Contains(_system);
        }

        public bool IsLinkUnbreakable(NavigationSystem _system)
        {
            // A link counts as unbreakable only when the neighbour sits inside the prefix
            // 0..lastUnbreakableIndex.
            int index = connectedSystems.IndexOf(_system);
            return index >= 0 && index <= lastUnbreakableIndex;
        }

        /// <summary>
        /// Depth-first search. _excludes is mutated: each visited system is added so cycles end,
        /// and any systems the caller puts in it beforehand are never explored. A direct connection
        /// returns true without touching the list.
        /// </summary>
        public bool RouteExists(NavigationSystem _to, List<NavigationSystem> _excludes)
        {
            if (IsConnectedTo(_to))
                return true;
            
            _excludes.Add(this);

            foreach (NavigationSystem system in connectedSystems)
            {
                if (_excludes.Contains(system))
                    continue;

                if (system.RouteExists(_to, _excludes))
                    return true;
            }

            return false;
        }

        private List<NavigationSystem> connectedSystems = new List<NavigationSystem>();
        private int lastUnbreakableIndex = -1;

        public string Name { get; private set; }
        public IList<POI> PointsOfInterest
        {
            get { return pointsOfInterest; }
        }

        public POI Sun
        {
            // The constructor adds the sun first, so index 0 is the sun; null only when the list
            // is empty.
            get { return POICount > 0 ? PointsOfInterest[0] : null; }
        }
        public int POICount
        {
            get { return pointsOfInterest.Count; }
        }

        public bool HiddenForTuto
        {
            get
            {
                return hiddenForTuto;
            }
            set
            {
                hiddenForTuto = value;
                if(OnHiddenForTutoChanged != null)
                {
                    OnHiddenForTutoChanged(this);
                }
            }
        }

        public bool ShouldSpreadAlert
        {
            // Spreading needs a level above Suspicious and an elapsed propagation delay; entrance
            // systems spread only once they are at least Hostile.
            get { return AlertLevel > NavigationAlertLevel.Suspicious && this.TurnsBeforeSpreading == 0 && (this.Type != SystemType.Enter || AlertLevel >= NavigationAlertLevel.Hostile); }
        }

        public bool AlertWillChange
        {
            get
            {
                // Allied, Hostile and Exit systems never change here, and neither does any system
                // while the run's alertChangesRegistered is negative. Otherwise the result is true
                // if any neighbour would propagate into this system according to
                // NavigationSystemLinkViz.
                if(AlertLevel != NavigationAlertLevel.Allied
                    && AlertLevel != NavigationAlertLevel.Hostile
                    && Type != SystemType.Exit
                    && GameState.CurrentRunState.alertChangesRegistered >= 0)
                {
                    foreach (NavigationSystem ns in ConnectedSystems)
                    {
                        if (NavigationSystemLinkViz.WillPropagateBetween(ns, this, false))
                        {
                            return true;
                        }
                    }

                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        public event UnityAction<NavigationSystem> OnAlertChanged;

        public int TurnsBeforeSpreading
        {
            // Example: a configured delay of 3 with 1 elapsed turn gives 2; with 5 elapsed turns
            // it is clamped to 0.
            get { return Mathf.Max(GameConfig.Configuration.NavigationConfiguration.GetPropagationDelayFor(AlertLevel) - elapsedTurnSinceAlertChange, 0); }
        }

        public int ThreatCount
        {
            get
            {
                int count = 0;

                // Before full generation the POIs carry no threat flags yet, so the count given at
                // creation is used. Afterwards each POI with a potential threat counts as 1.
                if (generationStatus == GenerationStatus.PartiallyGenerated)
                {
                    count = threatCountAtCreation;
                }
                else
                {
                    foreach (POI poi in pointsOfInterest)
                    {
                        count += poi.HasPotentialThreat() ? 1 : 0;
                    }
                }

                return count;
            }
        }

        public NavigationAlertLevel AlertLevel
        {
            get { return this.State; }
            // Private setter; it forwards to ModelState.ChangeState only when the value differs.
            private set
            {
                if (value != this.State)
                {
                    ChangeState(value);
                }
            }
        }

        public bool HasExpedition
        {
            get
            {
                // Iterates through this class's own enumerator, which is the POI list.
                foreach (POI poi in this)
                {
                    if(poi.HasExpedition)
                        return true;
                }
                return false;
            }
        }

        public bool HasShop
        {
            get
            {
                foreach (POI poi in this)
                {
                    if (poi.hasShop)
                        return true;
                }
                return false;
            }
        }

        public int DistanceFromPlayer
        {
            get
            {
                // -1 marks an unknown distance. The getter asks the graph to update all distances
                // from the player and then returns whatever the field holds.
                if (distanceFromPlayer == -1)
                {
                    graph.UpdateSystemsDistanceFromUser();
                }
                return distanceFromPlayer;
            }
            set
            {
                // Every assignment re-evaluates visibility, which can only rise, before listeners
                // are notified.
                distanceFromPlayer = value;

                RefreshSystemVisibility();

                if (OnDistFromPlayerChanged != null)
                {
                    OnDistFromPlayerChanged(this);
                }
            }
        }


        public NavigationAlertLevel NextTurnAlertLevel
        {
            get { return nextTurnAlertLevel != null ? nextTurnAlertLevel.Value : AlertLevel; }
        }

        public SeededRandomizer Randomizer { get; private set; }
        public SeededRandomizer SystemVisualizationRandomizer { get; private set; }
        public SeededRandomizer LocalNavigationSystemVisualizationRandomizer { get; private set; }

        private int distanceFromPlayer = -1;

        /// <summary>
        /// The order of randomizer use fixes what each seed produces. First the ambiance is picked,
        /// or the randomizer is fast-forwarded by one step for boss exits. Then children 1 and 2 go
        /// to the visualizations and child 3 to the sun.
        /// </summary>
        public NavigationSystem(NavigationGraph _graph, SeededRandomizer _randomizer, int _mapGridX, int _mapGridY, string _name = null, SystemType _systemType = SystemType.Normal)
        {
            graph = _graph;
            type = _systemType;
            generationStatus = GenerationStatus.PartiallyGenerated;

            Randomizer = _randomizer;
            MapGridX = _mapGridX;
            MapGridY = _mapGridY;

            // Exit systems in a chapter's last sector use a fixed boss ambiance, and chapter 6
            // uses a different one.
            if(_systemType == SystemType.Exit && GameState.CurrentRunState.IsLastSectorOfChapter)
            {
                // Banshee kingdom & last system are special systems with bosses who require a unique ambiance.
                if (GameState.CurrentRunState.ChapterNumber == 6)
                {
                    this.systemAmbiance = GameConfig.Definitions.SystemAmbiances[STELLAR_SYSTEM_ID_FOR_LAST_BOSS];
                }
                else
                {
                    this.systemAmbiance = GameConfig.Definitions.SystemAmbiances[STELLAR_SYSTEM_ID_FOR_BOSSES];
                }
                Randomizer.FastForward(1);
            }
            else
            {
                this.systemAmbiance = GameConfig.Definitions.SystemAmbiances.GetRandomDefinition(Randomizer, (TagFilter)null);
            }

            SystemVisualizationRandomizer = Randomizer.CreateChild(1);
            LocalNavigationSystemVisualizationRandomizer = Randomizer.CreateChild(2);

            AddPointOfInterest(new POI(POICategory.Sun, this, this.Randomizer.CreateChild(3), _name));

            // Set through the field, so creation neither triggers generation nor raises
            // OnVisibilityChanged.
            visibility = SystemVisibilityType.Distant;
            LastVisibilitySeen = visibility;

            // The system's name is taken from the sun, so a null _name leaves the naming to the
            // POI constructor.
            Name = Sun.name;

            // Entrance systems after the first sector get a shop on the sun.
            if(_systemType == SystemType.Enter && GameState.CurrentRunState.SectorNumber > 1)
            {
                // we always create a shop in this system
                Sun.GenerateShopOnPOIIfNeeded("SectorEntranceShop");
            
            }
        }

        /// <summary>
        /// Bare constructor for CreateFromData, which fills in the randomizers, ambiance, POIs and
        /// the remaining state.
        /// </summary>
        private NavigationSystem(NavigationGraph _graph, int _mapGridX, int _mapGridY)
        {
            graph = _graph;
            MapGridX = _mapGridX;
            MapGridY = _mapGridY;
        }

        public SystemType Type
        {
            get { return type; }
            set { type = value; }
        }

        private SystemType type;

        public int MapGridX { get; private set; }
        public int MapGridY { get; private set; }

        /// <summary>
        /// Every hop costs 1 for path finding, and the neighbours are exactly the connected systems
        /// in list order.
        /// </summary>
        public float Weight
        {
            get { return 1; }
        }

        public void FillWithNeighbours(List<IPathItem> _neighbours)
        {
            foreach (NavigationSystem neighbour in connectedSystems)
                _neighbours.Add(neighbour);
        }

        private const string STELLAR_SYSTEM_ID_FOR_BOSSES = "Red System A";
        private const string STELLAR_SYSTEM_ID_FOR_LAST_BOSS = "Red System B";

        /// <summary>
        /// The caller supplies the normalized map position. POIs are written in list order, so
        /// index i restores indexInSystem on load. Links and distance from the player are not part
        /// of this data.
        /// </summary>
        public SerializableNavigationSystem ToSerializableData(Vector2 _normalizedPosition)
        {
            var serializedSystem = new SerializableNavigationSystem();
            serializedSystem.normalizedPosition = _normalizedPosition;
            serializedSystem.name = Name;
            serializedSystem.systemAmbianceDefinitionId = systemAmbiance.Id;
            serializedSystem.pointsOfInterest = new SerializablePOI[POICount];
            for (int i = 0; i < pointsOfInterest.Count; i++)
            {
                serializedSystem.pointsOfInterest[i] = pointsOfInterest[i].ToSerializableData();
            }

            serializedSystem.threatCountAtCreation = threatCountAtCreation;
            serializedSystem.hiddenForTutorial = hiddenForTuto;
            serializedSystem.elapsedTurnSinceAlertChange = elapsedTurnSinceAlertChange;
            serializedSystem.alertLevel = (int)AlertLevel;
            serializedSystem.generationStatus = (int)generationStatus;
            serializedSystem.randomizer = Randomizer.ToSerializableData();
            serializedSystem.systemVisualizationRandomizer = SystemVisualizationRandomizer.ToSerializableData();
            serializedSystem.localNavigationSystemVisualizationRandomizer = LocalNavigationSystemVisualizationRandomizer.ToSerializableData();
            serializedSystem.type = (int)Type;
            serializedSystem.isVisited = IsVisited;
            serializedSystem.visibility = (int)visibility;
            return serializedSystem;
        }

        /// <summary>
        /// Restores the saved state onto a bare instance. POIs are wired to the callbacks directly
        /// rather than through AddPointOfInterest, so no threat notification fires and each POI
        /// gets its array index. Visibility is set through the field, so loading does not trigger
        /// generation, and the acknowledged visibility is made equal to it.
        /// </summary>
        public static NavigationSystem CreateFromData(NavigationGraph _graph, SerializableNavigationSystem _serializedSystem, int _x, int _y)
        {
            var system = new NavigationSystem(_graph, _x, _y);
            
            system.position = _graph.UnnormalizeSystemPosition(_serializedSystem.normalizedPosition);
            system.Name = _serializedSystem.name;
            system.systemAmbiance = GameConfig.GetDefinition<Space.SystemAmbianceDefinition>(DatabaseType.SystemAmbiances, _serializedSystem.systemAmbianceDefinitionId);
            // Goes through the private setter and therefore through ChangeState when the level
            // differs from the default.
            system.AlertLevel = (NavigationAlertLevel)_serializedSystem.alertLevel;
            system.pointsOfInterest = new List<POI>(_serializedSystem.pointsOfInterest.Length);
            for (int i = 0; i < _serializedSystem.pointsOfInterest.Length; i++)
            {
                var poi = POI.CreateFromData(_serializedSystem.pointsOfInterest[i], system, i);
                system.pointsOfInterest.Add(poi);
                poi.OnThreatChange += system.OnPOIThreatChangedCb;
                poi.OnHasExpeditionChanged += system.OnHasExpeditionChangedCb;
            }

            system.threatCountAtCreation = _serializedSystem.threatCountAtCreation;
            system.hiddenForTuto = _serializedSystem.hiddenForTutorial;
            system.elapsedTurnSinceAlertChange = _serializedSystem.elapsedTurnSinceAlertChange;
            system.generationStatus = (GenerationStatus)_serializedSystem.generationStatus;
            system.Randomizer = _serializedSystem.randomizer.ToSeededRandomizer();
            system.SystemVisualizationRandomizer = _serializedSystem.systemVisualizationRandomizer.ToSeededRandomizer();
            system.LocalNavigationSystemVisualizationRandomizer = _serializedSystem.localNavigationSystemVisualizationRandomizer.ToSeededRandomizer();
            system.type = (SystemType)_serializedSystem.type;
            system.IsVisited = _serializedSystem.isVisited;
            system.visibility = (SystemVisibilityType)_serializedSystem.visibility;
            system.LastVisibilitySeen = system.visibility;

            return system;
        }

        public bool IsVisited { get; set; }

        public void SetVisited()
        {
            // The Visibility setter runs generation and the OnVisibilityChanged listeners, so
            // setting IsVisited beforehand lets them see the system as visited.
            IsVisited = true; //should be FIRST

            Visibility = SystemVisibilityType.Known; //will generate content
        }

        public void IncreaseAlertLevelWhenVisitingSystem()
        {
            // Only Neutral visited systems move to Suspicious, and ForceAlertLevel applies it
            // immediately instead of waiting for the next commit.
            if (AlertLevel == NavigationAlertLevel.Neutral && IsVisited)
            {
                ForceAlertLevel(NavigationAlertLevel.Suspicious);
            }
        }

        public void AddExpeditionPOI(string _name = null)
        {
            // The child randomizer index comes from the current POI count, so POIs added in the
            // same order get the same seeds.
            POI newPoi = new POI(POICategory.Planet, this, Randomizer.CreateChild(NUMBER_OF_GENERATION_AFTER_CONSTRUCTOR + pointsOfInterest.Count), _name, true);
            AddPointOfInterest(newPoi);
        }

        public POI AddShopPOI(string _name = null)
        {
            POI newPoi = new POI(POICategory.Station, this, Randomizer.CreateChild(NUMBER_OF_GENERATION_AFTER_CONSTRUCTOR + pointsOfInterest.Count), _name);
            newPoi.hasShop = true;
            AddPointOfInterest(newPoi);
            return newPoi;
        }

        public void SetPoiCount(int _count)
        {
            // _count excludes the sun. Example: sun plus 2 POIs (count 3) and _count 5 gives
            // prevCount 2, so 3 beacons are added. A smaller _count adds nothing and removes
            // nothing.
            int prevCount = pointsOfInterest.Count - 1;
            int count = _count - prevCount;

            for (int i = 0; i < count; i++)
            {
                POI newPoi = new POI(POICategory.Beacon, this, Randomizer.CreateChild(NUMBER_OF_GENERATION_AFTER_CONSTRUCTOR + pointsOfInterest.Count));
                AddPointOfInterest(newPoi);
            }
        }

        public void AddPointOfInterest(POI _poi)
        {
            // indexInSystem is set before Add, so it equals the POI's list position.
            // OnThreatCountChanged fires only if the added POI changed ThreatCount.
            int prevCount = ThreatCount;
            _poi.indexInSystem = pointsOfInterest.Count;
            pointsOfInterest.Add(_poi);

            if (prevCount != ThreatCount && OnThreatCountChanged != null)
            {
                OnThreatCountChanged(this);
            }

            _poi.OnThreatChange += OnPOIThreatChangedCb;
            _poi.OnHasExpeditionChanged += OnHasExpeditionChangedCb;
        }

        public void ResetPointsOfInterest()
        {
            // Unsubscribes from every POI before clearing, so removed POIs no longer raise this
            // system's events.
            foreach (POI poi in pointsOfInterest)
            {
                poi.OnThreatChange -= OnPOIThreatChangedCb;
                poi.OnHasExpeditionChanged -= OnHasExpeditionChangedCb;
            }

            pointsOfInterest.Clear();
            // The new sun uses child -1, which is separate from the constructor's children and
            // from the 3+count indices given to added POIs.
            AddPointOfInterest(new POI(POICategory.Sun, this, Randomizer.CreateChild(-1), Name));

            // Goes through the property, so OnVisibilityChanged fires when the value differs. Then
            // threat and expedition listeners are notified without any check.
            Visibility = SystemVisibilityType.Distant;

            if (OnThreatCountChanged != null)
            {
                OnThreatCountChanged(this);
            }
            if (OnHasExpeditionChanged != null)
            {
                OnHasExpeditionChanged(this);
            }
        }

        private void RefreshSystemVisibility()
        {
            // Without a player state, the scanner level counts as 0.
            int longRangeScannerLevel = 0;
            if (GameState.HasPlayerState)
            {
                longRangeScannerLevel = GameState.PlayerState.Battleship.UpgradeModel.GetUpgradeCurrentLevel(PlayerStatus.UpgradeType.LongRangeScanner);
            }

            var visibilityFromPlayer = GameConfig.Configuration.UpgradeConfiguration.GetSystemVisibility(longRangeScannerLevel, distanceFromPlayer);
            // Relies on the enum order of SystemVisibilityType: the configured visibility for this
            // scanner level and distance can raise Visibility but never lower it.
            if (visibilityFromPlayer > Visibility)
            {
                Visibility = visibilityFromPlayer;
            }
        }

        private void OnHasExpeditionChangedCb(POI _poi)
        {
            if (OnHasExpeditionChanged != null)
            {
                OnHasExpeditionChanged(this);
            }
        }

        private void OnPOIThreatChangedCb(POI _poi)
        {
            if (OnThreatCountChanged != null)
            {
                OnThreatCountChanged(this);
            }
        }

        /// <summary>
        /// Only levels strictly between Allied and Hostile accept an increase. The pending level
        /// keeps the maximum, so with several neighbours in one turn the highest wins. For example,
        /// pending Suspicious plus incoming Hostile leaves Hostile pending.
        /// </summary>
        public void PrepareAlertLevelIncrease(NavigationAlertLevel _contaminatingThreatLevel)
        {
            if (AlertLevel > NavigationAlertLevel.Allied && AlertLevel < NavigationAlertLevel.Hostile)
            {
                nextTurnAlertLevel = (NavigationAlertLevel)Mathf.Max((int)NextTurnAlertLevel, (int)_contaminatingThreatLevel);
            }
        }

        /// <summary>
        /// Overwrites any pending level and commits immediately; equal levels are ignored.
        /// </summary>
        public void ForceAlertLevel(NavigationAlertLevel _threatLevel)
        {
            if (_threatLevel != AlertLevel)
            {
                nextTurnAlertLevel = _threatLevel;
                CommitAlertLevel();
            }
        }

        /// <summary>
        /// Only queues the drop from Suspicious to Neutral; it takes effect at the next
        /// CommitAlertLevel.
        /// </summary>
        public void DecreaseAlertLevel()
        {
            if (NavigationAlertLevel.Suspicious == AlertLevel)
            {
                nextTurnAlertLevel = NavigationAlertLevel.Neutral;
            }
        }

        /// <summary>
        /// Queues Allied whatever the current level; it applies at the next commit.
        /// </summary>
        public void SetAllied()
        {
            nextTurnAlertLevel = NavigationAlertLevel.Allied;
        }

        public bool ShouldSpreadTo(NavigationSystem _otherSystem)
        {
            // Spreading is blocked only when the target is the cell just after the player's system
            // on the same row (X + 1) and lies at a greater X than this system. For example,
            // player at (2,1), target (3,1) and this system at X 2 means no spread.
            NavigationSystem playerSystem = GameState.PlayerState.CurrentSystem;
            bool propagateSystem = playerSystem.MapGridY == _otherSystem.MapGridY
                && _otherSystem.MapGridX == playerSystem.MapGridX + 1;

            bool leftPropagation = _otherSystem.MapGridX > this.MapGridX;

            return !(propagateSystem && leftPropagation);
        }

        public void SpreadAlertLevel()
        {
            // Neighbours only receive a pending level here; their actual level changes when
            // CommitAlertLevel is called on them.
            if (this.ShouldSpreadAlert)
            {
                foreach (NavigationSystem system in ConnectedSystems)
                {
                    if (this.ShouldSpreadTo(system))
                    {
                        system.PrepareAlertLevelIncrease(AlertLevel);
                    }
                }
            }
            
            // Counts a turn whether or not anything spread, bringing TurnsBeforeSpreading closer
            // to 0.
            elapsedTurnSinceAlertChange++;
            
            if (OnTurnChanged != null)
            {
                OnTurnChanged(this);
            }
        }

        public void CommitAlertLevel()
        {
            // The pending value is always cleared once applied. The turn counter reset and
            // OnAlertChanged happen only when the level really changed.
            if (nextTurnAlertLevel != null)
            {
                bool hasChanged = AlertLevel != nextTurnAlertLevel.Value;
                AlertLevel = nextTurnAlertLevel.Value;
                nextTurnAlertLevel = null;

                if (hasChanged)
                {
                    ResetTurnCounter();
                    NotifyAlertChange();
                }
            }
        }

        /// <summary>
        /// Forwards the turn to each POI; alert spreading and committing are separate calls.
        /// </summary>
        public void NewTurn()
        {
            foreach (POI poi in PointsOfInterest)
            {
                poi.NewTurn();
            }
        }

        private void NotifyAlertChange()
        {
            if (OnAlertChanged != null)
            {
                OnAlertChanged(this);
            }
        }

        public void ResetTurnCounter()
        {
            elapsedTurnSinceAlertChange = 0;

            if (OnTurnChanged != null)
            {
                OnTurnChanged(this);
            }
        }

        [SerializeField]
        private List<POI> pointsOfInterest = new List<POI>();

        public IEnumerator<POI> GetEnumerator()
        {
            return pointsOfInterest.GetEnumerator();
        }
        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return pointsOfInterest.GetEnumerator();
        }

        public void FullyGenerateContent()
        {
            // Runs once per system. Only POIs still partially generated get content, then threats
            // are spread and the status is switched. From then on ThreatCount counts the POI flags
            // instead of the creation count.
            if (generationStatus != GenerationStatus.FullyGenerated)
            {
                foreach (POI poi in PointsOfInterest)
                {
                    if (poi.generationStatus == GenerationStatus.PartiallyGenerated)
                    {
                        poi.GeneratePOIContent();
                    }
                }

                SpreadThreatsAmongstPOI();
                generationStatus = GenerationStatus.FullyGenerated;
            }
        }

        public void SpreadThreatsAmongstPOI()
        {
            // The distributor gets the POI count, threatCountAtCreation and a seed drawn from
            // Randomizer. It answers one bool per POI in list order, sun included, and replaces
            // each POI's previous threat flag.
            RandomDistributor distro = RandomDistributor.Request(PointsOfInterest.Count, threatCountAtCreation, seed: this.Randomizer.IntValue);
            
            foreach (POI poi in PointsOfInterest)
            {
                bool hasThreat = distro.GenerateBool();
                poi.SetPotentialThreat(hasThreat);
            }

            // The distributor came from Request and is handed back with Release once every POI has
            // been set.
            distro.Release();
        }

        public override string ToString()
        {
            // Debug text in the form name-type - !threats!-[x,y]; ThreatCount here follows the
            // generation status.
            return Name + "-" + type + " - !" + ThreatCount + "!-[" + MapGridX + "," + MapGridY + "]";
        }

        public void RemovePOI(POI testPOI)
        {
            int prevCount = ThreatCount;
            pointsOfInterest.Remove(testPOI);
            // Renumbers the remaining POIs so that indexInSystem again matches the list position
            // after the removal.
            foreach(POI poi in this)
            {
                poi.indexInSystem = pointsOfInterest.IndexOf(poi);
            }
            if (prevCount != ThreatCount && OnThreatCountChanged != null)
            {
                OnThreatCountChanged(this);
            }

            // The removed POI is unsubscribed only after the threat count comparison and
            // notification.
            testPOI.OnThreatChange -= OnPOIThreatChangedCb;
            testPOI.OnHasExpeditionChanged -= OnHasExpeditionChangedCb;
        }

    }
}
