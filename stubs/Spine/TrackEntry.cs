// Stand-in for the Spine runtime's TrackEntry (one animation played on a track), written from this project's calls.
namespace Spine
{
	public class TrackEntry
	{
		internal bool completedOnce;

		internal TrackEntry(int trackIndex, Animation animation, bool loop)
		{
			TrackIndex = trackIndex;
			Animation = animation;
			Loop = loop;
		}

		public int TrackIndex { get; }

		public Animation Animation { get; }

		public bool Loop { get; set; }

		// Seconds since the entry became current.
		public float TrackTime { get; set; }

		public float TimeScale { get; set; } = 1f;

		// Seconds of the previous entry's track time after which a queued entry becomes current.
		public float Delay { get; set; }

		// The entry queued to play after this one, if any.
		public TrackEntry Next { get; internal set; }

		public override string ToString()
		{
			return Animation == null ? "<none>" : Animation.Name;
		}
	}
}
