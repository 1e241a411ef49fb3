/*
 * Collects HexCells from several sources into one list used for heuristics. The constructors
 * concatenate the given arrays or sequences as they are, while the AddUnique overloads and Add
 * skip nulls and cells already present. Cells can be ordered by hex distance from an origin or by
 * any comparison, and GetNearestCell scans for the closest one. The indexer setter and RemoveAt
 * throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

using CryingSuns.Tools;

namespace CryingSuns.Fight {
	/// <summary>
	/// Mainly for heurystics, this class permits the grouping of scattered HexCells that are obtained from
	/// various source.
	/// </summary>
	public class HexCellGroup : IList<HexCell> {

		List<HexCell> groupCells;

		#region CONSTRUCTOR
		public HexCellGroup() {
			groupCells = new List<HexCell>();
		}

		/// <summary>
		/// Duplicates within or across the given sequences are kept here; only the AddUnique
		/// overloads filter them.
		/// </summary>
		public HexCellGroup(params IEnumerable<HexCell>[] lists) {
			groupCells = new List<HexCell>();
			foreach (var list in lists) {
				groupCells.AddRange(list);
			}
		}

		public HexCellGroup(params HexCell[] cells) {
			groupCells = new List<HexCell>();
			groupCells.AddRange(cells);
		}

		#endregion

		#region DISTANCE & NEAREST

		/// <summary>
		/// Linear scan with a strict comparison: on a tie, the first cell in list order wins, and
		/// an empty group returns null.
		/// </summary>
		public HexCell GetNearestCell(HexCell from) {
			Assert.IsNotNull(from, "Should not try to find the nearest cell from a null cell");
			HexCell nearestCell = null;
			int bestDist = int.MaxValue;

			foreach (var cell in groupCells) {
				var dist = HexGrid.Distance(cell, from);
				if (dist < bestDist) {
					nearestCell = cell;
					bestDist = dist;
				}
			}

			return nearestCell;
		}

		public void SortByDistanceFrom(HexCell _origin) {
			// Math.Sign turns the distance difference into -1, 0 or 1. For example, distances 3
			// and 5 give -1, so the nearer cell comes first. List.Sort is not stable, so cells at
			// equal distance may swap.
			groupCells.Sort((_cellA, _cellB) => {
				var distA = _origin.Distance(_cellA);
				var distB = _origin.Distance(_cellB);
				return Math.Sign(distA - distB);
			});
		}
		#endregion

		#region FILLING

		/// <summary>
		/// Contains is a linear search, so each added cell is checked against the whole current
		/// group.
		/// </summary>
		public void AddUnique(params HexCell[] _cells) {
			foreach (var cell in _cells) {
				if (cell != null
					&& !groupCells.Contains(cell)) {
					groupCells.Add(cell);
				}
			}
		}

		/// <summary>
		/// Adds every cell of the given lists that is not already in the group.
		/// </summary>
		public void AddUnique(params IEnumerable<HexCell>[] _lists) {
			foreach (var list in _lists) {
				foreach (var item in list) {
					AddUnique(item);
				}
			}
		}
		#endregion FILLING

		public void Sort(Comparison<HexCell> _comparison) {
			groupCells.Sort(_comparison);
		}


		#region IList implementation
		public int Count => groupCells.Count;

		public bool IsReadOnly => true;

		public HexCell this[int _index] {
			get => groupCells[_index];
			set {
				throw new NotSupportedException();
			}
		}

		public void Add(HexCell _cell) {
			AddUnique(_cell);
		}

		public bool Contains(HexCell _cell) {
			return groupCells.Contains(_cell);
		}

		public void CopyTo(HexCell[] _array, int _arrayIndex) {
			groupCells.CopyTo(_array, _arrayIndex);
		}

		public int IndexOf(HexCell _cell) {
			return groupCells.IndexOf(_cell);
		}

		/// <summary>
		/// Unlike Add, this inserts without checking for null or duplicates.
		/// </summary>
		public void Insert(int _index, HexCell _cell) {
			groupCells.Insert(_index, _cell);
		}

		public IEnumerator<HexCell> GetEnumerator() {
			return groupCells.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator() {
			return groupCells.GetEnumerator();
		}

		public void Clear() {
			groupCells.Clear();
		}

		public bool Remove(HexCell item) {
			return groupCells.Remove(item);
		}

		public bool Remove(params HexCell[] items) {
			bool removed = false;
			foreach (var item in items) {
				// Remove runs before the ||, so every item is still tried after one succeeds.
				removed = Remove(item) || removed;
			}
			return removed;
		}
		public bool Remove(params IEnumerable<HexCell>[] lists) {
			bool removed = false;
			foreach (var list in lists) {
				foreach (var item in list) {
					removed = Remove(item) || removed;
				}
			}
			return removed;
		}

		public void RemoveAt(int index) {
			throw new NotSupportedException();
		}

		#endregion

		public override string ToString() {
			return groupCells.ToString(false, ",");
		}
	}
}
