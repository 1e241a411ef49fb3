// Stand-in for Unity's StandaloneInputModule, written from this project's calls: turns the Input stand-in's mouse into pointer events.
namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(EventSystem))]
    public class StandaloneInputModule : UIBehaviour
    {
        private readonly PointerEventData[] m_Presses = new PointerEventData[3];

        // Each frame the pointer of the event system on this object follows the mouse (pointer enter and exit),
        // and the mouse buttons press and release what is under it (pointer down, up and click).
        protected virtual void Update()
        {
            EventSystem eventSystem = GetComponent<EventSystem>();
            if (eventSystem == null || !eventSystem.isActiveAndEnabled || EventSystem.current != eventSystem)
                return;

            Vector2 position = Input.mousePosition;
            if (position != eventSystem.pointerPosition)
                eventSystem.Hover(position);

            for (int i = 0; i < m_Presses.Length; i++)
            {
                if (Input.GetMouseButtonDown(i))
                    m_Presses[i] = eventSystem.PressAt(position, (PointerEventData.InputButton)i);
                if (Input.GetMouseButtonUp(i) && m_Presses[i] != null)
                {
                    eventSystem.Release(m_Presses[i]);
                    m_Presses[i] = null;
                }
            }
        }
    }
}
