// Stand-in for DOTween's TweenerCore, written from this project's calls.
using System;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Core
{
	/// <summary>
	/// Drives a value of type T through a getter and a setter: reads the start value when the tween
	/// starts (or, for From, when From is called), then sets the eased value between start and end each frame.
	/// </summary>
	public class TweenerCore<T> : Tweener
	{
		private readonly DOGetter<T> getter;
		private readonly DOSetter<T> setter;
		private readonly Func<T, T, float, T> interpolate;
		private readonly Func<T, T, T> add;
		private readonly T givenValue;
		private T startValue;
		private T endValue;
		private bool valuesSet;

		internal StringOptions stringOptions;
		internal ColorOptions colorOptions;
		/// <summary>Applied to each value before it is set (snapping, alpha only...).</summary>
		internal Func<T, T> filter;
		/// <summary>Runs when the tween starts (shortcuts that keep their own start state read it here).</summary>
		internal Action startHook;

		internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
			Func<T, T, float, T> interpolate, Func<T, T, T> add)
		{
			this.getter = getter;
			this.setter = setter;
			this.givenValue = endValue;
			this.duration = duration < 0f ? 0f : duration;
			this.interpolate = interpolate;
			this.add = add;
		}

		/// <summary>A tween whose start value is given instead of read.</summary>
		internal TweenerCore(DOSetter<T> setter, T startValue, T endValue, float duration,
			Func<T, T, float, T> interpolate, Func<T, T, T> add)
			: this(null, setter, endValue, duration, interpolate, add)
		{
			this.startValue = startValue;
			this.endValue = endValue;
			valuesSet = true;
		}

		internal DOGetter<T> Getter => getter;
		internal T StartValue => startValue;
		internal T EndValue => endValue;

		internal override void Startup()
		{
			startHook?.Invoke();
			if (valuesSet)
			{
				return;
			}
			valuesSet = true;
			T current = getter();
			startValue = current;
			endValue = isRelative && add != null ? add(current, givenValue) : givenValue;
		}

		internal override void MakeFrom()
		{
			if (getter == null || started)
			{
				return;
			}
			isFrom = true;
			RefreshFrom();
		}

		internal override void RefreshFrom()
		{
			if (!isFrom || started)
			{
				return;
			}
			if (!valuesSet)
			{
				endValue = getter();
			}
			valuesSet = true;
			startValue = isRelative && add != null ? add(endValue, givenValue) : givenValue;
			Set(startValue);
		}

		internal override void Render(int loop, float loopPosition, bool fireCallbacks)
		{
			Set(interpolate(startValue, endValue, EasedProgress(loop, loopPosition)));
		}

		private void Set(T value)
		{
			if (TargetIsGone())
			{
				return;
			}
			if (filter != null)
			{
				value = filter(value);
			}
			try
			{
				setter(value);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}
	}
}
