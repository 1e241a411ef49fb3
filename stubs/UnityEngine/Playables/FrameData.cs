// Stand-in for Unity's FrameData, written from this project's calls.
namespace UnityEngine.Playables
{
	// What a frame of a playable graph is: its time step and weight.
	public struct FrameData
	{
		public float deltaTime { get; set; }
		public float weight { get; set; }
	}
}
