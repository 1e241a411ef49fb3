// Stand-in for DOTween's DOTween class, written from this project's calls.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>Creates sequences and tweens of any value through a getter and a setter.</summary>
	public static class DOTween
	{
		public static Sequence Sequence()
		{
			return new Sequence();
		}

		public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return new TweenerCore<float>(getter, setter, endValue, duration, Values.Lerp, (a, b) => a + b);
		}

		public static TweenerCore<Vector2> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			return new TweenerCore<Vector2>(getter, setter, endValue, duration, Values.Lerp, Values.Add);
		}

		public static TweenerCore<Vector3> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			return new TweenerCore<Vector3>(getter, setter, endValue, duration, Values.Lerp, Values.Add);
		}

		public static TweenerCore<Color> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return new TweenerCore<Color>(getter, setter, endValue, duration, Values.Lerp, Values.Add);
		}

		public static TweenerCore<string> To(DOGetter<string> getter, DOSetter<string> setter, string endValue, float duration)
		{
			TweenerCore<string> tweener = null;
			tweener = new TweenerCore<string>(getter, setter, endValue, duration,
				(start, end, t) => Values.RevealText(start, end, t, tweener.stringOptions), null);
			return tweener;
		}

		/// <summary>A tween of a float that exists only through its setter, from startValue to endValue.</summary>
		public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
		{
			return new TweenerCore<float>(setter, startValue, endValue, duration, Values.Lerp, (a, b) => a + b);
		}

		/// <summary>Kept for the game's start-up call; the tween lists here grow as needed.</summary>
		public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
		{
		}

		/// <summary>Kills every running tween (the tests use it between runs).</summary>
		public static int KillAll(bool complete = false)
		{
			List<Tween> all = new List<Tween>(TweenManager.Running);
			foreach (Tween tween in all)
			{
				tween.Kill(complete);
			}
			return all.Count;
		}
	}
}
