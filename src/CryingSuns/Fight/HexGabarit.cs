/*
 * Describes hex-grid shapes ("gabarits") as lists of offsets around a center cell and places them
 * on the grid. HexGabaritItem holds one offset with a cached distance from the origin. Its
 * ToGlobalItem turns the offset into absolute coordinates around a base cell, shifting x by row
 * parity. HexGabarit keeps the item list plus an optional CellFilter that Contains applies after a
 * coordinate match. It can be copied, inverted, subtracted, randomly trimmed and expanded into
 * absolute lists, and GetRandomWithCondition and GetCellWithDispersion pick a placed cell that
 * passes every predicate.
 */
using System;
using System.Collections.Generic;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;

namespace CryingSuns.Fight {
    [Serializable]
    public class HexGabarit {
        [Serializable]
        public struct HexGabaritItem {
	        [UnityEngine.SerializeField]
	        private int x;

			public int X { get => x; }
			
			[UnityEngine.SerializeField]
			int y;
			

			public int Y { get => y;}

			/// <summary>
			/// These two fields carry no SerializeField, so a deserialized item starts with the
			/// flag false and Range computes the value on first access.
			/// </summary>
			bool rangeHasBeenComputed;
			int range;
			public int Range {
				get {
					// Recomputes when the value was never computed or the -1 sentinel is stored.
					if (range == -1 || !rangeHasBeenComputed) {
						range = ComputeRange();
					}
					return range;
				}
			}
			private int ComputeRange() {
				rangeHasBeenComputed = true;
				// Hex distance of (x, y) from (0, 0) as measured by HexGrid.DistanceAxial.
				return HexGrid.DistanceAxial(Coords.zero, new Coords(x, y));
			}
			

			public HexGabaritItem(int  _x, int  _y) {
				this.x = _x;
				this.y = _y;
				// The struct's fields must all be assigned before the instance method ComputeRange
				// can be called, hence the placeholder -1.
				range = -1;
				rangeHasBeenComputed = false;
				range = ComputeRange();
			}
			/// <summary>
			/// Takes a known range without recomputing; ToGlobalItem and Invert use it to carry the
			/// offset's range over.
			/// </summary>
			public HexGabaritItem(int  _x, int  _y, int  _range) {
				this.x = _x;
				this.y = _y;
				this.range = _range;
				this.rangeHasBeenComputed = true;
			}

			public HexGabaritItem ToGlobalItem(int _baseX, int _baseY) {
				int new_x = x + _baseX;
				int new_y = y + _baseY;

				float caseOffset = ((float)y ) / 2;

				// Abs keeps the parity test correct for negative base rows. Traced examples:
				// offset (0,1) from base (5,4) gives 0.5, truncated to 0, so (5,5); from base
				// (5,3) it rounds up to 1, so (6,4); offset (0,-1) from (5,4) floors to -1, so
				// (4,3); from (5,3) it truncates to 0, so (5,2).
				bool evenRow = Mathf.Abs(_baseY) % 2 == 0;
				if (y > 0 && !evenRow) {
					caseOffset = Mathf.Ceil(caseOffset);
				} else if (y < 0 && evenRow) {
					caseOffset = Mathf.Floor(caseOffset);
				}

				new_x += (int)caseOffset;

				// The result keeps the offset's range, not a distance from the new absolute
				// position.
				return new HexGabaritItem(new_x, new_y, range);
			}


			public Coords ToGlobalCoords(int _baseX, int _baseY) {
				return ToGlobalItem(_baseX, _baseY).ToCoords();
			}

			public Coords ToGlobalCoords(Coords _coords) {
				return ToGlobalCoords(_coords.x, _coords.y);
			}


			public Coords ToCoords() {
				return new Coords(x, y);
			}

			public HexGabaritItem Invert() {
				return new HexGabaritItem(-x, -y, range);
			}


			public override string ToString() {
				return "HexGabaritItem (" + x + ", " + y + ")";
			}

			public bool MatchesCoords(Coords _coords) {
				return x == _coords.x && y == _coords.y;
			}
		}

		/// <summary>
		/// Built once during static initialization for radii 0 to 10. GetNeighbourGabaritForRange
		/// indexes this array directly, so other radii throw, and every caller receives the same
		/// shared instance.
		/// </summary>
		private static HexGabarit[] neighbourGabarits = new HexGabarit[] {
			BuildNeighborGabarit(0),
            BuildNeighborGabarit(1),
            BuildNeighborGabarit(2),
			BuildNeighborGabarit(3),
            BuildNeighborGabarit(4),
            BuildNeighborGabarit(5),
			BuildNeighborGabarit(6),
            BuildNeighborGabarit(7),
            BuildNeighborGabarit(8),
			BuildNeighborGabarit(9),
            BuildNeighborGabarit(10)
		};
		
		public static HexGabarit BuildNeighborGabarit(int _range) {
			HexGabarit neighbourGabarit = new HexGabarit();
			neighbourGabarit.Range = _range;
			
			// Enumerates axial pairs in the square [-R, R]² and keeps those with |r + q| ≤ R, a
			// filled hexagon of 3R(R+1)+1 cells: 7 for radius 1, 19 for radius 2.
			for (int _r = -_range; _r <= _range; _r++) {
                for (int _q = -_range; _q <= _range; _q++) {
                    bool _s = ((_r + _q) <= _range);
                    bool _t = ((_r + _q) >= -_range);
                    bool _u = (_q <= _range) && (_r <= _range);

                    bool _add = _s && _u && _t;
                    if (_add) {
	                    neighbourGabarit.Add(new CryingSuns.Fight.HexGabarit.HexGabaritItem(_r, _q));
                    }
                }
            }

            return neighbourGabarit;
		}

		public static HexGabarit GetNeighbourGabaritForRange(int _range) {
			return neighbourGabarits[_range];
		}


		private int range = 0;
		public int Range {
			get => range;
			private set => range = value;
		}
		
		[SerializeField]
		private List<HexGabaritItem> positions;
		/// <summary>
		/// Creates the list when it is null, so members that go through this property never see
		/// null.
		/// </summary>
		public List<HexGabaritItem> Positions {
			get {
				if (positions == null) {
					positions = new List<HexGabaritItem>();
				}
				return positions;
			}
		}

		public HexGabaritItem this[int index] {
			get { return positions[index]; }
			set { positions[index] = value; }
		}


		/// <summary>
		/// Optional predicate set only by CloneWithFilter; when present, Contains reports a match
		/// only if it also accepts the coordinates.
		/// </summary>
		CellFilter cellfilterOnGabarit;

		/// <summary>
		/// Copies only the item list; range and filter keep their defaults.
		/// </summary>
		public HexGabarit(HexGabarit _originalToCopy) {
			this.positions = new List<HexGabaritItem>(_originalToCopy.positions);
		}
		public HexGabarit(List<HexGabaritItem> _positions) {
			this.positions = new List<HexGabaritItem>(_positions);
		}
		
		/// <summary>
		/// new HexGabarit() resolves here with an empty array, so the list always exists.
		/// </summary>
		public HexGabarit(params HexGabaritItem[] _positions) {
			this.positions = new List<HexGabaritItem>(_positions);
		}

		public void Add(params HexGabaritItem[] _positions) {
			Positions.AddRange(_positions);
		}
		
		/// <summary>
		/// With the default argument the gabarit is left holding only the origin offset.
		/// </summary>
		public void Reset(bool _withInitialCell = true) {
			Positions.Clear();
			if (_withInitialCell)
				Add(new HexGabaritItem(0, 0));
		}

		public void SetGabaritPosition(IEnumerable<HexGabaritItem> _positionList) {
			Positions.Clear();
			Positions.AddRange(_positionList);
		}


		/// <summary>
		/// Keeps clamp(n, 0, Count) items; for n &gt; 0 the (0,0) item is kept first and the rest
		/// are drawn without repetition through the seeded randomizer. E.g. 7 items and n = 3 give
		/// the origin plus 2 random others, and n = 0 leaves the gabarit empty.
		/// </summary>
		public void FilterRandomPositions(int _numberOfPositionsToKeep, SeededRandomizer _randomizer) {
			Assert.IsTrue(Positions.Count > 0, " Filtering can only occur on gabarits containing items");

			int count = Mathf.Clamp(_numberOfPositionsToKeep, 0, Positions .Count );

			// A pooled list; it is returned to the pool after SetGabaritPosition has copied its
			// contents.
			List<HexGabaritItem> newPositions = PoolList<HexGabaritItem>.Reserve();

			if (_numberOfPositionsToKeep > 0) {
				foreach (var _pos in Positions) {
					if (_pos.X == 0 && _pos.Y == 0) {
						newPositions.Add(_pos);
						Positions.Remove(_pos);
						break;
					}
				}
			}

			while (newPositions.Count < count) {
				HexGabaritItem p = _randomizer.PickFrom(Positions);
				Positions.Remove(p);
				newPositions.Add(p);
			}

			SetGabaritPosition(newPositions);

			PoolList<HexGabaritItem>.Free(newPositions);
		}


		/// <summary>
		/// Places each offset at _origin and compares with absolute coordinates; the filter is
		/// consulted only after a geometric match.
		/// </summary>
		public bool Contains(Coords _coords, Coords _origin) {
			bool isContained = false;
			foreach (var _gabaritItem in positions) {
				if (_gabaritItem.ToGlobalItem(_origin.x, _origin.y).MatchesCoords(_coords)) {
					isContained = true;
					break;
				}
			}

			bool filterCondition = cellfilterOnGabarit != null;

			if (isContained && filterCondition) {
				isContained = cellfilterOnGabarit(_coords);
			}
			return isContained;
		}

		/// <summary>
		/// Compares raw offsets without translation; the filter receives the offset itself as
		/// coordinates.
		/// </summary>
		public bool Contains(HexGabaritItem _hexGabaritItem) {
			bool isContained = false;
			foreach (var _gabaritItem in positions) {
				if (_gabaritItem.X == _hexGabaritItem.X && _gabaritItem.Y == _hexGabaritItem.Y) {
					isContained = true;
					break;
				}
			}

			bool filterCondition = cellfilterOnGabarit != null;

			if (isContained && filterCondition) {
				isContained = cellfilterOnGabarit(_hexGabaritItem.ToCoords());
			}
			return isContained;
		}


		/// <summary>
		/// Return the result of the substracion of the given gabarit to the current, un-translated, gabarit.
		/// </summary>
		public HexGabarit Substract(HexGabarit _gabarit) {
			// Items of this gabarit are tested with the other gabarit's Contains, so items that
			// its filter rejects are kept. The result keeps this range but no filter; a radius-2
			// hexagon minus a radius-1 hexagon leaves a 12-cell ring.
			HexGabarit substractedGabarit = new HexGabarit();
			substractedGabarit.range = this.range;
			foreach (var _pos in positions) {
				if (!_gabarit.Contains(_pos)) {
					substractedGabarit.Add(_pos);
				}
			}
			return substractedGabarit;
		}


		/// <summary>
		/// The clone gets its own list holding copies of the struct items, the same range and the
		/// given filter.
		/// </summary>
		public HexGabarit CloneWithFilter(CellFilter _filter) {
			HexGabarit clonedGabarit = new HexGabarit();
			clonedGabarit.cellfilterOnGabarit += _filter;
			clonedGabarit.range = this.range;
			clonedGabarit.positions.AddRange(this.positions);
			return clonedGabarit;
		}


		/// <summary>
		/// Reflects every offset through the origin; the new gabarit has no filter and range 0.
		/// </summary>
		public HexGabarit Inverted {
			get {
				List<HexGabaritItem> list = new List<HexGabaritItem>(Positions.Count);
				
				foreach (HexGabaritItem position in positions) {
					list.Add(position.Invert());
				}
				
				return new HexGabarit(list);
			}
		}
		
		/// <summary>
		/// Indexes directly, so it throws on an empty gabarit.
		/// </summary>
		public HexGabaritItem FirstItem {
			get { return positions[0]; }
		}

		public int CellCount {
			get { return Positions.Count; }
		}

		public bool Empty {
			get { return Positions.Count == 0; }
		}

		public void FillWithPositionsFrom(Coords _coords, List<HexGabaritItem> _itemsToFill) {
			FillWithPositionsFrom(_coords.x, _coords.y, _itemsToFill);
		}

		public void FillWithCoordsFrom(Coords _coords, List<Coords> _itemsToFill) {
			FillWithCoordsFrom(_coords.x, _coords.y, _itemsToFill);
		}
		
		/// <summary>
		/// The destination list is cleared first and then gets one absolute item per offset, in
		/// list order.
		/// </summary>
		public void FillWithPositionsFrom(int _gabaritCenterX, int _gabaritCenterY, List<HexGabaritItem> _itemsToFill) {
			_itemsToFill.Clear();
			foreach (HexGabaritItem item in positions) {
				_itemsToFill.Add(item.ToGlobalItem(_gabaritCenterX, _gabaritCenterY));
			}
		}
		
		public void FillWithCoordsFrom(int _gabaritCenterX, int _gabaritCenterY, List<Coords> _itemsToFill) {
			_itemsToFill.Clear();
			foreach (HexGabaritItem item in positions) {
				_itemsToFill.Add(item.ToGlobalCoords(_gabaritCenterX, _gabaritCenterY));
			}
		}

		/// <summary>
		/// Cells are looked up in Battlefield.Instance.HexGrid and picked with
		/// Battlefield.Instance.randomizer; null is returned when no position passes.
		/// </summary>
		public HexCell GetRandomWithCondition(Coords _coords, HexGrid _grid, params Predicate<HexCell>[] _cellTesters) {

			HexCell cell = null;
			List<HexCell> eligibleCells = PoolList<HexCell>.Reserve();
			foreach (HexGabaritItem item in Positions) {
				HexGabaritItem globalItem = item.ToGlobalItem(_coords.x, _coords.y);
				HexCell c = Battlefield.Instance.HexGrid.GetCellAt(globalItem.X, globalItem.Y);
				
				bool isEligible = true;
				foreach (System.Predicate<HexCell> predicate in _cellTesters) {
					// The && short-circuits, so predicates after the first failing one are not
					// invoked; with no predicates, every placed position is eligible.
					isEligible = isEligible && predicate.Invoke(c);
				}
				if (isEligible) {
					eligibleCells.Add(c);
				}
			}
			if (eligibleCells.Count > 0) {
				cell = Battlefield.Instance.randomizer.PickFrom(eligibleCells);
			} 
			PoolList<HexCell>.Free(eligibleCells);
			return cell;
		}

		/// <summary>
		/// An empty gabarit means no dispersion: the center cell from _grid is returned only if it
		/// passes every predicate, otherwise null.
		/// </summary>
		public HexCell GetCellWithDispersion(Coords _coords, HexGrid _grid, params Predicate<HexCell>[] _cellTesters) {
			HexCell cell = null;

			if (!Empty) {
				cell = GetRandomWithCondition(_coords, _grid, _cellTesters);
			} else {
				cell = _grid.GetCellAt(_coords);
				bool isEligible = true;
				foreach (System.Predicate<HexCell> predicate in _cellTesters) {
					isEligible = isEligible && predicate.Invoke(cell);
				}
				if (!isEligible) {
					cell = null;
				}
			}
			return cell;
		}

		public override string ToString() {
			string s = "HexGabarit: ";
			foreach (HexGabaritItem item in positions) {
				s += " " + item;
			}

			return s;
		}

	} // HexGabarit class

} // CryingSuns namespace
