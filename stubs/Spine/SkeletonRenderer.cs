// Stand-in for spine-unity's SkeletonRenderer (holds the skeleton built from its SkeletonDataAsset; draws nothing), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonRenderer : MonoBehaviour, ISkeletonComponent
	{
		public SkeletonDataAsset skeletonDataAsset;

		[System.NonSerialized]
		public bool valid;

		private Skeleton skeleton;

		private readonly Dictionary<Material, Material> customMaterialOverride = new Dictionary<Material, Material>();

		public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;

		public Skeleton Skeleton
		{
			get
			{
				Initialize(false);
				return skeleton;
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
			if (valid && !overwrite)
				return;

			valid = false;
			skeleton = null;
			if (skeletonDataAsset == null)
				return;

			SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
			if (data == null)
				return;

			skeleton = new Skeleton(data);
			valid = true;
		}
	}
}
