// Stand-in for Unity post-processing's PostProcessingController utility (bloom and motion blur settings, held; nothing is rendered), written from this project's calls.
namespace UnityEngine
{
	public class PostProcessingController : MonoBehaviour
	{
		public struct BloomSettings
		{
			public float intensity;
			public float threshold;
			public float softKnee;
			public float radius;
		}

		public struct Bloom
		{
			public BloomSettings bloom;
		}

		public struct MotionBlur
		{
			public float shutterAngle;
			public float frameBlending;
		}

		public bool controlBloom;
		public bool enableBloom;
		public Bloom bloom;

		public bool controlMotionBlur;
		public bool enableMotionBlur;
		public MotionBlur motionBlur;
	}
}
