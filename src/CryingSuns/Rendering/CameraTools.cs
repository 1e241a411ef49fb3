using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Rendering
{
	/// <summary>
	/// Camera helpers.
	/// </summary>
	public static class CameraTools
	{
		/// <summary>
		/// One shared buffer is reused by every call, so no list is allocated per render.
		/// </summary>
		private static readonly List<Canvas> hiddenCanvases = new List<Canvas>();

		/// <summary>
		/// Renders the camera with the replacement shader, without the canvases a camera would draw (those not in
		/// screen space overlay): they are disabled for the render and enabled again after it.
		/// </summary>
		public static void NoCanvasRenderWithShader(this Camera _camera, Shader _shader, string _replacementTag)
		{
			hiddenCanvases.Clear();
			foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>())
			{
				// Only canvases enabled right now are recorded, so canvases already off stay off
				// after the render.
				if (canvas.enabled && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
				{
					canvas.enabled = false;
					hiddenCanvases.Add(canvas);
				}
			}

			try
			{
				_camera.RenderWithShader(_shader, _replacementTag);
			}
			finally
			{
				foreach (Canvas canvas in hiddenCanvases)
				{
					// A canvas destroyed during the render compares equal to null and is skipped.
					if (canvas != null)
					{
						canvas.enabled = true;
					}
				}
				hiddenCanvases.Clear();
			}
		}
	}
}
