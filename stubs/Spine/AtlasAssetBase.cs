// Stand-in for spine-unity's atlas asset (the materials of a skeleton's atlas), written from this project's calls.
using UnityEngine;

namespace Spine.Unity
{
	public class AtlasAssetBase : ScriptableObject
	{
		public Material[] materials = new Material[0];

		public Material PrimaryMaterial => materials != null && materials.Length > 0 ? materials[0] : null;
	}
}
