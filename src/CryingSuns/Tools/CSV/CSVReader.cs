/*
 * Reads a delimited text file record by record, where a quoted field may hold the separator,
 * doubled quotes and line breaks, so one record can span several physical lines. The constructor
 * opens the stream, may drop a header line, and builds the field regex from the separator.
 * ReadRawLine gathers physical lines until the regex finds the expected field count and any opened
 * quote is closed. ReadLineAsList then splits that record into values, and ReadLineAsKeyValue maps
 * those values onto the headers. Escaped quotes are swapped for "@@@" markers before matching and
 * restored afterward, and the stream stays open until CloseReader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.Assertions;

namespace CryingSuns.Tools.CSV
{
    public class CSVReader
    {
        private const string DEFAULT_SEPARATOR = ";";

        private string filePath;
        private string separator;
        private StreamReader currentReader;
        private List<string> headers;
        /// <summary>
        /// Number of fields each record must have; it comes from headers when they are given and
        /// from the constructor argument otherwise.
        /// </summary>
        private int columnQty;
        private string matchingPattern;
        private Encoding encoding;

        /// <summary>
        /// A single dictionary that every ReadLineAsKeyValue call refills and returns.
        /// </summary>
        private Dictionary<string, string> lineValuesByKeysBuffer;

        public CSVReader(string _path, int _columnQty, List<string> _headers = null, string _separator = DEFAULT_SEPARATOR, Encoding _encoding = null, bool _skipHeaders = false)
        {
            if (_encoding == null)
                encoding = Encoding.UTF8;
            else
                encoding = _encoding;
            filePath = _path;
            try
            {
                currentReader = new StreamReader(filePath, encoding);
            }
            catch (Exception exc)
            {
                throw exc;
            }

            headers = _headers;
            separator = _separator;
            if (_skipHeaders)
            {
                string line = currentReader.ReadLine();
                // The header line is read only to be discarded. If it contains ';' while another
                // separator was requested, the reader switches to ';'. This happens before the
                // pattern is built, so the switch applies to every later record.
                if (line.Contains(DEFAULT_SEPARATOR) && separator != DEFAULT_SEPARATOR)
                {
                    UnityEngine.Debug.LogWarning("The headers seems to use <" + DEFAULT_SEPARATOR + "> separator instead of <" + separator + "> switching to <" + DEFAULT_SEPARATOR + ">");
                    separator = DEFAULT_SEPARATOR;
                }
            }

            // Each match is one field: an optional leading separator, then group 1 captures an
            // opening quote if there is one. With that quote, group 2 takes everything up to the
            // next quote, separators included; without it, group 2 stops at the next separator or
            // quote. With ';', the text a;"b;c";d gives three matches with values a, b;c and d.
            matchingPattern = @"(?:^|" + separator + @")(?=[^""]|("")?)""?((?(1)[^""]*|[^" + separator + @"""]*))""?(?=" + separator + @"|$)";
            if (headers != null)
            {
                // Headers take precedence over _columnQty.
                this.columnQty = headers.Count;
                lineValuesByKeysBuffer = new Dictionary<string, string>();
                foreach (string header in headers)
                {
                    lineValuesByKeysBuffer[header] = null;
                }
            }
            else
            {
                this.columnQty = _columnQty;
            }
        }

        private void ClearDictionnaryBuffer()
        {
            foreach (string header in headers)
            {
                lineValuesByKeysBuffer[header] = null;
            }
        }

        // Read raw line separated by return line, return a single string of all it's values
        public string ReadRawLine()
        {
            string line = currentReader.ReadLine();

            // ReadLine returns null only at the end of the stream, and a null here makes the
            // method return null.
            while (line == null && !HasReachEndOfFile())
            {

                line = currentReader.ReadLine();
            }

            if (line == null)
                return null;

            // Fields are counted on the prepared text so that doubled quotes are not taken as
            // field boundaries; the raw line is kept separately for the return value.
            string preparedLine = PrepareStringDoubleQuote(line);
            int matchesCount = Regex.Matches(preparedLine, matchingPattern, RegexOptions.IgnorePatternWhitespace).Count;

            int reachEndPreventionCount = 0;
            // Fewer fields than expected means a value broke across lines, so following physical
            // lines are appended, at most 100 times.
            while (matchesCount < columnQty && reachEndPreventionCount < 100)
            {
                string returnLine = currentReader.ReadLine();
                // If the last field found opened a quote and the text does not end with one, the
                // break was inside that value, so "\n" is kept in the returned record; otherwise
                // the lines are joined directly. With 3 columns, a;"first has 2 fields, so
                // second";c is read next and the record becomes a;"first\nsecond";c.
                bool beginsNewDoubleQuote = Regex.Matches(preparedLine, matchingPattern, RegexOptions.IgnorePatternWhitespace)[matchesCount-1].Groups[1].Value == "\"";
                bool lastCharIsDoubleQuote = preparedLine.Length > 0 && preparedLine[preparedLine.Length-1] == '"';
                // if we feel like there is an end in the string data but we don't end with a double quote, there really is a return line 
                // we'll check later if there is someting else wrong in the line
                if (beginsNewDoubleQuote && !lastCharIsDoubleQuote)
                {
                    line += "\n" + returnLine;
                }
                else
                {
                    line += returnLine;
                }
                preparedLine += PrepareStringDoubleQuote(returnLine);
                matchesCount = Regex.Matches(preparedLine, matchingPattern, RegexOptions.IgnorePatternWhitespace).Count;
                reachEndPreventionCount++;
            }

            Assert.IsTrue(reachEndPreventionCount < 100, "couldn't reach the end of line : " + line);
            Assert.IsTrue(matchesCount == columnQty, string.Format("Each line should have as many values as there are headers or as found in the first line ,found ({0}) expected ({1}) in : {2} ",  matchesCount, columnQty, line));

            // It could happen that the csv ends with a return line (absurd but possible) we need to check that the number of matches is correct and the last char is not a double quote
            // remove it and try again to read. We need to do this 
            if (matchesCount == columnQty)
            {
                if (preparedLine == null)
                    preparedLine = PrepareStringDoubleQuote(line);
                
                // The count can already match while the last quoted field is still open, for
                // example a final value that contains a line break. Lines are then appended with
                // "\n" until the prepared text ends with a quote, again capped at 100 reads.
                bool beginsNewDoubleQuote = Regex.Matches(preparedLine, matchingPattern, RegexOptions.IgnorePatternWhitespace)[matchesCount-1].Groups[1].Value == "\"";
                bool lastCharIsDoubleQuote = preparedLine[preparedLine.Length-1] == '"';

                if (beginsNewDoubleQuote && !lastCharIsDoubleQuote)
                {
                    reachEndPreventionCount = 0;
                    bool foundEnd = false;
                    while (!foundEnd && reachEndPreventionCount < 100)
                    {
                        string returnLine = currentReader.ReadLine();
                        line += "\n" + returnLine;
                        preparedLine += PrepareStringDoubleQuote(returnLine);
                        foundEnd = (preparedLine[preparedLine.Length-1] == '"');
                        reachEndPreventionCount++;
                    }
                    Assert.IsTrue(reachEndPreventionCount < 100, "couldn't reach the end of line : " + line);
                }
            }

            
            // Whitespace is trimmed from the whole record only, not from individual fields.
            if (line != null)
                line = line.Trim();
            
            return line;
        }

        public Dictionary<string, string> ReadLineAsKeyValue()
        {
            Assert.IsNotNull(headers, "Should not try to read line as KeyValue without headers");
            // The dictionary is reset first, so at end of file, where the list is empty, every
            // header maps to null.
            ClearDictionnaryBuffer();
            List<string> lineAsList = ReadLineAsList();
            if (lineAsList.Count > 0)
            {
                Assert.IsTrue(lineAsList.Count == headers.Count, "there should alway be as many values as headers, found " +  lineAsList.Count + " expected" + headers.Count + ", not true for : " + string.Join(", ", lineAsList.ToArray()));
                if (headers != null)
                {
                    for (int i = 0; i < lineAsList.Count; i++)
                    {
                        lineValuesByKeysBuffer[headers[i]] = lineAsList[i];
                    }
                }
            }

            // The same instance is returned on every call, so copy it if its values must outlive
            // the next read.
            return lineValuesByKeysBuffer;
        }

        private string PrepareStringDoubleQuote(string _value)
        {
            // Order matters here. The tripled-quote cases next to a separator go first, so the
            // quote that opens or closes a field stays in place and only the escaped one becomes
            // "@@@". An empty quoted field after a separator becomes "@@@@@@", and any other
            // doubled quote becomes "@@@". For example, a;"x""y";"" becomes a;"x@@@y";@@@@@@.
            return _value.Replace(separator + "\"\"\"", separator+"\"@@@").Replace("\"\"\""+separator, "@@@\"" + separator).Replace(separator + "\"\"", separator + "@@@@@@").Replace("\"\"", "@@@");
        }

        private string CleanBackStringDoubleQuote(string _value)
        {
            // Reverses the markers: "@@@@@@" becomes empty and "@@@" becomes one quote, so the
            // example above yields a, x"y and an empty value.
            return _value.Replace("@@@@@@", string.Empty).Replace("@@@", "\"");
        }

        public List<string> ReadLineAsList()
        {
            // At end of file ReadRawLine returns null, and an empty list is returned.
            string line = ReadRawLine();
            List<string> res = new List<string>();
            MatchCollection matchCollections = null;
            if (line != null)
            {
                // The record is prepared again here because ReadRawLine returns the unprepared
                // text.
                line = PrepareStringDoubleQuote(line);
                matchCollections = Regex.Matches(line, matchingPattern, RegexOptions.IgnorePatternWhitespace);
                foreach (Match m in matchCollections)
                {
                    Assert.IsTrue(m.Groups.Count == 3, "should always have two groups, overwise something is very wrong with this line " + line);
                    // Group 2 holds the field value without its surrounding quotes.
                    string foundValue = m.Groups[2].Value;
                    res.Add(foundValue);
                }

                if (headers != null)
                    Assert.IsTrue(res.Count == headers.Count, "Headers and this line should have exactly the same number of items : " + line);
                for (int i = 0; i < res.Count; i++)
                {
                    res[i] = CleanBackStringDoubleQuote(res[i]);
                }
            }
            return res;
        }

        public void CloseReader()
        {
            currentReader.Close();
        }

        public bool HasReachEndOfFile()
        {
            // True once the underlying stream has no more data to read.
            return currentReader.EndOfStream;
        }
    }
}
