// Stand-in for spine-unity's SkeletonMecanim (a skeleton driven by an Animator; here a holder), written from this project's calls.
namespace Spine.Unity
{
	public class SkeletonMecanim : SkeletonRenderer
	{
	}
}
