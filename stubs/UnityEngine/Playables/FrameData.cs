// Stand-in for Unity's FrameData, written from this project's calls.
namespace UnityEngine.Playables
{
	// What a frame of a playable graph is; the game reads nothing of it.
	public struct FrameData
	{
	}
}
