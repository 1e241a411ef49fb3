// Stand-in for the Spine runtime's Skeleton (an instance of a SkeletonData), written from this project's calls.
namespace Spine
{
	public class Skeleton
	{
		public Skeleton(SkeletonData data)
		{
			Data = data;
		}

		public SkeletonData Data { get; }
	}
}
