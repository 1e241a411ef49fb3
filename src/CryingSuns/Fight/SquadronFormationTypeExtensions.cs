/*
 * Computes local 2D offsets for the ships of a squadron according to its formation type.
 * GetPositions picks a builder from the static dictionary and asserts that it returned at least
 * _shipCount positions. Offsets lie roughly within a unit square centred on the origin, with
 * per-formation scaling. Line and hexa sort by distance from the centre, so the first ships take
 * the central slots. Grid draws from UnityEngine.Random rather than a seeded randomizer, so its
 * layout is not reproducible.
 */
namespace CryingSuns.Fight
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;
    using UnityEngine.Assertions;

    public static class SquadronFormationTypeExtensions
    {
        private delegate List<Vector2> PositionsBuilder(int _shipCount);
        private static Dictionary<SquadronFormationType, PositionsBuilder> PositionsBuilderForType = new Dictionary<SquadronFormationType, PositionsBuilder>
        {
            { SquadronFormationType.allAtCenter, GetPositionsZero },
            { SquadronFormationType.arrowhead, GetPositionsArrowhead },
            { SquadronFormationType.grid, GetPositionsGrid },
            { SquadronFormationType.hexa, GetPositionsHexa },
            { SquadronFormationType.line, GetPositionsLine },
        };

        /// <summary>
        /// A type with no dictionary entry throws KeyNotFoundException. Callers may receive more
        /// positions than ships, as hexa rounds up to a full square.
        /// </summary>
        public static List<Vector2> GetPositions(this SquadronFormationType _type, int _shipCount)
        {
            var originalPositions = PositionsBuilderForType[_type](_shipCount);
            Assert.IsNotNull(originalPositions);
            Assert.IsTrue(originalPositions.Count >= _shipCount, "There is not enough generated positions");
            return originalPositions;
        }
        private static List<Vector2> GetPositionsZero(int _shipCount)
        {
            var outList = new List<Vector2>();
            for (var i = 0; i < _shipCount; i++)
            {
                outList.Add(Vector2.zero);
            }
            return outList;
        }
        private static List<Vector2> GetPositionsLine(int _shipCount)
        {
            var outList = new List<Vector2>();
            for (var i = 0; i < _shipCount; i++)
            {
                // Puts each ship at the midpoint of one of _shipCount equal slots spanning -0.5 to
                // 0.5, scaled by 0.75. With 4 ships, the slots give -0.375, -0.125, 0.125 and
                // 0.375, which become x values of about -0.281, -0.094, 0.094 and 0.281.
                var xpos = ((float)i / _shipCount - 0.5f + 0.5f / _shipCount) * 0.75f;
                outList.Add(new Vector2(xpos, 0f));
            }
            outList.Sort((_a, _b) => _a.magnitude.CompareTo(_b.magnitude));
            return outList;
        }
        private static List<Vector2> GetPositionsHexa(int _shipCount)
        {
            var outList = new List<Vector2>();
            // The side length is the square root of the ship count, rounded up. For 5 ships this
            // gives 3, so 9 positions are built. The square is scaled 0.75 by 0.85 and rotated 45
            // degrees around z.
            float maxDimension = Mathf.CeilToInt(Mathf.Sqrt((float)_shipCount));
            for (var x = 0; x < maxDimension; x++)
            {
                for (var y = 0; y < maxDimension; y++)
                {
                    var xpos = (x / maxDimension - 0.5f + 0.5f / maxDimension) * 0.75f;
                    var ypos = (y / maxDimension - 0.5f + 0.5f / maxDimension) * 0.85f;
                    outList.Add((Vector2)(Quaternion.Euler(0f, 0f, 45f) * new Vector2(xpos, ypos)));
                }
            }
            outList.Sort((_a, _b) => _a.magnitude.CompareTo(_b.magnitude));
            return outList;
        }
        private static List<Vector2> GetPositionsGrid(int _shipCount)
        {
            var outList = new List<Vector2>();
            // Picks distinct cells at random from a square 1.5 times wider than needed, without
            // replacement. For 5 ships, maxDimension is 3 and extendedDimension is 4, giving 16
            // cells to choose 5 from. For 1 ship there is 1 cell, and for 0 ships the loop never
            // runs.
            var maxDimension = Mathf.CeilToInt(Mathf.Sqrt((float)_shipCount));
            var extendedDimension = (int)(1.5f * maxDimension);
            var availablesCells = new List<KeyValuePair<int, int>>();
            for (var x = 0; x < extendedDimension; x++)
            {
                for (var y = 0; y < extendedDimension; y++)
                {
                    availablesCells.Add(new KeyValuePair<int, int>(x, y));
                }
            }
            for (var i = 0; i < _shipCount; i++)
            {
                var indexForAvailableCell = UnityEngine.Random.Range(0, availablesCells.Count);
                var coord = availablesCells[indexForAvailableCell];
                availablesCells.RemoveAt(indexForAvailableCell);

                var xpos = (float)coord.Key / extendedDimension - 0.5f + 0.5f / extendedDimension;
                var ypos = (float)coord.Value / extendedDimension - 0.5f + 0.5f / extendedDimension;
                outList.Add(new Vector2(xpos, ypos));
            }
            return outList;
        }
        private static List<Vector2> GetPositionsArrowhead(int _shipCount)
        {
            // Fills rows holding 1, 2, 3… ships until the count is covered. leftShipCount ends at
            // zero or below, and a negative value is the shortfall of the last row. For 5 ships
            // this gives rows 1, 2, 3 with leftShipCount -1, so lineCount is 3 and maxLineSize is
            // 2.
            var leftShipCount = _shipCount;
            var lineCount = 0;
            while (leftShipCount > 0)
            {
                lineCount++;
                leftShipCount -= lineCount;
            }
            var maxLineSize = lineCount;
            if (leftShipCount < 0)
            {
                maxLineSize--;
            }
            var widthOfStep = 1.0f / lineCount;
            var heightOfStep = 1.0f / maxLineSize;

            // Centres the rows vertically. With 3 rows, widthOfStep is 1/3 and ystart is 1/3, so
            // the rows sit at 1/3, 0 and -1/3 before the 0.85 scale.
            var ystart = (widthOfStep * (lineCount - 1) / 2.0f);
            var outList = new List<Vector2>();;
            for (var i = 0; i < lineCount; i++)
            {
                var isLastline = i == lineCount - 1;
                var currentLineCount = i;
                if (isLastline)
                {
                    // Shrinks the last row by the shortfall. For 5 ships, row index 2 drops to
                    // currentLineCount 1 and holds 2 ships, so the rows hold 1, 2 and 2.
                    currentLineCount += leftShipCount;
                }
                for (var j = 0; j <= currentLineCount; j++)
                {
                    var xpos = (j * heightOfStep - heightOfStep * currentLineCount / 2.0f) * 0.75f;
                    var ypos = (-i * widthOfStep + ystart) * 0.85f;
                    // When the last row holds exactly two ships, each is pushed a third of a step
                    // further out to spread them.
                    if (isLastline && currentLineCount == 1)
                    {
                        if (j == 0)
                        {
                            xpos -= heightOfStep / 3f;
                        }
                        else
                        {
                            xpos += heightOfStep / 3f;
                        }
                    }
                    outList.Add(new Vector2(xpos, ypos));
                    // Stops as soon as _shipCount positions exist. The outer check repeats the
                    // break, because the inner break only leaves the j loop.
                    if (outList.Count == _shipCount)
                    {
                        break;
                    }
                }
                if (outList.Count == _shipCount)
                {
                    break;
                }
            }
            return outList;
        }
    }
}
