/*
 * Fills its public light buffers at most once per frame through FillBuffers and exposes the
 * returned count as LightCount, so other code can read the results. It reports no consumer proxy
 * of its own.
 */
using UnityEngine;

namespace CryingSuns.Rendering {

	[ExecuteInEditMode]
	public class FakeLightConsumerProxy : AbstractFakeLightConsumerBehaviour
	{
		public readonly Vector4[] lightPositionsAndTypes = new Vector4[10];
		public readonly Vector4[] lightAttenuationsOrDirections = new Vector4[10];
		public readonly Vector4[] lightColorsAndIntensities = new Vector4[10];

		private int updateLightsFrameIndex = -1;

		public int LightCount
		{
			get;
			private set;
		}

		protected override FakeLightConsumerProxy ConsumerProxy
		{
			get {
				return null;
			}
		}

		protected override void UpdateLights ()
		{
			if (updateLightsFrameIndex != Time.frameCount)
			{
				updateLightsFrameIndex = Time.frameCount;
				LightCount = FillBuffers (lightPositionsAndTypes, lightAttenuationsOrDirections, lightColorsAndIntensities, true);
			}
		}
	}
}
