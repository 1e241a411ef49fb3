// Stand-in for DOTween's delegates (TweenCallback, DOGetter, DOSetter), written from this project's calls.
namespace DG.Tweening
{
	public delegate void TweenCallback();
}

namespace DG.Tweening.Core
{
	public delegate T DOGetter<T>();

	public delegate void DOSetter<T>(T pNewValue);
}
