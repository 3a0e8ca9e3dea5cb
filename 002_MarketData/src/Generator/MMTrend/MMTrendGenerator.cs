/*
 * Scans every symbol returned by PricingDA and asks MMCandidateGenerator for a candidate for each
 * one, using the trade date, the parameters and the symbols already held. Null candidates are
 * dropped, and flagged ones go to a separate violation list. The remaining candidates are ranked
 * by Score, then SharpeRatio, both descending, and logged. Any exception is caught and returned as
 * a failed result whose messages hold the exception text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MarketData.DataAccess;

namespace MarketData.Generator.MMTrend
{
    public class MMTrendGenerator
    {
        /// <summary>
        /// The private constructor stops instances from being created, so callers use the static
        /// method on the type.
        /// </summary>
        private MMTrendGenerator()
        {
        }

        /*
         * Generate MM Candidates based on given parameters.  The parameters are of type MMParams
         *
        */
        public static MMGeneratorResult GenerateMMCandidates(DateTime tradeDate,
            MMParams mmParams,
            List<string> symbolsHeld )
        {
            // The result is created before the try so the catch block returns the same object,
            // including any candidates added before the failure.
            MMGeneratorResult mmGeneratorResult = new MMGeneratorResult();

            try
            {
                // Get all symbols
                List<string> symbols = PricingDA.GetSymbols();

                // loop through each symbol and generate an MMCandidate for it
                for (int i = 0; i < symbols.Count; i++)
                {
                    string symbol = symbols[i];

                    // Progress is printed for items 0, 1000, 2000 and so on, shown one-based, for
                    // example "Processing item 1001 of 5000".
                    if (0 == i % 1000)
                        System.Console.WriteLine("Processing item {0} of {1}", i + 1, symbols.Count);

                    MMCandidate mmCandidate = MMCandidateGenerator.GenerateCandidate(
                        symbol,
                        tradeDate,
                        mmParams,                       
                        symbolsHeld
                    );
                                            
                    // skip null candidates
                    if (null == mmCandidate)
                        continue;

                    else if (mmCandidate.Violation == true)
                        mmGeneratorResult.MMCandidatesWithViolation.Add(mmCandidate);

                    else
                        mmGeneratorResult.MMCandidates.Add(mmCandidate);
                }

                // Verify whether we have any candidates, and if we don't need to log that information.
                if (null == mmGeneratorResult.MMCandidates || 0 == mmGeneratorResult.MMCandidates.Count)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG,
                        string.Format(@"GenerateMMCandidates.  No candidates generated for trade date: {0}", tradeDate)
                    );
                    // Having no clean candidates still counts as success, and the violation list
                    // may still hold entries.
                    mmGeneratorResult.Success = true;
                    return mmGeneratorResult;
                }

                // Sort list by Score and SharpeRatio and log list
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Generated {0} candidates.", mmGeneratorResult.MMCandidates.Count));
                // The sorted list replaces the original in a new MMCandidates. Equal scores are
                // ordered by the higher SharpeRatio first.
                mmGeneratorResult.MMCandidates = new MMCandidates(mmGeneratorResult.MMCandidates.Cast<MMCandidate>()
                    .Select(mmCandidate => mmCandidate)
                    .OrderByDescending(x => x.Score)
                    .ThenByDescending(x => x.SharpeRatio)
                    .ToList());

                MDTrace.WriteLine(LogLevel.DEBUG, MMCandidate.Header());
                foreach (var candidate in mmGeneratorResult.MMCandidates)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, candidate.ToString());
                }
                mmGeneratorResult.Success = true;
                return mmGeneratorResult;
            }
            catch ( Exception ex )
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
                // Success is false and Messages carries the exception text, so callers can tell
                // this apart from an empty success.
                mmGeneratorResult.Success = false;
                mmGeneratorResult.Messages.Add(ex.ToString());
                return mmGeneratorResult;
            }
        }
    }
}
