/*
 * Turns tab-separated text into a string grid indexed [column, line] and copies the grid's first
 * two columns into a TranslationPack as id and text pairs. Load reads a whole file, SplitCsvGrid
 * cuts it into lines and fields through SplitCsvLine, and CSVtoTSP consumes the resulting grid.
 */
using System;
using CryingSuns.Tools.Internationalization;
using UnityEngine;
using UnityEngine.Assertions;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Serialization;

namespace CryingSuns.Tools.CSV
{
    public static class CSVReaderHelper
    {
        public static void DebugOutputGrid(string[,] grid) {
            string textOutput = "";
            // The grid is allocated one column and one line larger than the data, so
            // GetUpperBound, which returns the last index, equals the real counts and these loops
            // cover exactly the filled cells.
            for (int y = 0; y < grid.GetUpperBound(1); y++) {
                for (int x = 0; x < grid.GetUpperBound(0); x++) {

                    textOutput += grid[x,y];
                    textOutput += "|";
                }
                textOutput += "\n";
            }
            Debug.Log(textOutput);
        }

        public static void CSVtoTSP(string[,] grid, TranslationPack tsp) {
            for (int y = 0; y < grid.GetUpperBound(1); y++) {
                // Rows missing an id or a text are skipped, and the literal marker "[newline]" in
                // the text becomes a line break.
                if (grid[0, y] == null || grid[1, y] == null) continue;
                string formattedLine = grid[1, y].Replace("[newline]", "\n");
                Translation translationObj = new Translation(grid[0, y].Trim(), formattedLine);
                // Entries are appended directly, so ids already in the pack are not filtered out
                // the way AddTranslation would filter them.
                tsp.translations.Add(translationObj);

            }
        }


        // splits a CSV line into its fields
        public static string [] SplitCsvLine(string line)
        {
            // Each match is one field plus an optional tab: an empty field before a tab or line
            // break, a quoted field whose inner text may hold tabs and doubled quotes, or a run
            // without tabs or line breaks. ExplicitCapture leaves the named group x as the only
            // capture, numbered 1.
            return ( from Match m in Regex.Matches(line,@"(((?<x>(?=[\t\r\n]+))|""(?<x>([^""]|"""")+)""|(?<x>[^\t\r\n]+))\t?)",RegexOptions.ExplicitCapture)select m.Groups[1].Value).ToArray ();

        }
       
        // splits a CSV file into a 2D string array
        public static string[,] SplitCsvGrid(string csvText)
        {
            // "\n"[0] is the newline character, and a '\r' left before it is kept out of fields by
            // the field pattern.
            string[] lines = csvText.Split("\n" [0]);
            
            // finds the max width of row
            int width = 0;
            for (int i = 0; i < lines.Length; i++)
            {
               string[] row = SplitCsvLine(lines[i]);
               width = Mathf.Max(width, row.Length);
            }
            
            // creates new 2D string grid to output to
            string[,] outputGrid = new string[width + 1, lines.Length + 1];
            for (int y = 0; y < lines.Length; y++)
            {
                string[] row = SplitCsvLine(lines[y]);
                for (int x = 0; x < row.Length; x++)
                {
                    outputGrid [x, y] = row[x];
                    // Quoted fields still contain doubled quotes after SplitCsvLine, and they are
                    // collapsed to single quotes here.
                    outputGrid [x, y] = outputGrid[x,y].Replace("\"\"", "\"");    
                }
            }
              
            return outputGrid;
        }

        // To dump the input into an array;
        public static string Load(string fileName)
        {
            try {
                // Reads with Encoding.Default; on an IOException the message is logged and null is
                // returned.
                using (System.IO.StreamReader sr = new System.IO.StreamReader(fileName,System.Text.Encoding.Default)) {
                    string output_csv = sr.ReadToEnd();
                    sr.Close();
                    return output_csv;
                }
            }
            catch (System.IO.IOException e) {
                Debug.Log(e.Message);
                return null;
            }
        }

    }
}
