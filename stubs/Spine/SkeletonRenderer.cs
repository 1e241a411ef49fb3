// Stand-in for spine-unity's SkeletonRenderer (holds the skeleton built from its SkeletonDataAsset; draws nothing), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonRenderer : MonoBehaviour, ISkeletonComponent
	{
		// What the component builds at run time. Readonly, so that a copy made by Instantiate builds its own, as in Unity.
		protected sealed class RuntimeData
		{
			public bool valid;
			public Skeleton skeleton;
			public AnimationState state;
		}

		protected readonly RuntimeData runtime = new RuntimeData();

		private readonly Dictionary<Material, Material> customMaterialOverride = new Dictionary<Material, Material>();

		public SkeletonDataAsset skeletonDataAsset;

		public bool valid => runtime.valid;

		public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;

		public Skeleton Skeleton
		{
			get
			{
				Initialize(false);
				return runtime.skeleton;
			}
		}

		public Dictionary<Material, Material> CustomMaterialOverride => customMaterialOverride;

		public virtual void Awake()
		{
			Initialize(false);
		}

		// Builds the skeleton from the data asset; does nothing when already valid, unless overwrite is true.
		public virtual void Initialize(bool overwrite)
		{
			if (runtime.valid && !overwrite)
				return;

			runtime.valid = false;
			runtime.skeleton = null;
			runtime.state = null;
			if (skeletonDataAsset == null)
				return;

			SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
			if (data == null)
				return;

			runtime.skeleton = new Skeleton(data);
			runtime.valid = true;
		}
	}
}
