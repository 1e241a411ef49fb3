using System;
using System.Collections.Generic;

namespace CryingSuns.Tools
{
	/// <summary>
	/// Extensions of lists, arrays and enumerables.
	/// </summary>
	public static class IListExtensions
	{
		#region Random
		/// <summary>
		/// Shuffles the list in place, with the draws of _randomizer.
		/// </summary>
		public static void EShuffle<T>(this IList<T> _list, SeededRandomizer _randomizer)
		{
			// Each element from the end is swapped with one drawn by Range(0, i + 1). Empty and
			// one-element lists are left as they are.
			for (int i = _list.Count - 1; i > 0; i--)
			{
				int j = _randomizer.Range(0, i + 1);
				T swapped = _list[i];
				_list[i] = _list[j];
				_list[j] = swapped;
			}
		}

		public static T EPickOne<T>(this IList<T> _list, SeededRandomizer _randomizer)
		{
			return _randomizer.PickFrom(_list);
		}

		/// <summary>
		/// Picks at random an element that meets _condition: false when none does.
		/// </summary>
		public static bool ETryPickOneWithCondition<T>(this IList<T> _list, SeededRandomizer _randomizer, out T _picked, Predicate<T> _condition)
		{
			// Each index is tried at most once, so _condition runs at most Count times, in random
			// order. An empty list returns false.
			List<int> candidates = PoolList<int>.Reserve();
			for (int i = 0; i < _list.Count; i++)
			{
				candidates.Add(i);
			}
			bool found = false;
			_picked = default(T);
			while (!found && candidates.Count > 0)
			{
				int candidateIndex = _randomizer.Range(0, candidates.Count);
				T candidate = _list[candidates[candidateIndex]];
				// The drawn candidate is replaced by the last one and the last slot is dropped.
				// This removes it without shifting the list.
				candidates[candidateIndex] = candidates[candidates.Count - 1];
				candidates.RemoveAt(candidates.Count - 1);
				if (_condition(candidate))
				{
					_picked = candidate;
					found = true;
				}
			}
			// The pooled list is given back before returning, on both outcomes.
			PoolList<int>.Free(candidates);
			return found;
		}
		#endregion

		#region Search
		/// <summary>
		/// The first element that meets _condition: false when none does.
		/// </summary>
		public static bool ETryPickFirstWithCondition<T>(this IList<T> _list, out T _picked, Predicate<T> _condition)
		{
			for (int i = 0; i < _list.Count; i++)
			{
				if (_condition(_list[i]))
				{
					_picked = _list[i];
					return true;
				}
			}
			_picked = default(T);
			return false;
		}

		/// <summary>
		/// Uses the default equality comparer by walking the whole sequence. An ICollection's own
		/// Contains is not used.
		/// </summary>
		public static bool EContains<T>(this IEnumerable<T> _enumerable, T _item)
		{
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			foreach (T element in _enumerable)
			{
				if (comparer.Equals(element, _item))
				{
					return true;
				}
			}
			return false;
		}

		public static int ECount<T>(this IEnumerable<T> _enumerable)
		{
			// Collections give their Count without being enumerated. Other sequences are walked
			// once.
			ICollection<T> collection = _enumerable as ICollection<T>;
			if (collection != null)
			{
				return collection.Count;
			}
			int count = 0;
			using (IEnumerator<T> enumerator = _enumerable.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					count++;
				}
			}
			return count;
		}

		public static T ELastElement<T>(this IList<T> _list)
		{
			// An empty list has no index -1, so this throws.
			return _list[_list.Count - 1];
		}
		#endregion

		#region Edition
		/// <summary>
		/// Adds _item unless the list already holds it: true when it was added.
		/// </summary>
		public static bool EAddUnique<T>(this IList<T> _list, T _item)
		{
			if (_list.Contains(_item))
			{
				return false;
			}
			_list.Add(_item);
			return true;
		}

		/// <summary>
		/// Keeps the first occurrence of each element: true when duplicates were removed.
		/// </summary>
		public static bool ERemoveDuplicates<T>(this IList<T> _list)
		{
			bool removed = false;
			// Walks backwards so RemoveAt never shifts an index not yet checked. An earlier
			// IndexOf means an earlier copy exists. [a, b, a, b] becomes [a, b].
			for (int i = _list.Count - 1; i > 0; i--)
			{
				if (_list.IndexOf(_list[i]) < i)
				{
					_list.RemoveAt(i);
					removed = true;
				}
			}
			return removed;
		}

		/// <summary>
		/// Reverses the order of the list in place.
		/// </summary>
		public static void EReverse<T>(this IList<T> _list)
		{
			for (int i = 0, j = _list.Count - 1; i < j; i++, j--)
			{
				T swapped = _list[i];
				_list[i] = _list[j];
				_list[j] = swapped;
			}
		}

		/// <summary>
		/// Cuts the list to _size elements, or fills it with _value up to _size elements.
		/// </summary>
		public static void ESize<T>(this List<T> _list, int _size, T _value)
		{
			if (_list.Count > _size)
			{
				_list.RemoveRange(_size, _list.Count - _size);
			}
			while (_list.Count < _size)
			{
				_list.Add(_value);
			}
		}

		/// <summary>
		/// Makes the list as long as _source, every element set to _value.
		/// </summary>
		public static void EMirrorSize<TItem, TSource>(this List<TItem> _list, IEnumerable<TSource> _source, TItem _value)
		{
			// Counted before Clear, so _source may be _list itself: a list of 3 becomes 3 copies
			// of _value.
			int size = _source.ECount();
			_list.Clear();
			for (int i = 0; i < size; i++)
			{
				_list.Add(_value);
			}
		}

		/// <summary>
		/// Gives the list back to its pool (PoolList): it must not be used after.
		/// </summary>
		public static void EFreeFromPool<T>(this List<T> _list)
		{
			PoolList<T>.Free(_list);
		}
		#endregion

		#region Numbers
		public static float ESum(this IList<float> _list)
		{
			float sum = 0f;
			for (int i = 0; i < _list.Count; i++)
			{
				sum += _list[i];
			}
			return sum;
		}

		/// <summary>
		/// Scales the values so that they add up to 1 (left as they are when their sum is not positive).
		/// </summary>
		public static void ENormalize(this IList<float> _list)
		{
			float sum = _list.ESum();
			// A zero or negative sum leaves the values as they are, with no division by zero. [1,
			// 3] becomes [0.25, 0.75].
			if (sum <= 0f)
			{
				return;
			}
			for (int i = 0; i < _list.Count; i++)
			{
				_list[i] /= sum;
			}
		}
		#endregion

		public static string EToReadableString<T>(this IEnumerable<T> _enumerable, bool _multiLine = false, string _splitChar = ",", ToString<T> _toString = null)
		{
			return ListTools.ToString(_enumerable, _multiLine, _splitChar, _toString);
		}
	}
}
