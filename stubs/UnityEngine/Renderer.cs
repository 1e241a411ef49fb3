// Stand-in for Unity's Renderer, written from this project's calls.
namespace UnityEngine
{
	// What a renderer would draw with: its material, sorting and property block. Nothing is drawn.
	public class Renderer : Component
	{
		private Material m_SharedMaterial;
		// Read-only fields are not copied by Instantiate: a copy starts with no material instance and no property block, as in Unity.
		private readonly Material[] m_Instance = new Material[1];
		private readonly ShaderPropertySheet m_PropertyBlock = new ShaderPropertySheet();

		public bool enabled { get; set; } = true;

		// Unity tells whether some camera sees it; with no rendering, an enabled renderer of an active object counts as seen.
		public bool isVisible => enabled && gameObject.activeInHierarchy;

		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public int sortingOrder { get; set; }

		public Material sharedMaterial
		{
			get => m_SharedMaterial;
			set => m_SharedMaterial = value;
		}

		// The renderer's own copy of its shared material, made the first time it is asked for (as Unity does);
		// from then on it is also the shared material.
		public Material material
		{
			get
			{
				if (m_SharedMaterial == null) return null;
				if (m_SharedMaterial != m_Instance[0])
				{
					Material instance = new Material(m_SharedMaterial);
					instance.name = m_SharedMaterial.name + " (Instance)";
					m_Instance[0] = instance;
					m_SharedMaterial = instance;
				}
				return m_Instance[0];
			}
			set => m_SharedMaterial = value;
		}

		public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.properties.CopyFrom(m_PropertyBlock);

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null) m_PropertyBlock.Clear();
			else m_PropertyBlock.CopyFrom(properties.properties);
		}

		// The size of what is drawn, in local units, centred on the object; the kinds of renderer say it.
		protected virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);

		// The world box around the local bounds, through the object's Transform.
		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds;
				Matrix4x4 m = transform.localToWorldMatrix;
				Vector3 c = local.center, e = local.extents;
				Bounds world = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
					world.Encapsulate(m.MultiplyPoint3x4(c + corner));
				}
				return world;
			}
		}
	}
}
