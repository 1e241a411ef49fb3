// Stand-in for spine-unity's SkeletonGraphic (a UI skeleton whose AnimationState Update advances by Time.deltaTime unless frozen), written from this project's calls.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonGraphic : MonoBehaviour, ISkeletonComponent, IAnimationStateComponent
	{
		// What the component builds at run time. Readonly, so that a copy made by Instantiate builds its own, as in Unity.
		private sealed class RuntimeData
		{
			public Skeleton skeleton;
			public AnimationState state;
		}

		private readonly RuntimeData runtime = new RuntimeData();

		public SkeletonDataAsset skeletonDataAsset;

		public string startingAnimation;

		public bool startingLoop;

		public float timeScale = 1f;

		public bool freeze;

		public Color color = Color.white;

		public Texture OverrideTexture { get; set; }

		public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;

		public bool IsValid => runtime.skeleton != null;

		public Skeleton Skeleton
		{
			get
			{
				Initialize(false);
				return runtime.skeleton;
			}
		}

		public AnimationState AnimationState
		{
			get
			{
				Initialize(false);
				return runtime.state;
			}
		}

		public virtual void Awake()
		{
			Initialize(false);
		}

		public void Initialize(bool overwrite)
		{
			if (IsValid && !overwrite)
				return;

			runtime.skeleton = null;
			runtime.state = null;
			if (skeletonDataAsset == null)
				return;

			SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
			if (data == null)
				return;

			runtime.skeleton = new Skeleton(data);
			runtime.state = new AnimationState(new AnimationStateData(data));
			if (!string.IsNullOrEmpty(startingAnimation))
				runtime.state.SetAnimation(0, startingAnimation, startingLoop);
		}

		public virtual void Update()
		{
			if (freeze || !IsValid)
				return;
			runtime.state.Update(Time.deltaTime * timeScale);
		}
	}
}
