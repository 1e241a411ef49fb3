/*
 * Serializable record of a story event's id and its encounter count.
 */
using System;

namespace CryingSuns.Serialization
{
    [Serializable]
    public struct SerializedStoryEventInProgress
    {
        public string eventId;

        public int encounterCount;
    }
}
