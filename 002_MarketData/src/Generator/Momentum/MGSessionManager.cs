/*
 * Saves and restores a momentum generator session as a line-oriented text file. SaveSession writes
 * a version header, seven name/value lines for dates, cycle and cash, and one configuration line.
 * It then writes a count followed by the active position lines, and a count followed by the lines
 * for all positions. RestoreSession reads these back in exactly that order, so the two methods
 * must change together. GetSessionFileName maps any path to a .txt name, and IsValidSessionFile
 * checks that the header parses to version 1.0 before a restore proceeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MarketData.Utils;

namespace MarketData.Generator.Momentum
{
    public class MGSessionManager
    {
        /// <summary>
        /// Returns false for a null path and on any exception, which is logged at DEBUG level;
        /// otherwise it returns true once the file is written and closed.
        /// </summary>
        public bool SaveSession(MGSessionParams sessionParams, string pathSessionFile)
        {            
            try
            {
                if (pathSessionFile == null)
                    return false;

                pathSessionFile = GetSessionFileName(pathSessionFile);
                // FileMode.Create replaces any existing session file.
                FileStream fs = new FileStream(pathSessionFile, FileMode.Create);
                StreamWriter sw = new StreamWriter(fs);

                // RestoreSession parses the version from this header and rejects any value other
                // than 1.0, so "1.00" passes.
                sw.WriteLine("SESSIONv1.00");
                sw.WriteLine(new NVP("LastUpdated", sessionParams.LastUpdated.ToString()).ToString());
                // Trade, start and analysis dates are written as short date strings, which drops
                // the time of day. LastUpdated keeps its full ToString form.
                sw.WriteLine(new NVP("TradeDate", sessionParams.TradeDate.ToShortDateString()).ToString());
                sw.WriteLine(new NVP("StartDate", sessionParams.StartDate.ToShortDateString()).ToString());
                sw.WriteLine(new NVP("AnalysisDate", sessionParams.AnalysisDate.ToShortDateString()).ToString());
                sw.WriteLine(new NVP("Cycle", sessionParams.Cycle.ToString()).ToString());
                sw.WriteLine(new NVP("CashBalance", sessionParams.CashBalance.ToString()).ToString());
                sw.WriteLine(new NVP("NonTradeableCash", sessionParams.NonTradeableCash.ToString()).ToString());
                // The whole configuration goes on one line, which RestoreSession hands to
                // MGConfiguration.FromNVPCollection.
                NVPCollection nvpConfig = sessionParams.Configuration.ToNVPCollection();
                sw.WriteLine(nvpConfig.ToString());

                List<NVPCollections> activePositions = sessionParams.ActivePositions.ToNVPCollections();
                // The count is the number of lines across all groups, not the number of groups,
                // because restore reads one NVPCollection per counted line. Example: groups of 3
                // and 2 lines give 5.
                var total = 0;
                foreach (NVPCollections nvpsActivePosition in activePositions) 
                {
                    List<string> nvpsL2 = nvpsActivePosition.ToList();
                    total += nvpsL2.Count;
                }

                sw.WriteLine(new NVP("TotalActivePositions", total.ToString()).ToString());

                foreach (NVPCollections nvpsActivePosition in activePositions)
                {
                    List<string> nvpsL2 = nvpsActivePosition.ToList();
                    foreach (string nvp in nvpsL2) 
                    {
                        sw.WriteLine(nvp);
                    }
                }
                NVPCollections nvpsPositions = sessionParams.AllPositions.ToNVPCollections();
                List<string> nvps = nvpsPositions.ToList();
                // The count comes first so that restore knows how many following lines belong to
                // the position list.
                sw.WriteLine(new NVP("TotalPositions", nvps.Count.ToString()).ToString());
                foreach (string nvp in nvps) sw.WriteLine(nvp);


                sw.Flush();
                fs.Flush();
                sw.Close();
                fs.Close();
                fs.Dispose();

                return true;
            }
            catch (Exception ex1)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"{ex1.ToString()}");
            }
            return false;
        }

        /// <summary>
        /// Returns null when the file fails the validity check or the version is not 1.0. Unlike
        /// SaveSession, it lets parse and IO exceptions reach the caller, and the finally block
        /// still closes the streams.
        /// </summary>
        public static MGSessionParams RestoreSession(string pathSessionFile)
        {
            FileStream fs          = null;
            StreamReader sr        = null;
            try
            {
                pathSessionFile = GetSessionFileName(pathSessionFile);
                if (!SessionAvailable(pathSessionFile))
                    return null;
                MGSessionParams sessionParams = new MGSessionParams();
                fs = new FileStream(pathSessionFile, FileMode.Open);
                sr = new StreamReader(fs);
                string ln            = sr.ReadLine();
                // Reads the version from the header line just as IsValidSessionFile does, so a
                // file that passed the check also passes here.
                double ver           = double.Parse(Utility.BetweenString(ln, "v", null));
                if (1.0 != ver)
                    return null;

                // The order of these reads must match the order SaveSession writes in.
                NVP nvpLastUpdated   = new NVP(sr.ReadLine());
                NVP nvpTradeDate     = new NVP(sr.ReadLine());
                NVP nvpStartDate     = new NVP(sr.ReadLine());
                NVP nvpAnalysisDate  = new NVP(sr.ReadLine());
                NVP nvpCycle         = new NVP(sr.ReadLine());
                NVP nvpCashBalance   = new NVP(sr.ReadLine());
                NVP nvpNonTradeableCashBalance = new NVP(sr.ReadLine());

                sessionParams.LastUpdated    = nvpLastUpdated.Get<DateTime>();
                sessionParams.TradeDate      = nvpTradeDate.Get<DateTime>();
                sessionParams.StartDate      = nvpStartDate.Get<DateTime>();
                sessionParams.AnalysisDate   = nvpAnalysisDate.Get<DateTime>();
                sessionParams.Cycle          = nvpCycle.Get<Int32>();
                sessionParams.CashBalance    = nvpCashBalance.Get<Double>();
                sessionParams.NonTradeableCash = nvpNonTradeableCashBalance.Get<Double>();
                var nvpc1            = new NVPCollection(sr.ReadLine());
                sessionParams.Configuration  = MGConfiguration.FromNVPCollection(nvpc1);
                // Reads the count, then that many lines, each added to ActivePositions through
                // AddFromNVPCollection.
                var nvpTotalActivePositions = new NVP(sr.ReadLine()).Get<Int32>();
                sessionParams.ActivePositions = new ActivePositions();
                for (int i = 0; i < nvpTotalActivePositions; i++) 
                {
                    NVPCollection nvpc = new NVPCollection(sr.ReadLine());
                    sessionParams.ActivePositions.AddFromNVPCollection(nvpc);
                }
                // Reads the second count, then that many lines, which are collected and turned
                // into Positions as one set.
                var nvpTotal = new NVP(sr.ReadLine()).Get<Int32>();
                NVPCollections nvpsPositions = new NVPCollections();
                for (int i = 0; i < nvpTotal; i++) 
                {
                    NVPCollection nvpc = new NVPCollection(sr.ReadLine());
                    nvpsPositions.Add(nvpc);
                }

                sessionParams.AllPositions = Positions.FromNVPCollections(nvpsPositions);

                // Nulling the references after closing stops the finally block from closing them a
                // second time.
                fs.Close();
                fs.Dispose();
                fs = null;

                sr.Close();
                sr.Dispose();
                sr = null;

                return sessionParams;
            }
            finally 
            {
                if (sr != null)
                    sr.Close();
                if (fs != null)
                    fs.Close();
            }
        }
        /// <summary>
        /// Keeps the directory, swaps any extension for .txt and uses the current directory when
        /// the path has none. Example: "session.dat" becomes "&lt;current dir&gt;\session.txt". A
        /// null path returns null.
        /// </summary>
        public static string GetSessionFileName(string pathSessionFile)
        {
            if (pathSessionFile == null)
                    return null;
            string path = Path.GetDirectoryName(pathSessionFile);
            if ("".Equals(path))
                path = Directory.GetCurrentDirectory();

            return $"{path}\\{Path.GetFileNameWithoutExtension(pathSessionFile)}.txt";
        }

        /// <summary>
        /// Same result as IsValidSessionFile; this name is the one RestoreSession calls.
        /// </summary>
        public static bool SessionAvailable(string pathSessionFile) 
        {
            return IsValidSessionFile(pathSessionFile);
        }
        /// <summary>
        /// Returns true only if the file exists and its first line parses to version 1.0. Any
        /// exception, such as an unparsable header, yields false.
        /// </summary>
        public static bool IsValidSessionFile(string pathSessionFile)
        {
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                if (pathSessionFile == null)
                    return false;

                // The path is lowercased before ".txt" is appended when it is missing, so "Data\S"
                // is checked as "data\s.txt".
                pathSessionFile = pathSessionFile.ToLower();
                if(!pathSessionFile.EndsWith(".txt")) 
                    pathSessionFile += ".txt";
                if (!File.Exists(pathSessionFile))
                    return false;

                fs = new FileStream(pathSessionFile, FileMode.Open);
                sr = new StreamReader(fs);
                string ln = sr.ReadLine();
                double ver = double.Parse(Utility.BetweenString(ln, "v", null));
                if (1.0 != ver)
                    return false;

                return true;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (sr != null)
                    sr.Close();
                if (fs != null)
                    fs.Close();
            }
            return false;
        }
    }

}
