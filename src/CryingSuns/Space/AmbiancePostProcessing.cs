/*
 * Full-screen post-processing for the space camera that draws fog and a sun halo and keeps a small
 * copy of scene depth for CPU queries. Each frame OnRenderImage picks the sun mesh and blends the
 * settings from sun distance, or takes the boss settings. During fights it blends further toward
 * fightSettings, then pushes the result to a cloned material. One blit writes both the image and a
 * depth target, which is then downsampled to 256×256. OnPostRender reads that small texture back
 * for GetScreenPointDepth.
 */
using UnityEngine;
using DG.Tweening;
using CryingSuns.Fight;

namespace CryingSuns.Space
{
    [RequireComponent(typeof(Camera))]
    public class AmbiancePostProcessing : AbstractStellarAmbianceConsumer
    {
        /// <summary>
        /// One set of flare, fog and halo parameters. referenceSunDistance only matters as an
        /// endpoint in LerpFromSunDistance.
        /// </summary>
        [System.Serializable]
        public struct AmbianceSettings
        {
            public float referenceSunDistance;
            [Range(0, 1)] public float flareBrightness;
            [Header("Fog Parameters")]
            [Range(0, 1)] public float fogNearDensity;
            [Range(0, 1)] public float fogFarDensity;
            [Range(0, 1)] public float fogNearRange;
            [Range(0, 1)] public float fogFarRange;
            public float depthExponent;
            [Header("Depth Parameters")]
            public float haloExponent;
            public float haloLimitInRadius;

            public static AmbianceSettings LerpFromSunDistance(AmbianceSettings _nearSettings, AmbianceSettings _farSettings, float _sunDistance)
            {
                // InverseLerp clamps to [0,1], so distances beyond either reference use that
                // endpoint. For example, near 10, far 50 and distance 30 give a ratio of 0.5.
                float ratio = Mathf.InverseLerp(_nearSettings.referenceSunDistance, _farSettings.referenceSunDistance, _sunDistance);
                return Lerp(_nearSettings, _farSettings, ratio);
            }

            /// <summary>
            /// Blends each field with a DOTween eased value. referenceSunDistance is not set, so it
            /// stays 0 in the result.
            /// </summary>
            public static AmbianceSettings Lerp(AmbianceSettings _settingsA, AmbianceSettings _settingsB, float _ratio, Ease _easeType = Ease.Linear)
            {
                return new AmbianceSettings
                {
                    flareBrightness = DOVirtual.EasedValue(_settingsA.flareBrightness, _settingsB.flareBrightness, _ratio, _easeType),
                    fogNearDensity = DOVirtual.EasedValue(_settingsA.fogNearDensity, _settingsB.fogNearDensity, _ratio, _easeType),
                    fogFarDensity = DOVirtual.EasedValue(_settingsA.fogFarDensity, _settingsB.fogFarDensity, _ratio, _easeType),
                    fogNearRange = DOVirtual.EasedValue(_settingsA.fogNearRange, _settingsB.fogNearRange, _ratio, _easeType),
                    fogFarRange = DOVirtual.EasedValue(_settingsA.fogFarRange, _settingsB.fogFarRange, _ratio, _easeType),
                    depthExponent = DOVirtual.EasedValue(_settingsA.depthExponent, _settingsB.depthExponent, _ratio, _easeType),
                    haloExponent = DOVirtual.EasedValue(_settingsA.haloExponent, _settingsB.haloExponent, _ratio, _easeType),
                    haloLimitInRadius = DOVirtual.EasedValue(_settingsA.haloLimitInRadius, _settingsB.haloLimitInRadius, _ratio, _easeType)
                };
            }
        }

        private static AmbiancePostProcessing singleInstance;
        private const string SHOW_DEPTH_KEYWORD = "SHOW_DEPTH";
        private const string SHOW_TRANSFORMED_DEPTH_KEYWORD = "SHOW_TRANSFORMED_DEPTH";

        [Header("Object identifiers")]
        [SerializeField] private LayerMask sunLayers;
        [SerializeField] private LensFlare sunFlare;
        [SerializeField] private Material postProcessingMaterial;

        [Header("Fog Parameters")]
        [SerializeField] private AmbianceSettings nearSettings;
        [SerializeField] private AmbianceSettings farSettings;
        [SerializeField] private AmbianceSettings bossSettings;

        [Header("Fight Specifics")]
        [SerializeField] private float fightSunViewportRadiusRatio;
        [SerializeField] private float bossFightSunViewportRadiusRatio;
        [SerializeField] private AmbianceSettings fightSettings;

        [Header("Editor Only")]
        [SerializeField] private bool showDepthTexture;
        [SerializeField] private bool showTransformedDepth;

        private Material clonedMaterial;
        private Camera referenceCamera;
        private Color fogColor;
        /// <summary>
        /// Set when a transition ends, from the sun definition's HasReplacementPrefab. While true,
        /// bossSettings replace the distance-based settings.
        /// </summary>
        private bool useBossSettings;
        private RenderTexture depthRenderTexture;
        private RenderTexture smallDefinitionDepthRenderTexture;
        private Texture2D sampleDepthTexture;

        /// <summary>
        /// Holds whether the last GetScreenPointDepth call fell inside the screen. OnPostRender
        /// reads depth back to the CPU only while this is true.
        /// </summary>
        private bool areSampledCoordinatesInScreen;

        private RenderBuffer[] colorRenderBuffers = new RenderBuffer[2];

        private FightController fightController;
        /// <summary>
        /// Found lazily. When no FightController exists this returns null, and the fight blend
        /// stays at 0.
        /// </summary>
        private FightController FightController
        {
            get
            {
                if (fightController == null)
                {
                    fightController = GameObject.FindObjectOfType<FightController>();
                }
                return fightController;
            }
        }

        /// <summary>
        /// Finds and caches the scene's instance on first access. It returns null, and searches
        /// again on each access, until one exists.
        /// </summary>
        public static AmbiancePostProcessing Instance
        {
            get
            {
                if (singleInstance == null)
                {
                    singleInstance = GameObject.FindObjectOfType<AmbiancePostProcessing>();
                }
                return singleInstance;
            }
        }

        // Start is called before the first frame update
        private void Start()
        {
            referenceCamera = GetComponent<Camera>();
            // Makes the camera produce its depth texture so that the post-processing shader can
            // read scene depth.
            referenceCamera.depthTextureMode = DepthTextureMode.Depth;
            // Works on a copy so that the per-frame SetColor and SetVector calls leave the shared
            // material asset unchanged. HideAndDontSave keeps the copy out of the hierarchy and
            // out of scene saves.
            clonedMaterial = new Material(postProcessingMaterial)
            {
                hideFlags = HideFlags.HideAndDontSave
            };
            smallDefinitionDepthRenderTexture = new RenderTexture(256, 256, 0, RenderTextureFormat.ARGB32);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (depthRenderTexture != null)
            {
                depthRenderTexture.Release();
            }
        }

        // This function can be used to calculate the depth value at the given screen point in range 0-1
        public float GetScreenPointDepth(int _x, int _y)
        {
            // Returns 1 when no depth has been captured yet or the pixel lies outside the
            // full-resolution target. It records whether the point was inside so that OnPostRender
            // knows whether to read back.
            bool sampleDataIsAvailable = depthRenderTexture != null && sampleDepthTexture != null;
            bool xIsInsideOfScreen = sampleDataIsAvailable && _x >= 0 && _x < depthRenderTexture.width;
            bool yIsInsideOfScreen = sampleDataIsAvailable && _y >= 0 && _y < depthRenderTexture.height;
            if (!xIsInsideOfScreen || !yIsInsideOfScreen)
            {
                areSampledCoordinatesInScreen = false;
                return 1f;
            }
            areSampledCoordinatesInScreen = true;


            // Scales full-resolution pixels to the small texture. For example, x 960 on a
            // 1920-wide target with a 256-wide sample gives floor(0.5 × 256) = 128.
            int sampleX = Mathf.FloorToInt((float)_x / depthRenderTexture.width * sampleDepthTexture.width);
            int sampleY = Mathf.FloorToInt((float)_y / depthRenderTexture.height * sampleDepthTexture.height);

            // The value comes from the red channel of the last readback, not from the frame being
            // rendered.
            return sampleDepthTexture.GetPixel(sampleX, sampleY).r;
        }

        private void OnPostRender()
        {
            // Downloading GPU data to sample texture
            if (depthRenderTexture != null)
            {
                // Creates the CPU-side copy on first use, and resizes it if the small target's
                // size differs.
                if (sampleDepthTexture == null)
                {
                    sampleDepthTexture = new Texture2D(smallDefinitionDepthRenderTexture.width, smallDefinitionDepthRenderTexture.height, TextureFormat.ARGB32, false);
                }
                else if (sampleDepthTexture.width != smallDefinitionDepthRenderTexture.width || sampleDepthTexture.height != smallDefinitionDepthRenderTexture.height)
                {
                    sampleDepthTexture.Resize(smallDefinitionDepthRenderTexture.width, smallDefinitionDepthRenderTexture.height);
                }
                
                if (areSampledCoordinatesInScreen)
                {
                    // ReadPixels copies from the active render target, so the small target is made
                    // active briefly and the previous one is restored afterwards.
                    RenderTexture currentRenderTexture = UnityEngine.RenderTexture.active;
                    RenderTexture.active = smallDefinitionDepthRenderTexture;
                    sampleDepthTexture.ReadPixels(new Rect(0, 0, smallDefinitionDepthRenderTexture.width, smallDefinitionDepthRenderTexture.height), 0, 0);
                    RenderTexture.active = currentRenderTexture;
                }
            }
        }

        private void OnRenderImage(RenderTexture _src, RenderTexture _dest)
        {
            // Reallocates the full-resolution depth target whenever the destination size changes,
            // releasing the old one first.
            if (depthRenderTexture == null || depthRenderTexture.width != _dest.width || depthRenderTexture.height != _dest.height)
            {
                if (depthRenderTexture != null)            
                    depthRenderTexture.Release();                
                
                depthRenderTexture = new RenderTexture(_dest.width, _dest.height, 0, RenderTextureFormat.ARGB32);
            }

            colorRenderBuffers[0] = _dest.colorBuffer;
            colorRenderBuffers[1] = depthRenderTexture.colorBuffer;

            // Needs at least one MeshRenderer under the sun transform. With several, it uses the
            // first whose layer is in sunLayers, otherwise the first one found.
            MeshRenderer[] sunRenderers = StellarSystemController.Instance.SunTransform.GetComponentsInChildren<MeshRenderer>();
            MeshRenderer sunRenderer = sunRenderers[0];
            
            if (sunRenderers.Length > 1)
            {
                foreach (MeshRenderer meshRenderer in sunRenderers)
                {
                    // Turns the layer index into a mask bit. For example, layer 9 gives 512, which
                    // matches only if bit 9 is set in sunLayers.
                    int converted = 1 << meshRenderer.gameObject.layer;
                    if ((converted & sunLayers) == converted)
                    {
                        sunRenderer = meshRenderer;
                        break;
                    }
                }
            }

            AmbianceSettings interpolatedSettings;
            if(useBossSettings)
            {
                interpolatedSettings = bossSettings;
            }
            else
            {
                float sunRendererDistance = Vector3.Distance(referenceCamera.transform.position, sunRenderer.transform.position);
                interpolatedSettings = AmbianceSettings.LerpFromSunDistance(nearSettings, farSettings, sunRendererDistance);
            }

            // Lerp for fight transition
            float fightLerpRatio = 0f;
            Ease easeType = Ease.Linear;
            Ease easeType2 = Ease.Linear;
            // Outside the system view the settings move toward fightSettings. The ratio is 1 when
            // fully in a fight, the camera transition's normalized time when entering, and one
            // minus that time when leaving. Both transitions use InQuart.
            if (FightController != null && FightController.VisibilityStatus != FightController.FightVisibilityStatus.InSystem)
            {
                fightLerpRatio = 1f;
                if (FightController.VisibilityStatus == FightController.FightVisibilityStatus.TransitioningToFight)
                {
                    fightLerpRatio = FightController.CameraTransitionSequenceNormalizedTime;
                    easeType = Ease.InQuart;
                    easeType2 = Ease.InQuart; 
                }
                else if (FightController.VisibilityStatus == FightController.FightVisibilityStatus.TransitioningToSystem)
                {
                    fightLerpRatio = 1f - FightController.CameraTransitionSequenceNormalizedTime;
                    easeType = Ease.InQuart;
                    easeType2 = Ease.InQuart;
                }
                // haloLimitInRadius is kept from the system settings because SetupSunProperties
                // blends the halo limit itself, measured against the fight screen radius.
                float haloLimitInRadius = interpolatedSettings.haloLimitInRadius;
                interpolatedSettings = AmbianceSettings.Lerp(interpolatedSettings, fightSettings, fightLerpRatio, easeType);
                interpolatedSettings.haloLimitInRadius = haloLimitInRadius;
            }

            SetupSunProperties(sunRenderer, interpolatedSettings, fightLerpRatio, easeType2);
            
            clonedMaterial.SetColor("_FogColor", fogColor);
            // Packs near density, far density, near range and far range into x, y, z and w.
            clonedMaterial.SetVector("_FogDensity", new Vector4(interpolatedSettings.fogNearDensity, interpolatedSettings.fogFarDensity, interpolatedSettings.fogNearRange, interpolatedSettings.fogFarRange));
            clonedMaterial.SetFloat("_DepthExponent", interpolatedSettings.depthExponent);
            clonedMaterial.SetFloat("_HaloExponent", interpolatedSettings.haloExponent);

            // The debug views turn on only when Application.isEditor is true. Otherwise their
            // keywords are disabled.
            if (showDepthTexture && Application.isEditor)
            {
                clonedMaterial.EnableKeyword(SHOW_DEPTH_KEYWORD);
            }
            else
            {
                clonedMaterial.DisableKeyword(SHOW_DEPTH_KEYWORD);
            }
            if (showTransformedDepth && Application.isEditor)
            {
                clonedMaterial.EnableKeyword(SHOW_TRANSFORMED_DEPTH_KEYWORD);
            }
            else
            {
                clonedMaterial.DisableKeyword(SHOW_TRANSFORMED_DEPTH_KEYWORD);
            }

            // Render color and depth
            Graphics.SetRenderTarget(colorRenderBuffers, _dest.depthBuffer); // Render to both textures at same time
            // Pass 0 writes to both bound targets, so the depth target fills during the same blit
            // as the final image.
            Graphics.Blit(_src, clonedMaterial, 0);

            // Create small depth texture
            Graphics.Blit(depthRenderTexture, smallDefinitionDepthRenderTexture);
        }

        private void SetupSunProperties(MeshRenderer _renderer, AmbianceSettings _interpolatedSettings, float _fightLerpRatio, Ease _easeType)
        {
            sunFlare.brightness = _interpolatedSettings.flareBrightness;
            Vector3 sunScreenPosition = referenceCamera.WorldToScreenPoint(_renderer.transform.position);

            // Compute screen radius
            Vector3 center = Vector3.right * 0.5f;
            // The local point half a unit along x, in world space, gives the sun's world radius
            // including scale. For example, a uniform scale of 20 gives a radius of 10.
            center = _renderer.transform.TransformPoint(center);
            float sunSphereRadius = Vector3.Distance(_renderer.transform.position, center);
            // Offsets the center by that radius along the camera's right axis and projects both
            // points, which yields the radius in screen pixels.
            Vector3 sunSphereRadiusWorldPosition = _renderer.transform.position + referenceCamera.transform.right * sunSphereRadius;
            sunSphereRadiusWorldPosition = referenceCamera.WorldToScreenPoint(sunSphereRadiusWorldPosition);
            float sunSphereScreenRadius = Vector2.Distance(sunSphereRadiusWorldPosition, sunScreenPosition);

            // The fight radius is a fraction of the pixel height, for example 1080 × 0.2 = 216
            // pixels. The halo radius eases from the projected sun radius to this value as the
            // fight ratio goes from 0 to 1.
            float fightScreenRadius = referenceCamera.pixelHeight * (useBossSettings ? bossFightSunViewportRadiusRatio : fightSunViewportRadiusRatio);
            float sunHaloScreenRadius = DOVirtual.EasedValue(sunSphereScreenRadius, fightScreenRadius, _fightLerpRatio, _easeType);

            // Halo limits are multiples of their respective radius and are blended with the same
            // ease and ratio.
            float sunHaloWorldRadius = sunSphereScreenRadius * _interpolatedSettings.haloLimitInRadius;
            float fightHaloWorldRadius = fightScreenRadius * fightSettings.haloLimitInRadius;
            float haloLimitInRadius = DOVirtual.EasedValue(sunHaloWorldRadius, fightHaloWorldRadius, _fightLerpRatio, _easeType);

            // Packed as screen x, screen y, halo radius and halo limit.
            Vector4 sunScreenDimensions = new Vector4(sunScreenPosition.x, sunScreenPosition.y, sunHaloScreenRadius, haloLimitInRadius);
            clonedMaterial.SetVector("_SunScreenDimensions", sunScreenDimensions);
        }

        public override void ApplyStellarLightAmbiance(SystemAmbianceDefinition _ambianceDefinition, SunAmbianceDefinition _sunAmbianceDef, bool _immediate)
        {
            // Captured before the tween starts, so a transition that interrupts another fades from
            // the color reached so far.
            Color previousFogColor = fogColor;
            // Sets the final fog color and the boss flag, then releases the sequence. The boss
            // flag therefore changes only when a transition ends.
            TweenCallback finishAction = () =>
            {
                fogColor = _sunAmbianceDef.SunHaloColor;
                useBossSettings = _sunAmbianceDef.HasReplacementPrefab;

                ClearAmbianceTransitionSequence();
            };

            if (_immediate)
            {
                finishAction.Invoke();
            }
            else
            {
                // Kills any running transition first, so only one tween writes fogColor at a time.
                ClearAmbianceTransitionSequence();

                ambianceTransitionSequence = DOTween.Sequence().OnComplete(finishAction);
                float phase = 0;
                // Tweens phase from 0 to 1 over 2 seconds and lerps fogColor toward the halo color
                // on each update.
                ambianceTransitionSequence.Append(DOTween.To(() => phase, x => phase = x, 1, 2).OnUpdate(() =>
                {
                    fogColor = Color.Lerp(previousFogColor, _sunAmbianceDef.SunHaloColor, phase);
                }));
            }
        }

        public override void ApplyPoiStyle(StellarObjectAmbianceDefinition _ambianceDefinition, bool _immediate)
        {
        }
    }
}
