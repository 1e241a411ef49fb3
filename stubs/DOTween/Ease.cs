// Stand-in for DOTween's Ease, written from this project's calls.
using System;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>The easings the game names; each is computed by its usual formula.</summary>
	public enum Ease
	{
		Linear,
		InSine,
		InOutSine,
		InQuad,
		OutQuad,
		InCubic,
		OutCubic,
		InOutCubic,
		InQuart,
		InOutQuint,
		InCirc,
		OutCirc,
		InBack,
		OutFlash,
	}

	internal static class Easing
	{
		private const float BackOvershoot = 1.70158f;
		// OutFlash: the number of back-and-forth flashes on the way to the end value.
		private const int Flashes = 2;

		/// <summary>Eased progress for a linear progress t in [0, 1].</summary>
		public static float Evaluate(Ease ease, AnimationCurve curve, float t)
		{
			if (curve != null)
			{
				return curve.Evaluate(t);
			}
			return Evaluate(ease, t);
		}

		public static float Evaluate(Ease ease, float t)
		{
			if (t <= 0f) return 0f;
			if (t >= 1f) return 1f;
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2.0);
				case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
				case Ease.InQuad: return t * t;
				case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: return 1f - Pow(1f - t, 3);
				case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Pow(-2f * t + 2f, 3) / 2f;
				case Ease.InQuart: return t * t * t * t;
				case Ease.InOutQuint: return t < 0.5f ? 16f * Pow(t, 5) : 1f - Pow(-2f * t + 2f, 5) / 2f;
				case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - t * t);
				case Ease.OutCirc: return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
				case Ease.InBack: return (BackOvershoot + 1f) * t * t * t - BackOvershoot * t * t;
				case Ease.OutFlash:
					// An out-quad approach to the end value whose distance to the end flickers back
					// and forth a few times before it settles.
					float remaining = (1f - t) * (1f - t);
					return 1f - remaining * Math.Abs((float)Math.Cos(Math.PI * Flashes * t));
				default: return t;
			}
		}

		private static float Pow(float value, int power)
		{
			float result = 1f;
			for (int i = 0; i < power; i++)
			{
				result *= value;
			}
			return result;
		}
	}
}
