/*
 * Holds economic indicator values, one per country, indicator and year, and builds them from a
 * zipped CSV download. FromZipFile extracts the archive into a scratch folder and picks the first
 * file whose name lacks "Metadata". It finds the header line containing "Country Name", loads the
 * CSV from there, and hands the resulting DataTable to FromDataTable. FromDataTable turns the wide
 * layout, with one column per year, into one element per non-blank cell. GetYears and
 * GetDictionary then slice the loaded list by year and by country code. Failures are logged at
 * DEBUG level and reported as null rather than thrown.
 */
using MarketData.CSVHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace MarketData.MarketDataModel
{
    public class EconomicIndicators : List<EconomicIndicator>
    {
        public EconomicIndicators() { }

        /// <summary>
        /// Returns the distinct years present in ascending order, or null (not an empty list) when
        /// the collection is empty.
        /// </summary>
        public List<int> GetYears()
        {
            if (Count == 0) return null;
            List<int> years = this.Cast<EconomicIndicator>().Select(economicIndicator => economicIndicator.Year).Distinct().ToList();
            years.Sort();
            return years;
        }
        /// <summary>
        /// Groups the elements by CountryCode into new collections, each sorted by Year with
        /// EconomicIndicatorByYear. The new collections hold the same element references as this
        /// one. Returns null for an empty collection. List.Sort is not stable, so several
        /// indicators for the same country and year may come out in any order relative to each
        /// other.
        /// </summary>
        public Dictionary<string, EconomicIndicators> GetDictionary()
        {
            Dictionary<string, EconomicIndicators> dictionaryOfEconomicIndicators = new Dictionary<string, EconomicIndicators>();
            if (Count == 0) return null;
            for (int i = 0; i < Count; i++)
            {
                EconomicIndicator economicIndicator = this[i];
                if (!dictionaryOfEconomicIndicators.ContainsKey(economicIndicator.CountryCode))
                {
                    dictionaryOfEconomicIndicators.Add(economicIndicator.CountryCode, new EconomicIndicators());
                }
                EconomicIndicators byCountry = dictionaryOfEconomicIndicators[economicIndicator.CountryCode];
                byCountry.Add(economicIndicator);
            }
            List<string> lstEconomicIndicatorsByCountry = new List<string>(dictionaryOfEconomicIndicators.Keys);
            foreach (string strEconomicIndicatorsByCountry in lstEconomicIndicatorsByCountry)
            {
                dictionaryOfEconomicIndicators[strEconomicIndicatorsByCountry].Sort(new EconomicIndicatorByYear());
            }
            return dictionaryOfEconomicIndicators;
        }
        /// <summary>
        /// Returns null when the archive yields no files, no data file, no "Country Name" line or
        /// no rows, or when any step throws. Unless debug is true, the zip file itself is deleted
        /// once its rows have loaded.
        /// </summary>
        public static EconomicIndicators FromZipFile(string strPathZipFile, string strPathExtractFolder, bool debug = false)
        {
            EconomicIndicators economicIndicators = null;
            try
            {
                // A leftover extraction folder is deleted first so files from an earlier run
                // cannot be picked as the data file. A failed delete is only logged, and
                // CreateDirectory then reuses the existing folder.
                if (Directory.Exists(strPathExtractFolder))
                {
                    try
                    {
                        Directory.Delete(strPathExtractFolder, true);
                    }
                    catch (Exception eDelete)
                    {
                        MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Unable to delete folder {0}, exception was {1}", strPathExtractFolder, eDelete.ToString()));
                    }
                }
                Directory.CreateDirectory(strPathExtractFolder);
                List<string> extractFileNames = ExtractFileHelper.ExtractToFolder(strPathZipFile, strPathExtractFolder);
                if (null == extractFileNames || extractFileNames.Count == 0)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Could not locate data in zip file {0}", strPathZipFile));
                    return null;
                }
                // The first extracted name without "Metadata" in it is taken as the data file.
                string strPathDataFile = extractFileNames.Cast<string>().Where(strPathExtractFileName => !strPathExtractFileName.Contains("Metadata")).FirstOrDefault();
                if (null == strPathDataFile)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Could not locate data in zip file {0}", strPathZipFile));
                    return null;
                }
                CSVFileExt2 csvFile = new CSVFileExt2();
                // Lines above the header row are skipped; -1 means no line contains "Country
                // Name".
                int firstGoodRow = csvFile.FindLineWith(strPathDataFile, "Country Name");
                if (-1 == firstGoodRow)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Could not locate start of data in zip file {0}", strPathZipFile));
                    return null;
                }
                // we located the first good row, so read the file from that line
                csvFile.LoadCSVFile(strPathDataFile, firstGoodRow);
                if (csvFile.RowCount == 0)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Could not locate data in zip file {0}", strPathZipFile));
                    return null;
                }
                // clean up the extraction folder               
                if (!debug)
                {
                    try
                    {
                        File.Delete(strPathZipFile);
                    }
                    catch (Exception eDelFile)
                    {
                        MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Could not remove zip file {0}, exception was {1}", strPathZipFile, eDelFile.ToString()));
                    }
                }
                // The extraction folder is removed whatever debug is; the DataTable is built from
                // csvFile only after this cleanup.
                try
                {
                    Directory.Delete(strPathExtractFolder, true);
                }
                catch (Exception eDelFolder)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Error removing folder {0}, exception was {1}", strPathExtractFolder, eDelFolder.ToString()));
                }
                economicIndicators = FromDataTable(csvFile.ToDataTable());
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Error extracting economic indicators from zip file {0}, error was {1}", strPathZipFile, e.ToString()));
                economicIndicators = null;
            }
            return economicIndicators;
        }
        /// <summary>
        /// Unpivots the wide layout. The first four columns are country name, country code,
        /// indicator name and indicator code, and every later column heading is a year. Example:
        /// year columns 1960 and 1961 holding "" and 4.5 yield one element with Year 1961 and
        /// IndicatorValue 4.5, and the blank 1960 cell is skipped. Any unparsable year heading or
        /// value makes Int32.Parse or Double.Parse throw, and the catch then discards the whole
        /// result and returns null.
        /// </summary>
        public static EconomicIndicators FromDataTable(DataTable dataTable)
        {
            string strYear = null;
            string strIndicatorValue = null;
            try
            {

                EconomicIndicators economicIndicators = new EconomicIndicators();
                // First Four are as articulated below, the remainder are data values the column headings correspond to the year of the data value.
                //  Country name, Country code, Indicator name, Indictor code	<initial year> . . . .	<terminal_year>
                DataColumnCollection columns = dataTable.Columns;
                DataRowCollection rows = dataTable.Rows;
                for (int i = 0; i < rows.Count; i++)
                {
                    DataRow dataRow = rows[i];
                    string strCountryName = dataRow[0].ToString();
                    string strCountryCode = dataRow[1].ToString();
                    string strIndicatorName = dataRow[2].ToString();
                    string strIndicatorCode = dataRow[3].ToString();
                    // Columns from index 4 on are year columns, so a table with four or fewer
                    // columns yields no elements.
                    for (int j = 4; j < columns.Count; j++)
                    {
                        EconomicIndicator economicIndicator = new EconomicIndicator();
                        economicIndicator.CountryName = strCountryName;
                        economicIndicator.CountryCode = strCountryCode;
                        economicIndicator.IndicatorName = strIndicatorName;
                        economicIndicator.IndicatorCode = strIndicatorCode;
                        economicIndicator.Source = "World Bank";
                        strYear = columns[j].ToString();
                        // Blank headings and headings starting with "Column" are skipped before
                        // Int32.Parse sees them; the element built for that cell is dropped.
                        if ("".Equals(strYear) || strYear.StartsWith("Column")) continue;
                        economicIndicator.Year = Int32.Parse(strYear);
                        strIndicatorValue = dataRow[j].ToString();
                        // An empty cell means no value for that year, so no element is added for
                        // it.
                        if ("".Equals(strIndicatorValue)) continue;
                        economicIndicator.IndicatorValue = Double.Parse(strIndicatorValue);
                        economicIndicators.Add(economicIndicator);
                    }
                }
                return economicIndicators;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e.ToString());
                return null;
            }

        }
    }
}
