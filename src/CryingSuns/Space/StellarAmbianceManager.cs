/*
 * Drives the scene's back light, sun light, sun flare, skybox and the sun and planet visuals from
 * ambiance definitions. ApplyStellarLightAmbiance snapshots the current light and skybox values,
 * then blends them toward the new system and sun definitions. It does this either at once or over
 * a two-second DOTween sequence. ApplyPoiStyle shows or hides the planet and sets the back light
 * intensity. Both methods share the last applied system and planet definitions, so the back light
 * intensity ends up as the product of the two, whichever is applied second.
 */
using CryingSuns.Tools;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;

namespace CryingSuns.Space
{
	public class StellarAmbianceManager : AbstractStellarAmbianceConsumer
	{
		/// <summary>
		/// When set, Start applies the default ambiance without animation, but only if both
		/// defaults are assigned.
		/// </summary>
		[SerializeField]
		bool applyAmbianceAtAwake = false;

		[SerializeField]
		Light backLight = null;
		[SerializeField]
		Light sunLight = null;

		[SerializeField]
		StellarObjectViz planet = null;
		public StellarObjectViz Planet
		{
			get
			{
				return planet;
			}
		}
		[SerializeField]
		StellarObjectViz sun = null;
		public StellarObjectViz Sun
		{
			get
			{
				return sun;
			}
		}
		[SerializeField]
		LensFlare sunFlare = null;

		[SerializeField]
		SystemAmbianceDefinition defaultSystemAmbiance = null;
		[SerializeField]
		SunAmbianceDefinition defaultSunAmbiance = null;
		//Cache
		SystemAmbianceDefinition appliedSystemDefinition = null;
		/// <summary>
		/// The last definition passed to ApplyPoiStyle, or null when no planet is shown. Its
		/// BacklightIntensity scales the system back light intensity in both apply methods.
		/// </summary>
		StellarObjectAmbianceDefinition appliedStellarObjectAmbianceDefinition = null;

		/// <summary>
		/// A private copy of a system skybox material, created on the first blend and hidden from
		/// the hierarchy and from saving. Later blends copy new properties into this same instance,
		/// so RenderSettings.skybox never points at the shared asset that this code tints.
		/// </summary>
		Material skyboxMaterial = null;


		public bool HasDefaultAmbiance
		{
			get
			{
				return defaultSystemAmbiance != null && defaultSunAmbiance != null;
			}
		}

		void Start()
		{
			if (applyAmbianceAtAwake)
			{
				this.TryApplyDefaultAmbiance();
			}
		}

		/// <summary>
		/// Does nothing unless both defaults are assigned, and otherwise applies them immediately.
		/// </summary>
		public void TryApplyDefaultAmbiance()
		{
			if (this.HasDefaultAmbiance)
			{
				Assert.IsNotNull(defaultSystemAmbiance, "You should had a Default System ambiance if you want to apply it");
				Assert.IsNotNull(defaultSunAmbiance, "You should had a Default Sun ambiance if you want to apply it");
				this.ApplyStellarLightAmbiance(defaultSystemAmbiance, defaultSunAmbiance, true);
			}
		}

		/// <summary>
		/// Will apply an Ambiance Definition by destructuring it, as in, retrieve all the needed information to set the right
		/// lights and background.
		/// </summary>
		/// <param name="_ambianceDefinition">The Definition itself</param>
		/// <param name="_immediate">If true, will apply all values without animations</param>

		public override void ApplyStellarLightAmbiance(SystemAmbianceDefinition _ambianceDefinition, SunAmbianceDefinition _sunAmbianceDef, bool _immediate)
		{
			Assert.IsNotNull(_sunAmbianceDef, "No sun ambiance definition.");

			// PREVIOUS VALUES
			// ===============
			Color previousBackLightColor = this.backLight.color;
			// The starting values are captured once before blending, so every phase interpolates
			// from the same origin instead of from the values written by the previous update.
			float previousBackLightIntenstiy = this.backLight.intensity;
			Quaternion previousBackLightLocalRotation = this.backLight.transform.localRotation;

			Color previousSunLightColor = this.sunLight.color;
			float previousSunLightIntensity = this.sunLight.intensity;
			Quaternion previousSunLightLocalRotation = this.sunLight.transform.localRotation;

			Color previousSunFlareColor = this.sunFlare.color;

			// With no skybox set, the tint blend starts from black.
			Color previousSkyboxTint = RenderSettings.skybox != null ? RenderSettings.skybox.GetColor("_Tint") : Color.black;

			// LERP
			// ====
			UnityAction<float> lerpAmbiance = (_phase) =>
			{

				//BACKLIGHT
				backLight.color = Color.Lerp(previousBackLightColor, _ambianceDefinition.StellarObjectBackLightColor, _phase);
				// The target is the planet backlight factor (1 when there is no planet) times the
				// system intensity; for example, 0.5 × 2 gives 1. It is re-read on every phase, so
				// an ApplyPoiStyle call made during the tween changes where the blend ends.
				float backLightTargetIntensity = (appliedStellarObjectAmbianceDefinition != null ? appliedStellarObjectAmbianceDefinition.BacklightIntensity : 1f) * _ambianceDefinition.BackLightIntensity;
				backLight.intensity = Mathf.Lerp(previousBackLightIntenstiy, backLightTargetIntensity, _phase);

				backLight.transform.localRotation = Quaternion.Slerp(previousBackLightLocalRotation, Quaternion.Euler(_ambianceDefinition.BackLightRotation), _phase);

				//SUNLIGHT
				sunLight.intensity = Mathf.Lerp(previousSunLightIntensity, _ambianceDefinition.SunLightIntensity, _phase);

				//Set the rotation of the sun lights
				sunLight.transform.localRotation = Quaternion.Slerp(previousSunLightLocalRotation, Quaternion.Euler(_ambianceDefinition.SunLightRotation), _phase);

				//SKYBOX

				if (this.skyboxMaterial == null)
				{
					skyboxMaterial = new Material(_ambianceDefinition.SkyboxMaterial);
					skyboxMaterial.hideFlags = HideFlags.HideAndDontSave;
				} else
				{
					// Copying the target material's properties also overwrites _Tint, so the tint
					// has to be set after this copy on every phase.
					skyboxMaterial.CopyPropertiesFromMaterial(_ambianceDefinition.SkyboxMaterial);
				}

				skyboxMaterial.SetColor("_Tint", Color.Lerp(previousSkyboxTint, _ambianceDefinition.SkyboxTint, _phase));

				// Reassigning the skybox each phase makes the first created copy take effect.
				RenderSettings.skybox = skyboxMaterial;

				//HACK SUNLIGHT COLOR
				if (_sunAmbianceDef != null)
				{
					// The sun light colour follows the sun's rim colour, and the lens flare
					// follows the flare colour.
					this.sunLight.color = Color.Lerp(previousSunLightColor, _sunAmbianceDef.SunRimColor, _phase);
					this.sunFlare.color = Color.Lerp(previousSunFlareColor, _sunAmbianceDef.SunFlareColor, _phase);
				}
			};

			if (_sunAmbianceDef != null)
			{
				// The sun's material, rotation and scale switch at once; only the lights and
				// skybox blend.
				sun.ApplyAmbianceDefinition(_sunAmbianceDef);
			}


			// FINISH SEQUENCE
			// ===============

			TweenCallback onComplete = () =>
			{
				//Ensure final value is good
				lerpAmbiance(1f);


				//Clear
				this.ClearAmbianceTransitionSequence();
			};


			// This is recorded before any tween runs, so an ApplyPoiStyle call during the blend
			// already uses the new system back light intensity.
			appliedSystemDefinition = _ambianceDefinition;

			// Immediate or tween ?
			// ====================

			if (_immediate)
			{
				// The completion callback lerps at phase 1 and then clears the transition
				// sequence, so the immediate path ends in the same state as a finished tween.
				onComplete();

			} else
			{
				// The previous transition sequence is cleared before a new one is stored in
				// ambianceTransitionSequence.
				this.ClearAmbianceTransitionSequence();

				ambianceTransitionSequence = DOTween.Sequence();

				ambianceTransitionSequence.OnComplete(onComplete);

				float phase = 0f;
				// Tweens a local phase from 0 to 1 over two seconds and feeds each update to
				// lerpAmbiance. Completion then forces phase 1 exactly.
				ambianceTransitionSequence.Append(DOTween.To(() => phase, (x) => phase = x, 1f, 2f).OnUpdate(passPhase));

				void passPhase()
				{
					lerpAmbiance(phase);
				};
			}
		}

		/// <summary>
		/// A null definition hides the planet and leaves the back light untouched. Otherwise, the
		/// planet takes the definition, and the back light jumps without tweening to the system
		/// intensity (1 if no system was applied yet) times the planet factor.
		/// </summary>
		public override void ApplyPoiStyle(StellarObjectAmbianceDefinition _ambianceDefinition, bool _immediate)
		{
			bool hasPlanet = _ambianceDefinition != null;
			this.appliedStellarObjectAmbianceDefinition = _ambianceDefinition;

			this.planet.gameObject.SetActive(hasPlanet);

			if (hasPlanet)
			{
				this.planet.gameObject.SetActive(true);

				this.planet.ApplyAmbianceDefinition(this.appliedStellarObjectAmbianceDefinition);

				this.backLight.intensity = (this.appliedSystemDefinition != null ? this.appliedSystemDefinition.BackLightIntensity : 1f) * appliedStellarObjectAmbianceDefinition.BacklightIntensity;
			}
		}
	}

}
