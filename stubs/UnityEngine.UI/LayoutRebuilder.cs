// Stand-in for Unity's LayoutRebuilder, written from this project's calls: lays out the layout groups under a rect.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        private static readonly List<RectTransform> s_Marked = new List<RectTransform>();

        // Arranges every active layout group in the rect's hierarchy, the deepest first.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
                return;
            Arrange(layoutRoot);
        }

        // Lays the rect out at the end of the frame's update.
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null || s_Marked.Contains(rect))
                return;
            s_Marked.Add(rect);
            Engine.Ticking -= RebuildMarked;
            Engine.Ticking += RebuildMarked;
        }

        private static void RebuildMarked()
        {
            Engine.Ticking -= RebuildMarked;
            RectTransform[] marked = s_Marked.ToArray();
            s_Marked.Clear();
            foreach (RectTransform rect in marked)
            {
                if (rect != null)
                    ForceRebuildLayoutImmediate(rect);
            }
        }

        private static void Arrange(Transform t)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            for (int i = 0; i < t.childCount; i++)
                Arrange(t.GetChild(i));
            foreach (LayoutGroup group in t.GetComponents<LayoutGroup>())
            {
                if (group.isActiveAndEnabled)
                    group.Arrange();
            }
        }
    }
}
