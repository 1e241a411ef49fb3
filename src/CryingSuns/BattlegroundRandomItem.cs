/*
 * Describes a randomly counted battleground item whose quantity is rolled between min and max
 * through a distribution curve, with its editor label rebuilt on every read of Name.
 */
using System;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Serialization;

namespace CryingSuns
{
    [Serializable]
    public struct BattlegroundRandomItem
    {
        [HideInInspector][SerializeField]
        private string name; // used in editor
        public string Name
        {
            get
            {
                UpdateEditorName();
                return name;
            }
        }
        
        public int min;
        public int max;
        public AnimationCurve distributionCurve;
        public BattlegroundItemType itemType;

        public int Roll(SeededRandomizer _randomizer)
        {
            float percentualValue = distributionCurve.Evaluate(_randomizer.Value);
            // The curve reshapes the random value into a fraction of the max - min + 1 span; e.g.
            // min 2, max 5 and fraction 0.5 give 2 + floor(0.5 * 4) = 4.
            return min + Mathf.FloorToInt(percentualValue * (max - min + 1));
        }

        public bool UpdateEditorName()
        {
            bool refreshNeeded = false;

            string newName = $"{itemType} [{min}-{max}]";
            if (newName != name)
            {
                name = newName;
                refreshNeeded = true;
            }

            return refreshNeeded;
        }
    }
}
