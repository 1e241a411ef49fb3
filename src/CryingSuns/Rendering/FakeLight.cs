/*
 * Describes one fake light: its type, colour, intensity, priority, range and attenuation. It
 * registers itself with AbstractFakeLightConsumerBehaviour while enabled. The values that depend
 * on the transform (squared range, attenuation distances and direction) are recomputed at most
 * once per frame, stamped with Time.frameCount, so transform changes later in the same frame are
 * not seen until the next frame. Lights compare by priority alone.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace CryingSuns.Rendering {
	[ExecuteInEditMode]
	public class FakeLight : MonoBehaviour, IComparable<FakeLight> {

		public const string PREFNAME_DISPLAY_FAKELIGHT_GIZMO = "cryingsuns.debug.fakeLightDisplayGizmo";

		[Header ("Lighting")]
		[SerializeField]
		private FakeLightType lightType;
		[FormerlySerializedAsAttribute ("_color")]
		public Color color = Color.white;
		[Range(0f, 10f)]
		public float intensity = 1f;
		/// <summary>
		/// Runtime-only scale, not saved with the object, applied on top of intensity in
		/// PremultipliedIntensity.
		/// </summary>
		[NonSerialized]
		public float intensityMultiplier = 1f;
		[Tooltip("The higher value, the higher priority")]
		[SerializeField]
		private int priority = 0;
		[SerializeField]
		private bool excludedFromAutoSelection = false;

		private float frameSqrMaxLightDistance;

		[Header("Area of Effect")]
		[SerializeField]
		private float maxLightDistance = 10;
		private int sqrMaxLightDistanceFrameIndex = -1;

		[Header("Near Attenuation")]
		[SerializeField]
		[Range(0f, 1f)]
		private float nearAttenuationStart = 0f;
		[Range(0f, 1f)]
		[SerializeField]
		private float nearAttenuationEnd = 0.5f;

		[Header("Far Attenuation")]
		[SerializeField]
		[Range(0f, 1f)]
		private float farAttenuationStart = 0.5f;
		[Range(0f, 1f)]
		[SerializeField]
		private float farAttenuationEnd = 1f;
		private int shaderAttenuationFrameIndex = -1;
		private Vector4 frameShaderAttenuation;

		private int directionFrameIndex = -1;
		private Vector4 frameDirection;

		[NonSerialized]
		public int distanceFrameCount;
		[NonSerialized]
		public AbstractFakeLightConsumerBehaviour distanceReferencial;
		[NonSerialized]
		public float distanceBuffer;

		public int Priority {
			get {
				return priority;
			}
		}

		public FakeLightType LightType {
			get {
				return lightType;
			}
		}

		/// <summary>
		/// Clamps a negative intensity or multiplier to zero in place before multiplying; intensity
		/// 2 with multiplier -1 stores 0 in the multiplier and returns 0.
		/// </summary>
		public float PremultipliedIntensity {
			get {
				if (intensity < 0f) {
					intensity = 0f;
				}
				if (intensityMultiplier < 0f) {
					intensityMultiplier = 0f;
				}
				return intensity * intensityMultiplier;
			}
		}
		
		public bool ExcludedFromAutoSelection {
			get {
				return excludedFromAutoSelection;
			}
		}
		
		/// <summary>
		/// The range is scaled by the X of the world scale only when the light is parented, so a
		/// range of 10 under a parent with lossyScale.x 0.5 gives 5.
		/// </summary>
		public float MaxLightDistance {
			get {
				float result = maxLightDistance;
				if (transform.parent != null) {
					result = maxLightDistance * transform.lossyScale.x;
				}
				return result;
			}
		}

		public float SqrMaxLightDistance {
			get {
				if (this.sqrMaxLightDistanceFrameIndex != Time.frameCount)
				{
					this.sqrMaxLightDistanceFrameIndex = Time.frameCount;
					this.frameSqrMaxLightDistance = Mathf.Pow(this.MaxLightDistance, 2f);
				}
				return this.frameSqrMaxLightDistance;
			}
		}

		/// <summary>
		/// Packs near start, near end, far start and far end as distances; the defaults 0, 0.5, 0.5
		/// and 1 with a range of 10 give (0, 5, 5, 10).
		/// </summary>
		public Vector4 ShaderAttenuation {
			get {
				if (shaderAttenuationFrameIndex != Time.frameCount) {
					shaderAttenuationFrameIndex = Time.frameCount;
					frameShaderAttenuation = new Vector4(nearAttenuationStart, nearAttenuationEnd, farAttenuationStart, farAttenuationEnd) * MaxLightDistance;
				}
				return frameShaderAttenuation;
			}
		}

		/// <summary>
		/// World direction of the local +X axis; normalising removes the transform's scale.
		/// </summary>
		public Vector4 Direction {
			get {
				if (directionFrameIndex != Time.frameCount) {
					directionFrameIndex = Time.frameCount;
					frameDirection = (transform.TransformPoint(Vector3.right) - transform.position).normalized;
				}
				return frameDirection;
			}
		}

		private void OnValidate ()
		{
			// Keeps each start at or below its end; reversed values collapse to the lower one, so
			// start 0.8 with end 0.3 leaves both at 0.3.
			nearAttenuationStart = Mathf.Min(nearAttenuationStart, nearAttenuationEnd);
			nearAttenuationEnd = Mathf.Max(nearAttenuationStart, nearAttenuationEnd);
			farAttenuationStart = Mathf.Min(farAttenuationStart, farAttenuationEnd);
			farAttenuationEnd = Mathf.Max(farAttenuationStart, farAttenuationEnd);
		}

		private void OnEnable ()
		{
			AbstractFakeLightConsumerBehaviour.RegisterFakeLight (this);
		}

		private void OnDisable ()
		{
			AbstractFakeLightConsumerBehaviour.UnregisterFakeLight (this);
		}

		/// <summary>
		/// Requires a strictly greater priority, so equal priorities return false.
		/// </summary>
		public bool HasPriorityOver (FakeLight _otherLight)
		{
			return CompareTo (_otherLight) > 0;
		}

		public int CompareTo (FakeLight _otherLight)
		{
			return Priority.CompareTo (_otherLight.Priority);
		}
	}
}
