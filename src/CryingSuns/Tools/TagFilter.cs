using System;
using System.Collections.Generic;
using CryingSuns.Outcomes;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Tools
{
	/// <summary>
	/// A filter over items with tags: a tree of operators (TagFilterOperator) and leaves (TagFilterLeaf),
	/// usually parsed from a string such as "[3]boss || ([1]faction=empire && !special)".
	/// Filtering gives every item a weight (ItemsWeight, in the items' order, adding up to 1): 0 for the
	/// items the filter rejects, the chance to be picked for the others.
	/// </summary>
	[Serializable]
	public abstract class TagFilter
	{
		/// <summary>
		/// The weight of each filtered item, in the order of the items; null until filtering, and after Clean().
		/// </summary>
		[NonSerialized]
		public List<float> ItemsWeight;

		/// <summary>
		/// The depth of the filter in its tree (0 for the root).
		/// </summary>
		[NonSerialized]
		public int depth;

		/// <summary>
		/// Fills ItemsWeight with the weight of each item.
		/// </summary>
		public abstract void FilterSelf<WithTagClass>(IEnumerable<WithTagClass> _itemsWithTags) where WithTagClass : class, ITaggable;

		/// <summary>
		/// Gives a weight of 0 to the items that _filterForExclusion rejects, so that the weights of a filter
		/// and-ed with others are shared among the items that the others let through.
		/// </summary>
		public virtual void PropagateExclusion<WithTagClass>(TagFilter _filterForExclusion, bool _mergeToResult, IEnumerable<WithTagClass> _itemsWithTags) where WithTagClass : class, ITaggable
		{
			if (ItemsWeight == null || _filterForExclusion == null || _filterForExclusion.ItemsWeight == null)
			{
				return;
			}
			// When the two lists differ in length, only the items both cover are compared.
			int count = Math.Min(ItemsWeight.Count, _filterForExclusion.ItemsWeight.Count);
			for (int i = 0; i < count; i++)
			{
				if (_filterForExclusion.ItemsWeight[i] <= 0f)
				{
					ItemsWeight[i] = 0f;
				}
			}
			// Zeroing takes weight away, so the list is normalized again to keep the total of 1.
			ItemsWeight.ENormalize();
		}

		/// <summary>
		/// Gives back the weights of the last filtering (of this filter and its sub-filters).
		/// </summary>
		public virtual void Clean()
		{
			if (ItemsWeight != null)
			{
				PoolList<float>.Free(ItemsWeight);
				ItemsWeight = null;
			}
		}

		#region Filtering
		/// <summary>
		/// Fills _weightsToFill with the weight of each item.
		/// </summary>
		public void Filter(IEnumerable<ITaggable> _itemsWithTags, List<float> _weightsToFill)
		{
			FilterSelf(_itemsWithTags);
			// The list is detached before Clean() so that Clean() frees only the sub-filters'
			// lists and not the one copied below.
			List<float> weights = ItemsWeight;
			ItemsWeight = null;
			Clean();
			// Clearing a list and then adding it to itself would empty it. When both are the same
			// list, it already holds the weights.
			if (weights != _weightsToFill)
			{
				_weightsToFill.Clear();
				_weightsToFill.AddRange(weights);
				PoolList<float>.Free(weights);
			}
		}

		/// <summary>
		/// Adds to _listToFill the items that the filter lets through, in their order.
		/// </summary>
		public void FilterAndFill<WithTagClass>(IEnumerable<WithTagClass> _itemsWithTags, List<WithTagClass> _listToFill) where WithTagClass : class, ITaggable
		{
			FilterSelf(_itemsWithTags);
			int i = 0;
			// The items are enumerated twice, once by FilterSelf and once here, so they must come
			// in the same order both times for weight i to belong to item i.
			foreach (WithTagClass item in _itemsWithTags)
			{
				if (i < ItemsWeight.Count && ItemsWeight[i] > 0f)
				{
					_listToFill.Add(item);
				}
				i++;
			}
			Clean();
		}

		/// <summary>
		/// Whether the filter lets _item through.
		/// </summary>
		public bool IsMatching<WithTagClass>(WithTagClass _item) where WithTagClass : class, ITaggable
		{
			// A pooled one-item list lets a single item go through the same FilterSelf as a
			// collection.
			List<WithTagClass> items = PoolList<WithTagClass>.Reserve();
			items.Add(_item);
			FilterSelf(items);
			// The count check covers a filter that produced no weight at all.
			bool matching = ItemsWeight.Count > 0 && ItemsWeight[0] > 0f;
			Clean();
			PoolList<WithTagClass>.Free(items);
			return matching;
		}

		/// <summary>
		/// A definition of the database picked at random, as the weights of the filter say; null when the
		/// filter lets none through.
		/// </summary>
		public T Pick<T>(GenericDatabase<T> _database, SeededRandomizer _randomizer) where T : GenericDefinition
		{
			return PickAmong((IEnumerable<T>)_database, _randomizer, false);
		}

		/// <summary>
		/// An item picked at random, as the weights of the filter say; when the filter lets none through,
		/// an item picked among all of them.
		/// </summary>
		public WithTagClass EnsurePick<WithTagClass>(IList<WithTagClass> _itemsWithTags, SeededRandomizer _randomizer) where WithTagClass : class, ITaggable
		{
			return PickAmong(_itemsWithTags, _randomizer, true);
		}

		private WithTagClass PickAmong<WithTagClass>(IEnumerable<WithTagClass> _itemsWithTags, SeededRandomizer _randomizer, bool _pickAnyIfNone) where WithTagClass : class, ITaggable
		{
			List<WithTagClass> items = PoolList<WithTagClass>.Reserve();
			// The items are copied once so the index returned by WeightedChoice can be looked up
			// in the same order that was filtered.
			items.AddRange(_itemsWithTags);

			FilterSelf(items);
			// A negative index is read as no pick, which happens when the filter lets nothing
			// through.
			int index = _randomizer.WeightedChoice(ItemsWeight);
			Clean();

			WithTagClass picked = null;
			if (index >= 0)
			{
				picked = items[index];
			}
			else if (_pickAnyIfNone && items.Count > 0)
			{
				Debug.LogWarning("No item matches the filter " + this + ": one is picked among all");
				picked = items[_randomizer.Range(0, items.Count)];
			}
			PoolList<WithTagClass>.Free(items);
			return picked;
		}


		/// <summary>
		/// The mean scrap value of the outcomes that the filter picks, each counted as its chance to be picked.
		/// </summary>
		public float GetScrapEquivalentAverage()
		{
			OutcomeDatabase outcomes = GameConfig.Definitions.Outcomes;
			List<float> weights = PoolList<float>.Reserve();
			Filter(outcomes, weights);
			float average = 0f;
			int i = 0;
			// This is the same database and the same order as in Filter, so weights[i] is this
			// outcome's chance. Since the weights add up to 1, the sum is already the mean: 0.25 ×
			// 8 + 0.75 × 4 = 5.
			foreach (OutcomeDefinition outcome in (IEnumerable<OutcomeDefinition>)outcomes)
			{
				if (i < weights.Count && weights[i] > 0f)
				{
					average += weights[i] * outcome.GetAverageEquivalentScrapValue();
				}
				i++;
			}
			PoolList<float>.Free(weights);
			return average;
		}
		#endregion

		#region Building
		/// <summary>
		/// A filter letting through what both filters let through (either one when the other is null).
		/// </summary>
		public static TagFilter And(TagFilter _filterA, TagFilter _filterB)
		{
			if (ReferenceEquals(_filterA, null))
			{
				return _filterB;
			}
			if (ReferenceEquals(_filterB, null))
			{
				return _filterA;
			}
			return new TagFilterOperator(TagFilterOperatorType.And, _filterA, _filterB);
		}

		/// <summary>
		/// The same filter with its useless levels removed: an operator with a single sub-filter is replaced by
		/// that sub-filter, and operators simplified to leaves become leaves of their father.
		/// </summary>
		public TagFilter ExtractSimplified()
		{
			TagFilterOperator filterOperator = this as TagFilterOperator;
			if (filterOperator == null)
			{
				return this;
			}

			// The loop walks backwards because groups simplified to leaves are removed from the
			// list while it runs.
			for (int i = filterOperator.subFiltersGroups.Count - 1; i >= 0; i--)
			{
				TagFilterBranchOperator branch = filterOperator.subFiltersGroups[i];
				TagFilter simplified = branch.filter.ExtractSimplified();
				if (simplified is TagFilterLeaf)
				{
					filterOperator.subFiltersGroups.RemoveAt(i);
					// The branch weight goes along with the filter when it moves to the leaves.
					filterOperator.subFiltersLeaves.Add(new TagFilterBranchLeaf() { filter = (TagFilterLeaf)simplified, weight = branch.weight });
				}
				else
				{
					branch.filter = (TagFilterOperator)simplified;
					filterOperator.subFiltersGroups[i] = branch;
				}
			}

			// A lone sub-filter takes the operator's place, and its branch weight is dropped.
			if (filterOperator.subFiltersGroups.Count == 1 && filterOperator.subFiltersLeaves.Count == 0)
			{
				return filterOperator.subFiltersGroups[0].filter;
			}
			if (filterOperator.subFiltersGroups.Count == 0 && filterOperator.subFiltersLeaves.Count == 1)
			{
				return filterOperator.subFiltersLeaves[0].filter;
			}
			return filterOperator;
		}

		/// <summary>
		/// The filter written in _filter (see TagFilterParser).
		/// </summary>
		public static implicit operator TagFilter(string _filter)
		{
			// The string is parsed again on every conversion.
			return TagFilterParser.Parse(_filter);
		}
		#endregion
	}
}
