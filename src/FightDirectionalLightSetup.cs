/*
 * Tints a FakeLight directional light toward the current sun's halo color, blended with a fixed
 * alternative color, either at once or through a two-second tween.
 */
using CryingSuns.Space;
using CryingSuns.Rendering;
using UnityEngine;
using DG.Tweening;

public class FightDirectionalLightSetup : AbstractStellarAmbianceConsumer
{
	[SerializeField]        private FakeLight           directionalLight;
	[SerializeField][Range(0f, 1f)] private float       blendWithAlternativeColor = 0.5f;
	[SerializeField]        private Color               alternativeColor = Color.white;

	public float  Intensity
	{
		get { return directionalLight.intensityMultiplier; }
		set { directionalLight.intensityMultiplier = value; }
	}

	public override void	ApplyPoiStyle( StellarObjectAmbianceDefinition _ambianceDefinition, bool _immediate)
	{
	}

	public override void	ApplyStellarLightAmbiance( SystemAmbianceDefinition _ambianceDefinition, SunAmbianceDefinition _sunAmbianceDef, bool _immediate)
	{
		if (_sunAmbianceDef != null)
		{
			// Captured before the tween starts, so the lerp runs from the color the light had when
			// this was called.
			var previousColor = directionalLight.color;
			// blendWithAlternativeColor 0 keeps the halo color, 1 uses alternativeColor, and 0.5
			// gives their midpoint.
			var nextColor = Color.Lerp (_sunAmbianceDef.SunHaloColor, alternativeColor, blendWithAlternativeColor);

			TweenCallback applyAmbiance =
				() =>
				{
					directionalLight.color = nextColor;
					ClearAmbianceTransitionSequence ();
				};

			if ( _immediate) 
			{
				applyAmbiance.Invoke ();
			}
			else 
			{
				// A new transition first clears any previous sequence.
				ClearAmbianceTransitionSequence ();
				ambianceTransitionSequence = DOTween.Sequence ();
				// On completion the light is set exactly to nextColor instead of relying on the
				// last tween step.
				ambianceTransitionSequence.OnComplete (applyAmbiance);
				float phase = 0.0f;
				ambianceTransitionSequence.Append(DOTween.To (()=>phase, x=>phase = x, 1.0f, 2.0f)
					.OnUpdate(()=>
						{
							directionalLight.color = Color.Lerp(previousColor, nextColor, phase);
						}));
			}
		}
	}
}
