using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Tools
{
	/// <summary>
	/// Names a GameObject of a scene and tags it, so that a tag filter can pick it; the cutscenes activate the
	/// objects whose tags match their dialog's context.
	/// </summary>
	public class GameObjectIdentifier : MonoBehaviour, ITaggable
	{
		[SerializeField]
		private string id;

		[SerializeField]
		private TagsList tags;

		public string Id
		{
			// An empty or unset id falls back to the GameObject name.
			get { return string.IsNullOrEmpty(id) ? gameObject.name : id; }
		}

		public void Activate()
		{
			gameObject.SetActive(true);
		}

		public IEnumerator<Tag> GetEnumerator()
		{
			// These serialized tags are what tag filters read when picking this object.
			return tags.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return tags.GetEnumerator();
		}
	}
}
