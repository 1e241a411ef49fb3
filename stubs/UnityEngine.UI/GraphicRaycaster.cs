// Stand-in for Unity's GraphicRaycaster, written from this project's calls: finds the graphics of its canvas under a screen point.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
        private static readonly List<GraphicRaycaster> s_Active = new List<GraphicRaycaster>();

        internal static List<GraphicRaycaster> Active()
        {
            s_Active.RemoveAll(raycaster => raycaster == null || !raycaster.isActiveAndEnabled);
            return new List<GraphicRaycaster>(s_Active);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Active.Contains(this))
                s_Active.Add(this);
        }

        protected override void OnDisable()
        {
            s_Active.Remove(this);
            base.OnDisable();
        }

        // The outermost canvas above (or on) the object: it says how the UI is drawn.
        internal static Canvas RootCanvasOf(GameObject go)
        {
            Canvas root = null;
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                Canvas canvas = t.GetComponent<Canvas>();
                if (canvas != null)
                    root = canvas;
            }
            return root;
        }

        // Adds the raycast targets of this canvas that contain the event's position and that no CanvasGroup
        // keeps from blocking raycasts; depth is the drawing order (later siblings draw over earlier ones).
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null)
                return;

            Canvas root = RootCanvasOf(gameObject);
            Camera eventCamera = root != null && root.renderMode != RenderMode.ScreenSpaceOverlay ? root.worldCamera : null;

            int depth = 0;
            Collect(canvas.transform, canvas, eventData.position, eventCamera, resultAppendList, ref depth);
        }

        private static void Collect(Transform t, Canvas canvas, Vector2 position, Camera eventCamera, List<RaycastResult> results, ref int depth)
        {
            if (!t.gameObject.activeInHierarchy || BlocksNoRaycasts(t))
                return;

            // A nested canvas is the business of its own raycaster.
            Canvas own = t.GetComponent<Canvas>();
            if (own != null && own != canvas)
                return;

            foreach (Graphic graphic in t.GetComponents<Graphic>())
            {
                depth++;
                if (!graphic.isActiveAndEnabled || !graphic.raycastTarget)
                    continue;
                if (!graphic.ContainsScreenPoint(position, eventCamera))
                    continue;
                results.Add(new RaycastResult
                {
                    gameObject = graphic.gameObject,
                    sortingOrder = canvas.sortingOrder,
                    depth = depth,
                    screenPosition = position
                });
            }

            for (int i = 0; i < t.childCount; i++)
                Collect(t.GetChild(i), canvas, position, eventCamera, results, ref depth);
        }

        private static bool BlocksNoRaycasts(Transform t)
        {
            foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
            {
                if (group.enabled && !group.blocksRaycasts)
                    return true;
            }
            return false;
        }

        // Whether a CanvasGroup on the object or above it lets raycasts through it.
        internal static bool IgnoresRaycasts(GameObject go)
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                if (BlocksNoRaycasts(t))
                    return true;
            }
            return false;
        }
    }
}
