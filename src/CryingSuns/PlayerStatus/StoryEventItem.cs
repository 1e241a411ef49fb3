/*
 * Describes one configured story event slot and decides whether it may trigger at the current
 * point of a run. IsAvailable tests the slot's condition type against the current system's Enter
 * or Exit type and the point of interest's category. It then combines that result with the
 * prerequisite events, chapter, sector, distance from the sector entrance and the active scene.
 * GetID picks which event definition to use: the first one on the first encounter, then the
 * subsequent ones on later encounters.
 */
using System.Collections.Generic;
using UnityEngine.Assertions;
using CryingSuns.Navigation;
using UnityEngine;
using System;
using System.Collections.ObjectModel;

namespace CryingSuns.PlayerStatus
{
    [Serializable]
    public class StoryEventItem
    {
        [SerializeField] 
        private int chapterNumber = 1;

        [HideInInspector]
        public string editorName;

        [SerializeField]
        [GenericDatabaseId(DatabaseType.Events, addNoneValue:true)]
        private string firstEventId;

        [SerializeField]
        [GenericDatabaseId(DatabaseType.Events, addNoneValue:true)]
        private List<string> subsequentEventId;

        [SerializeField]
        private int sectorNumber;

        [SerializeField]
        private int sortingNumber;

        [SerializeField]
        private int minSystemDistanceFromEntrance;

        [SerializeField]
        [GenericDatabaseId(DatabaseType.Events, addNoneValue:true)]
        private List<string> prerequisiteEvents;

        [SerializeField]
        private StoryEventConditionType conditionType = default;

        [SerializeField]
        private bool recurring = default;

        [SerializeField]
        private bool disabled = default;

        public int ChapterNumber
        {
            get => chapterNumber;
        }

        public int SectorNumber
        {
            get => sectorNumber;
        }

        public int SortingNumber
        {
            get => sortingNumber;
        }

        public int MinSystemDistanceFromEntrance
        {
            get => minSystemDistanceFromEntrance;
        }

        public ReadOnlyCollection<string> PrerequisiteEvents
        {
            // A new read-only wrapper over the serialized list is made on each access, so callers
            // cannot edit the prerequisites. SubSequentEventDefinitionId below returns its list
            // directly.
            get { return new ReadOnlyCollection<string>(prerequisiteEvents); }
        }

        public string FirstEventDefinitionId
        {
            get => firstEventId;
        }

        public List<string> SubSequentEventDefinitionId
        {
            get => subsequentEventId;
        }

        public StoryEventConditionType ConditionType
        {
            get => conditionType;
        }

        /// <summary>
        /// Only awakening summaries in sector 0 and first-system or last-system events qualify.
        /// IsRecurring is a separately configured flag and is not checked against this.
        /// </summary>
        public bool CanBeRecurring =>
        (
            (SectorNumber == 0 && conditionType == StoryEventConditionType.AwakeningSummary) ||
            conditionType == StoryEventConditionType.SystemFirst ||
            conditionType == StoryEventConditionType.SystemLast
        );

        public bool IsRecurring => recurring;

        public bool IsAvailable(List<string> _endedEventIds)
        {
            // Disabled items are rejected before any game state is read.
            if (disabled)
            {
                return false;
            }

            var conditionMet = true;
            bool isEnterNode = GameState.PlayerState.CurrentSystem.Type == SystemType.Enter;
            bool isExitNode = GameState.PlayerState.CurrentSystem.Type == SystemType.Exit;

            switch (conditionType)
            {
                case StoryEventConditionType.SystemFirst:
                    // Requires an Enter system that is not also an Exit system.
                    conditionMet = isEnterNode && !isExitNode;
                    break;

                case StoryEventConditionType.AwakeningSummary:
                    conditionMet = !isExitNode;
                    break;

                case StoryEventConditionType.LockedOptionalStoryQuest:
                    // This condition type never passes here.
                    conditionMet = false;
                    break;

                case StoryEventConditionType.SystemLast:
                    conditionMet = isExitNode;
                    break;
                // All pois except for first and last
                case StoryEventConditionType.POINext:
                    conditionMet = !isEnterNode && !isExitNode;
                    break;

                // The POI cases exclude the entry and exit systems. They also require the current
                // POI to be initialized before its category is read.
                case StoryEventConditionType.POIAnyNonSun:
                    conditionMet = !isEnterNode && !isExitNode && GameState.PlayerState.CurrentPOIInitialized && GameState.PlayerState.CurrentPOI.Category != POICategory.Sun;
                    break;

                case StoryEventConditionType.POIPlanet:
                    conditionMet = !isEnterNode && !isExitNode && GameState.PlayerState.CurrentPOIInitialized && GameState.PlayerState.CurrentPOI.Category == POICategory.Planet;
                    break;

                case StoryEventConditionType.POIStation:
                    conditionMet = !isEnterNode && !isExitNode && GameState.PlayerState.CurrentPOIInitialized && GameState.PlayerState.CurrentPOI.Category == POICategory.Station;
                    break;

                case StoryEventConditionType.POISun:
                    conditionMet = !isEnterNode && !isExitNode && GameState.PlayerState.CurrentPOIInitialized && GameState.PlayerState.CurrentPOI.Category == POICategory.Sun;
                    break;

                case StoryEventConditionType.POIBeacon:
                    conditionMet = !isEnterNode && !isExitNode && GameState.PlayerState.CurrentPOIInitialized && GameState.PlayerState.CurrentPOI.Category == POICategory.Beacon;
                    break;

                default:
                    // An unhandled condition type fails an assertion and is otherwise treated as
                    // unmet.
                    Assert.IsTrue(false, "Story event condition not implemented: " + conditionType);
                    conditionMet = false;
                    break;
            }

            var prerequisiteCheck = true;
            if (conditionMet)
            {
                // Every prerequisite must be among the ended ids, and an empty list passes. The
                // loop is skipped when the condition has already failed, since the result is false
                // anyway.
                foreach (var prerequisiteId in prerequisiteEvents)
                {
                    if (!_endedEventIds.Contains(prerequisiteId))
                    {
                        prerequisiteCheck = false;
                        break;
                    }
                }
            }

            var matchesSectorNumber = GameState.CurrentRunState.SectorNumber == SectorNumber;
            var matchesChapterNumber = GameState.CurrentChapterNumber == chapterNumber;

            var distanceFromEntrance = GameState.CurrentRunState.CurrentSectorNavigationModel.Graph.RootSystem.DistanceFromPlayer;
            // A minimum of zero or less turns this check off. Otherwise the sector's root system
            // must be at least that far from the player. For example, a minimum of 2 needs a
            // distance of 2 or more.
            var isValidDistanceFromEntrance = MinSystemDistanceFromEntrance <= 0 || distanceFromEntrance >= MinSystemDistanceFromEntrance;
            // False only in the Enter system of sector 1.
            var sectorBreachAlreadyTriggered = !(GameState.PlayerState.CurrentSystem.Type == SystemType.Enter && GameState.CurrentRunState.SectorNumber == 1);
            var isExploreScene = GameState.MainScene == SceneName.Exploration;

            // The last term lets the Enter system of sector 1 pass in any scene. Every other
            // system requires the Exploration scene.
            return conditionMet
                   && prerequisiteCheck
                   && matchesChapterNumber
                   && matchesSectorNumber
                   && isValidDistanceFromEntrance
                   && (!sectorBreachAlreadyTriggered || isExploreScene);
        }

        public string GetID(int _encounterCount = 0)
        {
            // Clamped so that encounters past the end of the list keep returning its last entry.
            // Example: with two subsequent ids, a count of 0 gives firstEventId and 1 gives
            // subsequentEventId[0]. A count of 5 is clamped to 2 and gives subsequentEventId[1].
            // An empty list always yields firstEventId.
            _encounterCount = Mathf.Min(_encounterCount, subsequentEventId.Count);

            if (_encounterCount == 0)
            {
                return firstEventId;
            }
            else
            {
                return subsequentEventId[_encounterCount - 1];
            }
        }

        public bool HasID(string eventId)
        {
            // Matches either the first id or any of the subsequent ones.
            return firstEventId == eventId || subsequentEventId.Contains(eventId);
        }
    }
}
