// Stand-in for DOTween's Tween, written from this project's calls.
using System;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>
	/// A timed animation: waits its delay, then runs its loops over the frames, firing its callbacks.
	/// Time is kept as the position reached inside all loops (delay excluded).
	/// </summary>
	public abstract class Tween
	{
		/// <summary>Speed factor of this tween (ignored while it sits in a sequence).</summary>
		public float timeScale = 1f;

		internal float duration;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal float delay;
		internal bool isRelative;
		internal bool isFrom;
		internal bool autoKill = true;
		internal bool ignoreTimeScale;
		internal Ease ease = Ease.OutQuad;
		internal AnimationCurve easeCurve;
		internal object target;
		internal Sequence parent;

		internal TweenCallback onStart;
		internal TweenCallback onPlay;
		internal TweenCallback onUpdate;
		internal TweenCallback onStepComplete;
		/// <summary>The callback set by OnComplete; the game reads and calls it directly.</summary>
		public TweenCallback onComplete;
		internal TweenCallback onKill;

		internal bool active = true;
		internal bool playing = true;
		internal bool started;
		internal bool complete;
		internal bool playFired;
		internal float elapsedDelay;
		internal float position;
		internal int completedLoops;

		internal Tween()
		{
			TweenManager.Add(this);
		}

		internal bool IsInfinite => loops < 0;

		/// <summary>Duration of every loop together (infinity when the loops never end).</summary>
		internal float FullDuration => IsInfinite ? float.PositiveInfinity : duration * loops;

		/// <summary>The span this tween takes inside a sequence: its delay and its loops (an endless one counts once).</summary>
		internal float SpanInParent => delay + duration * (IsInfinite ? 1 : loops);

		internal int LoopCountInParent => IsInfinite ? 1 : loops;

		/// <summary>Sets up the values (start and end) the first time the tween starts.</summary>
		internal abstract void Startup();

		/// <summary>Shows the state at <paramref name="loopPosition"/> inside loop <paramref name="loop"/>.</summary>
		internal abstract void Render(int loop, float loopPosition, bool fireCallbacks);

		/// <summary>Called when a new loop begins (after the previous one completed).</summary>
		internal virtual void BeginLoop(int loop)
		{
		}

		/// <summary>Puts the tween back at its start without any callback.</summary>
		internal virtual void ResetToStart()
		{
			if (started)
			{
				Render(0, 0f, false);
			}
			position = 0f;
			completedLoops = 0;
			complete = false;
		}

		internal bool TargetIsGone()
		{
			return target is UnityEngine.Object unityObject && unityObject == null;
		}

		/// <summary>One frame of a tween that runs by itself (not inside a sequence).</summary>
		internal void Advance(float deltaTime)
		{
			if (!active || !playing || complete)
			{
				return;
			}
			if (TargetIsGone())
			{
				Kill(false);
				return;
			}
			deltaTime *= timeScale;
			if (deltaTime <= 0f && started)
			{
				// A frame with no time (Time.timeScale at 0) changes nothing.
				return;
			}
			if (!playFired)
			{
				playFired = true;
				Fire(onPlay);
				if (!active) return;
			}
			if (elapsedDelay < delay)
			{
				elapsedDelay += deltaTime;
				if (elapsedDelay < delay)
				{
					return;
				}
				deltaTime = elapsedDelay - delay;
				elapsedDelay = delay;
			}
			MoveTo(position + deltaTime, true);
		}

		/// <summary>
		/// Moves to a position inside all loops, rendering the end of each loop that is crossed,
		/// and fires OnStart, OnUpdate, OnStepComplete and OnComplete on the way.
		/// </summary>
		internal void MoveTo(float to, bool fireCallbacks)
		{
			if (!active)
			{
				return;
			}
			if (!started)
			{
				started = true;
				Startup();
				if (fireCallbacks)
				{
					Fire(onStart);
					if (!active) return;
				}
			}

			float full = FullDuration;
			if (to > full) to = full;
			if (to < 0f) to = 0f;
			bool finished = !IsInfinite && to >= full;

			int targetLoop;
			float loopPosition;
			if (finished)
			{
				targetLoop = loops - 1;
				loopPosition = duration;
			}
			else if (duration > 0f)
			{
				targetLoop = (int)Math.Floor(to / duration);
				loopPosition = to - targetLoop * duration;
			}
			else
			{
				targetLoop = completedLoops;
				loopPosition = 0f;
			}

			if (targetLoop < completedLoops)
			{
				// Going back to an earlier loop (Goto): start over from the first one, quietly.
				ResetToStart();
				BeginLoop(0);
			}

			while (completedLoops < targetLoop)
			{
				Render(completedLoops, duration, fireCallbacks);
				if (!active) return;
				completedLoops++;
				if (fireCallbacks)
				{
					Fire(onStepComplete);
					if (!active) return;
				}
				BeginLoop(completedLoops);
			}

			Render(targetLoop, loopPosition, fireCallbacks);
			if (!active) return;
			position = to;
			if (fireCallbacks)
			{
				Fire(onUpdate);
				if (!active) return;
			}

			if (finished && !complete)
			{
				complete = true;
				completedLoops = loops;
				if (parent == null)
				{
					playing = false;
				}
				if (fireCallbacks)
				{
					Fire(onStepComplete);
					if (!active) return;
					Fire(onComplete);
					if (!active) return;
				}
				if (autoKill && parent == null)
				{
					Kill(false);
				}
			}
		}

		/// <summary>Brings the tween to its end (the end of its current loop when it loops forever).</summary>
		internal void CompleteNow(bool fireCallbacks)
		{
			if (!active || complete)
			{
				return;
			}
			elapsedDelay = delay;
			if (IsInfinite)
			{
				float loopEnd = (completedLoops + 1) * duration;
				MoveTo(loopEnd, fireCallbacks);
				return;
			}
			MoveTo(FullDuration, fireCallbacks);
		}

		/// <summary>Goes back to the start (delay included) and plays or pauses.</summary>
		internal void RewindNow(bool andPlay)
		{
			if (!active)
			{
				return;
			}
			ResetToStart();
			BeginLoop(0);
			elapsedDelay = 0f;
			playing = andPlay;
			if (andPlay)
			{
				Fire(onPlay);
			}
		}

		internal void Kill(bool complete)
		{
			if (!active || parent != null)
			{
				return;
			}
			if (complete)
			{
				CompleteNow(true);
				if (!active) return;
			}
			Deactivate();
			TweenManager.Remove(this);
			Fire(onKill);
		}

		internal virtual void Deactivate()
		{
			active = false;
			playing = false;
		}

		internal static void Fire(TweenCallback callback)
		{
			if (callback == null)
			{
				return;
			}
			try
			{
				callback();
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		internal float EasedProgress(int loop, float loopPosition)
		{
			float t = duration > 0f ? loopPosition / duration : 1f;
			if (t > 1f) t = 1f;
			if (loopType == LoopType.Yoyo && loop % 2 == 1)
			{
				t = 1f - t;
			}
			return Easing.Evaluate(ease, easeCurve, t);
		}
	}

	/// <summary>A tween that drives one value from a start to an end.</summary>
	public abstract class Tweener : Tween
	{
		/// <summary>Makes the tween go from the given value to the current one (applied at once).</summary>
		internal abstract void MakeFrom();

		/// <summary>Called when SetRelative changes after From() already applied its start value.</summary>
		internal abstract void RefreshFrom();
	}
}
