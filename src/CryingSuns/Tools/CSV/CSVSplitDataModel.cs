/*
 * Pairs a file path with the names of the columns to take from it, and only stores those two
 * values.
 */
using System.Collections.Generic;

namespace CryingSuns.Tools.CSV
{
    public struct CSVSplitDataModel
    {
        public string path;
        public List<string> columnsToInclude;
        
        public CSVSplitDataModel(string _path, List<string> _columnsToInclude)
        {
            this.path = _path;
            this.columnsToInclude = _columnsToInclude;
        }
    }
}
