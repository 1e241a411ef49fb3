// Stand-in for Unity's ScrollRect, written from this project's calls: the normalized position moves the content.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;

        // (0, 1): the content's left and top edges show, as a scroll view's content starts.
        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        // 0 shows the content's left (horizontal) or bottom (vertical) edge, 1 its right or top edge.
        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { SetNormalizedPosition(value, 1); }
        }

        private RectTransform ViewRect
        {
            get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
        }

        // Moves the content by the part of its size that the view hides, in proportion to the change.
        private void SetNormalizedPosition(float value, int axis)
        {
            float previous = m_NormalizedPosition[axis];
            if (previous == value)
                return;
            m_NormalizedPosition[axis] = value;

            RectTransform view = ViewRect;
            if (m_Content == null || view == null)
                return;

            float hidden = m_Content.rect.size[axis] - view.rect.size[axis];
            if (hidden <= 0f)
                return;

            Vector2 position = m_Content.anchoredPosition;
            position[axis] -= (value - previous) * hidden;
            m_Content.anchoredPosition = position;
        }
    }
}
