using UnityEngine;

// sprite in 3d renderer could not be correctly sorted from UI ones. => Make a simple adapter for renderer chillin in canvas.
[RequireComponent (typeof (Renderer))]
public class RendererInCanvasAdapter : MonoBehaviour
{
	private Canvas	myCanvas;
	private Renderer	myRenderer;

	public	Canvas	MyCanvas
	{
		get
		{
			// Unity's null check also fetches the component again once the cached one is
			// destroyed.
			if (myCanvas == null)
			{
				myCanvas = GetComponentInParent<Canvas> ();
			}

			return myCanvas;
		}
	}

	public	Renderer	MyRenderer
	{
		get
		{
			if (myRenderer == null)
			{
				myRenderer = GetComponent<Renderer> ();
			}

			return myRenderer;
		}
	}

	void	Update()
	{
		// This is copied every frame so the renderer follows any change to the parent canvas
		// layer. The renderer is written only when the layer differs.
		string	sortingLayer = MyCanvas.sortingLayerName;

		if (MyRenderer.sortingLayerName != sortingLayer)
		{
			MyRenderer.sortingLayerName = sortingLayer;
		}
	}
}
