/*
 * Colors the fight scene's fake lights from the current ambiance. Both sun lights get the sun halo
 * color scaled by lightColorFactor, and the back light gets the system's back-light color. The
 * colors are applied at once, whatever _immediate says.
 */
using CryingSuns.Rendering;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Space
{
    public class FightLightsSetup : AbstractStellarAmbianceConsumer
    {
        [SerializeField] private FakeLight sunDiffuseLight;
        [SerializeField] private FakeLight sunDiffuseLightForBattlefield;
        [SerializeField] private FakeLight backDiffuseLight;

        [SerializeField] private float lightColorFactor = 1f;

        public override void ApplyStellarLightAmbiance(SystemAmbianceDefinition _ambianceDefinition, SunAmbianceDefinition _sunAmbianceDefefinition, bool _immediate)
        {        
            if (_sunAmbianceDefefinition != null)
            {
                // Color times a float scales all four channels, alpha included. For example,
                // factor 2 on (0.5, 0.3, 0.1, 1) gives (1, 0.6, 0.2, 2).
                Color sunColor = _sunAmbianceDefefinition.SunHaloColor * lightColorFactor;
                Color backColor = _ambianceDefinition.StellarObjectBackLightColor;

                sunDiffuseLight.color = sunColor;
                sunDiffuseLightForBattlefield.color = sunColor;
                backDiffuseLight.color = backColor;
            }
            else
            {
                // With no sun definition the assertion reports a failure and the lights keep their
                // previous colors.
                Assert.IsTrue(false, "_sunAmbianceDefefinition should not be null !");
            }
        }

        public override void ApplyPoiStyle(StellarObjectAmbianceDefinition _ambianceDefinition, bool _immediate)
        {
        }
    }
}
