/*
 * Renders the characters into a downsampled reflection texture and feeds it, with the sun's screen
 * position, to the glass RawImage's material. Awake creates the blur material and a disabled child
 * camera, and LateUpdate needs both. Each LateUpdate resizes and clears the texture, copies the
 * characters reference camera into the child camera and renders through CameraTools with the
 * replacement shader. It then optionally blurs the result in place. Because the material is marked
 * dirty every frame, the UI calls GetModifiedMaterial again, which binds the texture and
 * recomputes the sun values from spaceCamera.
 */
using UnityEngine;
using UnityEngine.UI;
using CryingSuns.Rendering;

namespace CryingSuns
{
	[RequireComponent(typeof(RawImage))]
	public class CommandCenterGlassWindow : MonoBehaviour, IMaterialModifier
	{
		[Header("Blur")]
		[SerializeField, Range(1, 10)] int downsampleRatio = 1;
		
		[Header("Cameras")]
		[SerializeField] Camera referenceCamera;
		[SerializeField] Camera spaceCamera;
		[Header("Characters")]
		[SerializeField] Camera charactersReferenceCamera;
		/// <summary>
		/// Subtracted from the reference camera's z each frame: a reference at z -10 with 5 here
		/// renders from z -15.
		/// </summary>
		[SerializeField] float cameraPosition;
		[SerializeField] Shader charactersReplacementShader;
		[SerializeField] Shader blurShader;
		/// <summary>
		/// The blur runs only when both blurIterations and blurSize are above zero.
		/// </summary>
		[SerializeField, Range(0, 4)] int blurIterations;
		[SerializeField, Range(0, 10)] float blurSize;

		RenderTexture glassWindowTexture;
		
		Material glassMaterial;
		Material blurMaterial;
		
		Camera charactersRenderCamera;
		
		void Awake()
		{
			blurMaterial = new Material(blurShader);
			blurMaterial.hideFlags = HideFlags.DontSave;
			
			var glassCharCamGO = new GameObject("Glass Window Characters Camera");
			glassCharCamGO.transform.SetParent(transform, false);
			glassCharCamGO.transform.localPosition = Vector3.zero;
			charactersRenderCamera = glassCharCamGO.AddComponent<Camera>();
			charactersRenderCamera.enabled = false;
			GetComponent<RawImage>().enabled = true;
		}
		
		/// <summary>
		/// An existing texture is released before its size changes, since Unity does not allow
		/// resizing a created render texture. Unity creates it again at the new size when it is
		/// next used.
		/// </summary>
		void UpdateRenderTexture()
		{
			int width = referenceCamera.pixelWidth / downsampleRatio;
			int height = referenceCamera.pixelHeight / downsampleRatio;
			
			if (glassWindowTexture == null
			 || width != glassWindowTexture.width
			 || height != glassWindowTexture.height)
			{
				if (glassWindowTexture == null)
				{
					glassWindowTexture = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
					glassWindowTexture.filterMode = FilterMode.Point;
				}
				else
				{
					glassWindowTexture.Release();
				}
				glassWindowTexture.width = width;
				glassWindowTexture.height = height;
			}
		}
		
		/// <summary>
		/// Runs one material pass from _sourceRT into a new temporary, then swaps the reference to
		/// it. _sourceRT must come from GetTemporary because it is released here, and the caller
		/// then owns the returned temporary.
		/// </summary>
		void ApplyBlur(ref RenderTexture _sourceRT, int _materialPass)
		{
			var tmpRT = RenderTexture.GetTemporary(_sourceRT.width, _sourceRT.height, 0, _sourceRT.format);
			tmpRT.filterMode = FilterMode.Point;
			Graphics.Blit(_sourceRT, tmpRT, blurMaterial, _materialPass);
			RenderTexture.ReleaseTemporary(_sourceRT);
			_sourceRT = tmpRT;
		}
		
		void LateUpdate()
		{
			// Forces the UI to rebuild its material, so the sun values in GetModifiedMaterial
			// follow the space camera every frame.
			GetComponent<RawImage>().SetMaterialDirty();
			
			UpdateRenderTexture();
			
			// Clears only the color, to transparent, and then restores the previously active
			// target.
			var oldRT = RenderTexture.active;
			RenderTexture.active = glassWindowTexture;
			GL.Clear(false, true, Color.clear);
			RenderTexture.active = oldRT;
			
			charactersRenderCamera.CopyFrom(charactersReferenceCamera);
			// Clearing only depth keeps the transparent clear above as the background of the
			// character render.
			charactersRenderCamera.clearFlags = CameraClearFlags.Depth;
			charactersRenderCamera.targetTexture = glassWindowTexture;
			charactersRenderCamera.transform.position = charactersReferenceCamera.transform.position - new Vector3(0f, 0f, cameraPosition);
			
			CameraTools.NoCanvasRenderWithShader(charactersRenderCamera, charactersReplacementShader, string.Empty);
			
			// Blurs a temporary copy of the texture. Each iteration sets _Parameter.x to blurSize
			// + i (blurSize 2 with 3 iterations gives 2, 3, 4) and runs pass 1 then pass 2. The
			// result is copied back and the last temporary is released.
			if (blurSize > 0f && blurIterations > 0)
			{
				var blurringRT = RenderTexture.GetTemporary(glassWindowTexture.width, glassWindowTexture.height, 0, glassWindowTexture.format);
				blurringRT.filterMode = FilterMode.Point;
				Graphics.Blit(glassWindowTexture, blurringRT);
				
				for (int i = 0; i < blurIterations; i++)
				{
					blurMaterial.SetVector("_Parameter", new Vector4(blurSize + i, 0f, 0f, 0f));
					ApplyBlur(ref blurringRT, 1);
					ApplyBlur(ref blurringRT, 2);
				}
				
				Graphics.Blit(blurringRT, glassWindowTexture);
				RenderTexture.ReleaseTemporary(blurringRT);
			}
		}
		
		/// <summary>
		/// The material copy is made on the first call and refreshed from the base material
		/// afterwards, so one instance carries the texture and the sun values.
		/// </summary>
		public Material GetModifiedMaterial(Material baseMaterial)
		{
			if (glassMaterial == null)
			{
				glassMaterial = new Material(baseMaterial);
			}
			else
			{
				glassMaterial.CopyPropertiesFromMaterial(baseMaterial);
			}
			
			glassMaterial.SetTexture("_ReflectionTex", glassWindowTexture);
			
			// Viewport offset of the world origin from the screen center, with depth dropped:
			// centered gives (0,0), and viewport (0.75,0.5) gives (0.25,0).
			var camToSun = (Vector2)(spaceCamera.WorldToViewportPoint(Vector3.zero) - new Vector3(0.5f, 0.5f));
			glassMaterial.SetVector("_SunCenteredViewportPos", camToSun);
			
			// Degrees from the right, counterclockwise positive and within ±180: (0.25,0) gives 0
			// and (0,-0.25) gives -90.
			float sunAngle = Vector2.SignedAngle(Vector2.right, camToSun);
			glassMaterial.SetFloat("_SunAngle", sunAngle);
			
			return glassMaterial;
		}
	}
}
