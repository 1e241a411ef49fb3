/*
 * Declares a state condition enum and a serializable record of story progress: ended event ids,
 * events in progress and unlocked story quest ids.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Serialization
{
	public enum SerializableStateCondition
	{
		Unknown,
		Empty,
		Failed,
		Complete
	}

	[System.Serializable]
	public struct SerializableStoryEventData
    {
        public List<string> storyEventsEnded;
        public List<SerializedStoryEventInProgress> storyEventsInProgress;
        public List<string> unlockedStoryQuestEventIds;
    }
}
