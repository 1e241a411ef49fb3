// Stand-in for spine-unity's SkeletonAnimation (a skeleton whose AnimationState Update advances by Time.deltaTime), written from this project's calls.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonAnimation : SkeletonRenderer, IAnimationStateComponent
	{
		[SerializeField]
		protected string _animationName;

		public bool loop;

		public float timeScale = 1f;

		public AnimationState state => runtime.state;

		public AnimationState AnimationState
		{
			get
			{
				Initialize(false);
				return runtime.state;
			}
		}

		// Setting it plays the animation on track 0 (looping as `loop` says), or clears the track when empty.
		public string AnimationName
		{
			get
			{
				if (!valid)
					return _animationName;
				TrackEntry entry = state.GetCurrent(0);
				return entry == null ? null : entry.Animation.Name;
			}
			set
			{
				_animationName = value;
				if (!valid)
					return;

				TrackEntry entry = state.GetCurrent(0);
				string currentName = entry == null ? null : entry.Animation.Name;
				if (currentName == value)
					return;

				if (string.IsNullOrEmpty(value))
					state.ClearTrack(0);
				else
					state.SetAnimation(0, value, loop);
			}
		}

		public override void Initialize(bool overwrite)
		{
			if (valid && !overwrite)
				return;

			base.Initialize(overwrite);
			if (!valid)
				return;

			runtime.state = new AnimationState(new AnimationStateData(runtime.skeleton.Data));
			if (!string.IsNullOrEmpty(_animationName))
				runtime.state.SetAnimation(0, _animationName, loop);
		}

		public virtual void Update()
		{
			if (!valid)
				return;
			runtime.state.Update(Time.deltaTime * timeScale);
		}
	}
}
