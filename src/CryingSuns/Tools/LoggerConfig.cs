/*
 * A ScriptableObject holding the allowed tag combinations used to filter log output, and recording
 * the last time each tag was seen. Logger reads AllowedTags and reports tags through EncounterTags
 * on each filter check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Tools
{
	/// <summary>
	/// Stocks tags, allowed tags configurations and log filtering
	/// </summary>
	public class LoggerConfig : ScriptableObject
	{
		[SerializeField]
		private List<AndExpression> allowedTags = new List<AndExpression>();

		public List<AndExpression> AllowedTags { get { return allowedTags; } private set { allowedTags = value; } }

		public Dictionary<string, TagOccurence> EncounteredTags { get; private set; }

		public LoggerConfig()
		{
			AllowedTags = new List<AndExpression>();
			EncounteredTags = new Dictionary<string, TagOccurence>();
		}

		public void EncounterTags(string[] _tags)
		{
			for (int i = 0; i < _tags.Length; i++) {
				EncounterTag(_tags[i]);
			}
		}

		public void EncounterTag(string _tag)
		{
			TagOccurence tagOccurence;
			if (EncounteredTags.TryGetValue(_tag, out tagOccurence)) {
				tagOccurence.Occured();
				// TagOccurence is a struct, so TryGetValue hands back a copy; writing it back is
				// what stores the new timestamp.
				EncounteredTags[_tag] = tagOccurence;
				return;
			}
			EncounteredTags.Add(_tag, new TagOccurence(_tag));
		}


		[Serializable]
		public class AndExpression
		{
			/// <summary>
			/// Every tag in one expression must be present for it to match, while the list of
			/// expressions acts as alternatives.
			/// </summary>
			public List<string> tags;

			public AndExpression(params string[] _tags)
			{
				this.tags = new List<string>(_tags);
			}
		}

		[Serializable]
		public struct TagOccurence
		{
			public string tag;
			public DateTime lastOccured;

			public TagOccurence(string _tag)
			{
				this.tag = _tag;
				lastOccured = DateTime.Now;
			}

			public void Occured()
			{
				lastOccured = DateTime.Now;
			}
		}
	}
}
