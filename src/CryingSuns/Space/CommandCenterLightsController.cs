/*
 * Drives the command center's fake lighting from the current star system's sun.
 * ApplyStellarLightAmbiance sets the sun's colors, either at once or over a two-second tween. When
 * it finishes, it wires every officer's Spine renderers to the shared lights and subscribes to
 * officer add and remove events. Each frame, Update projects the sun into the characters' camera,
 * moves the sun lights there and scales rim, interior and sun intensities from the sun's screen
 * coverage and darkeningRatio. ApplyBrokenLight switches to a red, endlessly looping alarm and
 * sets broken, so Update stops driving the central pod light.
 */
using System;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;
using CryingSuns.Rendering;
using CryingSuns.Tools;

namespace CryingSuns.Space
{
    public class CommandCenterLightsController : AbstractStellarAmbianceConsumer
    {
        [SerializeField]
        private StellarAmbianceManager ambianceManager;

        [Header("Command Center Outside")]
        [SerializeField]
        private FakeLight sunRimLight;
        [SerializeField]
        private FakeLight sunDiffuseLight;
        [SerializeField]
        [Range(0f,1f)]
        private float minRimIntensityMultiplier;
        [SerializeField]
        [Range(0f,1f)]
        private float sunCoveredSurfaceForMaxIntensity = 0.5f;
        [SerializeField]
        private Camera spaceReferenceCamera;

        [Header("Command Center Inside")]
        [SerializeField]
        private FakeLight interiorLight;
        [SerializeField]
        private FakeLight interiorLightForWall;
        [SerializeField]
        private FakeLight rightPodScreenLight;
        [SerializeField]
        private FakeLight wallInDiffuseLight;
        [SerializeField]
        private Camera charactersReferenceCamera;
        [SerializeField]
        private AllCharactersController allCharactersController;
        [SerializeField]
        private RimGenerator charactersRimGenerator;
        [SerializeField]
        private FakeLight centralPodLight;
        [SerializeField]
        private FakeLight[] otherPodLights;
        [SerializeField]
        private RawImage uiImage;
        [SerializeField]
        private Material uiImageMaterial;
        [SerializeField]
        private SpriteRenderer[] glassBottomBorders;
        [SerializeField]
        private CanvasGroup systemFailure;

        /// <summary>
        /// Set once listeners are subscribed, so TearDownEventListeners only unsubscribes when
        /// there is something to remove.
        /// </summary>
        bool eventListenersAdded = false;

        private Sequence warningSequence;

        [NonSerialized]
        public float darkeningRatio;

        /// <summary>
        /// Set by ApplyBrokenLight so that Update leaves the central pod light's multiplier at the
        /// alarm value.
        /// </summary>
        private bool broken;

        private void SetupEventListeners()
        {
            // Unsubscribing first keeps repeated ambiance changes from stacking duplicate handlers
            // on the character events.
            TearDownEventListeners();

            allCharactersController.OnCharacterAdded += OnCharacterAddedCb;
            allCharactersController.OnCharacterRemoved += OnCharacterRemovedCb;

            eventListenersAdded = true;
        }

        private void TearDownEventListeners()
        {
            if (eventListenersAdded)
            {
                allCharactersController.OnCharacterAdded -= OnCharacterAddedCb;
                allCharactersController.OnCharacterRemoved -= OnCharacterRemovedCb;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            TearDownEventListeners();

            // Kill tweener
            if (warningSequence != null)
            {
                // Passing false kills without firing completion callbacks.
                warningSequence.Kill(false);
                warningSequence = null;
            }
        }

        public override void ApplyStellarLightAmbiance(SystemAmbianceDefinition _ambianceDefinition, SunAmbianceDefinition _sunAmbianceDefefinition, bool _immediate)
        {
            // Null sun data only raises a Unity assertion, and nothing is changed.
            if (_sunAmbianceDefefinition != null)
            {
                // setUp lerpAmbiance
                Color previousCharacterReflectionDyerColor = CommandCenterCharacterReflectionDyer.tintColor;
                Color previousCommandCenterViewAmbianceColor = CommandCenterView.Instance.ambianceColor;
                Color previousSunRimLight = sunRimLight.color;
                Color previousSunDiffuseLight = sunDiffuseLight.color;
                Color previousWallInDiffuseLight = wallInDiffuseLight.color;
                UnityAction<float> lerpAmbiance = (float _phase) =>
                {
                    CommandCenterCharacterReflectionDyer.tintColor = Color.Lerp(previousCharacterReflectionDyerColor, _sunAmbianceDefefinition.SunHaloColor, _phase);
                    CommandCenterView.Instance.ambianceColor = Color.Lerp(previousCommandCenterViewAmbianceColor, _sunAmbianceDefefinition.SunHaloColor.EDarken(0.5f), _phase);

                    sunRimLight.color = Color.Lerp(previousSunRimLight, _sunAmbianceDefefinition.SunRimColor, _phase);
                    sunDiffuseLight.color = Color.Lerp(previousSunDiffuseLight, _sunAmbianceDefefinition.SunHaloColor, _phase);
                    wallInDiffuseLight.color = Color.Lerp(previousWallInDiffuseLight, _sunAmbianceDefefinition.SunHaloColor, _phase);
                };
                // setUp animationCompleteCallback
                TweenCallback animComplete = () =>
                {
                    // Forcing phase 1 lands exactly on the target colors even when the tween ended
                    // with a phase slightly short of 1, or none ran.
                    lerpAmbiance(1f);

                    // Officers already present are wired here, and later arrivals through the
                    // listeners subscribed just after.
                    foreach (CommandCenterOfficerVizPrefab officer in allCharactersController.Characters)
                    {
                        UpdateCharacterSetup(officer);
                    }

                    SetupEventListeners();

                    ClearAmbianceTransitionSequence();
                };
                // animate!
                if (_immediate)
                {
                    animComplete();
                }
                else
                {
                    // Any running transition is cleared first, so two sequences never write the
                    // same colors at once.
                    ClearAmbianceTransitionSequence();
                    ambianceTransitionSequence = DOTween.Sequence();

                    ambianceTransitionSequence.OnComplete(animComplete);

                    float phase = 0f;
                    // Tweens a local phase from 0 to 1 over 2 seconds, and each update re-applies
                    // the blend at that phase.
                    ambianceTransitionSequence.Append(DOTween.To(() => phase, (float x) => { phase = x; }, 1f, 2f)
                        .OnUpdate(() =>
                    {
                        lerpAmbiance(phase);
                    }));
                }
            }
            else
            {
                Assert.IsTrue(false, "_sunAmbianceDefefinition should not be null !");
            }
        }

        public override void ApplyPoiStyle(StellarObjectAmbianceDefinition _ambianceDefinition, bool _immediate)
        {
        }

        /// <summary>
        /// Switches to the failure state: the alarm panel is shown, the central pod light and glass
        /// borders go red, and the other interior lights are zeroed.
        /// </summary>
        public void ApplyBrokenLight(RawImage _glassImage)
        {
            systemFailure.gameObject.SetActive(true);

            centralPodLight.color = Color.red;
            foreach (SpriteRenderer border in glassBottomBorders)
            {
                border.color = Color.red;
            }
            darkeningRatio = 1f;
            // Multiplier is pinned to 1 because Update stops writing it once broken is set.
            centralPodLight.intensityMultiplier = 1f;
            if(warningSequence != null && warningSequence.IsActive())
            {
                warningSequence.Kill(false);
            }
            centralPodLight.intensity = 1f;

            interiorLightForWall.intensity = 0f;
            interiorLight.intensity = 0f;
            wallInDiffuseLight.intensity = 0f;
            foreach (FakeLight light in otherPodLights)
            {
                light.intensity = 0f;
            }

            uiImage.color = Color.red;
            uiImage.material = uiImageMaterial;

            // Loop timeline: from 0 to 0.75 s the pod light rises 0→2 and the panel alpha 0.25→1,
            // it holds until 1.5 s, then from 1.5 to 2.5 s it falls 2→0 and the alpha 1→0.
            warningSequence = DOTween.Sequence();
            Color marron = new Color(0.1f, 0f, 0f, 1f);
            warningSequence.Append(DOTween.To(() => 0, (float _x) => {
                centralPodLight.intensity = _x * 2f;
                systemFailure.alpha = Mathf.Lerp(0.25f, 1f, _x);
                _glassImage.color = Color.Lerp(marron,new Color(0.2f,0f,0f,1f), _x);
            }, 1f, 0.75f));
            warningSequence.Insert(1.5f, DOTween.To(() => 1, (float _x) => {
                centralPodLight.intensity = _x * 2f;
                systemFailure.alpha = Mathf.Lerp(0f, 1f, _x);
                _glassImage.color = Color.Lerp(marron, new Color(0.15f, 0f, 0f, 1f), _x);
            }, 0f, 1f));
            // -1 loops forever; SetUpdate(true) makes the alarm ignore Time.timeScale, so it keeps
            // pulsing while the game is slowed or paused.
            warningSequence.SetLoops(-1).SetUpdate(true);

            broken = true;
        }

        /// <summary>
        /// Reused every frame for the eight bounding-box corners, so no array is allocated per
        /// call.
        /// </summary>
        private static Vector3[] boundsToScreenBuffer = new Vector3[8];
        /// <summary>
        /// Will be 0 is no sun, will be 1 if sun completely fill the screen
        /// </summary>
        private float GetScreenSurfaceCoveredRatio()
        {
            // The result is the area of the screen rectangle that encloses the projected corners,
            // so a round sun counts as its square box.
            Bounds bounds = ambianceManager.Sun.StellarObjectRenderer.bounds;

            boundsToScreenBuffer[0] = bounds.min;
            boundsToScreenBuffer[1] = new Vector3(bounds.min.x, bounds.min.y, bounds.max.z);
            boundsToScreenBuffer[2] = new Vector3(bounds.min.x, bounds.max.y, bounds.min.z);
            boundsToScreenBuffer[3] = new Vector3(bounds.max.x, bounds.min.y, bounds.min.z);
            boundsToScreenBuffer[4] = new Vector3(bounds.min.x, bounds.max.y, bounds.max.z);
            boundsToScreenBuffer[5] = new Vector3(bounds.max.x, bounds.max.y, bounds.min.z);
            boundsToScreenBuffer[6] = new Vector3(bounds.max.x, bounds.min.y, bounds.max.z);
            boundsToScreenBuffer[7] = bounds.max;

            float r = float.MaxValue;
            float t = float.MinValue;
            
            float b = float.MaxValue;
            float top = float.MinValue;

            for (int i = 0; i < boundsToScreenBuffer.Length; ++i)
            {
                Vector3 viewportPoint = spaceReferenceCamera.WorldToViewportPoint(boundsToScreenBuffer[i]);
                r = Mathf.Min(r, viewportPoint.x);
                t = Mathf.Max(t, viewportPoint.x);

                b = Mathf.Min(b, viewportPoint.y);
                top = Mathf.Max(top, viewportPoint.y);
            }
            // Clamping to the viewport counts only the visible part: a box spanning x -0.5..0.5
            // and y 0.2..0.6 gives 0.5 × 0.4 = 0.2.
            r = Mathf.Clamp01(r);
            t = Mathf.Clamp01(t);
            b = Mathf.Clamp01(b);
            top = Mathf.Clamp01(top);

            float width = t - r;
            float height = top - b;

            return width * height;
        }

        /// <summary>
        /// Each Spine renderer under the officer gets four diffuse lights and the sun rim light.
        /// Its RimLights is also handed to the rim generator, whose list Update walks to set rim
        /// intensity.
        /// </summary>
        private void UpdateCharacterSetup(CommandCenterOfficerVizPrefab _officer)
        {
            // Without includeInactive, only renderers on active objects are wired.
            foreach (SkeletonRenderer proxySkeletonRenderer in _officer.GetComponentsInChildren<SkeletonRenderer>())
            {
                DiffuseLights proxyDiffuseLights = proxySkeletonRenderer.GetComponent<DiffuseLights>();
                proxyDiffuseLights.AddListedLight(interiorLight);
                proxyDiffuseLights.AddListedLight(rightPodScreenLight);
                proxyDiffuseLights.AddListedLight(sunDiffuseLight);
                proxyDiffuseLights.AddListedLight(centralPodLight);

                RimLights proxyRimLights = proxySkeletonRenderer.GetComponent<RimLights>();
                proxyRimLights.AddListedLight(sunRimLight);

                charactersRimGenerator.AddLightsObject(proxyRimLights);
            }
        }

        private void OnCharacterAddedCb(CommandCenterOfficerVizPrefab _officer) {
            UpdateCharacterSetup(_officer);
        }

        private void OnCharacterRemovedCb(CommandCenterOfficerVizPrefab _officer) {
            // Inactive renderers are included here, so rim objects are removed even from children
            // that were hidden after being added.
            foreach (SkeletonRenderer proxySkeletonRenderer in _officer.GetComponentsInChildren<SkeletonRenderer>(true))
            {
                RimLights proxyRimLights = proxySkeletonRenderer.GetComponent<RimLights>();
                charactersRimGenerator.RemoveLightsObject(proxyRimLights);
            }
        }

        private void Update()
        {
            // update light position
            Vector3 v = spaceReferenceCamera.WorldToViewportPoint(Vector3.zero);
            v.z = Mathf.Abs(charactersReferenceCamera.transform.position.z);
            Vector3 pos = charactersReferenceCamera.ViewportToWorldPoint(v);
            sunRimLight.transform.position = pos;
            sunDiffuseLight.transform.position = pos;
            wallInDiffuseLight.transform.position = pos;

            // update light intensity and color
            float LightFactor = 1f - darkeningRatio;
            // Sun Rim Light
            float screenCoverRatio = Mathf.Clamp01(GetScreenSurfaceCoveredRatio() / sunCoveredSurfaceForMaxIntensity);
            float finalRimIntensityMultiplier = Mathf.Lerp(minRimIntensityMultiplier, 1f, screenCoverRatio);
            foreach(RimLights proxyRimLights in charactersRimGenerator.RimLightsObjects)
            {
                proxyRimLights.rimIntensityMultiplier = finalRimIntensityMultiplier * LightFactor;
            }
            // Interior Lights
            interiorLight.intensityMultiplier = 1f - screenCoverRatio;
            interiorLightForWall.intensityMultiplier = 1f - screenCoverRatio;
            // Sun Diffuse Light
            sunDiffuseLight.intensityMultiplier = LightFactor;
            wallInDiffuseLight.intensityMultiplier = LightFactor;

            if (!broken)
            {
                // Equals darkeningRatio, so the pod glows brighter as the sun light fades.
                centralPodLight.intensityMultiplier = 1f - LightFactor;
            }
        }
    }
}
