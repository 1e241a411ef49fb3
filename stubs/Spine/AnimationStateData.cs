// Stand-in for the Spine runtime's AnimationStateData (the skeleton data an AnimationState plays), written from this project's calls.
namespace Spine
{
	public class AnimationStateData
	{
		public AnimationStateData(SkeletonData skeletonData)
		{
			SkeletonData = skeletonData;
		}

		public SkeletonData SkeletonData { get; }
	}
}
