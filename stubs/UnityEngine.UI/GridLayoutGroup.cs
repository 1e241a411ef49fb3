// Stand-in for Unity's GridLayoutGroup, written from this project's calls: children in cells of one size, row by row.
namespace UnityEngine.UI
{
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        /// <summary>
        /// Unlike Unity, no public constraint property sets this; only the serialized value picks
        /// the mode.
        /// </summary>
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Vector2 cellSize
        {
            get { return m_CellSize; }
            set { m_CellSize = value; }
        }

        public Vector2 spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }

        public int constraintCount
        {
            get { return m_ConstraintCount; }
            set { m_ConstraintCount = Mathf.Max(1, value); }
        }

        internal override void Arrange()
        {
            var children = LaidOutChildren();
            if (children.Count == 0)
                return;

            int columns;
            if (m_Constraint == Constraint.FixedColumnCount)
                columns = m_ConstraintCount;
            else if (m_Constraint == Constraint.FixedRowCount)
                columns = Mathf.CeilToInt(children.Count / (float)m_ConstraintCount);
            else
            {
                float width = rectTransform != null ? rectTransform.rect.width : 0f;
                columns = Mathf.FloorToInt((width - padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x));
            }
            columns = Mathf.Max(1, columns);

            // Cells always fill row by row from the top-left here; Unity also honours startCorner,
            // startAxis and childAlignment.
            for (int i = 0; i < children.Count; i++)
            {
                RectTransform child = children[i];
                child.sizeDelta = m_CellSize;
                int column = i % columns;
                int row = i / columns;
                PlaceChild(child,
                    padding.left + column * (m_CellSize.x + m_Spacing.x),
                    padding.top + row * (m_CellSize.y + m_Spacing.y));
            }
        }
    }
}
