// Stand-in for Unity's RenderTexture, written from this project's calls.
using System.Collections.Generic;

namespace UnityEngine
{
	// A render target: its size and settings, and the pool of temporary ones. Nothing is drawn into it.
	public class RenderTexture : Texture
	{
		private static readonly List<RenderTexture> s_FreeTemporaries = new List<RenderTexture>();

		private bool m_Temporary;

		// For Engine.Reset: no active target, an empty pool.
		internal static void Reset()
		{
			active = null;
			s_FreeTemporaries.Clear();
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
		}

		public static RenderTexture active { get; set; }

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool enableRandomWrite { get; set; }

		public RenderBuffer colorBuffer => new RenderBuffer(this, false);
		public RenderBuffer depthBuffer => new RenderBuffer(this, true);

		// Frees what the GPU would hold: nothing here.
		public void Release() { }

		// A free temporary of the same description is handed back again, otherwise a new one is made.
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			for (int i = 0; i < s_FreeTemporaries.Count; i++)
			{
				RenderTexture t = s_FreeTemporaries[i];
				if (t != null && t.m_Width == width && t.m_Height == height && t.depth == depthBuffer && t.format == format)
				{
					s_FreeTemporaries.RemoveAt(i);
					return t;
				}
			}
			RenderTexture created = new RenderTexture(width, height, depthBuffer, format);
			created.m_Temporary = true;
			return created;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp == null || !temp.m_Temporary || s_FreeTemporaries.Contains(temp)) return;
			s_FreeTemporaries.Add(temp);
		}
	}
}
