// Stand-in for Unity's HorizontalOrVerticalLayoutGroup, written from this project's calls: children in a row or a column.
namespace UnityEngine.UI
{
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }

        // Each child keeps its size; they follow one another from the padding's corner, spacing apart.
        protected void ArrangeAlong(bool vertical)
        {
            float offset = 0f;
            foreach (RectTransform child in LaidOutChildren())
            {
                if (vertical)
                    PlaceChild(child, padding.left, padding.top + offset);
                else
                    PlaceChild(child, padding.left + offset, padding.top);
                offset += (vertical ? child.rect.height : child.rect.width) + m_Spacing;
            }
        }
    }
}
