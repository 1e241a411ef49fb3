// Stand-in for spine-unity's IAnimationStateComponent, written from this project's calls.
namespace Spine.Unity
{
	public interface IAnimationStateComponent
	{
		AnimationState AnimationState { get; }
	}
}
