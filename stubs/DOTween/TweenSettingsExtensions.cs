// Stand-in for DOTween's tween settings (SetEase, SetLoops, callbacks...), written from this project's calls.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>Settings chained on a tween as it is built; each returns the tween.</summary>
	public static class TweenSettingsExtensions
	{
		/// <summary>
		/// Like the other settings in this stub, this is applied to a killed tween as well. DOTween
		/// skips any tween that is no longer active.
		/// </summary>
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			if (t != null)
			{
				t.ease = ease;
				t.easeCurve = null;
			}
			return t;
		}

		/// <summary>Eases with a curve: the progress (0 to 1) is read through curve.Evaluate.</summary>
		public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
		{
			if (t != null)
			{
				t.easeCurve = animCurve;
			}
			return t;
		}

		/// <summary>Number of loops (-1: endless), each starting over from the start value.</summary>
		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			return SetLoops(t, loops, LoopType.Restart);
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			if (t != null && !t.started)
			{
				t.loops = loops == 0 ? 1 : (loops < 0 ? -1 : loops);
				t.loopType = loopType;
			}
			return t;
		}

		/// <summary>With true, the tween runs on unscaled time (it goes on while Time.timeScale is 0).</summary>
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
		{
			if (t != null)
			{
				t.ignoreTimeScale = isIndependentUpdate;
			}
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			if (t != null && !t.started)
			{
				t.delay = delay < 0f ? 0f : delay;
			}
			return t;
		}

		/// <summary>The end value is taken as an offset from the start value.</summary>
		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
		{
			if (t != null && !t.started)
			{
				t.isRelative = isRelative;
				if (t is Tweener tweener && t.isFrom)
				{
					tweener.RefreshFrom();
				}
			}
			return t;
		}

		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
		{
			if (t != null)
			{
				t.autoKill = autoKillOnCompletion;
			}
			return t;
		}

		/// <summary>The tween goes from the given value to the current one; the target jumps to the given value at once.</summary>
		public static T From<T>(this T t) where T : Tweener
		{
			if (t != null)
			{
				t.MakeFrom();
			}
			return t;
		}

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null) t.onStart = action;
			return t;
		}

		public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null) t.onPlay = action;
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null) t.onUpdate = action;
			return t;
		}

		public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null) t.onStepComplete = action;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null) t.onComplete = action;
			return t;
		}

		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null) t.onKill = action;
			return t;
		}

		/// <summary>Options of a string tween: rich-text tags kept whole, scrambled letters for the hidden part.</summary>
		public static TweenerCore<string> SetOptions(this TweenerCore<string> t, bool richTextEnabled,
			ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
		{
			if (t != null)
			{
				t.stringOptions = new StringOptions
				{
					richTextEnabled = richTextEnabled,
					scrambleMode = scrambleMode,
					scrambleChars = scrambleChars,
				};
			}
			return t;
		}

		/// <summary>Options of a colour tween: with alphaOnly, only the alpha moves, the colour stays the target's.</summary>
		public static TweenerCore<Color> SetOptions(this TweenerCore<Color> t, bool alphaOnly)
		{
			if (t != null)
			{
				t.colorOptions = new ColorOptions { alphaOnly = alphaOnly };
				if (alphaOnly && t.Getter != null)
				{
					DOGetter<Color> getter = t.Getter;
					t.filter = value =>
					{
						Color current = getter();
						current.a = value.a;
						return current;
					};
				}
				else
				{
					t.filter = null;
				}
			}
			return t;
		}
	}
}
