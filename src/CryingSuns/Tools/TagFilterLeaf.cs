using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Tools
{
	/// <summary>
	/// Leaf of a tag filter: lets through the items with a tag ("boss", "faction=empire"), the item with a
	/// definition id ("#id"), or the items that another filter, a TagFilterDefinition, lets through ("@id").
	/// An excluded leaf ("!boss", "!#id", "!@id") lets through the items the others would reject.
	/// </summary>
	[Serializable]
	public class TagFilterLeaf : TagFilter
	{
		public enum TagFilterLeafType
		{
			Tag,
			DefinitionId,
			FilterId,
		}

		public const char TagFilterExcludedMarker = '!';
		public const char TagFilterTagDefinitionCheckMarker = '#';
		public const char TagFilterFilterMarker = '@';

		[SerializeField] private Tag tag;
		[SerializeField] private bool excluded;
		[SerializeField] private TagFilterLeafType leafType;

		public TagFilterLeaf(Tag _tag, bool _excluded, TagFilterLeafType _leafType)
		{
			tag = _tag;
			excluded = _excluded;
			leafType = _leafType;
		}

		/// <summary>
		/// Gives the items let through an equal weight, the others 0.
		/// </summary>
		public override void FilterSelf<WithTagClass>(IEnumerable<WithTagClass> _itemsWithTags)
		{
			// The pooled list is kept across filterings and emptied each time.
			if (ItemsWeight == null)
			{
				ItemsWeight = PoolList<float>.Reserve();
			}
			ItemsWeight.Clear();

			if (leafType == TagFilterLeafType.FilterId)
			{
				FilterWithDefinedFilter(_itemsWithTags);
			}
			else
			{
				foreach (WithTagClass item in _itemsWithTags)
				{
					// A null item never matches, so it only gets weight in an excluded leaf.
					bool matching = item != null && (leafType == TagFilterLeafType.DefinitionId ? IsDefinitionOf(item) : HasTag(item));
					// matching != excluded flips the result for an excluded leaf: "!boss" gives 1
					// to every item without the boss tag.
					ItemsWeight.Add(matching != excluded ? 1f : 0f);
				}
			}
			// Items let through share the weight equally: 3 out of 5 items get 1/3 each.
			ItemsWeight.ENormalize();
		}

		public override string ToString()
		{
			string marker = string.Empty;
			if (leafType == TagFilterLeafType.DefinitionId)
			{
				marker = TagFilterTagDefinitionCheckMarker.ToString();
			}
			else if (leafType == TagFilterLeafType.FilterId)
			{
				marker = TagFilterFilterMarker.ToString();
			}
			return (excluded ? TagFilterExcludedMarker.ToString() : string.Empty) + marker + (string)tag;
		}

		private bool HasTag(ITaggable _item)
		{
			foreach (Tag itemTag in _item)
			{
				if (tag.Matches(itemTag))
				{
					return true;
				}
			}
			return false;
		}

		private bool IsDefinitionOf(ITaggable _item)
		{
			// The id must match exactly, with case counted, unlike tags, which ignore case.
			return string.Equals(_item.Id, (string)tag, StringComparison.Ordinal);
		}

		/// <summary>
		/// Takes the weights of the filter of the TagFilterDefinition named by the tag (its opposite when excluded).
		/// </summary>
		private void FilterWithDefinedFilter<WithTagClass>(IEnumerable<WithTagClass> _itemsWithTags) where WithTagClass : class, ITaggable
		{
			TagFilterDefinition definition = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, (string)tag);
			// When assertions are off, an unknown id falls through to the null case below.
			Assert.IsNotNull(definition, "Unknown tag filter '" + (string)tag + "' in a filter");
			TagFilter definedFilter = definition == null ? null : definition.Filter;
			if (definedFilter == null)
			{
				// Without a defined filter nothing matches, so only an excluded leaf lets every
				// item through.
				foreach (WithTagClass item in _itemsWithTags)
				{
					ItemsWeight.Add(excluded ? 1f : 0f);
				}
				return;
			}

			definedFilter.FilterSelf(_itemsWithTags);
			foreach (float weight in definedFilter.ItemsWeight)
			{
				if (excluded)
				{
					// Excluding drops the defined filter's weights: every item it rejects gets the
					// same share.
					ItemsWeight.Add(weight > 0f ? 0f : 1f);
				}
				else
				{
					ItemsWeight.Add(weight);
				}
			}
			// The defined filter's list goes back to the pool once its weights are copied.
			definedFilter.Clean();
		}
	}
}
