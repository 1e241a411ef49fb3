/*
 * Asset describing how a planet or sun looks: its material, rotation and uniform scale, which
 * StellarObjectViz applies, and a 0–1 back-light factor that StellarAmbianceManager multiplies
 * with the system back-light intensity. It also holds an id used by the lookups and an optional
 * replacement prefab. Its tags are exposed through enumeration, so tag filters can pick among
 * definitions.
 */
using CryingSuns.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace CryingSuns.Space
{
	[CreateAssetMenu(menuName = "Crying Suns/Exploration/Ambiance Planet", fileName = "New Planet Ambiance")]
	public class StellarObjectAmbianceDefinition : ScriptableObject, IDefinitionSubItem, ITaggable
	{
		[SerializeField]
		protected TagsList tags;



		[Header("Stellar Object - Planet or sun")]

		//STELLAR OBJECT
		[SerializeField]
		Vector3 stellarObjectRotation = Vector3.zero;
		public Vector3 StellarObjectRotation
		{
			get
			{
				return stellarObjectRotation;
			}
		}

		/// <summary>
		/// Applied as the same factor on all three axes, so 2 doubles the object's size.
		/// </summary>
		[SerializeField]
		float stellarObjectLocalScale;
		public float StellarObjectLocalScale
		{
			get
			{
				return stellarObjectLocalScale;
			}
		}
		[SerializeField]
		Material stellarObjectMaterial = null; //The material to set on the stellar object
		public Material StellarObjectMaterial
		{
			get
			{
				return stellarObjectMaterial;
			}
		}

		[SerializeField, Range(0f, 1f)]
		float backlightIntensity;
		public float BacklightIntensity
		{
			get
			{
				return backlightIntensity;
			}
		}

		[SerializeField]
		string id;

		public string Id
		{
			get
			{
				return id;
			}
		}

		/// <summary>
		/// FormerlySerializedAs keeps values that were saved under the old field name.
		/// </summary>
		[SerializeField, FormerlySerializedAs("sunReplacementPrefab"), Tooltip("Use prefab to replace the sun when needed")]
		GameObject replacementPrefab;
		public GameObject ReplacementPrefab
		{
			get
			{
				return replacementPrefab;
			}
		}
		public bool HasReplacementPrefab
		{
			get
			{
				return ReplacementPrefab != null;
			}
		}

		public IEnumerator<Tag> GetEnumerator()
		{
			return tags.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.tags.GetEnumerator();
		}
	}
}
