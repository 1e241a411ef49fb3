// Stand-in for Unity's AudioSource, written from this project's calls.
namespace UnityEngine
{
	// Whether the source plays; no sound is made.
	public class AudioSource : Behaviour
	{
		public bool isPlaying { get; private set; }

		public void Play() => isPlaying = true;
	}
}
