/*
 * Loads comma-delimited text into memory and lets callers query, edit, de-duplicate and export it
 * as a DataTable. All loads except the no-header one put optional leading lines into header and
 * one line of names into columns. Every load puts later non-empty lines into rows, stopping at a
 * line whose single field reads **NOTE : in any case. Column-name methods find an index by exact,
 * case-sensitive match in columns, then read or write that index in each row list, so they need a
 * load that set columns. Loads add to the existing rows and header rather than replacing them.
 * Load failures are logged and reported as false or null rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;

namespace MarketData.CSVHelper
{
    public class CSVFileExt
    {
        /// <summary>
        /// Keys and values are upper-cased and trimmed, filled from the lines before the column
        /// line, and handed back by the load methods and by Header.
        /// </summary>
        protected Dictionary<string, string> header = new Dictionary<string, string>();
        /// <summary>
        /// Column names in file order; null until a load reads a column line, which the column-name
        /// lookups and AddColumn depend on.
        /// </summary>
        protected List<string> columns = null;
        /// <summary>
        /// One list of cells per data line, in file order; cells come straight from the parser, so
        /// a row can hold more or fewer cells than there are columns.
        /// </summary>
        protected List<List<string>> rows = new List<List<string>>();

        public CSVFileExt()
        {
        }

        /// <summary>
        /// Returns the 1-based line number of the first line whose first field, trimmed, equals
        /// strColumnName ignoring case. Blank lines count toward the number but are not tested, so
        /// a match on the third physical line after a blank first line gives 3. Returns -1 if
        /// nothing matches, if a **NOTE : line comes first, or on any read error.
        /// </summary>
        public int FindLineWith(string strPathFileName, string strColumnName)
        {
            StreamReader objReader = null;
            try
            {
                DateTime startTime = System.DateTime.Now;
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Scanning CSV File {0} for '{1}'", strPathFileName, strColumnName));
                objReader = File.OpenText(strPathFileName);

                string sLine = null;
                strColumnName = strColumnName.ToUpper();
                int count = 0;
                while ((sLine = objReader.ReadLine()) != null)
                {
                    count++;
                    if ("".Equals(sLine))
                        continue;
                    string[] splits = StringParser.ParseDelimitedString(sLine);
                    if ((splits.Length == 1) && splits[0].Trim().ToUpper().Equals("**NOTE :"))
                        break;

                    if (0 == splits.Length)
                        continue;

                    if (splits[0].ToUpper().Trim().Equals(strColumnName))
                    {
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Found '{0}' at row {1}", strColumnName, count));
                        return count;
                    }
                }
                return -1;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
                return -1;
            }
            finally
            {
                if (objReader != null)
                    objReader.Close();
            }
        }


        /// <summary>
        /// Takes the first line that contains startDataRow anywhere in its text as the column line,
        /// and everything after it as rows. Returns false when no line contains it or when reading
        /// or parsing fails.
        /// </summary>
        public virtual bool LoadCSVFile(string strPathFileName, string startDataRow)
        {
            StreamReader objReader = null;
            try
            {
                DateTime startTime = System.DateTime.Now;
                objReader = File.OpenText(strPathFileName);
                string sLine = null;
                // FindDataRows leaves the reader just past the column line, so the loop below
                // begins at the first data line.
                sLine = FindDataRows(objReader, startDataRow);
                if (null == sLine)
                    return false;

                CreateColumns(sLine);

                int count = 0;
                while ((sLine = objReader.ReadLine()) != null)
                {
                    if ("".Equals(sLine))
                        continue;

                    string[] splits = StringParser.ParseDelimitedString(sLine);
                    if ((splits.Length == 1) && splits[0].Trim().ToUpper().Equals("**NOTE :"))
                        break;
                    List<string> l = splits.ToList<string>();
                    rows.Add(l);
                    count++;
                }

                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Loaded {0} rows from {1}", rows.Count, strPathFileName));
                return true;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
                return false;
            }
            finally
            {
                if (objReader != null)
                    objReader.Close();
            }

        }

        public virtual Dictionary<string, string> LoadCSVFile(string strPathFileName, int startDataRow)
        {
            StreamReader objReader = null;
            try
            {
                DateTime startTime = System.DateTime.Now;
                objReader = File.OpenText(strPathFileName);
                string sLine = null;

                ReadHeaderRows(objReader, startDataRow);
                // The line right after the header block is taken as the column names, whatever it
                // holds; at end of file it is null and CreateColumns throws into the catch below.
                sLine = objReader.ReadLine();
                CreateColumns(sLine);

                int count = 0;
                while ((sLine = objReader.ReadLine()) != null)
                {
                    if ("".Equals(sLine))
                        continue;

                    string[] splits = StringParser.ParseDelimitedString(sLine);
                    if ((splits.Length == 1) && splits[0].Trim().ToUpper().Equals("**NOTE :"))
                        break;

                    List<string> l = splits.ToList<string>();
                    rows.Add(l);
                    count++;
                }

                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Loaded {0} rows from {1}", rows.Count, strPathFileName));
                return header;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
                return null;
            }
            finally
            {
                if (objReader != null)
                    objReader.Close();
            }
        }

        /// <summary>
        /// Same layout as the path overload, but the reader belongs to the caller: it is left open,
        /// positioned after the last line read.
        /// </summary>
        public virtual Dictionary<string, string> LoadCSVFile(StreamReader streamReader, int startDataRow)
        {
            try
            {
                DateTime startTime = System.DateTime.Now;
                String sLine = null;

                ReadHeaderRows(streamReader, startDataRow);
                sLine = streamReader.ReadLine();
                CreateColumns(sLine);

                int count = 0;
                while ((sLine = streamReader.ReadLine()) != null)
                {
                    if ("".Equals(sLine))
                        continue;

                    string[] splits = StringParser.ParseDelimitedString(sLine);
                    if ((splits.Length == 1) && splits[0].Trim().ToUpper().Equals("**NOTE :"))
                        break;

                    List<string> l = splits.ToList<string>();
                    rows.Add(l);
                    count++;
                }

                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Loaded {0} rows from file", rows.Count));
                return header;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
                return null;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Skips startDataRow whole lines, not startDataRow - 1 as the other overloads do, and
        /// stores every later line as a row without reading header entries or column names. Columns
        /// stays as it was, null on a new instance, so rows are read through the index-based
        /// GetRowData and GetRow. Returns null if the reader ends during the skip, otherwise
        /// whatever header earlier loads filled.
        /// </summary>
        public virtual Dictionary<string, string> LoadCSVFileNoHeader(StreamReader streamReader, int startDataRow)
        {
            try
            {
                DateTime startTime = System.DateTime.Now;
                String sLine = null;

                for (int idx = 0; idx < startDataRow; idx++)
                {
                    sLine = streamReader.ReadLine();
                    if (null == sLine)
                        return null;
                }

                int count = 0;
                while ((sLine = streamReader.ReadLine()) != null)
                {
                    if ("".Equals(sLine))
                        continue;

                    string[] splits = StringParser.ParseDelimitedString(sLine);
                    if ((splits.Length == 1) && splits[0].Trim().ToUpper().Equals("**NOTE :"))
                        break;

                    List<string> l = splits.ToList<string>();
                    rows.Add(l);
                    count++;
                }

                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Loaded {0} rows from file", rows.Count));
                return header;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
                return null;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        public Dictionary<string, string> Header
        {
            get
            {
                return header;
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison with each name; false before any column line has been
        /// loaded.
        /// </summary>
        public bool ContainsColumn(string columnName)
        {
            if (null == columns)
                return false;

            for (int idx = 0; idx < columns.Count; idx++)
            {
                if (Columns[idx].Equals(columnName))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Maps each value of the column that occurs more than once to its number of extra
        /// occurrences, not counting the first sighting, so values A, B, A, A give { A: 2 }. Values
        /// seen once are left out; an unknown column or a logged exception gives null.
        /// </summary>
        public Dictionary<string, int> GetDuplicateValues(string columnName)
        {
            try
            {
                if (!ContainsColumn(columnName))
                    return null;

                // Used only as a set of values already seen.
                Dictionary<string, string> values = new Dictionary<string, string>();
                Dictionary<string, int> dupes = new Dictionary<string, int>();
                for (int row = 0; row < rows.Count; row++)
                {
                    string value = GetRowData(row, columnName);
                    if (!values.ContainsKey(value))
                        values.Add(value, value);
                    else
                    {
                        if (!dupes.ContainsKey(value))
                            dupes.Add(value, 1);
                        else
                        {
                            dupes[value]++;
                        }
                    }
                }
                return dupes;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Takes GetDuplicateValues output: each key's count is how many rows to drop, and each
        /// drop removes the first remaining row with that value, so the last occurrence survives.
        /// With rows A, B, A, A and { A: 2 } the rows become B, A. Null or empty input does
        /// nothing, and errors are logged, not thrown.
        /// </summary>
        public void RemoveAllDuplicateValues(Dictionary<string, int> valuesToRemove, string columnName)
        {
            try
            {
                if (null == valuesToRemove || 0 == valuesToRemove.Count)
                    return;

                List<string> keys = new List<string>(valuesToRemove.Keys);
                for (int idx = 0; idx < keys.Count; idx++)
                {
                    string k = keys[idx];
                    int num = valuesToRemove[k];
                    for (int idx2 = 0; idx2 < num; idx2++)
                        RemoveDuplicateValue(k, columnName);
                }
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
            }
        }

        /// <summary>
        /// Removes at most one row, the first whose cell in the column equals the value; an unknown
        /// column removes nothing.
        /// </summary>
        private void RemoveDuplicateValue(string valueToRemove, string columnName)
        {
            try
            {
                if (!ContainsColumn(columnName))
                    return;

                for (int row = 0; row < rows.Count; row++)
                {
                    string value = GetRowData(row, columnName);
                    if (value.Equals(valueToRemove))
                    {
                        // The break keeps this to one removal per call, which
                        // RemoveAllDuplicateValues counts on; RemoveAt also shifts the following
                        // rows down one place.
                        rows.RemoveAt(row);
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
            }
        }

        /// <summary>
        /// A row or column index past the end gives null rather than throwing.
        /// </summary>
        public string GetRowData(int row, int col)
        {
            if (row >= rows.Count)
                return null;

            List<string> tempRow = rows[row];
            if (col >= tempRow.Count)
                return null;

            return tempRow[col];
        }

        /// <summary>
        /// Returns the stored list itself, so edits to it change the loaded data; null past the
        /// last row.
        /// </summary>
        public List<string> GetRow(int row)
        {
            if (row >= rows.Count)
                return null;

            return rows[row];
        }

        /// <summary>
        /// If several columns share the name the last one wins, because the loop does not stop at
        /// the first match; an unknown name or a row past the end gives null.
        /// </summary>
        public string GetRowData(int row, string columnName)
        {
            int columnNumber = -1;

            if (row >= rows.Count)
                return null;

            for (int idx = 0; idx < columns.Count; idx++)
            {
                if (Columns[idx].Equals(columnName))
                    columnNumber = idx;
            }

            if (-1 == columnNumber)
                return null;

            List<string> tempRow = rows[row];
            return tempRow[columnNumber];
        }

        /// <summary>
        /// Writes the value into every row. With no rows, a single row with one empty cell per
        /// column is added first, and the value is written into it.
        /// </summary>
        public void SetRowData(string columnName, string value)
        {
            // An unknown column leaves the rows untouched; with repeated names the last match is
            // written.
            int columnNumber = -1;

            for (int idx = 0; idx < columns.Count; idx++)
            {
                if (Columns[idx].Equals(columnName))
                    columnNumber = idx;
            }

            if (-1 == columnNumber)
                return;

            // The filler row has one cell per column, so columnNumber is a valid index into it.
            if (0 == rows.Count)
                rows.Add(Enumerable.Repeat("", columns.Count).ToList());

            for (int idx = 0; idx < rows.Count; idx++)
            {
                List<string> tempRow = rows[idx];
                tempRow[columnNumber] = value;
            }
        }

        /// <summary>
        /// Writes one cell; rowIndex is not range-checked here, so a value outside 0 to RowCount -
        /// 1 throws from the list indexer, while an unknown column is ignored.
        /// </summary>
        public void SetRowData(string columnName,  int rowIndex , string value)
        {

            int columnNumber = -1;

            for (int idx = 0; idx < columns.Count; idx++)
            {
                if (Columns[idx].Equals(columnName))
                    columnNumber = idx;
            }

            if (-1 == columnNumber)
                return;

            List<string> tempRow = rows[rowIndex];
            tempRow[columnNumber] = value;

        }

        /// <summary>
        /// In every row, replaces a cell of the column that equals oldValue exactly (ordinal,
        /// case-sensitive) with newValue, and logs the row as it is after the change. An unknown
        /// column changes nothing.
        /// </summary>
        public void SetRowDataWithNewValue(string columnName, string oldValue, string newValue)
        {
            int columnNumber = -1;

            for (int idx = 0; idx < columns.Count; idx++)
            {
                if (columns[idx].Equals(columnName))
                    columnNumber = idx;
            }

            if (-1 == columnNumber)
                return;


            for (int idx = 0; idx < rows.Count; idx++)
            {
                List<string> tempRow = rows[idx];
                if (tempRow[columnNumber].Equals(oldValue))
                {
                    tempRow[columnNumber] = newValue;
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Replacing row data for '{0}' with value '{1}' with new value '{2}'", 
                        columnName, oldValue, newValue));
                    LogRow(idx);
                }
            }
        }

        /// <summary>
        /// Removes every row whose cell in the column is null or empty, logging each one before
        /// removal; here the first column with the name is used.
        /// </summary>
        public void DeleteNullOrEmptyRows(string columnName)
        {
            int columnNumber = -1;

            for (int idx = 0; idx < columns.Count; idx++)
            {
                if (columns[idx].Equals(columnName))
                {
                    columnNumber = idx;
                    break;
                }
            }

            if (-1 == columnNumber)
                return;


            for (int idx = 0; idx < rows.Count; idx++)
            {
                List<string> tempRow = rows[idx];
                if (null == tempRow[columnNumber] || 0 == tempRow[columnNumber].Length)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Removing row for '{0}' with null value.", columnName));
                    LogRow(idx);
                    rows.Remove(tempRow);
                    // Remove shifts later rows down, so idx steps back to examine the row that
                    // moved into this slot: with cells "", "", "x" both empty rows go and "x"
                    // stays.
                    idx--;
                }
            }
        }

        /// <summary>
        /// Removes every row whose cell in the first column of that name equals value; a null value
        /// matches null cells. Each row is logged before it goes, and idx steps back after each
        /// removal as in DeleteNullOrEmptyRows.
        /// </summary>
        public void DeleteRow(string columnName, string value)
        {
            int columnNumber = -1;

            for (int idx = 0; idx < columns.Count; idx++)
            {
                if (columns[idx].Equals(columnName))
                {
                    columnNumber = idx;
                    break;
                }
            }

            if (-1 == columnNumber)
                return;


            for (int idx = 0; idx < rows.Count; idx++)
            {
                List<string> tempRow = rows[idx];
                if ((value == null) && (tempRow[columnNumber] == null))
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Removing row for '{0}' with value '{1}'", columnName, value));
                    LogRow(idx);
                    rows.Remove(tempRow);
                    idx--;
                }
                else if (tempRow[columnNumber].Equals(value))
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Removing row for '{0}' with value '{1}'", columnName, value));
                    LogRow(idx);
                    rows.Remove(tempRow);
                    idx--;
                }
            }
        }

        public int RowCount
        {
            get
            {
                if (null == rows)
                    return 0;

                return rows.Count;
            }
        }

        /// <summary>
        /// Writes two debug lines, the column names joined by commas and then the row's cells
        /// joined the same way. An error such as a bad row index or no columns yet is logged
        /// instead of thrown.
        /// </summary>
        public void LogRow(int row)
        {
            try
            {
                StringBuilder rowData = new StringBuilder();
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Contents of row {0}", row));
                for (int idx = 0; idx < columns.Count; idx++)
                {
                    rowData.Append(columns[idx]);
                    if (idx < (columns.Count - 1))
                        rowData.Append(",");
                }

                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0}", rowData.ToString()));

                rowData = new StringBuilder();

                List<string> tempRow = rows[row];
                for (int idx = 0; idx < tempRow.Count; idx++)
                {
                    rowData.Append(tempRow[idx]);
                    if (idx < (tempRow.Count - 1))
                        rowData.Append(",");
                }

                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0}", rowData.ToString()));

            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Returns a new array, so callers cannot change the stored names through it; null before a
        /// column line is loaded.
        /// </summary>
        public string[] Columns
        {
            get
            {
                if (null == columns)
                    return null;
                return columns.ToArray();
            }
        }

        /// <summary>
        /// Appends the name, plus an empty cell at the end of each existing row, so the new index
        /// has a cell in every row that matched the old width. Columns must already be set by a
        /// load.
        /// </summary>
        public void AddColumn(string columnName)
        {
            columns.Add(columnName);

            if (null != rows && rows.Count > 0)
            {
                for (int idx = 0; idx < rows.Count; idx++)
                {
                    List<string> tempRow = rows[idx];
                    tempRow.Add("");
                }
            }
        }

        #region Utility
        /// <summary>
        /// Reads forward until a line contains startDataRow as a plain substring and returns that
        /// line, or null at end of stream; the lines passed over are discarded. If the matched line
        /// splits on commas into exactly two parts, it is also stored in header, upper-cased and
        /// trimmed.
        /// </summary>
        protected string FindDataRows(StreamReader streamReader, string startDataRow)
        {
            string sLine = null;

            while ((sLine = streamReader.ReadLine()) != null)
            {
                if (sLine.Contains(startDataRow))
                {
                    string[] headerRow = sLine.Split(',');
                    if (headerRow.Length == 2)
                        header.Add(headerRow[0].ToUpper().Trim(), headerRow[1].ToUpper().Trim());
                    return sLine;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads startDataRow - 1 lines, stopping early at end of stream, and splits each on plain
        /// commas without quote handling. A two-part line such as "Symbol,msft" becomes SYMBOL:
        /// MSFT, a one-part line becomes a key with an empty value, and lines with more parts are
        /// dropped. Keys are upper-cased and trimmed, the first value for a key is kept, and the
        /// result is always true.
        /// </summary>
        protected bool ReadHeaderRows(StreamReader streamReader, int startDataRow)
        {
            string sLine = null;

            for (int idx = 0; idx < startDataRow - 1; idx++)
            {
                sLine = streamReader.ReadLine();

                if (null == sLine)
                {
                    break;
                }
                string[] headerRow = sLine.Split(',');
                if (headerRow.Length == 2)
                {
                    string key = headerRow[0].ToUpper().Trim();
                    if (!header.ContainsKey(key))
                        header.Add(key, headerRow[1].ToUpper().Trim());
                }
                else if (headerRow.Length == 1)
                {
                    string key = headerRow[0].ToUpper().Trim();
                   if (!header.ContainsKey(key))
                        header.Add(headerRow[0].ToUpper().Trim(), "");
                }
            }

            return true;
        }

        /// <summary>
        /// Splits on plain commas, drops empty names such as the one after a trailing comma, then
        /// strips surrounding quotes from each name through ParseDelimitedString, so
        /// "Date","Close", becomes Date and Close. A null line throws, which the load methods
        /// catch.
        /// </summary>
        protected void CreateColumns(string strLine)
        {
            columns = strLine.Split(',').ToList();
            if (null == columns)
                return;

            columns = columns.Where(x => !string.IsNullOrEmpty(x)).ToList();

            for (int idx = 0; idx < columns.Count; idx++)
            {
                String column = columns[idx];
                column = (StringParser.ParseDelimitedString(column))[0];
                columns[idx] = column;
            }
        }

        /// <summary>
        /// Copies columns and rows into a new DataTable with every column typed as string; returns
        /// null when no column line has been loaded.
        /// </summary>
        public System.Data.DataTable ToDataTable()
        {
            return CreateDataTable();
        }

        private DataTable CreateDataTable()
        {
            DataTable dataTable = new DataTable();

            if (null == columns)
                return null;

            string[] dataHeader = columns.ToArray();

            CreateDataTableColumns(ref dataTable, dataHeader);

            for (int idx = 0; idx < rows.Count; idx++)
            {
                FillData(ref dataTable, rows[idx]);
            }

            return dataTable;
        }

        /// <summary>
        /// A repeated column name makes DataTable.Columns.Add throw; the exception is logged and
        /// rethrown to the caller of ToDataTable.
        /// </summary>
        private void CreateDataTableColumns(ref DataTable dataTable, string[] headerCols)
        {
            DataColumn dataColumn = null;

            try
            {
                foreach (string col in headerCols)
                {
                    dataColumn = new DataColumn();
                    dataColumn.ColumnName = col;
                    dataColumn.DataType = System.Type.GetType("System.String");
                    dataTable.Columns.Add(dataColumn);
                }
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("CreateColumns :{0}", ex));
                throw;
            }

        }

        /// <summary>
        /// Copies cells by position up to the shorter of the row and the table width, so extra
        /// cells are dropped and missing ones stay DBNull; errors are logged and rethrown.
        /// </summary>
        private void FillData(ref DataTable dataTable, List<string> rowData)
        {
            DataRow dataRow = dataTable.NewRow();
            try
            {
                for (int idx = 0; idx < rowData.Count && idx < dataRow.ItemArray.Count(); idx++)
                    dataRow[idx] = rowData[idx];

                dataTable.Rows.Add(dataRow);
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("FillData :{0}", ex));
                throw;
            }
        }
        #endregion
    }
}
