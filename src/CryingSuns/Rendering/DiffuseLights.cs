/*
 * Writes the fake lights gathered by the consumer base into this renderer's property block each
 * time lights are updated, along with a fade alpha read from an IFadable parent. The three static
 * arrays of ten entries are shared by every instance, and each call fills them and then copies
 * them into the block. The diffuse lighting keyword is switched on just before the object renders.
 */
using UnityEngine;

namespace CryingSuns.Rendering {
	[ExecuteInEditMode]
	public class DiffuseLights : AbstractFakeLightConsumerBehaviour, IMaterialPropertyBlockProvider
	{
		private static Vector4[] diffuseLightPositionsAndTypes = new Vector4[10];
		private static Vector4[] diffuseLightAttenuationsOrDirections = new Vector4[10];
		private static Vector4[] diffuseLightColorsAndIntensities = new Vector4[10];

		private MaterialPropertyBlock block;
		private bool didLookForFadable;

		private IFadable fadableParent;
		private IFadable FadableParent
		{
			get
			{
				if (!this.didLookForFadable)
				{
					this.fadableParent = this.GetComponentInParent<IFadable>();
				}
				return this.fadableParent;
			}
		}

		private void OnWillRenderObject ()
		{
			// The keyword is set on the shared material, so every renderer using that material
			// sees it.
			if (this.Renderer != null && this.Renderer.sharedMaterial != null)
			{
				this.Renderer.sharedMaterial.EnableKeyword("DIFFUSE_LIGHTING");
			}
		}

		protected override void UpdateLights ()
		{
			if (Renderer != null)
			{
				if (this.block == null)
				{
					this.block = new MaterialPropertyBlock ();
				}

				// Careful here; UnityEngine.Renderer.GetPropertyBlock() performs a copy internally.
				Renderer.GetPropertyBlock (this.block);
				// Reading the renderer's current block first keeps properties already set on it;
				// only the light and alpha entries are overwritten before the block is written
				// back.
				ModifyBlock (this.block);
				Renderer.SetPropertyBlock (this.block);
			}
		}

		public void ModifyBlock (MaterialPropertyBlock _block)
		{
			int lightCount = FillBuffers (diffuseLightPositionsAndTypes, diffuseLightAttenuationsOrDirections, diffuseLightColorsAndIntensities , true);
			// With no lights the arrays are not uploaded and the block keeps whatever it held, but
			// the count of zero is still written.
			if (lightCount > 0) {
				// Setting the entire array
				_block.SetVectorArray ("_DiffuseLightPositionsAndType", diffuseLightPositionsAndTypes);
				_block.SetVectorArray ("_DiffuseLightAttenuationsOrDirections", diffuseLightAttenuationsOrDirections);
				_block.SetVectorArray ("_DiffuseLightColorsAndIntensities", diffuseLightColorsAndIntensities);
			}
			_block.SetFloat ("_DiffuseLightCount", lightCount);

			float fadableAlpha = 1.0f;
			if (FadableParent != null) {
				fadableAlpha = FadableParent.Alpha;
			}
			_block.SetFloat ("_AlphaMultiplier", fadableAlpha);
		}
	}
}
