// Stand-in for Unity's CanvasGroup, written from this project's calls.
namespace UnityEngine
{
	// The alpha and interaction settings of a UI subtree, held as set.
	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}
}
