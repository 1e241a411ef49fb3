// Stand-in for DOTween's update loop, written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>
	/// Keeps the tweens that run by themselves and advances them once per frame, on the engine's
	/// Ticking event (after Update): scaled time, or unscaled time for tweens set with SetUpdate(true).
	/// </summary>
	internal static class TweenManager
	{
		private static readonly List<Tween> running = new List<Tween>();
		private static readonly List<Tween> snapshot = new List<Tween>();

		internal static IEnumerable<Tween> Running => running;

		internal static void Add(Tween tween)
		{
			// Unsubscribing first keeps a single subscription, and brings it back after an engine reset.
			Engine.Ticking -= Tick;
			Engine.Ticking += Tick;
			running.Add(tween);
		}

		internal static void Remove(Tween tween)
		{
			running.Remove(tween);
		}

		/// <summary>Called by Engine.Reset: the tweens are dropped quietly, as the objects they drove are gone.</summary>
		internal static void Reset()
		{
			foreach (Tween stale in running)
			{
				stale.Deactivate();
			}
			running.Clear();
		}

		private static void Tick()
		{
			snapshot.Clear();
			snapshot.AddRange(running);
			float scaled = Time.deltaTime;
			float unscaled = Time.unscaledDeltaTime;
			foreach (Tween tween in snapshot)
			{
				if (tween.active && tween.parent == null)
				{
					tween.Advance(tween.ignoreTimeScale ? unscaled : scaled);
				}
			}
			snapshot.Clear();
		}
	}
}
