using System;
using UnityEngine;

namespace CryingSuns.Tools.MultichannelPacker
{
	/// <summary>
	/// This asset both defines input information for sprite packing, and then stores the output. The assets texture and sprite fields can be used for application in the game
	/// </summary>
	[CreateAssetMenu(fileName = "Multichannel Packer Descriptor", menuName = "Crying Suns/Multichannel Packer Descriptor")]
	[PreferBinarySerialization]
	public class MultichannelPackerDescriptor : ScriptableObject
	{
		public Channel referenceChannel;
		public Channel[] additionalChannels;

		[Serializable]
		public struct Channel
		{
			public string name;
			public Texture2D[] textures;
		}

		[HideInInspector]
		public Texture2D[] atlasTextures;
		[HideInInspector]
		public Sprite[] atlasSprites;

		/// <summary>
		/// These atlas settings are hidden from the default inspector, so new assets keep these
		/// defaults unless they are set from code.
		/// </summary>
		[HideInInspector]
		public int maxAtlasWidth = 2048;
		[HideInInspector]
		public int maxAtlasHeight = 2048;
		[HideInInspector]
		public float atlasPixelsPerUnit = 100;
		[HideInInspector]
		public FilterMode atlasFilterMode;
		[HideInInspector]
		public bool atlasMipmap;
		[HideInInspector]
		public TextureWrapMode atlasWrapMode = TextureWrapMode.Clamp;

		private void OnValidate ()
		{
			// OnValidate runs in the editor whenever the asset is edited, so this name cannot be
			// changed from the inspector.
			referenceChannel.name = "Reference";
		}

	}
}
