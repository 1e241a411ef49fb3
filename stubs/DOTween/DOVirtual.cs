// Stand-in for DOTween's DOVirtual, written from this project's calls.
using DG.Tweening.Core;

namespace DG.Tweening
{
	/// <summary>Tweens and easings that drive no target: delayed calls and eased values.</summary>
	public static class DOVirtual
	{
		/// <summary>Calls back after the delay; by default the delay runs in unscaled time.</summary>
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			float unused = 0f;
			Tween tween = new TweenerCore<float>(x => unused = x, 0f, 1f, 0f, Values.Lerp, null);
			tween.delay = delay < 0f ? 0f : delay;
			tween.ignoreTimeScale = ignoreTimeScale;
			tween.onComplete = callback;
			return tween;
		}

		/// <summary>The value between from and to at the given progress (0 to 1), eased.</summary>
		public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType)
		{
			return from + (to - from) * Easing.Evaluate(easeType, lifetimePercentage);
		}
	}
}
