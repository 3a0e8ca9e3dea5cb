/*
 * Subclass of CSVFileExt that overrides the two LoadCSVFile overloads taking a numbered start row,
 * with bodies that follow the base versions step for step; only the stream version's log text
 * differs. Each reads startDataRow - 1 header lines, takes the next line as column names and adds
 * every later non-empty line as a row until a **NOTE : line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MarketData.CSVHelper
{
    public class CSVFileExt2 : CSVFileExt
    {
        public CSVFileExt2() : base()
        {

        }

        /// <summary>
        /// The reader stays open for its owner. Any failure, including a stream that ends before
        /// the column line, is logged and returns null instead of the header.
        /// </summary>
        public override Dictionary<string, string> LoadCSVFile(StreamReader streamReader, int startDataRow)
        {
            try
            {
                DateTime startTime = System.DateTime.Now;
                String sLine = null;

                ReadHeaderRows(streamReader, startDataRow);
                sLine = streamReader.ReadLine();
                // CreateColumns replaces the column list, while rows and header keep what earlier
                // loads added.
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

                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Loaded {0} rows from stream", rows.Count));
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
        /// Opens the file itself and closes it in finally whether or not the load succeeds. The
        /// path overload does not go through the stream override, so a change to one override does
        /// not reach the other.
        /// </summary>
        public override Dictionary<string, string> LoadCSVFile(string strPathFileName, int startDataRow)
        {
            StreamReader objReader = null;
            try
            {
                DateTime startTime = System.DateTime.Now;
                objReader = File.OpenText(strPathFileName);
                string sLine = null;

                ReadHeaderRows(objReader, startDataRow);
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
    }
}
