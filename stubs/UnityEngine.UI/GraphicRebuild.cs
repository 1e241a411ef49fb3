// Stand-in for Unity's canvas rebuild of dirty graphics, written from this project's calls: once a frame, after Update.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    internal static class GraphicRebuild
    {
        private static readonly List<Graphic> s_Pending = new List<Graphic>();

        public static bool IsPending(Graphic graphic)
        {
            return s_Pending.Contains(graphic);
        }

        public static void Register(Graphic graphic)
        {
            if (!s_Pending.Contains(graphic))
                s_Pending.Add(graphic);
            // Unhooked first, so that it is hooked once, even after the engine was reset.
            Engine.Ticking -= Rebuild;
            Engine.Ticking += Rebuild;
        }

        public static void Unregister(Graphic graphic)
        {
            s_Pending.Remove(graphic);
        }

        private static void Rebuild()
        {
            Engine.Ticking -= Rebuild;

            Graphic[] pending = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (Graphic graphic in pending)
            {
                if (graphic == null || !graphic.IsActive())
                    continue;
                try
                {
                    // Only the material is rebuilt here. Unity's rebuild also redoes the vertices
                    // of a graphic whose vertices are dirty.
                    graphic.UpdateMaterial();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
