/*
 * Unpacks a zip archive into a folder and lists the CSV files in a folder. ExtractToFolder writes
 * each entry under the target folder: it creates subfolders as entry names require, replaces
 * existing files, and skips entries whose resolved path falls outside the folder. It returns only
 * the paths actually written. RemoveZipFile deletes an archive. Errors are logged through MDTrace
 * and become null, a partial list or no action rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;


namespace MarketData.CSVHelper
{
    public class ExtractFileHelper
    {
        /// <summary>
        /// Directory.GetFiles with a pattern searches only the top level of the folder; a missing
        /// or unreadable folder gives null, not an empty list.
        /// </summary>
        public static List<string> GetExtractFiles(string extractFolder)
        {
            try
            {
                List<string> retVal = new List<string>();

                string[] csvs = Directory.GetFiles(extractFolder, "*.csv");
                for (int idx = 0; idx < csvs.Length; idx++)
                    retVal.Add(csvs[idx]);

                return retVal;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception: {0}", ex.ToString()));
                return null;
            }
        }



        /// <summary>
        /// If the archive cannot be opened or read, the files written so far are still returned, so
        /// the list may be partial.
        /// </summary>
        public static List<string> ExtractToFolder(string strPathFileName, string extractToFolder)
        {
            List<string> filesToExtract = new List<string>();
            try
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Extracting contents of {0} to {1}", strPathFileName, extractToFolder));
                using (ZipArchive zip = ZipFile.OpenRead(strPathFileName))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Extracting {0}", entry.FullName));
                        string extractFileTo = extractToFolder + "\\" + entry.FullName;
                        // Entries that climb out with .. or whose combined path cannot be resolved
                        // count as outside the folder and are skipped without being written.
                        if (!IsWithinFolder(extractToFolder, extractFileTo))
                        {
                            MDTrace.WriteLine(LogLevel.DEBUG,
                                string.Format("Skipping entry {0} from {1}, it resolves outside of {2}", entry.FullName, strPathFileName, extractToFolder));
                            continue;
                        }
                        string extractFileFolder = null;
                        if (entry.FullName.Contains('\\') || entry.FullName.Contains('/'))
                            extractFileFolder = Path.GetDirectoryName(entry.FullName);

                        // ensure folder exists for file's being extracted that come down to us
                        // in archives possibly within a folder.
                        if (null != extractFileFolder)
                        {
                            if (!Directory.Exists(extractToFolder + "\\" + extractFileFolder))
                            {
                                Directory.CreateDirectory(extractToFolder + "\\" + extractFileFolder);
                            }
                        }

                        // remove current files first
                        if (File.Exists(extractFileTo))
                        {
                            try
                            {
                                // A failed delete is only logged; ExtractToFile below is called
                                // with overwrite set, so it can still replace the file.
                                File.Delete(extractFileTo);
                            }
                            catch (Exception ex)
                            {
                                MDTrace.WriteLine(LogLevel.DEBUG,
                                    string.Format("Exception removing file {0}, exception was {1}, continuing with extraction.", extractFileTo, ex.Message));
                            }
                        }
                        try
                        {
                            // A failed entry is logged and left out of the returned list, and the
                            // loop goes on to the next entry.
                            entry.ExtractToFile(extractFileTo, true);
                        }
                        catch (Exception ex)
                        {
                            MDTrace.WriteLine(LogLevel.DEBUG,
                                string.Format("Unable to extract the file {0} from {1}, exception was {2}", extractFileTo, strPathFileName, ex.Message));
                            continue;
                        }
                        filesToExtract.Add(extractFileTo);
                    }
                }
                return filesToExtract;

            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
                return filesToExtract;
            }
        }

        /// <summary>
        /// The trailing separator stops a sibling such as C:\out2 from passing as inside C:\out,
        /// since the prefix compared is C:\out\. Case is ignored, and any path error counts as
        /// outside.
        /// </summary>
        private static bool IsWithinFolder(string folder, string path)
        {
            try
            {
                string basePath = Path.GetFullPath(folder + "\\");
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// File.Delete does not throw for a missing file; other errors are logged and swallowed.
        /// </summary>
        public static void RemoveZipFile(string strPathFileName)
        {
            try
            {
                File.Delete(strPathFileName);
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
            }
        }
    }
}
