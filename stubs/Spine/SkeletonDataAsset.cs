// Stand-in for spine-unity's SkeletonDataAsset (reads the animations and their durations from the skeleton's JSON export), written from this project's calls.
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
		public AtlasAssetBase[] atlasAssets = new AtlasAssetBase[0];

		// The skeleton exported by Spine as JSON: its "animations" object names the animations,
		// and the latest key "time" found under each gives its duration.
		public TextAsset skeletonJSON;

		private SkeletonData skeletonData;

		public SkeletonData GetSkeletonData(bool quiet)
		{
			if (skeletonData != null)
				return skeletonData;

			if (skeletonJSON == null)
			{
				if (!quiet)
					Debug.LogError("Skeleton JSON file not set for SkeletonData asset: " + name);
				return null;
			}

			try
			{
				skeletonData = ReadSkeletonData(skeletonJSON.text);
			}
			catch (Exception exception)
			{
				if (!quiet)
					Debug.LogError("Error reading skeleton JSON file for SkeletonData asset: " + name + "\n" + exception.Message);
				return null;
			}
			return skeletonData;
		}

		private static SkeletonData ReadSkeletonData(string json)
		{
			SkeletonData data = new SkeletonData();
			JObject root = JObject.Parse(json);
			if (root["animations"] is JObject animations)
			{
				foreach (JProperty animation in animations.Properties())
					data.Animations.Add(new Animation(animation.Name, LatestTime(animation.Value)));
			}
			return data;
		}

		private static float LatestTime(JToken token)
		{
			float latest = 0f;
			if (token is JObject obj)
			{
				foreach (JProperty property in obj.Properties())
				{
					if (property.Name == "time" && (property.Value.Type == JTokenType.Float || property.Value.Type == JTokenType.Integer))
						latest = Math.Max(latest, property.Value.Value<float>());
					else
						latest = Math.Max(latest, LatestTime(property.Value));
				}
			}
			else if (token is JArray array)
			{
				foreach (JToken element in array)
					latest = Math.Max(latest, LatestTime(element));
			}
			return latest;
		}
	}
}
