// Stand-in for Unity's AudioSource, written from this project's calls.
namespace UnityEngine
{
	// Whether the source plays, and how loud; no sound is made.
	public class AudioSource : Behaviour
	{
		public float volume { get; set; } = 1f;
		public bool isPlaying { get; private set; }

		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}
}
