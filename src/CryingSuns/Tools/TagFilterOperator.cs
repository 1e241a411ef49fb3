/*
 * Represents a weighted boolean tree of tag filters and scores a collection of taggable items
 * against it. Each node is an AND or OR holding weighted operator children and weighted leaf
 * children. FilterSelf makes every child compute its own per-item ItemsWeight, then merges them:
 * AND multiplies per item, OR sums each child's weights scaled by its share of the node's total
 * weight, and both results are normalized. Before an AND merge, PropagateExclusion carries each
 * child filter into its siblings so they can account for it. DevelopFilter separately rewrites the
 * tree as a single cached OR of AND-of-leaf combinations, building the children's developed forms
 * before the parent's.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Assertions;

namespace CryingSuns.Tools
{
	[System.Serializable]
	public class TagFilterOperator : TagFilter
	{
		[SerializeField] public TagFilterOperatorType filterOperator;
		/// <summary>
		/// Set by the parser when a child was given no explicit weight; OR merging then treats each
		/// item as simply in or out (1 or 0) instead of summing scaled weights, and ToString omits
		/// leaf weights.
		/// </summary>
		[SerializeField] public bool dontUseFilterWeights;
		[SerializeField] public List<TagFilterBranchOperator> subFiltersGroups;
		[SerializeField] public List<TagFilterBranchLeaf> subFiltersLeaves;

		/// <summary>
		/// Cached result of DevelopFilter, built once and then reused, so later edits to the
		/// children are not reflected in it.
		/// </summary>
		private TagFilterOperator developedORFilter = null;
		/// <summary>
		/// Filters built as developed results set this to false; while it is true, FilterSelf
		/// scores items through the developed OR form instead of merging children directly.
		/// </summary>
		private bool canDevelop;

		/// <summary>
		/// Sum of all child branch weights, leaves and groups alike; used as the denominator when
		/// turning weights into shares or percentages.
		/// </summary>
		private float TotalWeight
		{
			get
			{
				float totalWeight = 0;
				foreach (TagFilterBranchLeaf subFilterBranchLeaf in subFiltersLeaves)
				{
					totalWeight += subFilterBranchLeaf.weight ;
				}
				foreach (TagFilterBranchOperator subFilterBranchOperator in subFiltersGroups)
				{
					totalWeight += subFilterBranchOperator.weight ;
				}
				return totalWeight;
			}
		}

		public int Count
		{
			get { return subFiltersGroups.Count + subFiltersLeaves.Count; }
		}

		public bool IsEmpty
		{ get { return subFiltersGroups.Count == 0 && subFiltersLeaves.Count == 0; } }

		#region Constructors
		/// <summary>
		/// Each filter is routed by AddFilter to the group or leaf list according to its runtime
		/// type, with weight 1.
		/// </summary>
		public TagFilterOperator(TagFilterOperatorType _operator = TagFilterOperatorType.And, params TagFilter[] _filters)
		{
			filterOperator = _operator;
			subFiltersGroups = new List<TagFilterBranchOperator>();
			subFiltersLeaves = new List<TagFilterBranchLeaf>();
			foreach (TagFilter filter in _filters)
			{
				AddFilter(filter, 1);
			}
		}

		public TagFilterOperator(List<TagFilterBranchLeaf> _leafFilters = null,
			TagFilterOperatorType _operator = TagFilterOperatorType.And,
			List<TagFilterBranchOperator> _groupFilters = null)
		{
			filterOperator = _operator;
			subFiltersGroups = _groupFilters == null ? new List<TagFilterBranchOperator>() : _groupFilters;
			subFiltersLeaves = _leafFilters == null ? new List<TagFilterBranchLeaf>() : _leafFilters;
		}

		/// <summary>
		/// Wraps a single leaf as a one-branch OR with weight 1.
		/// </summary>
		public TagFilterOperator(TagFilterLeaf _leafFilter)
		{
			filterOperator = TagFilterOperatorType.Or;
			subFiltersGroups = new List<TagFilterBranchOperator>();
			subFiltersLeaves = new List<TagFilterBranchLeaf>() { new TagFilterBranchLeaf() { filter = _leafFilter, weight = 1f } };
		}
		#endregion

		#region Filter development
		/// <summary>
		/// Children are developed first because DevelopFilterAND and DevelopFilterOR read their
		/// cached developedORFilter. The percentage rescale runs on every call; once the weights
		/// already sum to 100 it leaves them unchanged apart from float rounding.
		/// </summary>
		public TagFilterOperator DevelopFilter()
		{
			if (developedORFilter == null)
			{
				foreach (TagFilterBranchOperator subFilterBranchOperator in subFiltersGroups)
				{
					subFilterBranchOperator.filter.DevelopFilter();
				}
				developedORFilter = new TagFilterOperator(TagFilterOperatorType.Or);
				developedORFilter.canDevelop = false;
				if(filterOperator == TagFilterOperatorType.And)
					DevelopFilterAND();
				else
					DevelopFilterOR();
			}
			developedORFilter.PercentizeWeights();
			return developedORFilter;
		}
		/// <summary>
		/// Expands an AND into an OR of AND combinations, like multiplying out a &amp;&amp; (b ||
		/// c) &amp;&amp; (d || e) into a&amp;&amp;b&amp;&amp;d || a&amp;&amp;c&amp;&amp;d ||
		/// a&amp;&amp;b&amp;&amp;e || a&amp;&amp;c&amp;&amp;e. Each combination keeps every own
		/// leaf and takes one entry from each child group's developed OR; a chosen leaf is added
		/// directly, while a chosen sub-group must be an AND of leaves and contributes all its
		/// leaves. The combination weight is the product of the chosen weights, so with b, c, d and
		/// e at 50 each, every product is 2500 and percentizing later gives 25 each.
		/// </summary>
		private void DevelopFilterAND()
		{
			if (IsEmpty) return;

			// One index per child, leaves first and then groups; leaf slots stay at zero, and only
			// group slots act as the digits of the counter.
			List<int> allEnumeratorIndex = PoolList<int>.Reserve();
			allEnumeratorIndex.ESize(subFiltersLeaves.Count + subFiltersGroups.Count, 0);
			bool combinationsEnumeratorFinished = false;
			while (!combinationsEnumeratorFinished)
			{
				int evaluatedIterator = 0;
				TagFilterOperator newAndDeveloppedFilter = new TagFilterOperator(TagFilterOperatorType.And);
				newAndDeveloppedFilter.canDevelop = false;
				float newAndDeveloppedFilterWeight = 1;

				foreach (TagFilterBranchLeaf leafFilter in subFiltersLeaves)
				{
					newAndDeveloppedFilter.AddFilter(leafFilter.filter, 1f);
					evaluatedIterator++;
				}
				foreach (TagFilterBranchOperator subBranchFilter in subFiltersGroups)
				{
					// evaluatedIterator has already been advanced past the leaves, so this reads
					// the slot that belongs to the current group.
					int indexForBranchFilter = allEnumeratorIndex[evaluatedIterator];

					TagFilterOperator subDeveloppedFilter = subBranchFilter.filter.developedORFilter;
					Assert.IsTrue(subDeveloppedFilter.filterOperator == TagFilterOperatorType.Or,
						"developped filter must be a OR filter: " + subDeveloppedFilter);

					TagFilter subFilter = null;
					float subFilterWeight = 0;
					// Indices below the developed OR's leaf count select a leaf; higher indices
					// select one of its AND sub-groups, offset by that leaf count.
					if (indexForBranchFilter < subDeveloppedFilter.subFiltersLeaves.Count)
					{
						subFilter = subDeveloppedFilter.subFiltersLeaves[indexForBranchFilter].filter;
						subFilterWeight = subDeveloppedFilter.subFiltersLeaves[indexForBranchFilter].weight;

						newAndDeveloppedFilter.AddFilter(subFilter, 1f);
					}
					else if (subDeveloppedFilter.subFiltersGroups.Count > 0)
					{
						indexForBranchFilter -= subDeveloppedFilter.subFiltersLeaves.Count;
						TagFilterBranchOperator subDeveloppedBranchOperator = subDeveloppedFilter.subFiltersGroups[indexForBranchFilter];
						Assert.IsTrue(subDeveloppedBranchOperator.filter.subFiltersGroups.Count == 0,
							"SubFilter should have only leaves: " + subDeveloppedBranchOperator.filter);
						Assert.IsTrue(subDeveloppedBranchOperator.filter.filterOperator == TagFilterOperatorType.And,
							"SubFilter should be a AND filter : " + subDeveloppedBranchOperator.filter);
						foreach (TagFilterBranchLeaf leafFilter in subDeveloppedBranchOperator.filter.subFiltersLeaves)
						{
							newAndDeveloppedFilter.AddFilter(leafFilter.filter, 1);
						}

						subFilterWeight = subDeveloppedBranchOperator.weight;
					}
					// A child whose developed OR is empty matches neither branch, which leaves
					// subFilterWeight at 0 and gives this combination weight 0.
					newAndDeveloppedFilterWeight *= subFilterWeight;
					evaluatedIterator++;
				}

				developedORFilter.AddFilter(newAndDeveloppedFilter, newAndDeveloppedFilterWeight);

				combinationsEnumeratorFinished = true;
				//Move enumerator for next filter combination (treat like an incremented binary)
				for (int i = 0; i < allEnumeratorIndex.Count; i++)
				{
					evaluatedIterator = allEnumeratorIndex[i];
					if (i >= subFiltersLeaves.Count)
					{
						int groupIndex = i - subFiltersLeaves.Count;
						int count = subFiltersGroups[groupIndex].filter.developedORFilter.Count;
						// The first group digit that can still advance is incremented and the scan
						// stops; digits already at their last entry wrap to zero and carry into
						// the next group. When every digit wraps, all combinations have been
						// produced. For two groups with two entries each, the indices run [0,0],
						// [1,0], [0,1], [1,1].
						if (evaluatedIterator + 1 >= count)
						{
							allEnumeratorIndex[i] = 0;
						}
						else
						{
							allEnumeratorIndex[i]++;
							combinationsEnumeratorFinished = false;
							break;
						}
					}
				}
			}
			// The list is returned to the pool only after the loop; the early return for an empty
			// filter happens before anything is reserved.
			PoolList<int>.Free(allEnumeratorIndex);
		}
		/// <summary>
		/// Flattens an OR: each child group's developed entries are lifted into this OR, with their
		/// weight scaled by the group's own weight over the developed total. Developed weights sum
		/// to 100, so a group weighted 2 whose developed OR holds x and y at 50 each contributes x
		/// and y at 1 each. Alongside an own leaf z of weight 1, percentizing then gives about 33.3
		/// to each.
		/// </summary>
		private void DevelopFilterOR()
		{
			float globalWeight = 1;
			foreach (TagFilterBranchOperator groupFilterBranch in subFiltersGroups)
			{
				TagFilterOperator developedFilterORGroup = groupFilterBranch.filter.developedORFilter;
				Assert.IsTrue(developedFilterORGroup.filterOperator == TagFilterOperatorType.Or,
							  "developped filter must be a OR filter: " + developedFilterORGroup);
				globalWeight *= groupFilterBranch.filter.developedORFilter.TotalWeight;
			}

			foreach (TagFilterBranchOperator groupFilterBranch in subFiltersGroups)
			{
				float groupBranchWeightFactor = groupFilterBranch.weight / groupFilterBranch.filter.developedORFilter.TotalWeight;
				foreach (TagFilterBranchLeaf leafFilterBranch in groupFilterBranch.filter.developedORFilter.subFiltersLeaves)
				{
					developedORFilter.AddFilter(leafFilterBranch.filter, leafFilterBranch.weight * groupBranchWeightFactor);
				}
				foreach (TagFilterBranchOperator subOperatorFilterBranch in groupFilterBranch.filter.developedORFilter.subFiltersGroups)
				{
					developedORFilter.AddFilter(subOperatorFilterBranch.filter, subOperatorFilterBranch.weight * groupBranchWeightFactor);
				}
			}
			foreach (TagFilterBranchLeaf leafFilter in subFiltersLeaves)
			{
				developedORFilter.AddFilter(leafFilter.filter, leafFilter.weight);
			}
		}
		/// <summary>
		/// Rescales every branch weight to a percentage of TotalWeight so that they sum to 100,
		/// turning weights 3 and 1 into 75 and 25. A zero total turns every weight into NaN or
		/// infinity.
		/// </summary>
		private void PercentizeWeights()
		{
			float totalWeight = TotalWeight;
			for (int i = 0; i < subFiltersLeaves.Count; i++)
			{
				TagFilterBranchLeaf leafBranch = subFiltersLeaves[i];
				leafBranch.weight = 100f * leafBranch.weight / totalWeight;
				subFiltersLeaves[i] = leafBranch;
			}
			for (int i = 0; i < subFiltersGroups.Count; i++)
			{
				TagFilterBranchOperator subBranch = subFiltersGroups[i];
				subBranch.weight = 100f * subBranch.weight / totalWeight;
				subFiltersGroups[i] = subBranch;
			}
		}
		#endregion

		/// <summary>
		/// Clears only the branch lists; developedORFilter stays cached.
		/// </summary>
		public void Clear()
		{
			subFiltersGroups.Clear();
			subFiltersLeaves.Clear();
		}
		/// <summary>
		/// Operator filters go to subFiltersGroups and leaf filters to subFiltersLeaves; any other
		/// TagFilter subtype fails the assertion and is not added.
		/// </summary>
		public void AddFilter(TagFilter _filter, float _weight = 1)
		{
			Assert.IsNotNull(_filter, "Trying to add a null Filter");
			if (_filter is TagFilterOperator)
			{
				subFiltersGroups.Add(new TagFilterBranchOperator() { filter = (TagFilterOperator)_filter, weight = _weight });
			}
			else if (_filter is TagFilterLeaf)
			{
				subFiltersLeaves.Add(new TagFilterBranchLeaf() { filter = (TagFilterLeaf)_filter, weight = _weight });
			}
			else Assert.IsTrue(false, "Unknown Filter class " + _filter);
		}
		/// <summary>
		/// Groups are printed first in parentheses, then leaves, all joined by || or &amp;&amp;. In
		/// an OR, groups always carry a [weight] prefix and leaves carry one unless
		/// dontUseFilterWeights is set, for example [50](a &amp;&amp; b) || [50]c.
		/// </summary>
		public override string ToString()
		{
			string res = "";
			string op = filterOperator == TagFilterOperatorType.Or ? "||" : "&&";
			for (int i = 0; i < subFiltersGroups.Count; i++)
			{
				if (filterOperator == TagFilterOperatorType.Or)
				{
					res += "[" + subFiltersGroups[i].weight + "]";
				}
				res += "(" + subFiltersGroups[i].filter.ToString() + ")";
				// A separator follows a group when another group or any leaf comes after it.
				if (subFiltersLeaves.Count > 0 || i < subFiltersGroups.Count - 1)
				{
					res += " " + op + " ";
				}
			}
			for (int i = 0; i < subFiltersLeaves.Count; i++)
			{
				if (filterOperator == TagFilterOperatorType.Or && !dontUseFilterWeights)
				{
					res += "[" + subFiltersLeaves[i].weight + "]";
				}
				res += subFiltersLeaves[i].filter.ToString();
				if (i < subFiltersLeaves.Count - 1)
				{
					res += " " + op + " ";
				}
			}
			return res;
		}
		private float MergeWeightsOr(float _w1, float _w2)
		{
			return _w1 + _w2;
		}
		private float MergeWeightsAnd(float _w1, float _w2)
		{
			return _w1 * _w2;
		}

		/// <summary>
		/// Each leaf gets weight 1.
		/// </summary>
		public TagFilterOperator(IEnumerable<TagFilterLeaf> _leafFilters, TagFilterOperatorType _operator = TagFilterOperatorType.And)
		{
			filterOperator = _operator;
			subFiltersGroups = new List<TagFilterBranchOperator>();

			subFiltersLeaves = new List<TagFilterBranchLeaf>();
			foreach (TagFilterLeaf filter in _leafFilters)
			{
				subFiltersLeaves.Add(new TagFilterBranchLeaf() { filter = filter, weight = 1 });
			}
		}

		/// <summary>
		/// Roulette-wheel pick: a number drawn between 0 and TotalWeight is compared against
		/// running sums, groups first and then leaves. With a group weight of 3 and leaf weights of
		/// 1 and 1, a draw of 3.5 passes the group at 3 and stops at the first leaf at 4.
		/// </summary>
		private TagFilter SelectRandomFilterFromWeight(SeededRandomizer _randomizer)
		{
			TagFilter selectedFilter = null;
			float rnd = _randomizer.Range(0, TotalWeight);
			float computedWeight = 0;
			foreach (TagFilterBranchOperator branch in subFiltersGroups)
			{
				// A zero weight counts as 0.00001 so that branch can still be chosen.
				float weight = (branch.weight == 0) ? 0.00001f : branch.weight;

				computedWeight += weight;
				if (computedWeight > rnd)
				{
					selectedFilter = branch.filter;
					break;
				}
			}
			if (selectedFilter == null)
			{
				foreach (TagFilterBranchLeaf branch in subFiltersLeaves)
				{
					float weight = (branch.weight == 0) ? 0.00001f : branch.weight;

					computedWeight += weight;
					if (computedWeight > rnd)
					{
						selectedFilter = branch.filter;
						break;
					}
				}
			}
			Assert.IsTrue(selectedFilter != null, "A filter should always be selected");
			return selectedFilter;
		}

		/// <summary>
		/// ItemsWeight is reserved from the pool on first use and then reused. The developed path
		/// hands ItemsWeight to the developed OR's Filter and returns early, while the other paths
		/// end with a normalization. An empty operator gives every item weight 1, so it matches
		/// everything.
		/// </summary>
		public override void FilterSelf<WithTagClass>(IEnumerable<WithTagClass> _itemsWithTags)
		{
			if (ItemsWeight == null) {
				ItemsWeight = PoolList<float>.Reserve();
			}
			if (canDevelop)
			{
				DevelopFilter();
				developedORFilter.Filter(_itemsWithTags, ItemsWeight);
				return;
			}
			else if (IsEmpty)
			{
				ItemsWeight.EMirrorSize(_itemsWithTags, 1);
			}
			else
			{
				switch (filterOperator)
				{
					case TagFilterOperatorType.And: AndFilter(_itemsWithTags); break;
					case TagFilterOperatorType.Or: OrFilter(_itemsWithTags); break;
					default: Debug.LogWarning("unkown operator"); break;
				}
			}
			ItemsWeight.ENormalize();
		}

		/// <summary>
		/// Children score the items first, then each child is passed to PropagateExclusion so its
		/// siblings can take it into account, and only then are the per-item results multiplied.
		/// Merging earlier would combine weights that the propagation has not yet updated.
		/// </summary>
		private void AndFilter<WithTagClass>(IEnumerable<WithTagClass> _itemsWithTags) where WithTagClass : class, ITaggable
		{
			foreach (TagFilterBranchOperator subFilter in subFiltersGroups)
			{
				subFilter.filter.FilterSelf(_itemsWithTags);
			}

			foreach (TagFilterBranchLeaf subfilter in subFiltersLeaves)
			{
				subfilter.filter.FilterSelf(_itemsWithTags);
			}

			foreach (TagFilterBranchOperator subfilter in subFiltersGroups)
			{
				PropagateExclusion(subfilter.filter, false, _itemsWithTags);
			}
			foreach (TagFilterBranchLeaf subfilter in subFiltersLeaves)
			{
				PropagateExclusion(subfilter.filter, false, _itemsWithTags);
			}

			MergeAndFilters(_itemsWithTags);
		}

		private void MergeFilters<WithTagClass>(IEnumerable<WithTagClass> _itemsWithTags) where WithTagClass : class, ITaggable
		{
			switch (filterOperator)
			{
				case TagFilterOperatorType.And: MergeAndFilters(_itemsWithTags); break;
				case TagFilterOperatorType.Or: MergeOrFilters(_itemsWithTags); break;
				default: Debug.LogWarning("unkown operator"); break;
			}
		}
		/// <summary>
		/// Starts each item at 1 and multiplies in every child's weight for that item, so an item
		/// scored 0 by any child ends at 0; child weights of 0.5 and 0.4 give 0.2 before
		/// normalizing. Children are read by index, so their ItemsWeight lists must follow the same
		/// item order.
		/// </summary>
		private void MergeAndFilters<WithTagClass>(IEnumerable<WithTagClass> _itemsWithTags) where WithTagClass : class, ITaggable
		{
			ItemsWeight.EMirrorSize(_itemsWithTags, 1);//The multiplication dilutes the weight of each item
			foreach (TagFilterBranchOperator subfilter in subFiltersGroups)
			{
				for (int i = 0; i < subfilter.filter.ItemsWeight.Count; i++)
				{
					ItemsWeight[i] = MergeWeightsAnd(ItemsWeight[i], subfilter.filter.ItemsWeight[i]);
				}
			}
			foreach (TagFilterBranchLeaf subfilter in subFiltersLeaves)
			{
				for (int i = 0; i < subfilter.filter.ItemsWeight.Count; i++)
				{
					ItemsWeight[i] = MergeWeightsAnd(ItemsWeight[i], subfilter.filter.ItemsWeight[i]);
				}
			}
			ItemsWeight.ENormalize();//The multiplication dilutes the weight of each item
		}

		/// <summary>
		/// Hands _filterForExclusion to every child except that filter itself. Children receive
		/// true, so operator children re-merge their own results after passing it further down. The
		/// top call from AndFilter passes false because MergeAndFilters runs right after it.
		/// </summary>
		public override void PropagateExclusion<T>(TagFilter _filterForExclusion, bool _mergeToResult, IEnumerable<T> _itemsWithTags)
		{
			foreach (TagFilterBranchOperator subfilter in subFiltersGroups)
			{
				if (_filterForExclusion != subfilter.filter)
				{
					subfilter.filter.PropagateExclusion(_filterForExclusion, true, _itemsWithTags);
				}
			}
			foreach (TagFilterBranchLeaf subfilter in subFiltersLeaves)
			{
				if (_filterForExclusion != subfilter.filter)
				{
					subfilter.filter.PropagateExclusion(_filterForExclusion, true, _itemsWithTags);
				}
			}
			if (_mergeToResult)
			{
				MergeFilters(_itemsWithTags);
			}
		}

		/// <summary>
		/// With dontUseFilterWeights the result is a plain union: an item becomes 1 if the running
		/// value plus the child's value is positive, otherwise 0. Otherwise the child's weight,
		/// scaled by its share of the total, is added.
		/// </summary>
		private void AddOrSubItemFilterWeights<WithTagClass>(IEnumerable<WithTagClass> _itemsWithTags, TagFilter _filter, float _normalizedFilterWeight)
				where WithTagClass : class, ITaggable
		{
			for (int i = 0; i < _filter.ItemsWeight.Count; i++)
			{
				if (dontUseFilterWeights)
				{
					ItemsWeight[i] = (_filter.ItemsWeight[i] + ItemsWeight[i]) > 0 ? 1 : 0;
				}
				else
				{
					float weight = _filter.ItemsWeight[i] * _normalizedFilterWeight;
					ItemsWeight[i] = MergeWeightsOr(ItemsWeight[i], weight);
				}
			}
		}
		private void OrFilter<WithTagClass>(IEnumerable<WithTagClass> _itemsWithTags) where WithTagClass : class, ITaggable
		{
			foreach (TagFilterBranchLeaf subfilter in subFiltersLeaves)
			{
				subfilter.filter.FilterSelf(_itemsWithTags);
			}
			foreach (TagFilterBranchOperator subfilter in subFiltersGroups)
			{
				subfilter.filter.FilterSelf(_itemsWithTags);
			}
			MergeOrFilters(_itemsWithTags);
		}
		/// <summary>
		/// Starts each item at 0 and adds each child's weights scaled by branch weight over
		/// TotalWeight. With branches weighted 3 and 1, an item scored 1 by the first and 0 by the
		/// second gets 0.75 before normalizing.
		/// </summary>
		private void MergeOrFilters<WithTagClass>(IEnumerable<WithTagClass> _itemsWithTags) where WithTagClass : class, ITaggable
		{
			float totalWeight = TotalWeight;
			ItemsWeight.EMirrorSize(_itemsWithTags, 0);
			foreach (TagFilterBranchLeaf subfilter in subFiltersLeaves)
			{
				AddOrSubItemFilterWeights(_itemsWithTags, subfilter.filter, subfilter.weight / totalWeight);
			}
			foreach (TagFilterBranchOperator subfilter in subFiltersGroups)
			{
				AddOrSubItemFilterWeights(_itemsWithTags, subfilter.filter, subfilter.weight / totalWeight);
			}
			ItemsWeight.ENormalize();
		}
		/// <summary>
		/// Cleans this node, then every child recursively.
		/// </summary>
		public override void Clean()
		{
			base.Clean();
			foreach (TagFilterBranchLeaf subfilter in subFiltersLeaves)
			{
				subfilter.filter.Clean();
			}
			foreach (TagFilterBranchOperator subfilter in subFiltersGroups)
			{
				subfilter.filter.Clean();
			}
		}
	}
}
