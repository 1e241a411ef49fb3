// Stand-in for DOTween's tween controls (Kill, Pause, Complete, IsActive...), written from this project's calls.
namespace DG.Tweening
{
	/// <summary>Controls and queries of a tween; all of them accept a null tween and do nothing.</summary>
	public static class TweenExtensions
	{
		/// <summary>Stops the tween for good (completing it first when asked). A tween inside a sequence is left to it.</summary>
		public static void Kill(this Tween t, bool complete = false)
		{
			if (t != null)
			{
				t.Kill(complete);
			}
		}

		/// <summary>Brings the tween to its end, firing its callbacks on the way.</summary>
		public static void Complete(this Tween t)
		{
			if (t != null && t.parent == null)
			{
				t.CompleteNow(true);
			}
		}

		public static T Play<T>(this T t) where T : Tween
		{
			if (t != null && t.active && t.parent == null && !t.playing && !t.complete)
			{
				t.playing = true;
				Tween.Fire(t.onPlay);
			}
			return t;
		}

		public static T Pause<T>(this T t) where T : Tween
		{
			if (t != null && t.parent == null)
			{
				t.playing = false;
			}
			return t;
		}

		public static void TogglePause(this Tween t)
		{
			if (t == null || t.parent != null) return;
			if (t.playing) t.Pause(); else t.Play();
		}

		/// <summary>Back to the start (delay included), playing again.</summary>
		public static void Restart(this Tween t)
		{
			if (t != null && t.parent == null)
			{
				t.RewindNow(true);
			}
		}

		/// <summary>Back to the start, paused.</summary>
		public static void Rewind(this Tween t)
		{
			if (t != null && t.parent == null)
			{
				t.RewindNow(false);
			}
		}

		/// <summary>Jumps to a position (delay excluded, loops included), without the callbacks on the way.</summary>
		public static void Goto(this Tween t, float to, bool andPlay = false)
		{
			if (t == null || !t.active || t.parent != null) return;
			t.elapsedDelay = t.delay;
			if (t.complete && to < t.FullDuration)
			{
				t.complete = false;
			}
			t.MoveTo(to, false);
			if (t.active)
			{
				t.playing = andPlay && !t.complete;
			}
		}

		public static bool IsActive(this Tween t)
		{
			return t != null && t.active;
		}

		public static bool IsPlaying(this Tween t)
		{
			return t != null && t.active && t.playing && !t.complete;
		}

		public static bool IsComplete(this Tween t)
		{
			return t != null && t.active && t.complete;
		}

		/// <summary>Length of one loop, or of all loops (infinity when they never end).</summary>
		public static float Duration(this Tween t, bool includeLoops = true)
		{
			if (t == null) return 0f;
			return includeLoops ? t.FullDuration : t.duration;
		}

		/// <summary>Time run (delay excluded), through all loops or inside the current one.</summary>
		public static float Elapsed(this Tween t, bool includeLoops = true)
		{
			if (t == null) return 0f;
			if (includeLoops) return t.position;
			return t.complete ? t.duration : LoopPosition(t);
		}

		/// <summary>Elapsed time over duration, through all loops or inside the current one.</summary>
		public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
		{
			if (t == null) return 0f;
			if (includeLoops)
			{
				float full = t.FullDuration;
				if (float.IsPositiveInfinity(full)) return LoopPosition(t) / t.duration;
				return full > 0f ? t.position / full : (t.complete ? 1f : 0f);
			}
			if (t.duration <= 0f) return t.complete ? 1f : 0f;
			return (t.complete ? t.duration : LoopPosition(t)) / t.duration;
		}

		private static float LoopPosition(Tween t)
		{
			if (t.duration <= 0f) return 0f;
			return t.position - t.completedLoops * t.duration;
		}
	}
}
