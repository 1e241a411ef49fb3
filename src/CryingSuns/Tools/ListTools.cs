/*
 * Generic list utilities: formatting any enumerable as a bracketed string, testing or collecting
 * shared elements across lists, and sorting strings by a standardized form. Each method works on
 * the collections given and keeps no state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Tools
{
	public static class ListTools
	{
		public static string ToString<T>(this IEnumerable<T> _enumerable, bool _multiLine = false, string _splitChar = ",",
			ToString<T> _ToString = null)
		{
			Assert.IsNotNull(_enumerable, "_enumerable must not be null");
			string result = "";

			if (_enumerable.ECount() > 0 && _multiLine) {
				result += "\r\n";
			}
			int count = 0;
			// With default arguments [1, 2, 3] becomes "[1, 2, 3]"; in multi-line mode a leading
			// line break is added and each separator is a comma plus a line break.
			string splitString = _splitChar + ((_multiLine) ? "\r\n" : " ");
			foreach (T item in _enumerable) {
				if (_ToString != null) {
					result += _ToString(item);
				} else {
					result += item;
				}
				count += 1;
				result += splitString;
			}
			if (result != "") {
				// Only the trailing separator is cut; an empty input leaves result empty and
				// returns "[]".
				result = result.Substring(0, result.Length - splitString.Length); // Remove the last separator
			}
			return "[" + result + "]";
		}

		/// <returns>If any listA element exists in listB</returns>
		public static bool Intersect<T>(IList<T> listA, IList<T> listB)
		{
			foreach (T r in listA) {
				if (listB.Contains(r)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Fills _listTofill with all elements contained in every lists.
		/// </summary>
		public static void FillWithIntersection<T>(IList<T> _listTofill, params IList<T>[] _listsToCheck)
		{
			_listTofill.Clear();
			// The first list seeds the result without duplicates, then each kept item is dropped
			// as soon as any other list lacks it; passing no lists at all fails on this index.
			foreach (T r in _listsToCheck[0]) {
				if (!_listTofill.Contains(r)) {
					_listTofill.Add(r);
				}
			}
			for (int i = _listTofill.Count; i > 0; --i) {
				T r = _listTofill[i - 1];
				for (int o = 1; o < _listsToCheck.Length; o++) {
					IList<T> grid = _listsToCheck[o];
					if (!grid.Contains(r)) {
						_listTofill.Remove(r);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Sorts strings alphabetically after standardizing them.
		/// </summary>
		public static void SortAlphabetically(this List<string> _stringItems)
		{
			_stringItems.Sort((_stringA, _stringB) => {
				string newStringA = _stringA.ExtStandardize();
				string newStringB = _stringB.ExtStandardize();
				if (newStringA == null && newStringB == null) {
					return 0;
				}
				if (newStringA == null) {
					// Strings whose standardized form is null sort before all others.
					return -1;
				}
				if (newStringB == null) {
					return 1;
				}
				return newStringA.CompareTo(newStringB);
			});
		}
	}
}
