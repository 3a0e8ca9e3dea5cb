/*
 * Records entries in a line-per-entry file that persists between runs. Prepare must be called
 * first. It either starts a new file, when none exists or the existing one is older than
 * maxAgeDays, or loads the existing lines into entries and reopens the file for appending. Add
 * then appends one line per call, and Entries returns what Prepare loaded. Dispose closes the
 * writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;

namespace MarketData.Utils
{
    public class UpdateManager
    {
        private StreamWriter streamWriter = null;
        private FileStream fileStream = null;
        
        /// <summary>
        /// Lines read by Prepare, keyed by the line itself so that a repeated line loads once. Add
        /// does not put new lines here.
        /// </summary>
        private Dictionary<string, string> entries = new Dictionary<string, string>();
        
        public UpdateManager()
        { }

        /// <summary>
        /// Logs any exception and returns false. The writer may then be null, and Add silently does
        /// nothing.
        /// </summary>
        public bool Prepare(string strPathFileName, int maxAgeDays = 5)
        {
            try
            {
                string cwd = Directory.GetCurrentDirectory();

                if (File.Exists(strPathFileName) == false || IsExpired(strPathFileName, maxAgeDays) == true)
                {
                    if(File.Exists(strPathFileName) == true)
                        File.Delete(strPathFileName);

                    // File.Create's stream is disposed at once so the FileStream below can open
                    // the file. The creation time is stamped with now because IsExpired measures
                    // age from the creation time.
                    File.Create(strPathFileName).Dispose();
                    File.SetCreationTime(strPathFileName, DateTime.Now);
                    fileStream = new FileStream(strPathFileName, FileMode.Create);
                    streamWriter = new StreamWriter(fileStream);


                    MDTrace.WriteLine(LogLevel.DEBUG,
                        string.Format(
                            "Creating session file:{0}",
                            strPathFileName));
                }
                else
                {   
                    // The file is read fully and closed before it is reopened in Append mode, so
                    // new lines go after the loaded ones.
                    FileStream fileStreamTemp = new FileStream(strPathFileName, FileMode.Open, System.IO.FileAccess.ReadWrite, FileShare.Read );
                    StreamReader reader = new StreamReader(fileStreamTemp);

                    string strLine = null;
                    while ((strLine = reader.ReadLine()) != null)
                    {
                        if (entries.ContainsKey(strLine) == false)
                            entries.Add(strLine, strLine);
                    }

                    MDTrace.WriteLine(LogLevel.DEBUG,
                        string.Format(
                            "Loaded {0} entries from session file:{1}",
                            entries.Count,
                            strPathFileName));

                    reader.Close();
                    reader.Dispose();
                    fileStreamTemp.Close();
                    fileStreamTemp.Dispose();

                    // In this branch only streamWriter owns the stream, and closing the writer in
                    // Dispose closes the stream with it.
                    fileStreamTemp = new FileStream(strPathFileName, FileMode.Append);
                    streamWriter = new StreamWriter(fileStreamTemp);
                }
                return true;
            }
            catch(Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG,
                  string.Format(
                      "Exception:{0}",
                      ex));

                return false;
            }
        }

        /// <summary>
        /// Age is the absolute day count that DateGenerator.DaysBetweenActual gives between
        /// creation and now. With maxAgeDays 5, a file 6 days old is expired and one 5 days old is
        /// not. If this throws, the file counts as expired, so Prepare recreates it.
        /// </summary>
        private bool IsExpired(string strPathFileName, int maxAgeDays)
        {
            try
            {
                DateGenerator dateGenerator = new DateGenerator();

                DateTime creationTime = File.GetCreationTime(strPathFileName);
                int age1 = Math.Abs(dateGenerator.DaysBetweenActual(creationTime, DateTime.Now));

                MDTrace.WriteLine(LogLevel.DEBUG,
                    string.Format(
                        "Ok. {0} is {1} days(s) old. MaxAge:{2} days",
                        strPathFileName,
                        age1,
                        maxAgeDays));

                if (age1 > maxAgeDays)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG,
                        string.Format(
                            "{0} is expired. {1} days old.  MaxAge:{2} days",
                            strPathFileName,
                            age1,
                            maxAgeDays));
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG,
                    string.Format(
                        "Exception:{0}",
                        ex));
                return true;
            }

        }

        /// <summary>
        /// Returns a new list on each call, so callers can change it without touching the loaded
        /// set.
        /// </summary>
        public List<string> Entries
        {
            get
            {
                return new List<string>(entries.Keys);
            }
        }

        /// <summary>
        /// Flushing after each line puts it in the file even if Dispose is never called. The lock
        /// stops lines from different threads interleaving.
        /// </summary>
        public void Add(string entry)
        {
            lock (this)
            {
                if (streamWriter == null)
                    return;

                streamWriter.WriteLine(entry);
                streamWriter.Flush();
            }
        }

        /// <summary>
        /// A plain method, since the class does not implement IDisposable, so a using block cannot
        /// call it. Closing the writer also closes its underlying stream.
        /// </summary>
        public void Dispose()
        {
            if (streamWriter != null)
            {
                streamWriter.Close();
                streamWriter.Dispose();
            }

            if (fileStream != null)
            {
                fileStream.Close();
                fileStream.Dispose();
            }
        }
    }
}
