using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Rendering
{
	/// <summary>
	/// Base of the behaviours lit by the fake lights (<see cref="FakeLight"/>): picks, each frame, the lights that reach
	/// the object (the listed ones, the detected ones, or both) and gives them to the subclass through
	/// <see cref="FillBuffers"/>, from the highest priority and the nearest. A consumer with a
	/// <see cref="ConsumerProxy"/> takes the lights its proxy picked instead.
	/// </summary>
	public abstract class AbstractFakeLightConsumerBehaviour : MonoBehaviour
	{
		// Every enabled fake light, for the automatic detection.
		private static readonly List<FakeLight> registeredLights = new List<FakeLight>();

		// The lights picked by the consumer being filled (reused from one call to the next).
		private static readonly List<FakeLight> candidateLights = new List<FakeLight>();

		[SerializeField]
		private LightSourcesDetectionStrategy detectionStrategy = LightSourcesDetectionStrategy.ListedAndAuto;

		[Tooltip("Ignores the lights placed inside this object's hierarchy")]
		[SerializeField]
		private bool excludeOwnLights = true;

		/// <summary>
		/// -1 sets every bit, so lights on all layers are accepted.
		/// </summary>
		[SerializeField]
		private LayerMask autoDetectionLayerMask = -1;

		[SerializeField]
		private List<FakeLight> listedLights = new List<FakeLight>();

		[Tooltip("When set, the lights are those the proxy picked")]
		[SerializeField]
		private FakeLightConsumerProxy consumerProxy;

		private Renderer consumerRenderer;

		public LightSourcesDetectionStrategy DetectionStrategy
		{
			get { return this.detectionStrategy; }
		}

		public bool ExcludeOwnLights
		{
			get { return this.excludeOwnLights; }
		}

		public Renderer Renderer
		{
			get
			{
				if (this.consumerRenderer == null)
				{
					this.consumerRenderer = this.GetComponent<Renderer>();
				}
				return this.consumerRenderer;
			}
		}

		protected virtual FakeLightConsumerProxy ConsumerProxy
		{
			get { return this.consumerProxy; }
		}

		public static void RegisterFakeLight(FakeLight _light)
		{
			// Null and already registered lights are ignored, so the registry holds no duplicates.
			if (_light != null && !registeredLights.Contains(_light))
			{
				registeredLights.Add(_light);
			}
		}

		public static void UnregisterFakeLight(FakeLight _light)
		{
			registeredLights.Remove(_light);
		}

		public void AddListedLight(FakeLight _light)
		{
			if (_light != null && !this.listedLights.Contains(_light))
			{
				this.listedLights.Add(_light);
			}
		}

		public void ConfigureDetectionStrategy(LightSourcesDetectionStrategy _strategy, bool _excludeOwnLights, LayerMask _layerMask)
		{
			this.detectionStrategy = _strategy;
			this.excludeOwnLights = _excludeOwnLights;
			this.autoDetectionLayerMask = _layerMask;
		}

		/// <summary>
		/// Gives the lights to the renderer (called each frame).
		/// </summary>
		protected abstract void UpdateLights();

		/// <summary>
		/// LateUpdate runs after every Update, so light positions have already moved this frame.
		/// </summary>
		private void LateUpdate()
		{
			this.UpdateLights();
		}

		/// <summary>
		/// Writes the lights that reach this object in the buffers, from the highest priority and the nearest, as many as
		/// the buffers hold: position and type (w: 0 point, 1 directional), attenuation (point) or direction
		/// (directional), colour and intensity (a). Directional lights are left out unless _withDirectionalLights.
		/// Returns the number of lights written.
		/// </summary>
		protected int FillBuffers(Vector4[] _positionsAndTypes, Vector4[] _attenuationsOrDirections, Vector4[] _colorsAndIntensities, bool _withDirectionalLights)
		{
			// The shortest buffer sets the limit; for example, lengths 8, 8 and 4 write at most 4
			// lights.
			int capacity = Mathf.Min(_positionsAndTypes.Length, Mathf.Min(_attenuationsOrDirections.Length, _colorsAndIntensities.Length));

			FakeLightConsumerProxy proxy = this.ConsumerProxy;
			// A consumer that is its own proxy picks its lights itself; copying from itself would
			// call its own UpdateLights again.
			if (proxy != null && proxy != this)
			{
				return this.CopyFromProxy(proxy, _positionsAndTypes, _attenuationsOrDirections, _colorsAndIntensities, _withDirectionalLights, capacity);
			}

			this.PickLights(_withDirectionalLights);

			int count = Mathf.Min(capacity, candidateLights.Count);
			for (int i = 0; i < count; i++)
			{
				FakeLight light = candidateLights[i];
				Vector3 position = light.transform.position;
				bool isDirectional = light.LightType == FakeLightType.Directional;
				// w holds the light type as a float; CopyFromProxy compares it with the same cast.
				_positionsAndTypes[i] = new Vector4(position.x, position.y, position.z, (float)light.LightType);
				_attenuationsOrDirections[i] = isDirectional ? light.Direction : light.ShaderAttenuation;
				_colorsAndIntensities[i] = new Vector4(light.color.r, light.color.g, light.color.b, light.PremultipliedIntensity);
			}
			// candidateLights is shared by every consumer, so it is emptied before returning.
			candidateLights.Clear();
			return count;
		}

		private int CopyFromProxy(FakeLightConsumerProxy _proxy, Vector4[] _positionsAndTypes, Vector4[] _attenuationsOrDirections, Vector4[] _colorsAndIntensities, bool _withDirectionalLights, int _capacity)
		{
			// The proxy recomputes on each copy, so several consumers sharing one proxy refresh it
			// several times per frame.
			_proxy.UpdateLights();

			int count = 0;
			for (int i = 0; i < _proxy.LightCount && count < _capacity; i++)
			{
				Vector4 positionAndType = _proxy.lightPositionsAndTypes[i];
				// Skipped directional lights take no slot, so count can be below the proxy's
				// LightCount.
				if (!_withDirectionalLights && positionAndType.w == (float)FakeLightType.Directional)
				{
					continue;
				}
				_positionsAndTypes[count] = positionAndType;
				_attenuationsOrDirections[count] = _proxy.lightAttenuationsOrDirections[i];
				_colorsAndIntensities[count] = _proxy.lightColorsAndIntensities[i];
				count++;
			}
			return count;
		}

		// Fills candidateLights with the lights that reach this object, sorted.
		private void PickLights(bool _withDirectionalLights)
		{
			candidateLights.Clear();

			if (this.detectionStrategy != LightSourcesDetectionStrategy.AutoOnly)
			{
				foreach (FakeLight light in this.listedLights)
				{
					if (light != null && light.isActiveAndEnabled)
					{
						this.TryAddCandidate(light, _withDirectionalLights);
					}
				}
			}

			if (this.detectionStrategy != LightSourcesDetectionStrategy.ListedOnly)
			{
				// Destroyed lights, which Unity reports as null, are purged before the loop.
				registeredLights.RemoveAll(light => light == null);
				foreach (FakeLight light in registeredLights)
				{
					if (!light.ExcludedFromAutoSelection
						&& light.isActiveAndEnabled
						&& (this.autoDetectionLayerMask.value & (1 << light.gameObject.layer)) != 0
						&& !(this.excludeOwnLights && this.IsOwnLight(light)))
					{
						this.TryAddCandidate(light, _withDirectionalLights);
					}
				}
			}

			candidateLights.Sort(this.CompareCandidates);
		}

		// Adds the light if it is not there yet and reaches this object (a directional light reaches everything, a point
		// light reaches as far as its MaxLightDistance). Its distance to this object is kept on it for the sort.
		private void TryAddCandidate(FakeLight _light, bool _withDirectionalLights)
		{
			// Stops a light that is both listed and registered from being added twice.
			if (candidateLights.Contains(_light))
			{
				return;
			}

			if (_light.LightType == FakeLightType.Directional)
			{
				if (!_withDirectionalLights)
				{
					return;
				}
				// A distance of 0 puts directional lights before point lights of equal priority.
				_light.distanceBuffer = 0f;
			}
			else
			{
				// Squared distances avoid a square root; a light 3 units away gives 9.
				float sqrDistance = (_light.transform.position - this.transform.position).sqrMagnitude;
				if (sqrDistance > _light.SqrMaxLightDistance)
				{
					return;
				}
				_light.distanceBuffer = sqrDistance;
			}
			// A light shared by several consumers has its distance overwritten by each one. These
			// fields record which consumer and frame the value belongs to.
			_light.distanceReferencial = this;
			_light.distanceFrameCount = Time.frameCount;
			candidateLights.Add(_light);
		}

		private bool IsOwnLight(FakeLight _light)
		{
			// Starts at the light's own transform, so a light on this very object counts as its
			// own.
			for (Transform current = _light.transform; current != null; current = current.parent)
			{
				if (current == this.transform)
				{
					return true;
				}
			}
			return false;
		}

		// The highest priority first, then the nearest.
		private int CompareCandidates(FakeLight _first, FakeLight _second)
		{
			// The swapped arguments sort by descending priority; ties go to the smaller squared
			// distance.
			int byPriority = _second.CompareTo(_first);
			if (byPriority != 0)
			{
				return byPriority;
			}
			return _first.distanceBuffer.CompareTo(_second.distanceBuffer);
		}
	}
}
