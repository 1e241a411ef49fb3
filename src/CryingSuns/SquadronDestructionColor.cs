/*
 * Plays a one-shot destruction effect by hand. Once InitAnimation runs, each frame advances a
 * completion value by elapsed time over duration and scrubs the "Destruction" animator state to
 * it. Two curves then tint the sprite from white toward the target color and fade it out. Nothing
 * happens before InitAnimation sets isInitialized.
 */
using UnityEngine;
using Random=UnityEngine.Random;

namespace CryingSuns
{
	public class SquadronDestructionColor: MonoBehaviour
	{
		#region UI

		[SerializeField] AnimationCurve colorEvolution;
		[SerializeField] AnimationCurve alphaEvolution;

		#endregion

		public void InitAnimation(Color _targetColor, float _animationDuration, float _animationScale)
		{
			animator = GetComponent<Animator>();
			spriteRenderer = GetComponent<SpriteRenderer>();
			transform.localScale = Vector3.one * _animationScale;
			initialColor = Color.white;
			targetColor = _targetColor;
			animationDuration = _animationDuration;
			isInitialized = true;
		}

		#region PRIVATE

		Color   initialColor;
		Color   targetColor;
		Animator animator;
		SpriteRenderer  spriteRenderer;
		float   animationCompletion;
		float   animationDuration;
		bool    isInitialized;

		void Update()
		{
			if (isInitialized)
			{
				// Example: a 0.5 s duration at 60 fps adds about 0.033 per frame, passing 1 after
				// about 30 frames.
				animationCompletion += Time.deltaTime / animationDuration;
				animator.Play("Destruction", -1, animationCompletion);

				// Update the color evolution
				float colorIntensity = colorEvolution.Evaluate(animationCompletion);
				Color colorMixBetweenInitialAndTarget = Color.Lerp(initialColor, targetColor, colorIntensity);

				// Update the alpha evolution
				float alpha = 1 - alphaEvolution.Evaluate(animationCompletion);
				colorMixBetweenInitialAndTarget.a = alpha;

				spriteRenderer.color = colorMixBetweenInitialAndTarget;

				// The frame that crosses 1 is still drawn before the object is destroyed.
				if (animationCompletion > 1)
				{
					Destroy(gameObject);
				}
			}
		}
		#endregion
	}
} // End of namespace CryingSuns
