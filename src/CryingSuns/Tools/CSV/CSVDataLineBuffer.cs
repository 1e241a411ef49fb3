/*
 * Collects one CSV output row as an array of cell values ordered like the headers given to the
 * constructor, where null marks a cell not yet set. A caller clears the buffer, adds values by
 * header name, may fill the remaining gaps, and then takes the array for writing. The same array
 * is reused for every row, so each row must start with ClearBuffer.
 */
#define USE_UTILITIES_ASSERTS

using System.Collections.Generic;
using UnityEngine.Assertions;

namespace CryingSuns.Tools.CSV
{
    public class CSVDataLineBuffer
    {
        /// <summary>
        /// Column order of the row; a header's position in this list is its index in
        /// currentLineBuffer.
        /// </summary>
        private List<string> orderedHeaders;
        private string[] currentLineBuffer;

        public CSVDataLineBuffer(List<string> _orderedHeaders)
        {
            this.orderedHeaders = _orderedHeaders;
            // One slot per header, and every slot is null until a value is added.
            currentLineBuffer = new string[orderedHeaders.Count];
        }

        public void ClearBuffer()
        {
            System.Array.Clear(currentLineBuffer, 0, currentLineBuffer.Length);
        }

        public string[] GetCurrentLineBufferForWriting()
        {
            bool hasNullElements = false;
            foreach (string currentEntry in currentLineBuffer)
            {
                if (currentEntry == null)
                {
                    hasNullElements = true;
                    break;
                }
            }

            Assert.IsFalse(hasNullElements, "Should not try to write in a csv with fewer elements than headers, the buffer has non initialized values : " + currentLineBuffer);
            // The internal array itself is returned, so a later ClearBuffer or AddLineValue
            // changes what the caller holds.
            return currentLineBuffer;
        }

        public string GetValueForHeader(string _header)
        {
            // An unknown header gives index -1, and the array indexer throws on it.
            return currentLineBuffer[orderedHeaders.IndexOf(_header)];
        }


        public bool AddLineValue(string _columnId, string _value)
        {
            int columnID = orderedHeaders.IndexOf(_columnId);

            bool addSucess = false;

            bool columnIDIsKnown = (columnID!=-1);
            Assert.IsTrue(columnIDIsKnown, "Should not try to add a line value to an unknown columnId : " + _columnId);

            // The short-circuit keeps the array from being indexed with -1 when the column is
            // unknown.
            bool valueIsNotAlreadySet = columnIDIsKnown && (currentLineBuffer[columnID]==null);
            Assert.IsTrue(valueIsNotAlreadySet, "Should not try to add a line value if a value is already in there, should clean the buffer first");
            // A null value is stored as an empty string, so the cell still counts as set for
            // IsLineCompletlyFilled and the writing check.
            string valueToSave = _value == null ? string.Empty : _value;

            if (columnIDIsKnown && valueIsNotAlreadySet)
            {
                currentLineBuffer[columnID] = valueToSave;
                addSucess = true;
            }

            // Returns false, leaving the buffer unchanged, when the column is unknown or the cell
            // already holds a value.
            return addSucess;
        }

        public bool IsLineCompletlyFilled()
        {
            foreach(string currentValue in currentLineBuffer)
            {
                if(currentValue == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only null cells are replaced. With cells {"a", null, "c"} and "-", the row becomes {"a",
        /// "-", "c"}.
        /// </summary>
        public void FillUnsetValuesWith(string _value)
        {
            for(int columnID = 0; columnID < currentLineBuffer.Length; columnID++)
            {
                if(currentLineBuffer[columnID] == null)
                {
                    currentLineBuffer[columnID] = _value;
                }
            }
        }
    }
}
