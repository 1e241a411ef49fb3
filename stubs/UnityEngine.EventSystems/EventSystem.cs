// Stand-in for Unity's EventSystem, written from this project's calls; Hover and Click are stand-in only.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        private GameObject m_CurrentSelected;

        // The stand-in pointer: where it is and the objects it is over (the hovered one first, then its parents).
        private Vector2 m_PointerPosition;
        private GameObject m_PointerTarget;
        private readonly List<GameObject> m_Hovered = new List<GameObject>();

        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(system => system == null);
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
            set
            {
                int index = s_Systems.IndexOf(value);
                if (index > 0)
                {
                    s_Systems.RemoveAt(index);
                    s_Systems.Insert(0, value);
                }
            }
        }

        // Where the stand-in pointer is, in screen pixels.
        internal Vector2 pointerPosition
        {
            get { return m_PointerPosition; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Systems.Contains(this))
                s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        // Nothing in the game handles selection events: the selected object is only held.
        public void SetSelectedGameObject(GameObject selected)
        {
            m_CurrentSelected = selected;
        }

        // Every UI object under the event's position, the nearest first, from every active GraphicRaycaster.
        // When the stand-in pointer was put on an object (Hover/Click) at that position, that object comes first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (GraphicRaycaster raycaster in GraphicRaycaster.Active())
                raycaster.Raycast(eventData, raycastResults);

            raycastResults.Sort((a, b) =>
                a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder) : b.depth.CompareTo(a.depth));

            if (m_PointerTarget != null && eventData.position == m_PointerPosition)
            {
                int index = raycastResults.FindIndex(result => result.gameObject == m_PointerTarget);
                RaycastResult hit = index >= 0
                    ? raycastResults[index]
                    : new RaycastResult { gameObject = m_PointerTarget, screenPosition = m_PointerPosition };
                if (index >= 0)
                    raycastResults.RemoveAt(index);
                raycastResults.Insert(0, hit);
            }
        }

        // STAND-IN ONLY: moves the pointer onto the target (null: onto nothing), sending pointer exit to the
        // objects it leaves and pointer enter to those it enters, as a mouse move would.
        public PointerEventData Hover(GameObject target)
        {
            var eventData = new PointerEventData(this) { position = ScreenPositionOf(target) };
            MovePointer(target, eventData);
            return eventData;
        }

        // STAND-IN ONLY: moves the pointer to a screen point, over the nearest UI object there.
        public PointerEventData Hover(Vector2 screenPosition)
        {
            var eventData = new PointerEventData(this) { position = screenPosition };
            MovePointer(TopmostAt(eventData), eventData);
            return eventData;
        }

        // STAND-IN ONLY: a full click of the button on the target: the pointer moves onto it, then pointer down,
        // pointer up and pointer click go through ExecuteEvents as Unity's input module sends them.
        // Returns whether an IPointerClickHandler received the click. An object under a CanvasGroup that lets
        // raycasts through (blocksRaycasts false) gets nothing, as the pointer cannot reach it.
        public bool Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            if (target == null || GraphicRaycaster.IgnoresRaycasts(target))
                return false;
            var eventData = new PointerEventData(this) { position = ScreenPositionOf(target), button = button };
            Press(target, eventData);
            return Release(eventData);
        }

        // STAND-IN ONLY: a click of the button at a screen point, on the nearest UI object there.
        public bool Click(Vector2 screenPosition, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            PointerEventData eventData = PressAt(screenPosition, button);
            return Release(eventData);
        }

        // The button goes down at the screen point, over the nearest UI object there (if any).
        internal PointerEventData PressAt(Vector2 screenPosition, PointerEventData.InputButton button)
        {
            var eventData = new PointerEventData(this) { position = screenPosition, button = button };
            GameObject target = TopmostAt(eventData);
            if (target != null)
                Press(target, eventData);
            return eventData;
        }

        private GameObject TopmostAt(PointerEventData eventData)
        {
            m_PointerTarget = null;
            var results = new List<RaycastResult>();
            RaycastAll(eventData, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }

        // The pointer moves onto the target and pointer down goes to the first object up from it that handles
        // it (or else that handles the click): that object is the pressed one.
        private void Press(GameObject target, PointerEventData eventData)
        {
            MovePointer(target, eventData);
            eventData.pointerCurrentRaycast = new RaycastResult { gameObject = target, screenPosition = eventData.position };
            eventData.clickCount = 1;

            GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.pointerDownHandler);
            if (pressed == null)
                pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            eventData.rawPointerPress = target;
            eventData.pointerPress = pressed;
        }

        // The button comes up: pointer up goes to the pressed object, then the click if the pressed object is
        // the one that handles clicks where the button went down. Returns whether a click handler was called.
        internal bool Release(PointerEventData eventData)
        {
            GameObject pressed = eventData.pointerPress;
            GameObject target = eventData.rawPointerPress;
            if (target == null)
                return false;

            ExecuteEvents.Execute(pressed, eventData, ExecuteEvents.pointerUpHandler);

            bool clicked = false;
            if (pressed != null && pressed == ExecuteEvents.GetEventHandler<IPointerClickHandler>(target))
                clicked = ExecuteEvents.Execute(pressed, eventData, ExecuteEvents.pointerClickHandler);

            eventData.pointerPress = null;
            eventData.rawPointerPress = null;
            return clicked;
        }

        // The mouse of the Input stand-in follows the pointer, for the game code that reads Input.mousePosition.
        private void MovePointer(GameObject target, PointerEventData eventData)
        {
            m_PointerPosition = eventData.position;
            m_PointerTarget = target;
            Input.MoveMouse(eventData.position);

            var entered = new List<GameObject>();
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
                entered.Add(t.gameObject);

            eventData.pointerEnter = null;
            foreach (GameObject left in m_Hovered.ToArray())
            {
                if (left != null && !entered.Contains(left))
                    ExecuteEvents.Execute(left, eventData, ExecuteEvents.pointerExitHandler);
            }

            eventData.pointerEnter = target;
            foreach (GameObject go in entered)
            {
                if (!m_Hovered.Contains(go))
                    ExecuteEvents.Execute(go, eventData, ExecuteEvents.pointerEnterHandler);
            }

            m_Hovered.Clear();
            m_Hovered.AddRange(entered);
        }

        // The screen point at the middle of the object: its rect for a UI object, its position otherwise,
        // through the canvas camera (or the main camera) unless the canvas draws over the screen.
        private static Vector2 ScreenPositionOf(GameObject target)
        {
            if (target == null)
                return Vector2.zero;

            Camera camera = null;
            Vector3 world;
            if (target.transform is RectTransform rectTransform)
            {
                var corners = new Vector3[4];
                rectTransform.GetWorldCorners(corners);
                world = (corners[0] + corners[2]) * 0.5f;
                Canvas canvas = GraphicRaycaster.RootCanvasOf(target);
                if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
                    camera = canvas.worldCamera;
            }
            else
            {
                world = target.transform.position;
                camera = Camera.main;
            }

            return camera != null ? (Vector2)camera.WorldToScreenPoint(world) : (Vector2)world;
        }
    }
}
