using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Fight
{

    public class MiniHexGabaritUI : MonoBehaviour
    {

        [SerializeField]
        private int maxGabaritRadius = 3;
        [SerializeField]
        private MiniHexCellUI miniHexGabaritCellPrefab = null;
        [SerializeField]
        private Transform miniGabaritCellsHolder = null;

        [Header("Cell coloration")]
        [SerializeField]
        private Color centerCellColor;
        [SerializeField]
        private Color neutralCellColor;
        [SerializeField]
        private Color impactedCellColor;

        private Dictionary<Vector2, MiniHexCellUI> miniHexGabaritCells = new Dictionary<Vector2, MiniHexCellUI>();
        private float cellSize = 0f;
        private int gridSize = 0;
        private bool needInitialisation = true;

        private void Init()
        {
            // The class can't/shouldn't be initialised at the start of the scene because
            // we need an HCO context to compute the impact area by the ability and we need
            // the container's parent container's height which makes it impossible at the start of the scene
            if (needInitialisation)
            {
                // Cleared before building, so the gabarit is generated only once.
                needInitialisation = false;
                HexGabarit gabarit = HexGabarit.GetNeighbourGabaritForRange(maxGabaritRadius);
                cellSize = ComputeOptimalCellSize(gabarit);
                GenerateBaseGabarit(gabarit);
            }
        }

        private float ComputeOptimalCellSize(HexGabarit _hexGabarit)
        {
            // The smallest dimension of the parent container gives us the THE constraint on position and size of the cells. 
            float height = ((RectTransform)transform).rect.height;
            float width = ((RectTransform)transform).rect.width;
            // The smaller side bounds both axes, so the cells fit whichever side is shorter.
            float containerSize = Mathf.Min(height, width);

            // The tallest dimension of the gabarit gives us the minimal number of cells required with one element
            // This is also the higher bounds for the positions of the cells
            int gridSize = 0;
            foreach (HexGabarit.HexGabaritItem item in _hexGabarit.Positions)
            {
                gridSize = Mathf.Max(Mathf.Abs(item.X), Mathf.Abs(item.Y), gridSize);
            }
            // Spans both negative and positive coordinates. Example: a largest |X| or |Y| of 3
            // gives 6, and a 140 x 200 container gives cells of 140 / 7 = 20.
            gridSize *= 2;
            this.gridSize = gridSize;

            // There is one more slot than there are elements to put in the container, hence gridSize + 1
            // And if there are more cells than space for some, Unity's layout will technically make the cells go outside of the parent container
            return containerSize / (gridSize + 1);
        }

        private void GenerateBaseGabarit(HexGabarit _hexGabarit)
        {
            miniHexGabaritCells.Clear();

            foreach (HexGabarit.HexGabaritItem item in _hexGabarit.Positions)
            {
                HexGabarit.HexGabaritItem globalItem = item.ToGlobalItem(0, 0);
                Vector2 newCellPosition = HexGrid.CoordsToPosition(new Coords(globalItem.X, globalItem.Y), cellSize);
                MiniHexCellUI newCell = Instantiate(miniHexGabaritCellPrefab, miniGabaritCellsHolder);
                newCell.Init(newCellPosition, new Vector2(cellSize, cellSize), neutralCellColor);
                newCell.name = "MiniHexCell_" + globalItem.X + "_" + globalItem.Y;
                // Keyed by global coordinates. Add throws if two items map to the same position.
                miniHexGabaritCells.Add(new Vector2(globalItem.X, globalItem.Y), newCell);
            }

            // The center is always present, even when the gabarit lacks it, so the recolouring
            // below cannot fail on a missing key.
            if (!miniHexGabaritCells.ContainsKey(Vector2.zero))
            {
                MiniHexCellUI cell = Instantiate(miniHexGabaritCellPrefab, miniGabaritCellsHolder);
                cell.Init(Vector2.zero, new Vector2(cellSize, cellSize), centerCellColor);
                miniHexGabaritCells.Add(Vector2.zero, cell);
            }
            // A center that came from the gabarit has neutral as its default, so it is recoloured
            // here.
            miniHexGabaritCells[Vector2.zero].ChangeColor(centerCellColor);
        }

        public void ResetCellsColor()
        {
            foreach (MiniHexCellUI cell in miniHexGabaritCells.Values)
            {
                cell.ResetColor();
            }
        }

        public void DisplayImpactedCells(HexGabarit _gabaritImpact)
        {
            Init();
            ResetCellsColor();
            foreach (HexGabarit.HexGabaritItem item in _gabaritImpact.Positions)
            {
                HexGabarit.HexGabaritItem globalItem = item.ToGlobalItem(0, 0);
                Vector2 cellPosition = new Vector2(globalItem.X, globalItem.Y);
                // Impacted positions outside the generated gabarit are ignored.
                if (miniHexGabaritCells.ContainsKey(cellPosition))
                {
                    miniHexGabaritCells[cellPosition].ChangeColor(impactedCellColor);
                }
            }
            // ResetCellsColor may have turned the center neutral, so it is recoloured after the
            // impacts.
            miniHexGabaritCells[Vector2.zero].ChangeColor(centerCellColor);
        }
    }


}
