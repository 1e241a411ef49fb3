// Stand-in for DOTween's shortcuts on Unity's Camera, Material and SpriteRenderer, written from this project's calls.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public static partial class ShortcutExtensions
	{
		// Camera

		public static Tweener DOShakePosition(this Camera target, float duration, float strength = 3f, int vibrato = 10,
			float randomness = 90f, bool fadeOut = true)
		{
			// The shake path comes from the stub's Shake, which uses a fixed seed, so the same
			// arguments give the same shake every time; DOTween draws its shake offsets from
			// UnityEngine.Random.
			return Shake(target.transform, duration, strength, vibrato, randomness, false, fadeOut).Targeting(target);
		}

		// Material

		public static TweenerCore<float> DOFloat(this Material target, float endValue, string property, float duration)
		{
			return DOTween.To(() => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration).Targeting(target);
		}

		public static TweenerCore<Color> DOColor(this Material target, Color endValue, float duration)
		{
			return DOTween.To(() => target.color, x => target.color = x, endValue, duration).Targeting(target);
		}

		public static TweenerCore<Color> DOFade(this Material target, float endValue, float duration)
		{
			return DOTween.To(() => target.color, x => target.color = x, WithAlpha(target.color, endValue), duration)
				.SetOptions(true).Targeting(target);
		}

		// SpriteRenderer

		public static TweenerCore<Color> DOColor(this SpriteRenderer target, Color endValue, float duration)
		{
			return DOTween.To(() => target.color, x => target.color = x, endValue, duration).Targeting(target);
		}

		public static TweenerCore<Color> DOFade(this SpriteRenderer target, float endValue, float duration)
		{
			return DOTween.To(() => target.color, x => target.color = x, WithAlpha(target.color, endValue), duration)
				.SetOptions(true).Targeting(target);
		}
	}
}
