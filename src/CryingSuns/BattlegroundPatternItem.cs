/*
 * Describes one serialized battleground item placement and builds a readable editor label from its
 * type, coordinates, dispersion, extra count and presence chance.
 */
using System;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;

namespace CryingSuns
{
    [Serializable]
    public struct BattlegroundPatternItem
    {
        [HideInInspector]
        public string editorName;
        public Fight.Coords coords;
        public Fight.HexGabarit dispersionGabarit;
        public BattlegroundItemType itemType;
        public int additionalItemCount;
        
        [Range(0f,1f)]
        [SerializeField] 
        float presence;
        /// <summary>
        /// An unset presence of zero is treated as certain presence, so new items default to 1.
        /// </summary>
        public float Presence => presence == 0 ? 1 : presence;

        public bool UpdateEditorName()
        {
            bool refreshNeeded = false;

            string newName = $"{itemType} @{coords}";

            if (dispersionGabarit.Empty == false && additionalItemCount > 0)
                newName = $"{additionalItemCount + 1}x {newName}";

            if (Presence < 1f)
                newName = $"({Presence * 100f}%) {newName}";

            if (dispersionGabarit.Empty == false)
                newName = $"{newName} ~{dispersionGabarit.Positions.Count}";

            if (newName != editorName)
            {
                editorName = newName;
                refreshNeeded = true;
            }
            
            return refreshNeeded;
        }
    }
}
