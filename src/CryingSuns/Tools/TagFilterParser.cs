/*
 * Turns a text expression into a TagFilter tree in one left-to-right pass. A stack holds the open
 * operator nodes, starting with a root AND: '(' pushes a new AND child and ')' pops it, tags
 * become leaves of the node on top, and '&' or '|' set that node's operator. A [number] sets the
 * weight of the next leaf or group, and marker characters flag the next tag as excluded,
 * definition id or filter id. The finished root is simplified before it is returned.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Assertions;

namespace CryingSuns.Tools
{
	public static class TagFilterParser
	{
		/// <summary>
		/// For '[2]a || [1](b &amp;&amp; c)' the root becomes an OR holding leaf a at weight 2 and
		/// an AND group at weight 1 with leaves b and c; b and c have no weight, so that group gets
		/// dontUseFilterWeights.
		/// </summary>
		public static TagFilter Parse (string _string)
		{
			Stack<TagFilter> filterStack = new Stack<TagFilter>();

			TagFilterOperator rootFilter = new TagFilterOperator();
			filterStack.Push(rootFilter);

			// -1 marks that no weight was given; a child added with it makes its father set
			// dontUseFilterWeights.
			float weightForNextFilter = -1;
			string currentTag = "";
			bool currentTagIsExcluded = false;
			TagFilterLeaf.TagFilterLeafType currentFilterType = TagFilterLeaf.TagFilterLeafType.Tag;

            // A null string yields just the simplified empty root.
            if (_string != null) {
                for (int i = 0; i < _string.Length; i++) {
                    char c = _string[i];
                    // Marker characters only set flags for the tag being read; IsValidLeafChar
                    // keeps them out of the tag text itself.
                    if (c == TagFilterLeaf.TagFilterExcludedMarker) {
                        currentTagIsExcluded = true;
                    }
                    else if (c == TagFilterLeaf.TagFilterTagDefinitionCheckMarker) {
                        currentFilterType = TagFilterLeaf.TagFilterLeafType.DefinitionId;
                    }
                    else if (c == TagFilterLeaf.TagFilterFilterMarker) {
                        currentFilterType = TagFilterLeaf.TagFilterLeafType.FilterId;
                    }

                    // Reads the number up to ']' with the invariant culture, so '[2.5]' parses as
                    // 2.5 whatever the locale. The loop leaves i on the ']', so the outer loop
                    // moves past it.
                    if (c == '[') {
                        //parse weight
                        string valueString = "";
                        i++;
                        for (; i < _string.Length; i++) {
                            char cValue = _string[i];
                            if (cValue == ']') {
                                break;
                            }
                            valueString += cValue;
                        }
                        weightForNextFilter = float.Parse(valueString, CultureInfo.InvariantCulture);
                    }
                    else {
                        //parse filter
                        if (c == '(') {
                            // Any partial tag and pending markers are dropped when a parenthesis
                            // opens, so a marker must come after the '(' to apply to the first tag
                            // inside.
                            currentTag = "";
                            currentTagIsExcluded = false;
                            currentFilterType = TagFilterLeaf.TagFilterLeafType.Tag;
                            TagFilterOperator fatherFilter = filterStack.Peek() as TagFilterOperator;
                            TagFilterOperator newChildFilter = new TagFilterOperator(
                                        null, TagFilterOperatorType.And, null);
                            newChildFilter.depth = fatherFilter.depth + 1;

                            fatherFilter.subFiltersGroups.Add(new TagFilterBranchOperator() {
                                weight = weightForNextFilter,
                                filter = newChildFilter
                            });
                            
                            if(weightForNextFilter == -1) {
                                fatherFilter.dontUseFilterWeights = true;
                            }
                            filterStack.Push(newChildFilter);
                            weightForNextFilter = -1;
                        }

                        //parse Tag value
                        if (currentTag != "" && (c == ' ' || c == ')')) {
                            TagFilterOperator fatherFilter = filterStack.Peek() as TagFilterOperator;
                            CreateLeaf(fatherFilter, currentTag, currentTagIsExcluded, weightForNextFilter, currentFilterType);
                            currentTag = "";
                            currentTagIsExcluded = false;
                            currentFilterType = TagFilterLeaf.TagFilterLeafType.Tag;
                            if (weightForNextFilter == -1) {
                                fatherFilter.dontUseFilterWeights = true;
                            }
                            weightForNextFilter = -1;
                        }

                        if (c == ')') {
                            filterStack.Pop();
                        }
                        else if (c == '&' || c == '|') {
                            TagFilterOperator fatherFilter = filterStack.Peek() as TagFilterOperator;
                            TagFilterOperatorType newOperator = c == '&' ? TagFilterOperatorType.And : TagFilterOperatorType.Or;
                            // The first operator character after a node's first child chooses its
                            // operator; a different operator later in the same parenthesis fails
                            // this check, so 'a && b || c' needs parentheses.
                            Assert.IsTrue(fatherFilter.Count == 1 ||
                                        fatherFilter.filterOperator == newOperator,
                                            "Operator must match in a parenthesis: " + _string);
                            fatherFilter.filterOperator = newOperator;
                        }
                        else if (IsValidLeafChar(c)) {
                            currentTag += c;
                        }
                    }
                }
            }
			// Flushes a tag still being read when the string ends without a closing space or ')'.
			if (currentTag != "")
			{
				TagFilterOperator fatherFilter = filterStack.Peek() as TagFilterOperator;
				CreateLeaf(fatherFilter, currentTag, currentTagIsExcluded, weightForNextFilter, currentFilterType);
			}
			return rootFilter.ExtractSimplified();
		}

		/// <summary>
		/// Leaves sit one level deeper than their father, like groups created at '('.
		/// </summary>
		private static void CreateLeaf(TagFilterOperator _fatherFilter, string _leafTag, bool isExcluded, float _weight, TagFilterLeaf.TagFilterLeafType _type)
		{
			Assert.IsFalse(string.IsNullOrEmpty(_leafTag), "Empty Leaf not allowed");
			TagFilterLeaf leaf = new TagFilterLeaf((Tag)_leafTag, isExcluded, _type);
			leaf.depth = _fatherFilter.depth + 1;
			_fatherFilter.subFiltersLeaves.Add(new TagFilterBranchLeaf() { weight = _weight, filter = leaf });
		}

		/// <summary>
		/// '&amp;', '|', '[' and ']' are not rejected here, but Parse consumes them before this
		/// check is reached.
		/// </summary>
		private static bool IsValidLeafChar(char _c)
		{
			return _c != ' ' &&
				   _c != TagFilterLeaf.TagFilterExcludedMarker &&
				   _c != TagFilterLeaf.TagFilterTagDefinitionCheckMarker &&
				   _c != TagFilterLeaf.TagFilterFilterMarker &&
				   _c != '(' && _c != ')';
		}
	}
}
