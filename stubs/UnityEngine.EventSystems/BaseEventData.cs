// Stand-in for Unity's BaseEventData, written from this project's calls.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            currentEventSystem = eventSystem;
        }

        // The event system that sends the event.
        public EventSystem currentEventSystem { get; }
    }
}
