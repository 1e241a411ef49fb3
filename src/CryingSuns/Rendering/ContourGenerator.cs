using System.Collections.Generic;
using CryingSuns.Fight;
using UnityEngine;
using UnityEngine.UI;
using CryingSuns.Tools;

namespace CryingSuns.Rendering {
	/// <summary>
	/// Renders up to three silhouette passes into one shared render texture each frame:
	/// selected/hovered objects, attacked objects, then the attack UI layer. A pass clears the
	/// texture only when no earlier pass drew this frame, so all passes end up in the same image.
	/// </summary>
	public class ContourGenerator : MonoBehaviour {

		private Dictionary<GameObject, int> previousLayerMap = new Dictionary<GameObject, int>();

		// Unity Physics Layer
		private const int ISOLATION_LAYER = 31;
		private const int ATTACK_UI = 29;
		private const string ALPHACUTOFF_PROPERTY_NAME = "_AlphaCutoff";

		[SerializeField]
		private Camera silhouetteCamera; //The camera generating the silhouettes
		
		[Header("Shaders")]
		[SerializeField]
		private Shader selectedAndHoveredShader;
		[SerializeField]
		private Shader attackedShader;
		[SerializeField]
		private Shader targetLineShader;

		[Header("Image Controls")]
		[SerializeField]
		private RawImage selectedAndHoveredImage;
		[SerializeField]
		private RawImage attackedImage;
		[SerializeField]
		private RawImage targetLineImage;

		private RenderTexture targetRenderTexture;

		private void InitSilhouetteCamera () {
			var referenceCamera = FightController.ReferenceCamera;

			silhouetteCamera.CopyFrom (referenceCamera);
			// The camera is disabled so it draws only through the explicit render calls in
			// LateUpdate.
			silhouetteCamera.enabled = false; // This camera is to be rendered manually
			silhouetteCamera.backgroundColor = Color.clear;

			UpdateRenderTexture ();
			silhouetteCamera.targetTexture = targetRenderTexture;
			selectedAndHoveredImage.texture = targetRenderTexture;
			attackedImage.texture = targetRenderTexture;
			targetLineImage.texture = targetRenderTexture;
		}

		private void OnDestroy () {
			if (targetRenderTexture != null) {
				targetRenderTexture.Release ();
				targetRenderTexture = null;
			}
		}

		/// <summary>
		/// The texture is only rebuilt when missing or when the camera's pixel size changes. A
		/// created RenderTexture is released before its size is changed, and the same object is
		/// kept so the images keep pointing at it.
		/// </summary>
		private void UpdateRenderTexture () {
			if (targetRenderTexture == null
				|| targetRenderTexture.width != silhouetteCamera.pixelWidth
				|| targetRenderTexture.height != silhouetteCamera.pixelHeight) {

				if (targetRenderTexture == null) {
					targetRenderTexture = new RenderTexture (
						silhouetteCamera.pixelWidth,
						silhouetteCamera.pixelHeight,
						0,
						RenderTextureFormat.ARGB32
						);
				} else {
					targetRenderTexture.Release ();
				}
				targetRenderTexture.width = silhouetteCamera.pixelWidth;
				targetRenderTexture.height = silhouetteCamera.pixelHeight;
				targetRenderTexture.filterMode = FilterMode.Point;
			}
		}

		void LateUpdate () {
			// Called every frame so the silhouette camera follows the reference camera and the
			// texture follows its size.
			InitSilhouetteCamera ();

			//Generate the silhouettes
			float originalAlpha = Shader.GetGlobalFloat(ALPHACUTOFF_PROPERTY_NAME);
			// Alpha cutoff stays at zero until the last pass ends and is then restored. Returning
			// early between here and the restore would leave the global at zero for every other
			// shader.
			Shader.SetGlobalFloat (ALPHACUTOFF_PROPERTY_NAME, 0.0f);
			bool selectedAndHoveredWroteStencil = false;
			if (BattlefieldUI.Instance != null) {

				foreach (var item in BattlefieldUI.Instance.SelectedAndHoveredSquadronShipViz) {
					if (item != null && item.IsActiveOnBattlefield) {
						// Previously we isolated only renderers, however we found that we need to isolate particle effects as well as such
						item.gameObject.ESetLayerBut<TrailRenderer>(ISOLATION_LAYER, true, null, previousLayerMap);
						selectedAndHoveredWroteStencil = true;
					}
				}

				foreach (var item in BattlefieldUI.Instance.HoveredHcoViz) {
					if (item != null) {
						item.gameObject.ESetLayerBut<Collider>(ISOLATION_LAYER, true, item.ChildrenToIgnoreForOutline, previousLayerMap);
						selectedAndHoveredWroteStencil = true;
					}
				}
			}

			if (selectedAndHoveredWroteStencil) {
				silhouetteCamera.clearFlags = CameraClearFlags.SolidColor;

				//Only render logic relative to isolated
				silhouetteCamera.cullingMask = 1 << ISOLATION_LAYER;

				//Render with a dedicated shader
				silhouetteCamera.NoCanvasRenderWithShader(selectedAndHoveredShader, "");

				//Release isolated gameobject
				foreach(KeyValuePair<GameObject, int> kvp in previousLayerMap)
				{
					// Layers are restored before the next pass, so the attacked pass renders only
					// its own objects on the isolation layer.
					kvp.Key.ESetLayer(kvp.Value);
				}
				// Clearing stops entries from being restored a second time by the attacked pass.
				previousLayerMap.Clear ();
			}

			bool attackedWroteInStencil = false;
			if (BattlefieldUI.Instance != null) {
				foreach (var item in BattlefieldUI.Instance.AttackedSquadronShipViz) {
					if (item != null && item.IsActiveOnBattlefield) {
						// Previously we isolated only renderers, however we found that we need to isolate particle effects as well as such
						item.gameObject.ESetLayerBut<TrailRenderer>(ISOLATION_LAYER, true, null, previousLayerMap);
						attackedWroteInStencil = true;
					}
				}
			}

			if (attackedWroteInStencil) {
				// Clears only if the selected/hovered pass drew nothing; otherwise it would erase
				// that silhouette.
				silhouetteCamera.clearFlags = selectedAndHoveredWroteStencil ? CameraClearFlags.Nothing : CameraClearFlags.SolidColor;

				//Only render logic relative to isolated
				silhouetteCamera.cullingMask = 1 << ISOLATION_LAYER;

				//Render with a dedicated shader
				silhouetteCamera.NoCanvasRenderWithShader(attackedShader, "");

				//Release isolated gameobject
				foreach(KeyValuePair<GameObject, int> kvp in previousLayerMap)
				{
					kvp.Key.ESetLayer(kvp.Value);
				}
				previousLayerMap.Clear ();
			}

			// This pass always runs. When neither earlier pass drew, it is the one that clears
			// last frame's silhouettes.
			silhouetteCamera.cullingMask = 1 << ATTACK_UI;

			silhouetteCamera.clearFlags = (selectedAndHoveredWroteStencil || attackedWroteInStencil) ? CameraClearFlags.Nothing : CameraClearFlags.SolidColor;

			//Render
			silhouetteCamera.NoCanvasRenderWithShader(targetLineShader, "");

			//Re enable alpha cutoff for other effects now that we're done with silhouettes
			Shader.SetGlobalFloat (ALPHACUTOFF_PROPERTY_NAME, originalAlpha);
		}
	}
}
