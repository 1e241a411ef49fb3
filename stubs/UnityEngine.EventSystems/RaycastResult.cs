// Stand-in for Unity's RaycastResult, written from this project's calls.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }

        // The sorting order of the canvas hit, then the drawing order inside it: the higher, the nearer.
        public int sortingOrder;
        public int depth;
        public Vector2 screenPosition;

        public override string ToString()
        {
            return "RaycastResult(" + (gameObject != null ? gameObject.name : "none") + ")";
        }
    }
}
