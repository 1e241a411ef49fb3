/*
 * Wraps a serialized Tag array for editor use, replacing a missing array with an empty one and
 * letting the list be enumerated, joined or printed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Tools
{
	/// <summary>
	/// Adapter object for Tags list, provides an easier way to set Tags in the Editor.
	/// </summary>
	[System.Serializable]
	public struct TagsList : IEnumerable<Tag>
	{
		[SerializeField]
		Tag[] tags;
		/// <summary>
		/// Read through this property rather than the field: a default struct or unfilled
		/// serialized field leaves tags null, and the getter swaps in an empty array.
		/// </summary>
		public Tag[] Tags
		{
			get
			{
				if (tags == null)
				{
					tags = new Tag[0];
				}
				return tags;
			}
		}

		/// <summary>
		/// Appends the link after every tag and then trims the final one, so tags a and b give 'a
		/// &amp;&amp; b'.
		/// </summary>
		public string Join(string _link = " && ")
		{
			string res = string.Empty;
			foreach (Tag tag in Tags)
			{
				res += (string)tag + _link;
			}
			if(res.Length > _link.Length)
			{
				res = res.Substring(0, res.Length - _link.Length);
			}
			return res;
		}
		public TagsList(params Tag[] _tags)
		{
			if (_tags == null)
			{
				tags = new Tag[0];
				return;
			}
			tags = _tags;
		}
		public TagsList(params string[] _tags)
		{
			if (_tags == null)
			{
				tags = new Tag[0];
				return;
			}
			tags = new Tag[_tags.Length];
			for (int i = 0; i < _tags.Length; i++)
			{
				tags[i] = (Tag)_tags[i];
			}
		}
		/// <summary>
		/// The list must not be null, since ToArray is called on it directly.
		/// </summary>
		public TagsList(List<Tag> _tags)
		{
			tags = _tags.ToArray();
		}
		public IEnumerator<Tag> GetEnumerator() { return ((IEnumerable<Tag>)Tags).GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return ((IEnumerable<Tag>)Tags).GetEnumerator(); }
		/// <summary>
		/// Produces ' [a, b]', with a leading space.
		/// </summary>
		public override string ToString()
		{
			string str;
			if (Tags == null)
			{
				str = "[]null";
			}
			else
			{
				str = " [";
				for (int i = 0; i < Tags.Length; i++)
				{
					str += (string)Tags[i];
					if (i < Tags.Length - 1) str += ", ";
				}
				str += "]";
			}
			return str;
		}
	}
}
