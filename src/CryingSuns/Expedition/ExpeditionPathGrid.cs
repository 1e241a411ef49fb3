/*
 * Holds a rectangular grid of weighted points stored row by row in one flat list, built either
 * blank or from a texture's pixel brightness repeated over several tiles. Points read the grid's
 * width, height and spacing to place themselves, so a spacing change goes through SetCellSize,
 * which repositions every point. Lookups turn 2D indices into the flat index and return null
 * outside the grid.
 */
using CryingSuns.Tools;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Expedition
{
    public class ExpeditionPathGrid
    {
        #region properties
        private SeededRandomizer randomizer = null;
        public int Width { get; private set; }
        public int Height { get; private set; }
        public float GridPointDistance { get; private set; }
        /// <summary>
        /// Row-major order: flat index = y * Width + x.
        /// </summary>
        public List<GridPoint> gridPoints = new List<GridPoint>();
        #endregion properties

        #region initializations
        /// <summary>
        /// Blank grid where each point keeps the default weight; height comes before width in the
        /// parameters.
        /// </summary>
        public ExpeditionPathGrid(int _height, int _width, float _gridPointDistance, SeededRandomizer _randomizer)
        {
            randomizer = _randomizer;
            Width = _width;
            Height = _height;
            GridPointDistance = _gridPointDistance;
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    gridPoints.Add(new GridPoint(this, x, y, randomizer));
                }
            }
        }

        public ExpeditionPathGrid(Texture2D _texture, int _textureTilingX, int _textureTilingY, int _mipMapLevel, float _gridPointDistance, SeededRandomizer _randomizer)
        {
            randomizer = _randomizer;
            InitFromTexture(_texture, _textureTilingX, _textureTilingY, _mipMapLevel);
            GridPointDistance = _gridPointDistance;
        }

        /// <summary>
        /// Samples the chosen mip level, turns each pixel's brightness into a weight, and writes a
        /// copy of that point into every tile. A 64x64 texture at mip 1 gives 32x32 pixels, and
        /// tiling 3x2 then makes the grid 96x64.
        /// </summary>
        private void InitFromTexture(Texture2D _texture, int _textureTilingX, int _textureTilingY, int _mipMapLevel)
        {
            Assert.IsTrue(_texture.mipmapCount >= _mipMapLevel, "Given mipMapLevel exceed existing mipmap !");
            int mipHeight = Mathf.Max(1, _texture.height >> _mipMapLevel);
            int mipWidth = Mathf.Max(1, _texture.width >> _mipMapLevel);
            Width = mipWidth * _textureTilingX;
            Height = mipHeight * _textureTilingY;

            Color32[] pixels = _texture.GetPixels32(_mipMapLevel);
            // The list must have Width * Height slots before points are stored by flat index
            // below.
            gridPoints.ESize(Width * Height, null);
            for (int y = 0; y < mipHeight; y++)
            {
                for (int x = 0; x < mipWidth; x++)
                {
                    Color32 pixel = pixels[y * mipWidth + x];
                    // Brightness is the sum of r, g and b over 765 (three channels of 255), then
                    // remapped into 0.01..1 so even a black pixel keeps a small positive weight;
                    // mid gray (128,128,128) gives about 0.51.
                    float weight = (pixel.r + pixel.g + pixel.b) / 765f;
                    weight = Mathf.Lerp(0.01f, 1f, weight);

                    // duplicate the pixel on every tile
                    for (int tileY = 0; tileY < _textureTilingY; tileY++)
                    {
                        for (int tileX = 0; tileX < _textureTilingX; tileX++)
                        {
                            // Columns are mirrored: texture column 0 of tile 0 lands on the grid's
                            // last column. With Width 96 and mipWidth 32, column 0 of tile 1 goes
                            // to 96 - 1 - 32 = 63.
                            int gridX = Width - 1 - (x + tileX * mipWidth);
                            int gridY = y + tileY * mipHeight;
                            GridPoint gridPoint = new GridPoint(this, gridX, gridY, randomizer, weight);
                            gridPoints[gridPoint.singleIndex] = gridPoint;
                        }
                    }
                }
            }
        }
        #endregion initializations

        #region externalAPI
        /// <summary>
        /// Replaces every point's weight, including any taken from a texture.
        /// </summary>
        public void ApplyRandomWeight()
        {
            foreach (GridPoint gridPoint in gridPoints)
            {
                gridPoint.ApplyRandomWeight();
            }
        }

        /// <summary>
        /// Returns -1 for anything outside the grid; fractional indices are truncated after the
        /// bounds test.
        /// </summary>
        public int IndicesToSingleIndex(Vector2 _indices)
        {
            if (_indices.x < 0 || _indices.y < 0 || _indices.x >= Width || _indices.y >= Height)
            {
                return -1;
            }
            return (int)_indices.y * Width + (int)_indices.x;
        }

        public GridPoint GetAt(Vector2 _indices)
        {
            int index = IndicesToSingleIndex(_indices);
            // Returns null out of bounds and also for a slot that still holds null.
            if (index >= 0 && index < gridPoints.Count)
            {
                return gridPoints[index];
            }
            return null;
        }

        /// <summary>
        /// Positions depend on spacing, so every point is recomputed; GenerateGrid relies on this
        /// after building the grid with spacing 1.
        /// </summary>
        public void SetCellSize(float _cellSize)
        {
            GridPointDistance = _cellSize;
            foreach (GridPoint gridPoint in gridPoints)
            {
                gridPoint.RecomputePosition();
            }
        }
        #endregion externalAPI
    }
}
