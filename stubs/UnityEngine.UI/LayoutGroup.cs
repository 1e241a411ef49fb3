// Stand-in for Unity's LayoutGroup, written from this project's calls: places its children when the layout is rebuilt.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }

        protected RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        // The active children that take part in the layout, in sibling order.
        protected List<RectTransform> LaidOutChildren()
        {
            var children = new List<RectTransform>();
            Transform t = transform;
            for (int i = 0; i < t.childCount; i++)
            {
                if (!(t.GetChild(i) is RectTransform child) || !child.gameObject.activeInHierarchy)
                    continue;
                LayoutElement element = child.GetComponent<LayoutElement>();
                if (element != null && element.isActiveAndEnabled && element.ignoreLayout)
                    continue;
                children.Add(child);
            }
            return children;
        }

        // Puts the child's top-left corner at (x, y) from the group's top-left corner, y downwards.
        protected static void PlaceChild(RectTransform child, float x, float y)
        {
            Vector2 size = child.rect.size;
            child.anchorMin = new Vector2(0f, 1f);
            child.anchorMax = new Vector2(0f, 1f);
            child.sizeDelta = size;
            child.anchoredPosition = new Vector2(x + size.x * child.pivot.x, -(y + size.y * (1f - child.pivot.y)));
        }

        internal abstract void Arrange();
    }
}
