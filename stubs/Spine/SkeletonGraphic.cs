// Stand-in for spine-unity's SkeletonGraphic (a UI skeleton whose AnimationState Update advances by Time.deltaTime unless frozen), written from this project's calls.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonGraphic : MonoBehaviour, ISkeletonComponent, IAnimationStateComponent
	{
		public SkeletonDataAsset skeletonDataAsset;

		public string startingAnimation;

		public bool startingLoop;

		public float timeScale = 1f;

		public bool freeze;

		public Color color = Color.white;

		private Skeleton skeleton;

		private AnimationState state;

		public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;

		public bool IsValid => skeleton != null;

		public Skeleton Skeleton
		{
			get
			{
				Initialize(false);
				return skeleton;
			}
		}

		public AnimationState AnimationState
		{
			get
			{
				Initialize(false);
				return state;
			}
		}

		public Texture OverrideTexture { get; set; }

		public virtual void Awake()
		{
			Initialize(false);
		}

		public void Initialize(bool overwrite)
		{
			if (IsValid && !overwrite)
				return;

			skeleton = null;
			state = null;
			if (skeletonDataAsset == null)
				return;

			SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
			if (data == null)
				return;

			skeleton = new Skeleton(data);
			state = new AnimationState(new AnimationStateData(data));
			if (!string.IsNullOrEmpty(startingAnimation))
				state.SetAnimation(0, startingAnimation, startingLoop);
		}

		public virtual void Update()
		{
			if (freeze || !IsValid)
				return;
			state.Update(Time.deltaTime * timeScale);
		}
	}
}
