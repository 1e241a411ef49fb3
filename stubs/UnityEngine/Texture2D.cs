// Stand-in for Unity's Texture2D, written from this project's calls.
using System;

namespace UnityEngine
{
	// An image held as colours in memory (row 0 at the bottom, as in Unity), with its mip levels
	// computed by averaging 2x2 blocks when a mip chain is asked for.
	public class Texture2D : Texture
	{
		private Color[] m_Pixels;
		private bool m_MipChain;

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			m_Width = width;
			m_Height = height;
			format = textureFormat;
			m_MipChain = mipChain;
			m_Pixels = new Color[Math.Max(0, width * height)];
		}

		public TextureFormat format { get; private set; }

		public override int width { get => m_Width; set => throw new NotSupportedException("Use Resize to change a Texture2D's size."); }
		public override int height { get => m_Height; set => throw new NotSupportedException("Use Resize to change a Texture2D's size."); }

		public override int mipmapCount
		{
			get
			{
				if (!m_MipChain) return 1;
				int count = 1, size = Math.Max(m_Width, m_Height);
				while (size > 1) { size >>= 1; count++; }
				return count;
			}
		}

		private static Texture2D s_Black;

		public static Texture2D blackTexture
		{
			get
			{
				if (s_Black == null) s_Black = Filled(new Color(0f, 0f, 0f, 0f), "Black");
				return s_Black;
			}
		}

		private static Texture2D Filled(Color color, string textureName)
		{
			Texture2D t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
			for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = color;
			t.name = textureName;
			return t;
		}

		public Color GetPixel(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0) return new Color(0f, 0f, 0f, 0f);
			x = Wrap(x, m_Width);
			y = Wrap(y, m_Height);
			return m_Pixels[y * m_Width + x];
		}

		private int Wrap(int v, int size)
		{
			if (wrapMode == TextureWrapMode.Repeat) { v %= size; return v < 0 ? v + size : v; }
			return Math.Clamp(v, 0, size - 1);
		}

		// Giving the texture its content (nothing is loaded from image files).
		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			m_Pixels[y * m_Width + x] = color;
		}

		public void SetPixels32(Color32[] colors)
		{
			if (colors.Length < m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
			for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = colors[i];
		}

		public Color32[] GetPixels32(int miplevel)
		{
			Color[] level = m_Pixels;
			int w = m_Width, h = m_Height;
			for (int m = 0; m < miplevel; m++)
			{
				int nw = Math.Max(1, w / 2), nh = Math.Max(1, h / 2);
				Color[] next = new Color[nw * nh];
				for (int y = 0; y < nh; y++)
				{
					for (int x = 0; x < nw; x++)
					{
						Color sum = new Color(0f, 0f, 0f, 0f);
						int n = 0;
						for (int dy = 0; dy < 2; dy++)
						{
							for (int dx = 0; dx < 2; dx++)
							{
								int sx = x * 2 + dx, sy = y * 2 + dy;
								if (sx < w && sy < h) { sum += level[sy * w + sx]; n++; }
							}
						}
						next[y * nw + x] = n > 0 ? sum / n : sum;
					}
				}
				level = next;
				w = nw;
				h = nh;
			}
			Color32[] result = new Color32[level.Length];
			for (int i = 0; i < level.Length; i++) result[i] = level[i];
			return result;
		}

		// Nothing is ever rendered, so the active render target holds no image: the pixels stay as they are.
		public void ReadPixels(Rect source, int destX, int destY) { }

		public bool Resize(int width, int height)
		{
			m_Width = width;
			m_Height = height;
			m_Pixels = new Color[Math.Max(0, width * height)];
			return true;
		}
	}
}
