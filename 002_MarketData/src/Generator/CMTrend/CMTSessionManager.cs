/*
 * Saves a trading session to a line-based text file, reads it back, and checks whether a file
 * holds such a session. SaveSession writes a version header, then six single name-value lines,
 * then one line of strategy parameters, then five counted sections. Each counted section is a
 * count line followed by that many record lines. RestoreSession reads the same lines in exactly
 * that order, so any change to the write order must be matched in the read order. Every entry
 * point passes the path through GetSessionFileName first, so all of them resolve to the same .txt
 * file.
 */
using System;
using System.IO;
using System.Collections.Generic;

using MarketData.Utils;
using MarketData.Generator.Model;
using MarketData.Generator.Momentum;

namespace MarketData.Generator.CMTrend
{
	public class CMTSessionManager
	{
		// No instances
		private CMTSessionManager()
		{
		}

		/// <summary>
		/// Returns false for a null path or for any exception, which is logged at debug level.
		/// FileMode.Create overwrites any existing session file.
		/// </summary>
		public static bool SaveSession(CMTSessionParams sessionParams, string pathSessionFile)
		{
			try
			{
				if (null == pathSessionFile)
					return false;

				// For example, "session.dat" with no directory becomes the current directory plus
				// "\session.txt".
				pathSessionFile = GetSessionFileName(pathSessionFile);

				FileStream fileStream = new FileStream(pathSessionFile, FileMode.Create);
				StreamWriter streamWriter = new StreamWriter(fileStream);

				// Write header
				streamWriter.WriteLine("CMTSESSIONv1.00");

				// Write last updated
				streamWriter.WriteLine(new NVP("LastUpdated",
					sessionParams.LastUpdated.ToString()).ToString());

				// Write trade date
				streamWriter.WriteLine(new NVP("TradeDate",
					sessionParams.TradeDate.ToShortDateString()).ToString());

				// Write start date
				streamWriter.WriteLine(new NVP("StartDate",
					sessionParams.StartDate.ToShortDateString()).ToString());

				// Write analysis date
				streamWriter.WriteLine(new NVP("AnalysisDate",
					sessionParams.AnalysisDate.ToShortDateString()).ToString());

				// Write cash balance
				streamWriter.WriteLine(new NVP("CashBalance",
					sessionParams.CashBalance.ToString()).ToString());

				// Write nontradable cash
				streamWriter.WriteLine(new NVP("NonTradeableCash",
					sessionParams.NonTradeableCash.ToString()).ToString());

				// Back testing parameters
				NVPCollection nvpCMTParams = sessionParams.CMTParams.ToNVPCollection();
				// The whole parameter set goes on one line because RestoreSession reads it back
				// with a single ReadLine.
				streamWriter.WriteLine(nvpCMTParams.ToString());

				// Pricing exceptions
				NVPCollections nvpsPricingExceptions = sessionParams.PricingExceptions.ToNVPCollections();
				// Each record becomes one line. The count line written first tells the reader how
				// many lines belong to this section: with three exceptions, the count line holds 3
				// and three record lines follow.
				List<string> lsPricingExceptions = nvpsPricingExceptions.ToList();

				streamWriter.WriteLine(new NVP("PricingExceptions",
					lsPricingExceptions.Count.ToString()).ToString());

				foreach (string s in lsPricingExceptions)
					streamWriter.WriteLine(s);

				// Active positions
				NVPCollections nvpsActivePositions = sessionParams.ActivePositions.ToNVPCollections();
				List<string> lsActivePositions = nvpsActivePositions.ToList();

				streamWriter.WriteLine(new NVP("TotalActivePositions",
					lsActivePositions.Count.ToString()).ToString());

				foreach (string s in lsActivePositions)
					streamWriter.WriteLine(s);

				// All positions
				NVPCollections nvpsPositions = sessionParams.AllPositions.ToNVPCollections();
				List<string> lsPositions = nvpsPositions.ToList();

				streamWriter.WriteLine(new NVP("TotalPositions",
					lsPositions.Count.ToString()).ToString());

				foreach (string s in lsPositions)
					streamWriter.WriteLine(s);

				// Candidates
				NVPCollections nvpsCandidates = sessionParams.Candidates.ToNVPCollections();
				List<string> lsCandidates = nvpsCandidates.ToList();

				streamWriter.WriteLine(new NVP("TotalCandidates",
					lsCandidates.Count.ToString()).ToString());

				foreach (string s in lsCandidates)
					streamWriter.WriteLine(s);

				// Stop loss/limit
				NVPCollections nvpsStopLimits = sessionParams.StopLimits.ToNVPCollections();
				List<string> lsStopLimits = nvpsStopLimits.ToList();

				streamWriter.WriteLine(new NVP("TotalStopLimits",
					lsStopLimits.Count.ToString()).ToString());

				foreach (string s in lsStopLimits)
					streamWriter.WriteLine(s);

				// The writer is flushed before the stream so its buffered text reaches the file
				// before either is closed.
				streamWriter.Flush();
				fileStream.Flush();

				streamWriter.Close();
				streamWriter.Dispose();

				fileStream.Close();
				fileStream.Dispose();

				return true;
			}
			catch (Exception e)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0}", e.ToString()));
				return false;
			}
		}

		/// <summary>
		/// Returns null when the file does not pass the session check or its header or version does
		/// not match. Other exceptions, such as a malformed number, are not caught here and reach
		/// the caller, while the finally block still closes the streams.
		/// </summary>
		public static CMTSessionParams RestoreSession(string pathSessionFile)
		{
			FileStream fileStream = null;
			StreamReader streamReader = null;

			try
			{
				pathSessionFile = GetSessionFileName(pathSessionFile);

				// This check opens and reads the header in a separate pass, so the file is opened
				// twice on the way to a successful restore.
				if (!SessionAvailable(pathSessionFile))
					return null;

				CMTSessionParams sessionParams = new CMTSessionParams();

				fileStream = new FileStream(pathSessionFile, FileMode.Open);
				streamReader = new StreamReader(fileStream);

				// Read header and check version
				string hdr = streamReader.ReadLine();

				if (! hdr.StartsWith("CMTSESSION"))
					return null;

				// The text after the "v" is parsed as a number, so "CMTSESSIONv1.00" gives 1.0 and
				// matches. Any other version returns null.
				double version = double.Parse(Utility.BetweenString(hdr, "v", null));

				if (1.0 != version)
					return null;

				// Read last updated
				NVP nvpLastUpdated = new NVP(streamReader.ReadLine());

				// Read trade date
				NVP nvpTradeDate = new NVP(streamReader.ReadLine());

				// Read start date
				NVP nvpStartDate = new NVP(streamReader.ReadLine());

				// Read analysis date
				NVP nvpAnalysisDate = new NVP(streamReader.ReadLine());

				// Read cash balance
				NVP nvpCashBalance = new NVP(streamReader.ReadLine());

				// Read nontradable cash
				NVP nvpNonTradeableCash = new NVP(streamReader.ReadLine());

				// TradeDate, StartDate and AnalysisDate were written with ToShortDateString, so
				// they carry no time of day. Only LastUpdated was written with the full ToString
				// form.
				sessionParams.LastUpdated = nvpLastUpdated.Get<DateTime>();
				sessionParams.TradeDate = nvpTradeDate.Get<DateTime>();
				sessionParams.StartDate = nvpStartDate.Get<DateTime>();
				sessionParams.AnalysisDate = nvpAnalysisDate.Get<DateTime>();
				sessionParams.CashBalance = nvpCashBalance.Get<double>();
				sessionParams.NonTradeableCash = nvpNonTradeableCash.Get<double>();

				// Read CMT parameters
				NVPCollection nvpsCMTParams = new NVPCollection(streamReader.ReadLine());
				sessionParams.CMTParams = CMTParams.FromNVPCollection(nvpsCMTParams);

				// Read pricing exceptions
				int nPricingExceptions = new NVP(streamReader.ReadLine()).Get<int>();

				sessionParams.PricingExceptions = new CMTPricingExceptions();

				for (int i = 0; i < nPricingExceptions; i++)
				{
					NVPCollection nvpPricingException = new NVPCollection(streamReader.ReadLine());
					sessionParams.PricingExceptions.AddFromNVPCollection(nvpPricingException);
				}

				// Read active positions
				int nActivePositions = new NVP(streamReader.ReadLine()).Get<int>();

				sessionParams.ActivePositions = new ActivePositions();

				for (int i = 0; i < nActivePositions; i++)
				{
					NVPCollection nvpPosition = new NVPCollection(streamReader.ReadLine());
					sessionParams.ActivePositions.AddFromNVPCollection(nvpPosition);
				}

				// Read all positions
				int nPositions = new NVP(streamReader.ReadLine()).Get<int>();

				// Positions are gathered as raw records here and converted only after the whole
				// file is read, at the Positions.FromNVPCollections call.
				NVPCollections nvpsPositions = new NVPCollections();

				for (int i = 0; i < nPositions; i++)
				{
					NVPCollection nvpPosition = new NVPCollection(streamReader.ReadLine());
					nvpsPositions.Add(nvpPosition);
				}

				// Read candidates
				int nCandidates = new NVP(streamReader.ReadLine()).Get<int>();

				sessionParams.Candidates = new CMTCandidates();

				for (int i = 0; i < nCandidates; i++)
				{
					NVPCollection nvpCandidate = new NVPCollection(streamReader.ReadLine());
					sessionParams.Candidates.AddFromNVPCollection(nvpCandidate);
				}

				// Read stop loss/limits
				int nStopLimits = new NVP(streamReader.ReadLine()).Get<int>();

				sessionParams.StopLimits = new StopLimits();

				for (int i = 0; i < nStopLimits; i++)
				{
					NVPCollection nvpStopLimit = new NVPCollection(streamReader.ReadLine());
					sessionParams.StopLimits.AddFromNVPCollection(nvpStopLimit);
				}

				sessionParams.AllPositions = Positions.FromNVPCollections(nvpsPositions);

				// The streams are set to null after closing so the finally block skips them. The
				// finally block then only acts on early returns or exceptions.
				fileStream.Close();
				fileStream.Dispose();
				fileStream = null;

				streamReader.Close();
				streamReader.Dispose();
				streamReader = null;

				return sessionParams;
			}
			finally
			{
				if (null != streamReader)
					streamReader.Close();

				if (null != fileStream)
					fileStream.Close();
			}
		}

		/// <summary>
		/// Returns null for null input. Otherwise it keeps the directory, swaps any extension for
		/// ".txt" and joins them with a backslash, so "C:\data\s.dat" becomes "C:\data\s.txt". A
		/// bare name like "s" gets the current directory.
		/// </summary>
		public static string GetSessionFileName(string pathSessionFile)
		{
			if (null == pathSessionFile)
				return null;

			string directory = Path.GetDirectoryName(pathSessionFile);

			if ("".Equals(directory))
				directory = Directory.GetCurrentDirectory();

			return directory + "\\" + Path.GetFileNameWithoutExtension(pathSessionFile) + ".txt";
		}

		/// <summary>
		/// Delegates to IsValidSessionFile, so "available" means the file exists and has a valid
		/// header, not just that it exists.
		/// </summary>
		public static bool SessionAvailable(string pathSessionFile)
		{
			return IsValidSessionFile(pathSessionFile);
		}

		/// <summary>
		/// Returns true only when the file exists, its first line starts with "CMTSESSION" and the
		/// version after "v" equals 1.0. Any exception returns false: for an empty file, ReadLine
		/// returns null and StartsWith throws.
		/// </summary>
		public static bool IsValidSessionFile(string pathSessionFile)
		{
			FileStream fileStream = null;
			StreamReader streamReader = null;

			try
			{
				if (null == pathSessionFile)
					return false;

				pathSessionFile = pathSessionFile.ToLower();
				pathSessionFile = GetSessionFileName(pathSessionFile);

				if (!File.Exists(pathSessionFile))
					return false;

				fileStream = new FileStream(pathSessionFile, FileMode.Open);
				streamReader = new StreamReader(fileStream);

				// Read header and check version
				string hdr = streamReader.ReadLine();

				if (!hdr.StartsWith("CMTSESSION"))
					return false;

				double version = double.Parse(Utility.BetweenString(hdr, "v", null));

				if (1.0 != version)
					return false;

				return true;
			}
			catch (Exception)
			{
				// Parse failures on the version text and I/O errors while opening both end up here
				// as false.
				return false;
			}
			finally
			{
				if (null != streamReader)
					streamReader.Close();

				if (null != fileStream)
					fileStream.Close();
			}
		}
	}
}
