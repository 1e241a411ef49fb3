/*
 * Describes where and what squadron is placed in a fight. It holds a list of weighted candidate
 * squadrons, a start coordinate, an optional dispersion gabarit that can move the start cell, and
 * destination coordinates. RollSquadron picks one candidate, and FindCell resolves the actual cell
 * on Battlefield.Instance.HexGrid. FreezeContent combines the two, reducing the configuration to
 * the rolled squadron at the found cell. Name is rebuilt from the current data every time it is
 * read.
 */
namespace CryingSuns.Fight
{
    using System;
    using System.Collections.Generic;

    using CryingSuns.Tools;

    using UnityEngine;

    [Serializable]
    public class SquadronConfiguration : IDefinitionSubItem
    {
        /// <summary>
        /// Cached label. Every read of Name overwrites it through UpdateName, so a stored value
        /// never goes stale.
        /// </summary>
        [SerializeField, HideInInspector]
        private string name;

        public List<SquadronConfigurationData> squadronDatas;

        [Header("Only used in fightSetup:")]
        public Coords squadronCoords;
        /// <summary>
        /// When this is null or Empty, HasDispersionGabarit is false and the squadron sits exactly
        /// on squadronCoords.
        /// </summary>
        public HexGabarit dispersionGabarit = null;

        public List<Coords> squadronDestinations;

        public string Name
        {
            get
            {
                this.UpdateName();
                return this.name;
            }
        }

        public bool HasDispersionGabarit => this.dispersionGabarit != null && !this.dispersionGabarit.Empty;

        /// <summary>
        /// Copies both lists, so adding or removing entries on the copy leaves the original
        /// untouched. SquadronConfigurationData is a struct, so the elements are copied as values.
        /// </summary>
        public SquadronConfiguration(SquadronConfiguration _originalToCopy)
        {
            this.squadronCoords = _originalToCopy.squadronCoords;
            this.squadronDatas = new List<SquadronConfigurationData>(_originalToCopy.squadronDatas);
            this.name = _originalToCopy.name;

            this.squadronDestinations = new List<Coords>(_originalToCopy.squadronDestinations);
            this.dispersionGabarit = new HexGabarit(_originalToCopy.dispersionGabarit);
        }
        /// <summary>
        /// Each key becomes one candidate with default weight 0 and isWrecked false.
        /// </summary>
        public SquadronConfiguration(Coords _coords, params string[] _possibleSquadronsKeys)
        {
            this.squadronCoords = _coords;
            this.name = "";

            this.squadronDestinations = new List<Coords>();
            this.dispersionGabarit = null;
            this.squadronDatas = new List<SquadronConfigurationData>();
            foreach (string possibleSquadronKey in _possibleSquadronsKeys)
            {
                this.squadronDatas.Add(new SquadronConfigurationData() { squadronKey = possibleSquadronKey });
            }
        }
        /// <summary>
        /// Creates a single candidate, so RollSquadron returns it without using the randomizer.
        /// </summary>
        public SquadronConfiguration(Coords _coords, string _squadronsKey, bool _isWrecked)
        {
            this.squadronCoords = _coords;
            this.name = "";

            this.squadronDestinations = new List<Coords>();
            this.dispersionGabarit = null;
            this.squadronDatas = new List<SquadronConfigurationData>();

            this.squadronDatas.Add(new SquadronConfigurationData() { squadronKey = _squadronsKey, isWrecked = _isWrecked });
        }

        /// <summary>
        /// With zero or one candidate, index 0 is used directly, which requires at least one entry.
        /// With several, the candidates are copied into a pooled list, disallowed ones get weight 0
        /// in that copy only, and the weighted pick is used to index the original list. The
        /// returned entry therefore keeps its original weight.
        /// </summary>
        public SquadronConfigurationData RollSquadron(SeededRandomizer _randomizer, Predicate<SquadronConfigurationData> _allowFn = null)
        {
            var selectedSquadronIndex = 0;
            if (this.squadronDatas.Count > 1)
            {
                var filteredSquadronDatas = PoolList<SquadronConfigurationData>.Reserve();
                filteredSquadronDatas.AddRange(this.squadronDatas);
                if (_allowFn != null)
                {
                    for (int i = 0; i < filteredSquadronDatas.Count; i++)
                    {
                        var data = filteredSquadronDatas[i];
                        if (!_allowFn(data))
                        {
                            // The element is a struct copy, so the changed value must be written
                            // back into the list for the weighted choice to see it.
                            data.weight = 0.0f;
                            filteredSquadronDatas[i] = data;
                        }
                    }
                }
                selectedSquadronIndex = _randomizer.WeightedChoiceItems(filteredSquadronDatas);
                // If the weighted choice fails, this falls back to a uniform pick over all
                // candidates, including ones rejected by _allowFn.
                if (selectedSquadronIndex == -1)
                {
                    UnityEngine.Assertions.Assert.IsFalse(true, "index should not be equal to -1");
                    selectedSquadronIndex = _randomizer.Range(0, filteredSquadronDatas.Count);
                }
                // Returns the reserved list to the pool. Each Reserve needs this Free, even on the
                // single-candidate path, which never reserves.
                PoolList<SquadronConfigurationData>.Free(filteredSquadronDatas);
            }
            return this.squadronDatas[selectedSquadronIndex];
        }

        /// <summary>
        /// Resolves the cell before rolling, using the current coordinates and gabarit. It then
        /// keeps only the rolled squadron and moves squadronCoords onto the found cell. FindCell
        /// must return a cell here, because cell.Coords is read without a null check.
        /// </summary>
        public void FreezeContent(List<Coords> _excludedCoords)
        {
            var cell = this.FindCell(_excludedCoords);
            var resultSquadron = this.RollSquadron(Battlefield.Instance.randomizer);
            this.squadronDatas.Clear();
            this.squadronDatas.Add(resultSquadron);
            this.squadronCoords = cell.Coords;
            if (HasDispersionGabarit)
            {
                this.dispersionGabarit.Reset(true);
            }
        }

        /// <summary>
        /// Without a gabarit, returns the grid cell at squadronCoords. With one, it tries three
        /// looser filters in turn: first a cell with space that is not in _excludedCoords, then any
        /// cell with space, then any non-null cell. It can still return null if all three fail.
        /// </summary>
        public HexCell FindCell(List<Coords> _excludedCoords = null)
        {
            var cell = Battlefield.Instance.HexGrid.GetCellAt(this.squadronCoords);
            if (this.HasDispersionGabarit)
            {
                cell = this.dispersionGabarit.GetCellWithDispersion(this.squadronCoords, Battlefield.Instance.HexGrid, (_cell) => _cell != null && _cell.HasSpace() && (_excludedCoords == null || !_excludedCoords.Contains(_cell.Coords)));
                if (cell == null)
                {
                    cell = this.dispersionGabarit.GetCellWithDispersion(this.squadronCoords, Battlefield.Instance.HexGrid, (_cell) => _cell != null && _cell.HasSpace());
                }

                if (cell == null)
                {
                    cell = this.dispersionGabarit.GetCellWithDispersion(this.squadronCoords, Battlefield.Instance.HexGrid, (_cell) => _cell != null);
                }
            }
            return cell;
        }

        /// <summary>
        /// Builds the label from the candidate names joined by '/', then either the coordinates or
        /// each gabarit cell's global position, then the destinations after " --&gt; ". For
        /// example, a candidate "a" with weight 2 and a wrecked "b" with weight 0 at (3,4) give
        /// "a[2]/#b[3, 4]".
        /// </summary>
        public void UpdateName()
        {
            this.name = "";
            if (this.squadronDatas != null)
            {
                for (var i = 0; i < this.squadronDatas.Count; i++)
                {
                    var squadronData = this.squadronDatas[i];
                    squadronData.UpdateName();
                    // UpdateName changed a struct copy, so the copy is stored back to keep the
                    // refreshed name in the list.
                    this.squadronDatas[i] = squadronData;
                    this.name += squadronData.name;
                    if (i < this.squadronDatas.Count - 1)
                    {
                        this.name += "/";
                    }
                }
            }
            if (this.HasDispersionGabarit)
            {
                for (var i = 0; i < this.dispersionGabarit.CellCount; i++)
                {
                    var gabaritItem = this.dispersionGabarit[i].ToGlobalItem(this.squadronCoords.x, this.squadronCoords.y);
                    this.name += ("[" + gabaritItem.X + ", " + gabaritItem.Y + "]");
                }
            }
            else
            {
                this.name += squadronCoords.ToString();
            }

            if (this.squadronDestinations != null && this.squadronDestinations.Count > 0)
            {
                this.name += " --> " + squadronDestinations.ToString(false, ",");
            }
        }
    }
}
