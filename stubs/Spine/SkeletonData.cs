// Stand-in for the Spine runtime's SkeletonData (the animations of a skeleton), written from this project's calls.
using System.Collections.Generic;

namespace Spine
{
	public class SkeletonData
	{
		public List<Animation> Animations { get; } = new List<Animation>();

		public Animation FindAnimation(string animationName)
		{
			foreach (Animation animation in Animations)
			{
				if (animation.Name == animationName)
					return animation;
			}
			return null;
		}
	}
}
