// Stand-in for the Spine runtime's AnimationState (tracks of animations advanced over time, with Start/End/Complete events), written from this project's calls.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);

		private readonly List<TrackEntry> tracks = new List<TrackEntry>();

		public AnimationState(AnimationStateData data)
		{
			Data = data ?? throw new ArgumentNullException(nameof(data));
		}

		public AnimationStateData Data { get; }

		public float TimeScale { get; set; } = 1f;

		/// <summary>
		/// Complete fires from Update here, whereas Spine fires it while the state is applied to a
		/// skeleton; this stub has no Interrupt or Dispose events and no mixing between animations.
		/// </summary>
		public event TrackEntryDelegate Start;
		public event TrackEntryDelegate End;
		public event TrackEntryDelegate Complete;

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			return SetAnimation(trackIndex, Find(animationName), loop);
		}

		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			if (animation == null)
				throw new ArgumentNullException(nameof(animation));

			TrackEntry entry = new TrackEntry(trackIndex, animation, loop);
			MakeCurrent(trackIndex, entry);
			return entry;
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			return AddAnimation(trackIndex, Find(animationName), loop, delay);
		}

		// Queues an animation after the last one of the track. A delay <= 0 counts from the end of the previous animation.
		public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
		{
			if (animation == null)
				throw new ArgumentNullException(nameof(animation));

			TrackEntry last = GetCurrent(trackIndex);
			if (last == null)
			{
				TrackEntry first = SetAnimation(trackIndex, animation, loop);
				first.Delay = Math.Max(delay, 0f);
				return first;
			}

			while (last.Next != null)
				last = last.Next;

			TrackEntry entry = new TrackEntry(trackIndex, animation, loop);
			// Unlike Spine, no mix duration is taken off the delay counted from the previous
			// animation's end.
			if (delay <= 0f)
			{
				// From the end of the previous animation: its next loop end when it loops.
				float duration = last.Animation.Duration;
				if (duration <= 0f)
					delay += last.TrackTime;
				else if (last.Loop)
					delay += duration * (1 + (int)(last.TrackTime / duration));
				else
					delay += Math.Max(duration, last.TrackTime);
			}
			entry.Delay = delay;
			last.Next = entry;
			return entry;
		}

		public void ClearTrack(int trackIndex)
		{
			TrackEntry current = GetCurrent(trackIndex);
			if (current == null)
				return;
			tracks[trackIndex] = null;
			current.Next = null;
			RaiseEnd(current);
		}

		public void ClearTracks()
		{
			for (int i = 0; i < tracks.Count; i++)
				ClearTrack(i);
		}

		// Advances every track by delta seconds (scaled by TimeScale and the entry's TimeScale),
		// firing Complete each time an animation reaches its end and moving on to queued entries.
		public void Update(float delta)
		{
			delta *= TimeScale;
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry entry = tracks[i];
				if (entry == null)
					continue;

				float entryDelta = delta * entry.TimeScale;
				if (entry.Delay > 0f && entry.TrackTime == 0f && !entry.completedOnce)
				{
					// A first entry added with a delay waits before playing.
					float waited = Math.Min(entry.Delay, entryDelta);
					entry.Delay -= waited;
					entryDelta -= waited;
					if (entry.Delay > 0f)
						continue;
				}

				float before = entry.TrackTime;
				entry.TrackTime += entryDelta;

				if (HasCompleted(entry, before))
				{
					entry.completedOnce = true;
					RaiseComplete(entry);
					if (GetCurrent(i) != entry)
						continue;
				}

				TrackEntry next = entry.Next;
				if (next != null && entry.TrackTime >= next.Delay)
				{
					float overflow = entry.TrackTime - next.Delay;
					next.Delay = 0f;
					MakeCurrent(i, next);
					next.TrackTime = overflow;
				}
			}
		}

		private static bool HasCompleted(TrackEntry entry, float before)
		{
			float duration = entry.Animation.Duration;
			float after = entry.TrackTime;
			if (duration <= 0f)
				return entry.Loop ? after > before : !entry.completedOnce;
			if (entry.Loop)
				return Math.Floor(after / duration) > Math.Floor(before / duration);
			return before < duration && after >= duration;
		}

		private void MakeCurrent(int trackIndex, TrackEntry entry)
		{
			while (tracks.Count <= trackIndex)
				tracks.Add(null);

			TrackEntry previous = tracks[trackIndex];
			tracks[trackIndex] = entry;
			if (previous != null && previous != entry)
			{
				if (previous.Next == entry)
					previous.Next = null;
				RaiseEnd(previous);
			}
			Start?.Invoke(entry);
		}

		private void RaiseEnd(TrackEntry entry)
		{
			End?.Invoke(entry);
		}

		private void RaiseComplete(TrackEntry entry)
		{
			Complete?.Invoke(entry);
		}

		private Animation Find(string animationName)
		{
			Animation animation = Data.SkeletonData.FindAnimation(animationName);
			if (animation == null)
				throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
			return animation;
		}
	}
}
