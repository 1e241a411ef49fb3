// Stand-in for LineWorks' LW_Canvas (the component holding a tree of LineWorks graphics; draws nothing), written from this project's calls.
using UnityEngine;

namespace LineWorks
{
	public class LW_Canvas : MonoBehaviour
	{
		private LW_Group graphicsGroup;

		public Color color = Color.white;

		public Material material;

		public bool raycastTarget = true;

		public FeatureMode featureMode;

		public StrokeDrawMode strokeDrawMode;

		public JoinsAndCapsMode joinsAndCapsMode;

		// The root group of the canvas' graphics.
		public LW_Group graphic
		{
			get
			{
				if (graphicsGroup == null)
				{
					graphicsGroup = ScriptableObject.CreateInstance<LW_Group>();
					graphicsGroup.name = "Root";
				}
				return graphicsGroup;
			}
			set { graphicsGroup = value; }
		}

		public LW_Group graphics => graphic;

		// Creates a child game object of the parent, named as given, that holds a new canvas.
		public static LW_Canvas Create(GameObject parentGameObject, string name, bool worldPositionStays)
		{
			GameObject canvasObject = new GameObject(name);
			if (parentGameObject != null)
				canvasObject.transform.SetParent(parentGameObject.transform, worldPositionStays);
			return canvasObject.AddComponent<LW_Canvas>();
		}
	}
}
