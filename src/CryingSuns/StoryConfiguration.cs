/*
 * A Unity asset, created from the Crying Suns/StoryConfiguration menu, that lists story events
 * with their chapter numbers and holds the id of the last story premise event.
 * GetChapterNumberFromEventId scans the list in order and returns the chapter of the first item
 * whose first event id equals the given id, so with duplicate ids the earliest entry wins. When
 * nothing matches it asserts and returns -1.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Assertions;
using CryingSuns.PlayerStatus;

namespace CryingSuns
{
    [Serializable]
    [CreateAssetMenu(fileName = "StoryConfiguration.asset", menuName = "Crying Suns/StoryConfiguration")]
    public class StoryConfiguration: ScriptableObject,IDefinitionSubItem
    {
        [SerializeField]
        private List<StoryEventItem> storyEvents;
        public List<StoryEventItem> StoryEvents=>storyEvents;

        [SerializeField,GenericDatabaseId(DatabaseType.Events, true)] string lastStoryPremiseEventId;
        public string LastStoryPremiseEventId=>lastStoryPremiseEventId;

        public int GetChapterNumberFromEventId(string _eventId){
            int result=-1;
            foreach(StoryEventItem item in storyEvents){
                if(item.FirstEventDefinitionId == _eventId)
                {
                    result = item.ChapterNumber;
                    break;
                }
            }
            Assert.IsTrue(result>-1,"No story Event was found with id "+_eventId);
            return result;
        }
    }
}
