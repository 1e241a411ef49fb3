// Stand-in for Unity's SpriteRenderer, written from this project's calls.
namespace UnityEngine
{
	// A sprite drawn with a tint: held as set.
	public class SpriteRenderer : Renderer
	{
		private Vector2? m_Size;

		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }

		// The drawn size in local units: the sprite's own until one is set.
		public Vector2 size
		{
			get
			{
				if (m_Size.HasValue) return m_Size.Value;
				if (sprite == null) return Vector2.zero;
				Vector3 s = sprite.bounds.size;
				return new Vector2(s.x, s.y);
			}
			set => m_Size = value;
		}

		protected override Bounds LocalBounds
		{
			get
			{
				if (m_Size.HasValue) return new Bounds(Vector3.zero, new Vector3(m_Size.Value.x, m_Size.Value.y, 0f));
				return sprite == null ? new Bounds(Vector3.zero, Vector3.zero) : sprite.bounds;
			}
		}
	}
}
